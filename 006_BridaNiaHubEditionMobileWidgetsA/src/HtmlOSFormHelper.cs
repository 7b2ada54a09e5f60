/*
 * Shared by the HTML, cHTML and XHTML form adapters. It writes a meta refresh tag whose URL posts
 * a timer event back to the form after Delay seconds, and it recognises that event when the
 * postback returns. The event argument is "$timer" followed by the form's DelayTag.
 * HandlePostBackEvent strips that prefix before raising the form's timer.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters;

namespace BridaNia.HubEdition.MobileWidgets.Adapters
{
	public class HtmlOSFormHelper
	{
		private const String Common_TimerEventArgument = "$timer";

		public static void RenderTimerMetaTag(OSForm form, HtmlMobileTextWriter writer)
		{
			writer.WriteBeginTag("meta");
			writer.WriteAttribute("http-equiv", "refresh");
			writer.Write(" content=\"");
			writer.Write(form.Delay.ToString());
			writer.Write(";url=");

			HtmlPageAdapter htmlPageAdapter = (HtmlPageAdapter) form.MobilePage.Adapter;
			// The postback URL goes inside the content attribute opened above, so the closing
			// quote has to follow it directly.
			htmlPageAdapter.RenderUrlPostBackEvent(writer, form.UniqueID, Common_TimerEventArgument + form.DelayTag);

			writer.WriteLine("\">");
		}

		/// <summary>
		/// Same output as the HTML overload, built through the XHTML page adapter, with the tag
		/// closed as XHTML requires.
		/// </summary>
		public static void RenderTimerMetaTag(OSForm form, XhtmlMobileTextWriter writer)
		{
			writer.WriteBeginTag("meta");
			writer.WriteAttribute("http-equiv", "refresh");
			writer.Write(" content=\"");
			writer.Write(form.Delay.ToString());
			writer.Write(";url=");

			XhtmlPageAdapter xhtmlPageAdapter = (XhtmlPageAdapter) form.MobilePage.Adapter;
			xhtmlPageAdapter.RenderUrlPostBackEvent(writer, form.UniqueID, Common_TimerEventArgument + form.DelayTag);
			
			writer.WriteLine("\"/>");
		}

		public static bool HandlePostBackEvent(OSForm form, String eventArgument)
		{
			// For example, "$timerA" raises the timer with "A". Any other argument returns false
			// so the calling adapter can fall back to its own handling.
			if (eventArgument.StartsWith(Common_TimerEventArgument))
			{
				form.RaiseTimer(eventArgument.Substring(Common_TimerEventArgument.Length));
				return true;
			}

			return false;
		}
	}
}
