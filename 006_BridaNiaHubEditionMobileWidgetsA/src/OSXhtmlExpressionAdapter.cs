/*
 * Renders an Expression control for XHTML devices as its Value, wrapped in the base adapter's
 * conditional style and span markup. The value is encoded when Escape is set and written raw
 * otherwise.
 */
using System;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSXhtmlExpressionAdapter : XhtmlControlAdapter {
		
		protected new Expression Control {
			get {
				return (Expression)base.Control;
			}
		}
		
		public override void Render(XhtmlMobileTextWriter writer) {
			string value = Control.Value;
			ConditionalEnterStyle(writer, Style);
			ConditionalRenderOpeningSpanElement(writer);
			// An empty Value writes nothing between the opening and closing markup.
			if (value != String.Empty)
			{
				if (Control.Escape)
				{
					writer.WriteEncodedText(value);
				}
				else
				{
					writer.Write(value);
				}
			}
			ConditionalRenderClosingSpanElement(writer);
			ConditionalExitStyle(writer, Style);
		}
	}
}
