// HTML, cHTML and XHTML adapters of the Mobile Controls stand-in (Controls.cs says what it stands in for).
using System.Collections;
using System.IO;
using System.Web.UI.MobileControls.Adapters;

namespace System.Web.UI.MobileControls.ShippedAdapterSource {
	public class HtmlMobileTextWriter : MobileTextWriter {
		internal HtmlMobileTextWriter(TextWriter writer, MobilePage page) : base(writer, page) {
		}

		public void ExitStyle(Style style, bool breakAfter) {
			ExitStyle(style);
			if (breakAfter)
				Write("<br>");
		}

		public void WriteText(string text, bool encodeText) {
			if (encodeText)
				WriteEncodedText(text);
			else
				Write(text);
		}

		public void WriteEncodedText(string text, bool breakAfter) {
			WriteEncodedText(text);
			if (breakAfter)
				Write("<br>");
		}
	}

	public class HtmlControlAdapter : ControlAdapter {
		private static readonly string[] JPhoneMultiMediaAttributes = { "soundstart", "loop", "volume", "vibration", "viblength" };

		public override void Render(HtmlTextWriter writer) {
			Render((HtmlMobileTextWriter) writer);
		}

		public virtual void Render(HtmlMobileTextWriter writer) {
			RenderChildren(writer);
		}

		/// <summary>Inside a link's tag: every attribute the page gave the control.</summary>
		protected virtual void AddAttributes(HtmlMobileTextWriter writer) {
			foreach (DictionaryEntry attribute in Control.Attributes)
				writer.WriteAttribute((string) attribute.Key, (string) attribute.Value, true);
		}

		protected void AddAccesskeyAttribute(HtmlMobileTextWriter writer) {
			AddAttribute(writer, "accesskey");
		}

		/// <summary>J-Phone's sound and vibration attributes, for J-Phone browsers only.</summary>
		protected void AddJPhoneMultiMediaAttributes(HtmlMobileTextWriter writer) {
			if (Device.Browser == "J-Phone") {
				foreach (string name in JPhoneMultiMediaAttributes)
					AddAttribute(writer, name);
			}
		}

		private void AddAttribute(HtmlMobileTextWriter writer, string name) {
			string value = (string) Control.Attributes[name];
			if (value != null)
				writer.WriteAttribute(name, value, true);
		}

		protected void RenderBeginLink(HtmlMobileTextWriter writer, string target) {
			writer.WriteBeginTag("a");
			writer.WriteAttribute("href", ResolveUrl(target), true);
			AddAttributes(writer);
			writer.Write(">");
		}

		protected void RenderEndLink(HtmlMobileTextWriter writer) {
			writer.WriteEndTag("a");
		}
	}

	/// <summary>HTML and cHTML pages: the active form is the whole document.</summary>
	public class HtmlPageAdapter : ControlAdapter, IPageAdapter {
		public override void Render(HtmlTextWriter writer) {
			Page.Response.ContentType = "text/html";
			Page.ActiveForm.RenderControl(writer);
		}

		/// <summary>Writes the postback URL only, encoded for an attribute.</summary>
		public void RenderUrlPostBackEvent(HtmlMobileTextWriter writer, string target, string argument) {
			writer.Write(HttpUtility.HtmlAttributeEncode(Page.PostBackUrl(target, argument)));
		}
	}

	public class HtmlFormAdapter : HtmlControlAdapter {
		public override void Render(HtmlMobileTextWriter writer) {
			writer.Write("<html>");
			// Asked first, with no writer, whether anything goes in <head>; then to write it there.
			if (RenderExtraHeadElements(null)) {
				writer.Write("<head>");
				RenderExtraHeadElements(writer);
				writer.Write("</head>");
			}
			writer.Write("<body>");
			Page.RenderFormStart(writer, (Form) Control, false);
			RenderChildren(writer);
			writer.Write("</form></body></html>");
		}

		/// <summary>A plain form has nothing for &lt;head&gt;.</summary>
		protected virtual bool RenderExtraHeadElements(HtmlMobileTextWriter writer) {
			return false;
		}
	}

	/// <summary>cHTML forms are written as HTML ones.</summary>
	public class ChtmlFormAdapter : HtmlFormAdapter {
	}

	internal class HtmlOwnAdapter : HtmlControlAdapter {
		public override void Render(HtmlMobileTextWriter writer) {
			writer.EnterStyle(Style);
			RenderOwn(writer, "");
			writer.ExitStyle(Style, Control.BreakAfter);
		}
	}
}

namespace System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters {
	/// <summary>
	/// A break after a control waits until more output follows (WritePendingBreak), so none
	/// ends a form.
	/// </summary>
	public class XhtmlMobileTextWriter : MobileTextWriter {
		private bool _pendingBreak;

		internal XhtmlMobileTextWriter(TextWriter writer, MobilePage page) : base(writer, page) {
		}

		public void WritePendingBreak() {
			if (_pendingBreak)
				Write("<br/>");
			_pendingBreak = false;
		}

		internal void SetPendingBreak(bool pending) {
			_pendingBreak = pending;
		}

		/// <summary>A control's output starts after the break the one before it left.</summary>
		public override void EnterStyle(Style style) {
			WritePendingBreak();
		}

		public void WriteEncodedText(string text, bool breakAfter) {
			WriteEncodedText(text);
			if (breakAfter)
				Write("<br/>");
		}
	}

	public class XhtmlControlAdapter : ControlAdapter {
		public override void Render(HtmlTextWriter writer) {
			Render((XhtmlMobileTextWriter) writer);
		}

		public virtual void Render(XhtmlMobileTextWriter writer) {
			RenderChildren(writer);
		}

		protected void ConditionalEnterStyle(XhtmlMobileTextWriter writer, Style style) {
			writer.EnterStyle(style);
		}

		protected void ConditionalExitStyle(XhtmlMobileTextWriter writer, Style style) {
			writer.ExitStyle(style);
		}

		/// <summary>A span carries the class the page gave the control, when it gave one.</summary>
		protected void ConditionalRenderOpeningSpanElement(XhtmlMobileTextWriter writer) {
			string cssClass = (string) Control.Attributes["class"];
			if (cssClass != null)
				writer.Write("<span class=\"" + HttpUtility.HtmlAttributeEncode(cssClass) + "\">");
		}

		protected void ConditionalRenderClosingSpanElement(XhtmlMobileTextWriter writer) {
			if (Control.Attributes["class"] != null)
				writer.Write("</span>");
		}

		protected void ConditionalSetPendingBreak(XhtmlMobileTextWriter writer) {
			if (Control.BreakAfter)
				writer.SetPendingBreak(true);
		}

		protected void RenderBeginLink(XhtmlMobileTextWriter writer, string target) {
			writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(target)) + "\">");
		}

		protected void RenderEndLink(XhtmlMobileTextWriter writer) {
			writer.Write("</a>");
		}
	}

	public class XhtmlPageAdapter : ControlAdapter, IPageAdapter {
		public override void Render(HtmlTextWriter writer) {
			Page.Response.ContentType = "application/xhtml+xml";
			writer.Write("<?xml version=\"1.0\" encoding=\"" + Page.Response.ContentEncoding.WebName + "\"?>\r\n"
				+ "<!DOCTYPE html PUBLIC \"-//WAPFORUM//DTD XHTML Mobile 1.0//EN\" \"http://www.wapforum.org/DTD/xhtml-mobile10.dtd\">\r\n");
			Page.ActiveForm.RenderControl(writer);
		}

		/// <summary>Writes the postback URL only, encoded for an attribute.</summary>
		public void RenderUrlPostBackEvent(XhtmlMobileTextWriter writer, string target, string argument) {
			writer.Write(HttpUtility.HtmlAttributeEncode(Page.PostBackUrl(target, argument)));
		}
	}

	public class XhtmlFormAdapter : XhtmlControlAdapter {
		public override void Render(XhtmlMobileTextWriter writer) {
			writer.Write("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title></title>");
			RenderExtraHeadElements(writer);
			writer.Write("</head><body>");
			Page.RenderFormStart(writer, (Form) Control, true);
			RenderChildren(writer);
			writer.SetPendingBreak(false);
			writer.Write("</div></form></body></html>");
		}

		/// <summary>A plain form has nothing more for &lt;head&gt;.</summary>
		protected virtual bool RenderExtraHeadElements(XhtmlMobileTextWriter writer) {
			return false;
		}
	}

	internal class XhtmlOwnAdapter : XhtmlControlAdapter {
		public override void Render(XhtmlMobileTextWriter writer) {
			ConditionalEnterStyle(writer, Style);
			ConditionalRenderOpeningSpanElement(writer);
			RenderOwn(writer, "/");
			ConditionalRenderClosingSpanElement(writer);
			ConditionalExitStyle(writer, Style);
			ConditionalSetPendingBreak(writer);
		}
	}
}
