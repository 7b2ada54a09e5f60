/*
 * Subclasses WmlPageAdapter. Its DeviceQualifies hides the base static method and returns the base
 * result for the same request.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.Adapters;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	public class OSWmlPageAdapter : WmlPageAdapter {
		
		public new static bool DeviceQualifies(HttpContext context) {
			return WmlPageAdapter.DeviceQualifies(context);
		}
	}
}
