/*
 * Renders a Link for HTML devices. An "OS:"-prefixed NavigateUrl becomes a URL that carries the
 * page's client view state and names this link as the event target. The link then holds either its
 * encoded literal text or its child controls.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;

namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSHtmlLinkAdapter : HtmlControlAdapter {
		
		protected new Link Control
		{
			get
			{
				return (Link) base.Control;
			}
		}

		public override void Render(HtmlMobileTextWriter writer)
		{
			string navigateUrl = Control.NavigateUrl;
			if (navigateUrl.StartsWith("OS:"))
			{
				// For example, "OS:Next.aspx" becomes "Next.aspx?__VIEWSTATE=<encoded
				// state>&__EVENTTARGET=<encoded UniqueID>_cmd". A device whose ECMAScript major
				// version is below 1 gets the parameter name __ET instead.
				navigateUrl = navigateUrl.Substring(3);
				navigateUrl += "?__VIEWSTATE="
					+ HttpUtility.UrlEncode(Page.ClientViewState) + "&";
				navigateUrl += (Device.EcmaScriptVersion.Major >= 1) ? "__EVENTTARGET" : "__ET";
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
			writer.ExitStyle(Style, Control.BreakAfter);
		}
	}
}
