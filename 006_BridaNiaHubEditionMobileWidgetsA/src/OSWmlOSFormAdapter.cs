/*
 * Gives WML forms a card timer. When Delay is zero or more, the card gets an ontimer event that
 * posts "$timer" plus DelayTag back to the form. Such postbacks raise the form's timer instead of
 * reaching the base adapter.
 */
using System;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;

namespace BridaNia.HubEdition.MobileWidgets.Adapters
{
	public class OSWmlOSFormAdapter : WmlFormAdapter
	{
		private const String Common_TimerEventArgument = "$timer";
		
		protected new OSForm Control
		{
			get
			{
				return (OSForm) base.Control;
			}
		}
		
		protected override void RenderExtraCardElements(WmlMobileTextWriter writer)
		{
			if (Control.Delay >= 0)
			{
				// <onevent type="ontimer"> <go href="..."/></onevent>
				writer.WriteBeginTag("onevent");
				writer.WriteAttribute("type", "ontimer");
				writer.Write(">");
				writer.RenderGoAction(Control.UniqueID, Common_TimerEventArgument + Control.DelayTag, WmlPostFieldType.Normal, false);
				writer.WriteEndTag("onevent");
				writer.WriteLine();

				// <timer value="..."/>
				writer.WriteBeginTag("timer");
				// WML timer values count tenths of a second, so a Delay of 5 is written as 50.
				writer.WriteAttribute("value", (Control.Delay*10).ToString());
				writer.WriteLine("/>");
			}
			base.RenderExtraCardElements(writer);
		}

		public override Boolean HandlePostBackEvent(String eventArgument)
		{
			if (eventArgument.StartsWith(Common_TimerEventArgument))
			{
				Control.RaiseTimer(eventArgument.Substring(Common_TimerEventArgument.Length));
				return true;
			}
			return base.HandlePostBackEvent(eventArgument);
		}
	}
}
