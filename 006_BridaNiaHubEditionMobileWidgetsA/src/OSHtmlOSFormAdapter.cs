/*
 * Adds a timed refresh to HTML forms. When Delay is zero or more and the device supports meta
 * refresh, the head gets the helper's refresh tag. Timer postbacks are raised on the form before
 * the base adapter sees other events.
 */
using System;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;

namespace BridaNia.HubEdition.MobileWidgets.Adapters
{
	public class OSHtmlOSFormAdapter : HtmlFormAdapter
	{
		protected new OSForm Control
		{
			get
			{
				return (OSForm) base.Control;
			}
		}
		
		protected override Boolean RenderExtraHeadElements(HtmlMobileTextWriter writer)
		{
			Boolean rendersAnything = base.RenderExtraHeadElements(writer);
			if (Control.Delay >= 0)
			{
				// A null writer only asks whether anything would be written, so the method returns
				// true without producing output.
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
