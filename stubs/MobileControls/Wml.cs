// WML adapters of the Mobile Controls stand-in (Controls.cs says what it stands in for).
using System.Collections;
using System.IO;
using System.Web.UI.MobileControls.Adapters;

namespace System.Web.UI.MobileControls.ShippedAdapterSource {
	public enum WmlPostFieldType {
		Normal
	}

	/// <summary>
	/// Text goes in a &lt;p&gt; that the first control to enter its layout opens and the form
	/// closes. '$' is doubled in text and attributes: WML reads it as a variable reference.
	/// </summary>
	public class WmlMobileTextWriter : MobileTextWriter {
		private bool _inParagraph;
		/// <summary>The form's text boxes, whose values a go action can post.</summary>
		internal ArrayList Variables = new ArrayList();

		internal WmlMobileTextWriter(TextWriter writer, MobilePage page) : base(writer, page) {
		}

		public override void EnterLayout(Style style) {
			if (!_inParagraph)
				Write("<p>");
			_inParagraph = true;
		}

		public override void EnterStyle(Style style) {
			EnterLayout(style);
		}

		public void ExitLayout(Style style, bool breakAfter) {
			if (breakAfter)
				Write("<br/>");
		}

		internal void ExitParagraph() {
			if (_inParagraph)
				Write("</p>");
			_inParagraph = false;
		}

		public void RenderText(string text) {
			RenderText(text, false, true);
		}

		public void RenderText(string text, bool breakAfter) {
			RenderText(text, breakAfter, true);
		}

		public void RenderText(string text, bool breakAfter, bool encodeText) {
			EnterLayout(null);
			if (encodeText) {
				WriteEncodedText(text, breakAfter, true);
			} else {
				Write(text);
				ExitLayout(null, breakAfter);
			}
		}

		public void WriteEncodedText(string text, bool breakAfter, bool encodeDollar) {
			string encoded = HttpUtility.HtmlEncode(text);
			Write(encodeDollar ? encoded.Replace("$", "$$") : encoded);
			ExitLayout(null, breakAfter);
		}

		public bool IsValidSoftkeyLabel(string label) {
			return label.Length > 0 && label.Length <= Device.MaximumSoftkeyLabelLength;
		}

		/// <summary>
		/// A go action that posts the view state and the event to the page, and with
		/// postVariables the values of the form's text boxes.
		/// </summary>
		public void RenderGoAction(string target, string argument, WmlPostFieldType postFieldType, bool postVariables) {
			Write("<go href=\"" + Attribute(Page.Request.Path) + "\" method=\"post\">");
			WritePostField("__VIEWSTATE", Attribute(Page.ClientViewState));
			WritePostField("__EVENTTARGET", Attribute(target));
			if (argument != null)
				WritePostField("__EVENTARGUMENT", Attribute(argument));
			if (postVariables) {
				foreach (TextBox box in Variables)
					WritePostField(Attribute(box.UniqueID), "$(" + box.ClientID + ")");
			}
			Write("</go>");
		}

		private void WritePostField(string name, string value) {
			Write("<postfield name=\"" + name + "\" value=\"" + value + "\"/>");
		}

		internal static string Attribute(string value) {
			return HttpUtility.HtmlAttributeEncode(value).Replace("$", "$$");
		}
	}

	public class WmlControlAdapter : ControlAdapter {
		public override void Render(HtmlTextWriter writer) {
			Render((WmlMobileTextWriter) writer);
		}

		public virtual void Render(WmlMobileTextWriter writer) {
			RenderChildren(writer);
		}

		/// <summary>
		/// The URL goes in as given: the callers hand in WML-ready URLs (006 separates query
		/// fields with &amp;amp;). The softkey label becomes the link's title, unless it was only
		/// taken from the text and the device can't show it.
		/// </summary>
		protected void RenderBeginLink(WmlMobileTextWriter writer, string targetUrl, string softkeyLabel, bool implicitSoftkeyLabel, bool mapToSoftkey) {
			writer.EnterLayout(Style);
			writer.Write("<a href=\"" + ResolveUrl(targetUrl) + "\"");
			if (mapToSoftkey && softkeyLabel.Length > 0 && (!implicitSoftkeyLabel || writer.IsValidSoftkeyLabel(softkeyLabel)))
				writer.Write(" title=\"" + WmlMobileTextWriter.Attribute(softkeyLabel) + "\"");
			writer.Write(">");
		}

		protected void RenderEndLink(WmlMobileTextWriter writer, string targetUrl, bool breakAfter) {
			writer.Write("</a>");
			writer.ExitLayout(Style, breakAfter);
		}
	}

	/// <summary>
	/// A card per form: RenderExtraCardElements writes the card's event elements right after
	/// &lt;card&gt;, before the paragraph that holds the controls.
	/// </summary>
	public class WmlFormAdapter : WmlControlAdapter {
		public override void Render(WmlMobileTextWriter writer) {
			writer.Variables = TextBoxes(Control, new ArrayList());
			writer.Write("<card id=\"" + Control.ClientID + "\">");
			RenderExtraCardElements(writer);
			writer.EnterLayout(Style);
			RenderChildren(writer);
			writer.ExitParagraph();
			writer.Write("</card>");
		}

		/// <summary>A plain form has no card events.</summary>
		protected internal virtual void RenderExtraCardElements(WmlMobileTextWriter writer) {
		}

		private static ArrayList TextBoxes(Control parent, ArrayList boxes) {
			foreach (Control child in parent.Controls) {
				if (!child.Visible)
					continue;
				if (child is TextBox)
					boxes.Add(child);
				TextBoxes(child, boxes);
			}
			return boxes;
		}
	}

	public class WmlPhoneCallAdapter : WmlControlAdapter {
		protected new PhoneCall Control {
			get { return (PhoneCall) base.Control; }
		}
	}

	/// <summary>
	/// Image, TextBox (an input whose WML variable is the box's ClientID), Command (a link whose
	/// go action posts the form's text boxes) and Panel on WML.
	/// </summary>
	internal class WmlOwnAdapter : WmlControlAdapter {
		public override void Render(WmlMobileTextWriter writer) {
			writer.EnterLayout(Style);
			if (Control is Image) {
				writer.Write("<img src=\"" + WmlMobileTextWriter.Attribute(ResolveUrl(((Image) Control).ImageUrl)) + "\" alt=\"\"/>");
			} else if (Control is TextBox) {
				writer.Write("<input name=\"" + Control.ClientID + "\" value=\"" + WmlMobileTextWriter.Attribute(((TextBox) Control).Text) + "\"/>");
			} else if (Control is Command) {
				writer.Write("<anchor>" + WmlMobileTextWriter.Attribute(((Command) Control).Text));
				writer.RenderGoAction(Control.UniqueID, null, WmlPostFieldType.Normal, true);
				writer.Write("</anchor>");
			} else {
				RenderChildren(writer);
			}
			writer.ExitLayout(Style, Control.BreakAfter);
		}
	}
}
