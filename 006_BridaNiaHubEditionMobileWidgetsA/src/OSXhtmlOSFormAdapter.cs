/*
 * Adds a timed refresh to XHTML forms. When Delay is zero or more and the device reports
 * supportsMetaRefresh as "true", the head gets the helper's self-closing refresh tag. "$timer"
 * postbacks raise the form's timer before the base adapter handles anything else.
 */
using System;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters;

namespace BridaNia.HubEdition.MobileWidgets.Adapters
{
	public class OSXhtmlOSFormAdapter : XhtmlFormAdapter
	{
		protected new OSForm Control
		{
			get
			{
				return (OSForm) base.Control;
			}
		}
		
		protected override Boolean RenderExtraHeadElements(XhtmlMobileTextWriter writer)
		{
			Boolean rendersAnything = base.RenderExtraHeadElements(writer);
			if (Control.Delay >= 0)
			{
				if (writer == null || writer.Device["supportsMetaRefresh"] == "true")
				{
					rendersAnything = true;
					if (writer != null)
					{
						HtmlOSFormHelper.RenderTimerMetaTag(Control, writer);
					}
				}
			}

			return rendersAnything;
		}

		public override Boolean HandlePostBackEvent(String eventArgument)
		{
			if (HtmlOSFormHelper.HandlePostBackEvent(Control, eventArgument))
			{
				return true;
			}
			return base.HandlePostBackEvent(eventArgument);
		}
	}
}
