// Stand-in for ASP.NET Mobile Controls (System.Web.Mobile.dll: System.Web.UI.MobileControls,
// System.Web.UI.MobileControls.Adapters, System.Web.Mobile.MobileCapabilities) and Microsoft's
// shipped adapter source (System.Web.UI.MobileControls.ShippedAdapterSource and its
// XhtmlAdapters), none of which Mono has (shared/DESIGN.md). Only the members that 005, 006 and
// 007 use, written from those callers. A mobile page picks a markup family (HTML, cHTML, XHTML,
// WML) from the request's browser capabilities, creates the family's writer and adapters
// (Adapters.cs) and writes plain markup; postbacks, also GET ones whose query carries
// __VIEWSTATE and __EVENTTARGET or __ET, reach the form adapter's HandlePostBackEvent or bubble
// from a Command.
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.Mobile;
using System.Web.UI.MobileControls.Adapters;

// As System.Web.Mobile is, for the CLS-compliant runtime (007) that returns a MobilePage.
[assembly: System.CLSCompliant(true)]

namespace System.Web.Mobile {
	/// <summary>
	/// Request.Browser on a mobile page: the capabilities Mono found for the user agent
	/// (browscap.ini and the application's App_Browsers files).
	/// </summary>
	public class MobileCapabilities : HttpBrowserCapabilities {
		// ASP.NET's <browserCaps> made every Request.Browser one of these; Mono ignores the
		// section, so the capabilities are handed over to one when the mobile classes first ask.
		internal static MobileCapabilities Of(HttpRequest request) {
			MobileCapabilities device = request.Browser as MobileCapabilities;
			if (device == null) {
				device = new MobileCapabilities();
				device.Capabilities = request.Browser.Capabilities;
				request.Browser = device;
			}
			return device;
		}
	}
}

namespace System.Web.UI.MobileControls {
	/// <summary>
	/// The style a control renders in. The callers set none of its attributes, so it carries
	/// none, and entering or leaving it writes no markup of its own.
	/// </summary>
	public class Style {
	}

	public interface IControlAdapter {
		void Render(HtmlTextWriter writer);
	}

	public interface IPageAdapter : IControlAdapter {
	}

	/// <summary>
	/// A control that renders through the adapter its device family gets. Attributes the page
	/// gives that are no property (accesskey, class, J-Phone's) are kept for the adapters.
	/// </summary>
	public abstract class MobileControl : Control, IAttributeAccessor {
		private IControlAdapter _adapter;
		private bool _breakAfter = true;
		private readonly Hashtable _attributes = new Hashtable(StringComparer.OrdinalIgnoreCase);
		internal readonly Style Style = new Style();

		public bool BreakAfter {
			get { return _breakAfter; }
			set { _breakAfter = value; }
		}

		public MobilePage MobilePage {
			get { return Page as MobilePage; }
		}

		public new IControlAdapter Adapter {
			get {
				if (_adapter == null)
					_adapter = MobilePage.DeviceAdapters.CreateAdapter(this);
				return _adapter;
			}
		}

		protected override void Render(HtmlTextWriter writer) {
			Adapter.Render(writer);
		}

		string IAttributeAccessor.GetAttribute(string key) {
			return (string) _attributes[key];
		}

		void IAttributeAccessor.SetAttribute(string key, string value) {
			_attributes[key] = value;
		}

		internal Hashtable Attributes {
			get { return _attributes; }
		}

		// Text properties live in view state, so rows an Iterator rebuilds on postback keep them.
		internal string Get(string key, string fallback) {
			object o = ViewState[key];
			return o == null ? fallback : (string) o;
		}
	}

	public class Image : MobileControl {
		public string ImageUrl {
			get { return Get("ImageUrl", ""); }
			set { ViewState["ImageUrl"] = value; }
		}
	}

	/// <summary>
	/// Its text is its inner text, kept as LiteralControl children, which the adapters write.
	/// </summary>
	public class Link : MobileControl {
		public string NavigateUrl {
			get { return Get("NavigateUrl", ""); }
			set { ViewState["NavigateUrl"] = value; }
		}

		public string SoftkeyLabel {
			get { return Get("SoftkeyLabel", ""); }
			set { ViewState["SoftkeyLabel"] = value; }
		}

		public string Text {
			get {
				StringBuilder text = new StringBuilder();
				foreach (Control child in Controls) {
					if (child is LiteralControl)
						text.Append(((LiteralControl) child).Text);
				}
				return text.ToString();
			}
		}
	}

	public class Panel : MobileControl {
	}

	/// <summary>
	/// A postback whose event target is the form goes to its adapter's HandlePostBackEvent.
	/// </summary>
	public class Form : Panel, IPostBackEventHandler {
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument) {
			((ControlAdapter) Adapter).HandlePostBackEvent(eventArgument);
		}
	}

	public class TextBox : MobileControl, IPostBackDataHandler {
		public string Text {
			get { return Get("Text", ""); }
			set { ViewState["Text"] = value; }
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection) {
			string posted = postCollection[postDataKey];
			if (posted == null || posted == Text)
				return false;
			Text = posted;
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() {
		}
	}

	/// <summary>
	/// A button; its click bubbles up with the Command itself as the sender (an Iterator row
	/// catches it).
	/// </summary>
	public class Command : MobileControl, IPostBackEventHandler {
		public string Text {
			get { return Get("Text", ""); }
			set { ViewState["Text"] = value; }
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument) {
			RaiseBubbleEvent(this, EventArgs.Empty);
		}
	}

	public class PhoneCall : MobileControl {
		public string Text {
			get { return Get("Text", ""); }
			set { ViewState["Text"] = value; }
		}

		public string PhoneNumber {
			get { return Get("PhoneNumber", ""); }
			set { ViewState["PhoneNumber"] = value; }
		}

		/// <summary>What a device that can't call shows: {0} is the text, {1} the number.</summary>
		public string AlternateFormat {
			get { return Get("AlternateFormat", "{0} {1}"); }
			set { ViewState["AlternateFormat"] = value; }
		}

		public string AlternateUrl {
			get { return Get("AlternateUrl", ""); }
			set { ViewState["AlternateUrl"] = value; }
		}

		public string SoftkeyLabel {
			get { return Get("SoftkeyLabel", ""); }
			set { ViewState["SoftkeyLabel"] = value; }
		}
	}

	public class MobileUserControl : UserControl {
	}

	/// <summary>
	/// A page written by its device family's adapters. Only its first visible Form is rendered.
	/// Its view state goes in the page's markup and postback URLs (ClientViewState) and comes back
	/// in the form post or the query string.
	/// </summary>
	public class MobilePage : Page {
		private IPageAdapter _adapter;
		private AdapterSet _adapters;
		private string _clientViewState = "";
		private NameValueCollection _postData;

		public new IPageAdapter Adapter {
			get {
				if (_adapter == null)
					_adapter = DeviceAdapters.CreatePageAdapter(this);
				return _adapter;
			}
		}

		public string ClientViewState {
			get { return _clientViewState; }
		}

		internal AdapterSet DeviceAdapters {
			get {
				if (_adapters == null)
					_adapters = AdapterSet.For(Context);
				return _adapters;
			}
		}

		internal Form ActiveForm {
			get {
				foreach (Control control in Controls) {
					if (control is Form && control.Visible)
						return (Form) control;
				}
				throw new HttpException("A mobile page needs a visible Form.");
			}
		}

		public override void ProcessRequest(HttpContext context) {
			MobileCapabilities.Of(context.Request);
			base.ProcessRequest(context);
		}

		protected override void OnInit(EventArgs e) {
			// What an HtmlForm does on a plain page: have the page state saved and loaded.
			RegisterViewStateHandler();
			base.OnInit(e);
		}

		protected override NameValueCollection DeterminePostBackMode() {
			NameValueCollection data = base.DeterminePostBackMode();
			// Devices without script name the event target __ET in the query string.
			if (data != null && data["__EVENTTARGET"] == null && data["__ET"] != null) {
				data = new NameValueCollection(data);
				data["__EVENTTARGET"] = data["__ET"];
			}
			return _postData = data;
		}

		protected override void SavePageStateToPersistenceMedium(object state) {
			// A page with nothing in view state has no state to write.
			if (state == null) {
				_clientViewState = "";
				return;
			}
			// Through a stream: Mono's Serialize(object) encodes its whole buffer, trailing zeros too.
			MemoryStream stream = new MemoryStream();
			new ObjectStateFormatter().Serialize(stream, state);
			_clientViewState = Convert.ToBase64String(stream.ToArray());
		}

		protected override object LoadPageStateFromPersistenceMedium() {
			string state = _postData == null ? null : _postData["__VIEWSTATE"];
			return string.IsNullOrEmpty(state) ? null : new ObjectStateFormatter().Deserialize(state);
		}

		protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter writer) {
			return DeviceAdapters.CreateTextWriter(writer, this);
		}

		protected override void Render(HtmlTextWriter writer) {
			Adapter.Render(writer);
		}

		/// <summary>
		/// This page's URL that posts an event back with the view state (a GET postback); the
		/// event target is named __ET for devices without script.
		/// </summary>
		internal string PostBackUrl(string target, string argument) {
			bool script = MobileCapabilities.Of(Request).EcmaScriptVersion.Major >= 1;
			return Request.Path + "?__VIEWSTATE=" + HttpUtility.UrlEncode(_clientViewState)
				+ (script ? "&__EVENTTARGET=" : "&__ET=") + HttpUtility.UrlEncode(target)
				+ "&__EVENTARGUMENT=" + HttpUtility.UrlEncode(argument);
		}

		/// <summary>The HTML families' form start, with the view state in a hidden field.</summary>
		internal void RenderFormStart(HtmlTextWriter writer, Form form, bool xhtml) {
			writer.Write("<form id=\"" + form.ClientID + "\" method=\"post\" action=\""
				+ HttpUtility.HtmlAttributeEncode(Request.Path) + "\">" + (xhtml ? "<div>" : ""));
			writer.Write("<input type=\"hidden\" name=\"__VIEWSTATE\" value=\""
				+ HttpUtility.HtmlAttributeEncode(_clientViewState) + (xhtml ? "\"/>" : "\">"));
		}
	}
}
