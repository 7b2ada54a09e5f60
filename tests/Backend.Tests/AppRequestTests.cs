using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using BridaNia.HubEdition.RuntimePlatform.Log;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>A booted application in requests: context, session, watermark, feedback, callbacks,
	/// built-ins; unhandled exceptions in the server log.</summary>
	[TestFixture]
	public class AppRequestTests
	{
		[TearDown]
		public void EndRequest() { AppRequest.End(); }

		[Test]
		public void RequestContextAndSession()
		{
			SessionStateItemCollection items = new SessionStateItemCollection();
			AppRequest.Start("Example", "s1", items);
			AppInfo app = new AppInfo("Example", false);
			HeContext first = app.OsContext;
			Assert.AreSame(first, app.OsContext);
			Assert.AreEqual(0, first.Session.UserId);
			// The first handler with a value gives the default, which the session then keeps.
			GetSessionDefaultDelegate none = name => null;
			GetSessionDefaultDelegate language = name => name == "Language" ? "pt" : null;
			SessionDefaults.SessionDefaultFunctions += none;
			SessionDefaults.SessionDefaultFunctions += language;
			Assert.AreEqual("pt", first.Session["Language"]);
			SessionDefaults.SessionDefaultFunctions -= none;
			SessionDefaults.SessionDefaultFunctions -= language;
			first.Session["UserID"] = 7;
			first.Session["UserName"] = "ana";
			GenericExtendedActions.SetCurrentLocale(first, "pt-PT");
			AppRequest.End();

			// The next request of the session: another context, the same values.
			AppRequest.Start("Example", "s1", items, false);
			HeContext second = app.OsContext;
			Assert.AreNotSame(first, second);
			Assert.AreEqual("pt", second.Session["Language"]);
			Assert.AreEqual(7, second.Session.UserId);
			Assert.AreEqual("ana", second.Session.UserName);
			Assert.AreEqual("pt-PT", second.CurrentCulture.Name);
			Assert.Throws<CultureNotFoundException>(delegate { GenericExtendedActions.SetCurrentLocale(second, "xx-Nowhere"); });
			Assert.AreEqual("pt-PT", BuiltInFunction.GetCurrentLocale());
		}

		[Test]
		public void WatermarkAndFeedback()
		{
			AppRequest.Start("Example", "w1");
			AppInfo app = new AppInfo("Example", false);
			// Behind the licence check no development limits are loaded.
			Assert.AreEqual("", app.GetWatermark());
			Assert.AreEqual("", app.GetURLParameter());

			// The text a trial licence gives.
			typeof(AppInfo).GetField("_developmentLimitWatermark", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, "Trial [SessionId]");
			Assert.AreEqual("Trial w1", app.GetWatermark());
			// Once shown, the page keeps the session id in the cookie: not again in that session.
			AppRequest.Start("Example", "w1", newSession: false).Request.Cookies.Add(new HttpCookie("OSWatermark", "w1"));
			Assert.AreEqual("", app.GetWatermark());
			// A new session under the same id shows it again and resets the cookie.
			AppRequest.Start("Example", "w1").Request.Cookies.Add(new HttpCookie("OSWatermark", "w1"));
			Assert.AreEqual("Trial w1", app.GetWatermark());
			Assert.AreEqual("Reset", HttpContext.Current.Response.Cookies["OSWatermark"].Value);

			// A flag of the application comes before the session's, its text too.
			app.OsContext.Session["_ShowFeedback"] = true;
			app.OsContext.Session["FeedbackHtml"] = "session text";
			Assert.AreEqual("session text", app.GetFeedbackContent());
			app["FeedbackHtml"] = "<b>Trial</b>";
			Assert.AreEqual("<b>Trial</b>", app.GetFeedbackContent());
			app["_ShowFeedback"] = false;
			Assert.AreEqual("", app.GetFeedbackContent());
		}

		[Test]
		public void UnhandledExceptionGoesToTheServerLog()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
			try
			{
				ServerLog.SetUp(ServerLog.DefaultSource);
				// Once whatever the number of applications.
				new UnhandledExceptionModule().Init(new HttpApplication());
				new UnhandledExceptionModule().Init(new HttpApplication());
				// What the runtime calls for an exception that no code caught.
				Delegate handlers = (Delegate)typeof(AppDomain).GetField("UnhandledException", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
				Delegate[] mine = Array.FindAll(handlers.GetInvocationList(), d => d.Method.DeclaringType == typeof(UnhandledExceptionModule));
				Assert.AreEqual(1, mine.Length);
				mine[0].DynamicInvoke(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new TargetInvocationException(new InvalidOperationException("lost job")), true));

				string[] entries = Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories);
				Assert.AreEqual(1, entries.Length);
				StringAssert.Contains("An unhandled exception was thrown.\r\ntype=[System.InvalidOperationException] message=[lost job]", File.ReadAllText(entries[0]));
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
				ServerLog.SetUp(ServerLog.DefaultSource);
				Directory.Delete(dir, true);
			}
		}

		[Test]
		public void CallbackWebServices()
		{
			string name = AppRequest.NewEspace("Callbacks");
			AppRequest.Start(name, "c1");
			AppInfo app = new AppInfo(name, false);
			int tenantId = app.Tenant.Id;
			List<string> calls = new List<string>();
			string url;
			HttpListener service = FeedbackService(calls, out url);
			try
			{
				// At application start the tenant's callbacks run; on cache invalidation those of all tenants:
				// six calls to one service, more than the connections the caller keeps per host.
				AppRequest.Sql("INSERT INTO ossys_Callback_URL VALUES ('ApplicationStart', 'ShowFeedback', @p0, 'Feedback', 'tests', @p1), ('ApplicationStart', 'GetHtml', @p0, 'Feedback', 'tests', @p1),"
					+ " ('InvalidateCache', 'ShowFeedback', @p0, 'Feedback', 'tests', NULL), ('InvalidateCache', 'GetHtml', @p0, 'Feedback', 'tests', NULL)", url, tenantId);
				RuntimePlatformUtils.InitCallbackCache(app, app.eSpaceId);
				RuntimePlatformUtils.RunCallbackCache(app.OsContext.Session, app, "ApplicationStart", app.eSpaceId, tenantId, 0);
				Assert.AreEqual("<b>Trial 1</b>", app.GetFeedbackContent());
				Assert.AreEqual(new string[] { "http://tests/Feedback/ShowFeedback", "http://tests/Feedback/GetHtml" }, calls.ToArray());

				app.SetupInvalidateCallbackCache();
				for (int i = 2; i <= 3; i++)
				{
					File.WriteAllText(AppInfo.CacheControlPath + "cacheFile_t" + tenantId + ".osc", DateTime.Now.ToString("o"));
					Assert.IsTrue(AppRequest.WaitFor(() => app.GetFeedbackContent() == "<b>Trial " + i + "</b>"), "change " + i);
				}
			}
			finally
			{
				service.Close();
				AppRequest.Sql("DELETE FROM ossys_Callback_URL WHERE URL = @p0", url);
			}
		}

		/// <summary>The callbacks' SOAP service on 127.0.0.1; notes each SOAPAction. ShowFeedback gives
		/// "show|true", GetHtml an HTML text that counts its calls. Answers with a length, as an ASP.NET
		/// service does, so the caller's connection stays open until it closes the response.</summary>
		private static HttpListener FeedbackService(List<string> calls, out string url)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			url = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/Feedback.asmx";
			probe.Stop();
			HttpListener service = new HttpListener();
			service.Prefixes.Add("http://" + url.Replace("Feedback.asmx", ""));
			service.Start();
			new Thread(delegate() {
				try
				{
					while (true)
					{
						HttpListenerContext call = service.GetContext();
						string action = call.Request.Headers["SOAPAction"], method = action.Substring(action.LastIndexOf('/') + 1);
						lock (calls) calls.Add(action);
						string value = method == "ShowFeedback" ? "show|true" : HttpUtility.HtmlEncode("<b>Trial " + calls.FindAll(c => c == action).Count + "</b>");
						byte[] answer = System.Text.Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method + "Response><"
							+ method + "Result>" + value + "</" + method + "Result></" + method + "Response></soap:Body></soap:Envelope>");
						call.Response.ContentLength64 = answer.Length;
						call.Response.OutputStream.Write(answer, 0, answer.Length);
						call.Response.Close();
					}
				}
				catch
				{
					// closed
				}
			}).Start();
			return service;
		}

		[Test]
		public void BuiltInsReadTheApplication()
		{
			string userAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
			AppRequest.Start("Example", userAgent: userAgent);
			AppInfo app = new AppInfo("Example", false);
			Assert.AreEqual("Oracle", BuiltInFunction.GetDatabaseProvider());
			Assert.AreEqual(".Net", BuiltInFunction.GetApplicationServerType());
			Assert.AreEqual(userAgent, BuiltInFunction.GetUserAgent());
			Assert.AreEqual("IE", BuiltInFunction.GetBrowserCapabilities().Browser);
			Assert.AreEqual("true", BuiltInFunction.GetCapability("cookies").ToLower());
			Assert.AreEqual("", BuiltInFunction.GetCapability("noSuchCapability"));
			GenericExtendedActions.SetCurrentLocale(app.OsContext, "fr-FR");
			Assert.AreEqual("fr-FR", BuiltInFunction.GetCurrentLocale());

			Assert.IsFalse(BuiltInFunction.IsLoadingScreen());
			app.IsLoadingScreen = true;
			Assert.IsTrue(BuiltInFunction.IsLoadingScreen());

			app.OsContext.CurrentScreen = new Page();
			Assert.AreEqual("", BuiltInFunction.GetBookmarkableURL());
			app.OsContext.CurrentScreen = new ProductScreen();
			Assert.AreEqual("http://shop/Product.aspx?Id=3", BuiltInFunction.GetBookmarkableURL());
		}

		/// <summary>A screen that search engines may index.</summary>
		private class ProductScreen : Page, IBookmarkableURL
		{
			public string GetBookmarkableURL() { return "http://shop/Product.aspx?Id=3"; }
		}
	}
}
