/*
 * Renders an Expression control on WML devices as its Value text within the control's style. The
 * writer applies BreakAfter and encodes the text when Escape is set.
 */
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSWmlExpressionAdapter : WmlControlAdapter {
		
		protected new Expression Control {
			get {
				return (Expression)base.Control;
			}
		}
		
		public override void Render(WmlMobileTextWriter writer) {
			writer.EnterStyle(Style);
			writer.RenderText(Control.Value, Control.BreakAfter, Control.Escape);
			writer.ExitStyle(Style);
		}
	}
}
