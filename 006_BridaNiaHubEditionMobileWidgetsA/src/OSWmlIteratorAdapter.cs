/*
 * Renders an Iterator on WML devices by rendering, inside the control's layout, each child whose
 * exact type is RepeaterItem; any other child is skipped.
 */
using System;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	public class OSWmlIteratorAdapter : WmlControlAdapter {
		
		protected new Iterator Control {
			get {
				return (Iterator)base.Control;
			}
		}
		
		public override void Render(WmlMobileTextWriter writer) {
			writer.EnterLayout(Style);
			foreach (Control control in Control.Controls)
			{
				if (control.GetType() == typeof(RepeaterItem))
				{
					if(Control.UseBullets)
					{
						// With bullets on, the item's children are searched from the end and the
						// last Panel found gets BreakAfter. This puts a break after each item; an
						// item with no Panel is left unchanged.
						for (Int32 i=control.Controls.Count; i > 0; i--)
						{
							if (control.Controls[i-1] is System.Web.UI.MobileControls.Panel)
							{
								((System.Web.UI.MobileControls.Panel)control.Controls[i-1]).BreakAfter = true;
								break;
							}
						}
					}
					control.RenderControl(writer);
					
				}
			}
			writer.ExitLayout(Style, Control.BreakAfter);
		}
	}
}
