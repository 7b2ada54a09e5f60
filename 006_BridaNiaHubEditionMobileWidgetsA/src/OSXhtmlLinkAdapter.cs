/*
 * Renders a Link for XHTML devices the same way as the HTML link adapter. An "OS:" URL is
 * rewritten to carry view state and this link as the event target. The link holds either encoded
 * literal text or its child controls.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSXhtmlLinkAdapter : XhtmlControlAdapter {
		
		protected new Link Control {
			get {
				return (Link)base.Control;
			}
		}
		
		public override void Render(XhtmlMobileTextWriter writer) {
			string navigateUrl = Control.NavigateUrl;
			if (navigateUrl.StartsWith("OS:"))
			{
				navigateUrl = navigateUrl.Substring(3);
				navigateUrl += "?__VIEWSTATE="
					+ HttpUtility.UrlEncode(Page.ClientViewState) + "&";
				navigateUrl += (Device.EcmaScriptVersion.Major >= 1) ? "__EVENTTARGET" : "__ET";
				// For example, UniqueID "lnk" yields a query ending "=lnk_cmd". A device whose
				// ECMAScript major version is below 1 gets "__ET" as the parameter name.
				navigateUrl += "=" + HttpUtility.UrlEncode(Control.UniqueID) + "_cmd";
			}

			writer.EnterStyle(Style);
			RenderBeginLink(writer, navigateUrl);
			// If the only children of the label are Literal controls, render the
			// text x-html safe. Otherwise output a mix of text and other controls.
			bool allLiterals = true;
			foreach (Control child in Control.Controls)
			{
				if (!(child is LiteralControl))
				{
					allLiterals = false;
					break;
				}
			}
			// A link with no children at all counts as all literals and is written with no text.
			if (allLiterals)
			{
				foreach (Control child in Control.Controls)
				{
					writer.WriteEncodedText(((LiteralControl)child).Text, false);
				}
			}
			else
			{
				RenderChildren(writer);
			}
			
			RenderEndLink(writer);
			writer.ExitStyle(Style);
		}
	}
}
