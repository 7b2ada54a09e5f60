/*
 * Subclasses UpWmlPageAdapter. Its static DeviceQualifies hides the inherited one and returns
 * exactly the base result for the same context.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.MobileControls.Adapters;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	public class OSUpWmlPageAdapter : UpWmlPageAdapter {
		
		public new static bool DeviceQualifies(HttpContext context) {
			return UpWmlPageAdapter.DeviceQualifies(context);
		}
	}
}
