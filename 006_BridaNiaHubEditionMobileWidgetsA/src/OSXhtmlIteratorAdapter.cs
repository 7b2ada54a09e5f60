/*
 * Renders an Iterator for XHTML devices by rendering each child whose exact type is RepeaterItem;
 * any other child is skipped. When UseBullets is set, the items are wrapped in a ul list with one
 * li per item.
 */
using System.Web.UI;
using System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	public class OSXhtmlIteratorAdapter : XhtmlControlAdapter {
		
		protected new Iterator Control {
			get {
				return (Iterator)base.Control;
			}
		}
		
		public override void Render(XhtmlMobileTextWriter writer) {
			// Writes any break still pending from earlier output before this control opens its own
			// markup. The last call in the method lets this control leave a pending break in turn.
			writer.WritePendingBreak();
			ConditionalEnterStyle(writer, Style);
			ConditionalRenderOpeningSpanElement(writer);
			if (Control.UseBullets)
			{
				writer.Write("<ul>");
			}

			foreach (Control control in Control.Controls)
			{
				if (control.GetType() == typeof(RepeaterItem))
				{
					//Validamos se é necessário acrescentar <li/>
					if (Control.UseBullets)
					{
						writer.Write("<li>");
					}

					//Como ja tratámos as tags necessárias renderizamos apenas o conteúdo
					control.RenderControl(writer);

					//Validamos se é necessário acrescentar </li>
					if (Control.UseBullets)
					{
						writer.Write("</li>");
					}
				}
			}

			if (Control.UseBullets)
			{
				writer.Write("</ul>");
			}
			ConditionalRenderClosingSpanElement(writer);
			ConditionalExitStyle(writer, Style);
			ConditionalSetPendingBreak(writer);
		}
	}
}
