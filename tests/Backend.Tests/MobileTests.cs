using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Xml;
using BridaNia.HubEdition.MobileWidgets;
using BridaNia.HubEdition.MobileWidgets.Adapters;
using NUnit.Framework;
using Link = BridaNia.HubEdition.MobileWidgets.Link;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>
	/// The 005/006 widgets and the runtime's mobile helpers on a mobile page run through
	/// Page.ProcessRequest, with a faked request per device family carrying what the example's
	/// App_Browsers file gives.
	/// </summary>
	[TestFixture]
	public class MobileTests
	{
		private static Hashtable Device(string renderingType, params string[] more)
		{
			Hashtable caps = new Hashtable(StringComparer.OrdinalIgnoreCase);
			string[] usual = { "preferredRenderingType", renderingType, "ecmascriptversion", "0.0", "supportsMetaRefresh", "true",
				"screenPixelsWidth", "120", "preferredImageMime", "image/gif", "canInitiateVoiceCall", "true", "browser", "Phone",
				"requiresPhoneNumbersAsPlainText", "false", "maximumSoftkeyLabelLength", "6", "rendersBreaksAfterWmlAnchor", "false" };
			foreach (string[] pairs in new string[][] { usual, more })
				for (int i = 0; i < pairs.Length; i += 2)
					caps[pairs[i]] = pairs[i + 1];
			return caps;
		}

		private static readonly Hashtable Html = Device("html32", "ecmascriptversion", "1.5");
		private static readonly Hashtable Chtml = Device("chtml10");
		private static readonly Hashtable Xhtml = Device("xhtml-mp", "ecmascriptversion", "1.0");
		private static readonly Hashtable Wml = Device("wml11", "supportsMetaRefresh", "false");

		private static HttpContext Request(Hashtable device, string query)
		{
			HttpRequest request = new HttpRequest("Mobile.aspx", "http://localhost/Mobile.aspx", query);
			request.Browser = new HttpBrowserCapabilities();
			request.Browser.Capabilities = device;
			return HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
		}

		private static string Run(Page page, Hashtable device, string query = "")
		{
			HttpContext context = Request(device, query);
			page.ProcessRequest(context);
			return context.Response.Output.ToString();
		}

		[TearDown]
		public void NoRequest() { HttpContext.Current = null; }

		/// <summary>
		/// A screen as generated code builds one: an OSForm with a timer, and an Iterator whose rows
		/// hold an OS: link (with its hidden "_cmd" command) and a Pick command.
		/// </summary>
		public class Screen : OSMobilePage
		{
			public readonly OSForm Main = new OSForm { ID = "Main", Delay = 3, DelayTag = "tick" };
			public readonly Iterator Rows = new Iterator { ID = "Rows", PageSize = 3, OnItemCommand = "RowCommand" };
			private readonly Control[] _more;
			public int Picked = -1;
			public string TimerTag;

			public Screen(params Control[] more)
			{
				_more = more;
				Main.Timer += delegate(object sender, TimerEventArgs t) { TimerTag = t.Tag; };
			}

			protected override void OnInit(EventArgs e)
			{
				Controls.Add(Main);
				Rows.ItemTemplate = new CompiledTemplateBuilder(delegate(Control row) {
					Panel panel = new Panel { BreakAfter = false };
					Link link = new Link { ID = "Open", NavigateUrl = "OS:Mobile.aspx" };
					LiteralControl text = new LiteralControl("");
					text.DataBinding += delegate { text.Text = (string) ((RepeaterItem) row).DataItem; };
					link.Controls.Add(text);
					foreach (Control control in new Control[] { link, new Command { ID = "Open_cmd", Visible = false }, new Command { ID = "Pick", Text = "Pick" } })
						panel.Controls.Add(control);
					row.Controls.Add(panel);
				});
				Rows.InvisibleTemplate = new CompiledTemplateBuilder(delegate(Control row) { row.Controls.Add(new LiteralControl("secret")); });
				Main.Controls.Add(Rows);
				foreach (Control control in _more)
					Main.Controls.Add(control);
				base.OnInit(e);
			}

			protected override void OnLoad(EventArgs e)
			{
				base.OnLoad(e);
				if (!IsPostBack) {
					Rows.DataSource = new string[] { "Alpha", "Bravo", "Charlie", "Delta" };
					Rows.DataBind();
				}
			}

			public void RowCommand(object sender, IteratorCommandEventArgs e) { Picked = e.SelectedIndex; }
		}

		private static string ViewState(string markup)
		{
			return HttpUtility.UrlEncode(HttpUtility.HtmlDecode(Regex.Match(markup, "name=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value));
		}

		[Test]
		public void ExpressionIsEscapedOnlyWhenAsked()
		{
			foreach (Hashtable device in new Hashtable[] { Html, Chtml, Xhtml, Wml }) {
				string markup = Run(new Screen(new Expression { Value = "<b>x</b>" }, new Expression { Value = "a<b & c", Escape = true }), device);
				StringAssert.Contains("<b>x</b>", markup);
				StringAssert.Contains("a&lt;b &amp; c", markup);
			}
		}

		/// <summary>Rows up to PageSize, in a list with bullets; the invisible template never renders.</summary>
		[Test]
		public void IteratorRows()
		{
			string html = Run(new Screen { Rows = { UseBullets = true } }, Html);
			Assert.AreEqual(3, Regex.Matches(html, "<li><a href=").Count);
			StringAssert.DoesNotContain("Delta", html);
			StringAssert.DoesNotContain("secret", html);
			StringAssert.DoesNotContain("<li>", Run(new Screen(), Html));
			// WML has no lists: the last panel of a row breaks the line.
			Assert.AreEqual(3, Regex.Matches(Run(new Screen { Rows = { UseBullets = true } }, Wml), "</anchor>\\s*<br/>").Count);
		}

		/// <summary>Pick in the third row (a WML go action) calls the page's RowCommand with row 2.</summary>
		[Test]
		public void IteratorCommandCallsThePageMethod()
		{
			StringAssert.Contains("<postfield name=\"__EVENTTARGET\" value=\"Rows$$ctl04$$Pick\"/>", Run(new Screen(), Wml));
			Screen screen = new Screen();
			Run(screen, Wml, "__VIEWSTATE=" + ViewState(Run(new Screen(), Html)) + "&__EVENTTARGET=Rows$ctl04$Pick");
			Assert.AreEqual(2, screen.Picked);
		}

		[Test]
		public void IteratorCommandErrors()
		{
			string postBack = "__VIEWSTATE=" + ViewState(Run(new Screen(), Html)) + "&__EVENTTARGET=Rows$ctl00$Pick";
			Exception e = Assert.Catch(delegate { Run(new Screen { Rows = { OnItemCommand = "NoSuchMethod" } }, Html, postBack); });
			StringAssert.Contains("Could not find method NoSuchMethod", e.ToString());
			// Without a handler name the click stops at the Iterator.
			Screen screen = new Screen { Rows = { OnItemCommand = null } };
			Run(screen, Html, postBack);
			Assert.AreEqual(-1, screen.Picked);
		}

		/// <summary>
		/// An OS: link carries the view state and its "_cmd" target (named __ET for devices without
		/// script); following it posts back to that command, here in the second row.
		/// </summary>
		[Test]
		public void OsLinkPostsBack()
		{
			string html = Run(new Screen(), Html);
			string query = "__VIEWSTATE=" + ViewState(html) + "&__EVENTTARGET=Rows%24ctl02%24Open_cmd";
			StringAssert.Contains("href=\"/Mobile.aspx?" + query.Replace("&", "&amp;") + "\">Bravo</a>", html);
			StringAssert.IsMatch("href=\"/Mobile.aspx\\?__VIEWSTATE=[^\"&]+&amp;__ET=Rows%24ctl00%24Open_cmd\">Alpha</a>", Run(new Screen(), Chtml));
			StringAssert.IsMatch("href=\"/Mobile.aspx\\?__VIEWSTATE=[^\"&]+&amp;__EVENTTARGET=Rows%24ctl00%24Open_cmd\" title=\"Alpha\">Alpha</a>", Run(new Screen(), Wml));
			foreach (string target in new string[] { "__EVENTTARGET", "__ET" }) {
				Screen screen = new Screen();
				Run(screen, Chtml, query.Replace("__EVENTTARGET", target));
				Assert.AreEqual(1, screen.Picked);
			}
		}

		/// <summary>
		/// A meta refresh (HTML, cHTML, XHTML, where the device has it) or an ontimer card (WML,
		/// in tenths of a second) posts "$timer" + DelayTag back to the form.
		/// </summary>
		[Test]
		public void FormTimer()
		{
			string url = Regex.Match(Run(new Screen(), Html), "<head><meta http-equiv=\"refresh\" content=\"3;url=/Mobile.aspx\\?([^\"]*)\">").Groups[1].Value;
			StringAssert.EndsWith("&amp;__EVENTTARGET=Main&amp;__EVENTARGUMENT=%24timertick", url);
			Screen screen = new Screen();
			Run(screen, Html, HttpUtility.HtmlDecode(url));
			Assert.AreEqual("tick", screen.TimerTag);
			StringAssert.Contains("&amp;__ET=Main&amp;", Run(new Screen(), Chtml));
			StringAssert.DoesNotContain("refresh", Run(new Screen(), Device("html32", "supportsMetaRefresh", "false")));
			XmlDocument xhtml = new XmlDocument { XmlResolver = null };
			xhtml.LoadXml(Run(new Screen(), Xhtml));
			StringAssert.StartsWith("3;url=/Mobile.aspx?__VIEWSTATE=", ((XmlElement) xhtml.GetElementsByTagName("meta")[0]).GetAttribute("content"));
			StringAssert.IsMatch("<card id=\"Main\"><onevent type=\"ontimer\"><go href=\"/Mobile.aspx\" method=\"post\"><postfield name=\"__VIEWSTATE\" value=\"[^\"]+\"/>"
				+ "<postfield name=\"__EVENTTARGET\" value=\"Main\"/><postfield name=\"__EVENTARGUMENT\" value=\"\\$\\$timertick\"/></go></onevent>\\s*<timer value=\"30\"/>\\s*<p>", Run(new Screen(), Wml));
		}

		[Test]
		public void FormQueryStringHook()
		{
			OSForm form = new OSForm();
			string query = "spid=1&a=2&spid=3&b=4", alone = "spid=1";
			form.CalculateFormQueryStringHook(ref query);
			form.QueryStringParams["tab"] = "5";
			form.CalculateFormQueryStringHook(ref alone);
			Assert.AreEqual(new string[] { "a=2&b=4", "tab=5" }, new string[] { query, alone });
		}

		/// <summary>
		/// Dynamic: the step follows the screen width against the target size (120), the
		/// extension the device's image type; an unknown type gives PNG.
		/// </summary>
		[Test]
		public void DynamicImageUrls()
		{
			StringAssert.Contains("<img src=\"http://x/a.gif\" alt=\"\">", Run(new Screen(new DynamicImage { ImageType = DynamicImageType.External, Source = "http://x/a.gif" }), Html));
			DynamicImage database = new DynamicImage { ImageType = DynamicImageType.Database, Source = "img/p.jpg", Entity = "User", Attribute = "Photo", EntityId = "7" };
			StringAssert.Contains("<img src=\"/_image.aspx/User/Photo/7/img/p.jpg\" alt=\"\"/>", Run(new Screen(database), Wml));
			string[] cases = { "120", "image/gif", "logo.1.gif", "60", "image/vnd.wap.wbmp", "logo.2.wbmp", "20", "image/jpeg", "logo.3.jpg", "640", "image/x-unknown", "logo.1.png" };
			for (int i = 0; i < cases.Length; i += 3) {
				string markup = Run(new Screen(new DynamicImage { Source = "img/logo.bmp" }), Device("xhtml-mp", "screenPixelsWidth", cases[i], "preferredImageMime", cases[i + 1]));
				StringAssert.Contains("<img src=\"/img/" + cases[i + 2] + "\" alt=\"\"/>", markup);
			}
			StringAssert.Contains("src=\"/logo.1.bmp\"", Run(new Screen(new DynamicImage { Source = "logo.bmp", AutoConvert = false, AutoSize = false }), Html));
			StringAssert.Contains("src=\"/img/mylogo.1.bmp\"", Run(new Screen(new DynamicImage { Source = "img/my logo.bmp", AutoConvert = false, AutoSize = false }), Html));
		}

		private static PhoneCall Call(string softkey)
		{
			return new PhoneCall { Text = "Help desk", PhoneNumber = "+1 (555) 010-0000", AlternateUrl = "help.aspx", SoftkeyLabel = softkey };
		}

		/// <summary>The wtai link, the plain number, or the alternate format, by device; WML only.</summary>
		[Test]
		public void PhoneCallOnWml()
		{
			StringAssert.Contains("<a href=\"wtai://wp/mc;+15550100000\" title=\"Help d\">Help desk</a><br/>", Run(new Screen(Call("")), Wml));
			StringAssert.Contains("<a href=\"wtai://wp/mc;+15550100000\" title=\"Dial\">", Run(new Screen(Call("Dial")), Wml));
			StringAssert.Contains("Help desk +15550100000<br/>", Run(new Screen(Call("")), Device("wml11", "requiresPhoneNumbersAsPlainText", "true")));
			Hashtable noCalls = Device("wml11", "canInitiateVoiceCall", "false");
			StringAssert.Contains("<a href=\"/help.aspx\" title=\"Help d\">Help desk +1 (555) 010-0000</a>", Run(new Screen(Call("")), noCalls));
			PhoneCall unnamed = Call("");
			unnamed.AlternateFormat = "";
			StringAssert.Contains("<a href=\"/help.aspx\" title=\"Call\"></a>", Run(new Screen(unnamed), noCalls));
			Assert.Catch<HttpException>(delegate { Run(new Screen(Call("")), Html); });
		}

		private class Counter : OSMobileUserControl
		{
			public object Count { get { return GetFromViewState("count"); } }
			protected override void OnLoad(EventArgs e) { SetInViewState("count", Count == null ? 1 : (int) Count + 1); }
		}

		/// <summary>Values kept in the page's and a user control's view state come back on postback.</summary>
		[Test]
		public void ViewStateValues()
		{
			Screen screen = new Screen(new Counter());
			screen.Load += delegate { screen.SetInViewState("page", "kept"); };
			string state = ViewState(Run(screen, Html));
			Counter counter = new Counter();
			screen = new Screen(counter);
			Run(screen, Xhtml, "__VIEWSTATE=" + state);
			Assert.AreEqual("kept", screen.GetFromViewState("page"));
			Assert.AreEqual(2, counter.Count);
		}

		/// <summary>A screen that keeps nothing in view state: an Expression and a command in its form.</summary>
		private class Stateless : OSMobilePage
		{
			public object Clicked;

			protected override void OnInit(EventArgs e)
			{
				Controls.Add(new OSForm { ID = "Main", Controls = { new Expression { Value = "Hello" }, new Command { ID = "Go" } } });
				base.OnInit(e);
			}

			protected override bool OnBubbleEvent(object source, EventArgs args) { Clicked = source; return true; }
		}

		/// <summary>Such a screen renders, and its command is reached on postback.</summary>
		[Test]
		public void ScreenWithoutViewState()
		{
			foreach (Hashtable device in new Hashtable[] { Html, Wml })
				StringAssert.Contains("Hello", Run(new Stateless(), device));
			Stateless screen = new Stateless();
			Run(screen, Html, "__VIEWSTATE=" + ViewState(Run(new Stateless(), Html)) + "&__EVENTTARGET=Go");
			Assert.IsInstanceOf<Command>(screen.Clicked);
		}

		[Test]
		public void WmlPageAdapterQualifies()
		{
			Assert.IsTrue(OSWmlPageAdapter.DeviceQualifies(Request(Wml, "")));
			Assert.IsFalse(OSUpWmlPageAdapter.DeviceQualifies(Request(Wml, "")));
			Assert.IsTrue(OSUpWmlPageAdapter.DeviceQualifies(Request(Device("wml12", "browser", "Phone.com"), "")));
			Assert.IsFalse(OSWmlPageAdapter.DeviceQualifies(Request(Device("xhtml-mp", "browser", "Phone.com"), "")));
		}

		private static HttpResponse Redirect(string renderingType, string redirects, string url)
		{
			Screen screen = new Screen();
			screen.Load += delegate { RuntimePlatformUtils.RedirectToExternalPage(url, true); };
			Run(screen, Device(renderingType, "supportsRedirectWithHttp303", (redirects == "303").ToString().ToLower(),
				"supportsPostbackRedirectWithHttp302", (redirects != "").ToString().ToLower(), "needsPrivateCacheForRedirect", (redirects == "").ToString().ToLower(),
				"supportsCacheControlMetaTag", "true"));
			return HttpContext.Current.Response;
		}

		/// <summary>
		/// A device that prefers WML and follows no HTTP redirect gets a card that goes on. (Without
		/// a web server Response.End ends nothing, so the page's markup follows.)
		/// </summary>
		[Test]
		public void RedirectForWmlOnlyDevice()
		{
			HttpResponse response = Redirect("wml11", "", "next.aspx?a=1&b=2");
			Assert.AreEqual(200, response.StatusCode);
			Assert.AreEqual("text/vnd.wap.wml", response.ContentType);
			Assert.AreEqual("private", response.CacheControl);
			string card = response.Output.ToString();
			StringAssert.StartsWith("<?xml version='1.0'?>\r\n<!DOCTYPE wml", card);
			StringAssert.Contains("<meta http-equiv=\"Cache-Control\" content=\"max-age=0\" />", card);
			StringAssert.Contains("<card id=\"moved\" title=\"Object moved\">\r\n<onevent type=\"onenterforward\">\r\n<go href=\"next.aspx?a=1&amp;b=2\"/>", card);
		}

		/// <summary>303 where the device takes it, else 302 (also for HTML devices without either).</summary>
		[Test]
		public void RedirectWithStatus()
		{
			string[] cases = { "xhtml-mp", "303", "303", "wml11", "302", "302", "html32", "", "302" };
			for (int i = 0; i < cases.Length; i += 3) {
				HttpResponse response = Redirect(cases[i], cases[i + 1], "next.aspx");
				Assert.AreEqual(int.Parse(cases[i + 2]), response.StatusCode);
				StringAssert.StartsWith("<html><head><title>No title</title></head><body><h2>Object moved to <a href='http://localhost/next.aspx'>here</a>", response.Output.ToString());
			}
		}

		/// <summary>Only a strict subclass of MobilePage counts, found from any control below it.</summary>
		[Test]
		public void MobilePageFromControl()
		{
			Screen screen = new Screen();
			screen.Controls.Add(new Panel { Controls = { new Panel() } });
			Assert.AreSame(screen, RuntimePlatformUtils.GetMobilePageFromControl(screen.Controls[0].Controls[0]));
			MobilePage plain = new MobilePage { Controls = { new Panel() } };
			Assert.IsNull(RuntimePlatformUtils.GetMobilePageFromControl(plain.Controls[0]));
			Assert.IsNull(RuntimePlatformUtils.GetMobilePageFromControl(new Panel()));
		}

		/// <summary>
		/// Type, model and maker of the device in a WAP session; the browser type alone in another;
		/// nothing without an AppInfo.
		/// </summary>
		[Test]
		public void BrowserOfWapSession()
		{
			AppInfo app = (AppInfo) FormatterServices.GetUninitializedObject(typeof(AppInfo));
			typeof(AppInfo).GetField("_eSpaceId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, 1);
			Hashtable device = Device("wml11", "browser", "Nokia", "majorver", "1", "mobileDeviceModel", "7110", "mobileDeviceManufacturer", "Nokia");
			string[] cases = { "WAP", "Nokia1 7110 Nokia", "WEB", "Nokia1  ", null, "  " };
			for (int i = 0; i < cases.Length; i += 2) {
				string terminal = cases[i], found = null;
				Screen screen = new Screen();
				screen.Load += delegate {
					if (terminal != null) {
						AppInfo.SetAppInfo(HttpContext.Current, app);
						app.OsContext.Session["TerminalType"] = terminal;
					}
					found = BuiltInFunction.GetBrowserType() + " " + BuiltInFunction.GetMobileDeviceModel() + " " + BuiltInFunction.GetMobileDeviceManufacturer();
					AppInfo.SetAppInfo(HttpContext.Current, null);
				};
				Run(screen, device);
				Assert.AreEqual(cases[i + 1], found, terminal);
			}
		}
	}
}
