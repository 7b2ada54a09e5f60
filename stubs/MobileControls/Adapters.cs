// The adapter side of the Mobile Controls stand-in (Controls.cs says what it stands in for).
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Mobile;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using System.Web.UI.MobileControls.ShippedAdapterSource.XhtmlAdapters;

namespace System.Web.UI.MobileControls.Adapters {
	/// <summary>
	/// Renders one control (or, for a page adapter, the page) in its device family's markup.
	/// </summary>
	public abstract class ControlAdapter : IControlAdapter {
		protected const int CallLabel = 0;
		private static readonly string[] DefaultLabels = { "Call" };
		private MobilePage _page;
		private MobileControl _control;

		public MobileControl Control {
			get { return _control; }
		}

		public MobilePage Page {
			get { return _page; }
		}

		public MobileCapabilities Device {
			get { return MobileCapabilities.Of(_page.Request); }
		}

		public Style Style {
			get { return _control == null ? null : _control.Style; }
		}

		internal void Attach(MobilePage page, MobileControl control) {
			_page = page;
			_control = control;
		}

		public virtual void Render(HtmlTextWriter writer) {
			RenderChildren(writer);
		}

		/// <summary>False: the event is not this adapter's.</summary>
		public virtual bool HandlePostBackEvent(string eventArgument) {
			return false;
		}

		protected void RenderChildren(HtmlTextWriter writer) {
			foreach (Control child in _control.Controls)
				child.RenderControl(writer);
		}

		protected string GetDefaultLabel(int labelId) {
			return DefaultLabels[labelId];
		}

		/// <summary>
		/// A relative URL is taken from the control's TemplateSourceDirectory (005's Link sets its
		/// own, which Mono's Control.ResolveUrl does not read).
		/// </summary>
		internal string ResolveUrl(string url) {
			if (url.Length == 0 || url[0] == '/' || url[0] == '#' || Regex.IsMatch(url, "^[a-zA-Z][a-zA-Z0-9+.-]*:"))
				return url;
			return _control.TemplateSourceDirectory.TrimEnd('/') + "/" + url;
		}

		/// <summary>Image, TextBox, Command (a submit button) and Panel in the HTML families.</summary>
		internal void RenderOwn(HtmlTextWriter writer, string end) {
			if (_control is Image) {
				writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(((Image) _control).ImageUrl)) + "\" alt=\"\"" + end + ">");
			} else if (_control is Panel) {
				RenderChildren(writer);
			} else {
				bool command = _control is Command;
				string text = command ? ((Command) _control).Text : ((TextBox) _control).Text;
				writer.Write("<input type=\"" + (command ? "submit" : "text") + "\" name=\"" + _control.UniqueID
					+ "\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\"" + end + ">");
			}
		}
	}

	/// <summary>
	/// A family's writer. Style carries no attributes, so entering or leaving one writes nothing
	/// unless the family's layout needs it.
	/// </summary>
	public abstract class MobileTextWriter : HtmlTextWriter {
		private readonly MobilePage _page;

		internal MobileTextWriter(TextWriter writer, MobilePage page) : base(writer) {
			_page = page;
		}

		public MobileCapabilities Device {
			get { return MobileCapabilities.Of(_page.Request); }
		}

		internal MobilePage Page {
			get { return _page; }
		}

		public virtual void EnterStyle(Style style) {
		}

		public virtual void ExitStyle(Style style) {
		}

		public virtual void EnterLayout(Style style) {
		}
	}

	/// <summary>Writes a WML deck holding the active form's card.</summary>
	public class WmlPageAdapter : ControlAdapter, IPageAdapter {
		public static bool DeviceQualifies(HttpContext context) {
			return AdapterSet.FamilyOf(MobileCapabilities.Of(context.Request)) == Family.Wml;
		}

		public override void Render(HtmlTextWriter writer) {
			Page.Response.ContentType = "text/vnd.wap.wml";
			writer.Write("<?xml version='1.0'?>\r\n<!DOCTYPE wml PUBLIC '-//WAPFORUM//DTD WML 1.1//EN' 'http://www.wapforum.org/DTD/wml_1.1.xml'>\r\n<wml>");
			Page.ActiveForm.RenderControl(writer);
			writer.Write("</wml>");
		}
	}

	/// <summary>The WML page adapter of Openwave's UP.Browser, whose browser name is Phone.com.</summary>
	public class UpWmlPageAdapter : WmlPageAdapter {
		public new static bool DeviceQualifies(HttpContext context) {
			return WmlPageAdapter.DeviceQualifies(context) && MobileCapabilities.Of(context.Request).Browser == "Phone.com";
		}
	}

	internal enum Family {
		Html,
		Chtml,
		Xhtml,
		Wml
	}

	/// <summary>
	/// The adapters a device gets. ASP.NET reads them from web.config's &lt;mobileControls&gt;
	/// device adapter sets, which Mono ignores, so they are kept here: the family follows the
	/// device's preferred rendering type; 005's Expression, Iterator, Link and OSForm get 006's
	/// OS&lt;family&gt;&lt;control&gt;Adapter, PhoneCall on WML 006's OSWmlPhoneCallAdapter; a WML
	/// page 006's OSUpWmlPageAdapter when it qualifies, else OSWmlPageAdapter; the rest this
	/// assembly's own adapters. A control with no adapter in its family can't render.
	/// </summary>
	internal sealed class AdapterSet {
		private const string Widgets = "BridaNia.HubEdition.MobileWidgets";
		private static readonly string[] WidgetsWithAdapters = { "Expression", "Iterator", "Link", "OSForm" };
		internal readonly Family Family;
		private readonly HttpContext _context;

		private AdapterSet(Family family, HttpContext context) {
			Family = family;
			_context = context;
		}

		internal static AdapterSet For(HttpContext context) {
			return new AdapterSet(FamilyOf(MobileCapabilities.Of(context.Request)), context);
		}

		internal static Family FamilyOf(MobileCapabilities device) {
			string type = device.PreferredRenderingType;
			if (type.StartsWith("wml"))
				return Family.Wml;
			if (type.StartsWith("chtml"))
				return Family.Chtml;
			return type.StartsWith("xhtml") ? Family.Xhtml : Family.Html;
		}

		internal MobileTextWriter CreateTextWriter(TextWriter writer, MobilePage page) {
			if (Family == Family.Wml)
				return new WmlMobileTextWriter(writer, page);
			if (Family == Family.Xhtml)
				return new XhtmlMobileTextWriter(writer, page);
			return new HtmlMobileTextWriter(writer, page);
		}

		internal IPageAdapter CreatePageAdapter(MobilePage page) {
			Type type;
			if (Family == Family.Wml) {
				type = WidgetsAdapter("OSUpWmlPageAdapter");
				if (!(bool) type.GetMethod("DeviceQualifies").Invoke(null, new object[] { _context }))
					type = WidgetsAdapter("OSWmlPageAdapter");
			} else {
				type = Family == Family.Xhtml ? typeof(XhtmlPageAdapter) : typeof(HtmlPageAdapter);
			}
			return (IPageAdapter) Create(type, page, null);
		}

		internal IControlAdapter CreateAdapter(MobileControl control) {
			for (Type type = control.GetType(); type != typeof(MobileControl); type = type.BaseType) {
				Type adapter = AdapterFor(type);
				if (adapter != null)
					return Create(adapter, control.MobilePage, control);
			}
			throw new HttpException("No " + Family + " adapter for " + control.GetType().FullName);
		}

		private Type AdapterFor(Type control) {
			if (control.Namespace == Widgets && Array.IndexOf(WidgetsWithAdapters, control.Name) >= 0)
				return WidgetsAdapter("OS" + Family + control.Name + "Adapter");
			if (control == typeof(PhoneCall))
				return Family == Family.Wml ? WidgetsAdapter("OSWmlPhoneCallAdapter") : null;
			if (control == typeof(Form)) {
				switch (Family) {
					case Family.Html: return typeof(HtmlFormAdapter);
					case Family.Chtml: return typeof(ChtmlFormAdapter);
					case Family.Xhtml: return typeof(XhtmlFormAdapter);
					default: return typeof(WmlFormAdapter);
				}
			}
			if (control == typeof(Image) || control == typeof(TextBox) || control == typeof(Command) || control == typeof(Panel)) {
				if (Family == Family.Wml)
					return typeof(WmlOwnAdapter);
				return Family == Family.Xhtml ? typeof(XhtmlOwnAdapter) : typeof(HtmlOwnAdapter);
			}
			return null;
		}

		private static Type WidgetsAdapter(string name) {
			return Type.GetType(Widgets + ".Adapters." + name + ", " + Widgets + ".Adapters", true);
		}

		private static ControlAdapter Create(Type type, MobilePage page, MobileControl control) {
			ControlAdapter adapter = (ControlAdapter) Activator.CreateInstance(type);
			adapter.Attach(page, control);
			return adapter;
		}
	}
}
