/*
 * Renders an Expression control for cHTML devices as its Value text inside the control's style.
 * The text is escaped only when Escape is set, and a break follows when BreakAfter is set.
 */
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSChtmlExpressionAdapter : HtmlControlAdapter {
		
		protected new Expression Control {
			get {
				return (Expression)base.Control;
			}
		}
		
		public override void Render(HtmlMobileTextWriter writer) {
			string value = Control.Value;
			writer.EnterStyle(Style);
			writer.WriteText(value, Control.Escape);
			writer.ExitStyle(Style, Control.BreakAfter);
		}
	}
}
