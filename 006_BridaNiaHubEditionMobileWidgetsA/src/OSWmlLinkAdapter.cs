/*
 * Renders a Link on WML devices. It rewrites an "OS:" URL to carry view state and this link as
 * event target, then picks a softkey label. The link holds either encoded literal text or the
 * child controls.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSWmlLinkAdapter : WmlControlAdapter {
		
		protected new Link Control {
			get {
				return (Link)base.Control;
			}
		}
		
		public override void Render(WmlMobileTextWriter writer) {
			string navigateUrl = Control.NavigateUrl;

			if (navigateUrl.StartsWith("OS:"))
			{
				navigateUrl = navigateUrl.Substring(3);
				// Unlike the HTML and XHTML link adapters, the parameters are joined with "&amp;"
				// and the target name is always __EVENTTARGET.
				navigateUrl += "?__VIEWSTATE="
					+ HttpUtility.UrlEncode(Page.ClientViewState) + "&amp;";
				navigateUrl += "__EVENTTARGET"
					+ "=" + HttpUtility.UrlEncode(Control.UniqueID) + "_cmd";
			}

			// A break is requested only when BreakAfter is set and the device does not already
			// render one after a WML anchor.
			bool breakAfter = Control.BreakAfter && !Device.RendersBreaksAfterWmlAnchor;

			string softkeyLabel = Control.SoftkeyLabel;
			bool labelAssigned = false;
			// An empty SoftkeyLabel falls back to the link Text, and labelAssigned records that
			// fallback.
			if (softkeyLabel.Length == 0)
			{
				labelAssigned = true;
				softkeyLabel = Control.Text;
			}

			writer.EnterStyle(Style);
			RenderBeginLink(writer, navigateUrl, softkeyLabel, labelAssigned, true);
			// If the only children of the label are Literal controls, render the
			// text wml-safe. Otherwise output a mix of text and other controls.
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
					writer.WriteEncodedText(((LiteralControl)child).Text, false, true);

				}
			}
			else
			{
				RenderChildren(writer);
			}
			
			RenderEndLink(writer, navigateUrl, breakAfter);
			writer.ExitStyle(Style);
		}
	}
}
