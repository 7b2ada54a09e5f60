/*
 * Reuses the HTML link rendering for cHTML. Its link tag gets only the accesskey and multimedia
 * attributes, without calling the base AddAttributes.
 */
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSChtmlLinkAdapter : OSHtmlLinkAdapter {
		
		protected override void AddAttributes(HtmlMobileTextWriter writer)
		{
			this.AddAccesskeyAttribute(writer);
			this.AddJPhoneMultiMediaAttributes(writer);
		}
	}
}
