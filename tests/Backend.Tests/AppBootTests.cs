using System;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>Booting an application: refused by the running server's licence check; behind it, AppInfo,
	/// tenant, site properties, tenant administration through the CompilerService stand-in.</summary>
	[TestFixture]
	public class AppBootTests
	{
		[TearDown]
		public void EndRequest() { AppRequest.End(); }

		[Test]
		public void LicenceRefusesTheBoot()
		{
			// 30 requests at once to the running server: those that arrive while the AppInfo is built
			// wait for its check, none runs the page.
			Uri page = new Uri(AppRequest.ServerUrl + "Default.aspx");
			ServicePointManager.FindServicePoint(page).ConnectionLimit = 30;
			object[] answers = AppRequest.AtOnce(30, delegate {
				try { WebRequest.Create(page).GetResponse().Close(); return "HTTP 200"; }
				catch (WebException refused) { return refused.Response == null ? refused.Message : new StreamReader(refused.Response.GetResponseStream()).ReadToEnd(); }
			});
			foreach (object answer in answers)
				StringAssert.Contains("No valid license: limitation &#39;URLParameter&#39; is not granted", answer.ToString());

			AppRequest.Start("Example");
			HEMessageException e = Assert.Throws<HEMessageException>(delegate { AppRequest.Remote(delegate { new AppInfo("Example", true); }); });
			Assert.AreEqual("No valid license: limitation 'URLParameter' is not granted", e.Message);
		}

		[Test]
		public void BootBehindTheCheck()
		{
			string name = AppRequest.NewEspace("Boot", true);
			AppRequest.Sql("INSERT INTO ossys_Espace_Configuration SELECT Id, 'AllowAuditing', 'False' FROM ossys_Espace WHERE Name = @p0 UNION SELECT Id, 'RemoteShowStack', 'TRUE' FROM ossys_Espace WHERE Name = @p0", name);
			AppRequest.Start(name);
			AppInfo app = new AppInfo(name.ToLower(), false);
			Assert.AreEqual(AppRequest.Sql("SELECT Id FROM ossys_Espace WHERE Name = @p0", name), app.eSpaceId);
			Assert.AreEqual(AppRequest.Sql("SELECT SS_Key FROM ossys_Espace WHERE Name = @p0", name), app.eSpaceUID);
			Assert.IsTrue(app.IsMultiTenant);
			Assert.IsFalse(app.Properties.AllowAuditing);
			Assert.IsTrue(app.Properties.RemoteShowStack);
			Assert.AreSame(app, AppInfo.GetAppInfo());

			// Without configuration rows: auditing on, no stack for remote callers.
			AppInfo example = new AppInfo("Example", false);
			Assert.IsTrue(example.Properties.AllowAuditing);
			Assert.IsFalse(example.Properties.RemoteShowStack);

			StringAssert.StartsWith("Invalid eSpace info", Assert.Throws<Exception>(delegate { new AppInfo("NoSuchEspace", false); }).Message);
			// An AppInfo whose id is 0 is dropped from application state.
			AppInfo.SetAppInfo(HttpContext.Current, (AppInfo)FormatterServices.GetUninitializedObject(typeof(AppInfo)));
			Assert.IsNull(AppInfo.GetAppInfo());
			Assert.IsNull(HttpContext.Current.Application["appInfo"]);
		}

		[Test]
		public void CurrentTenantAndServerMode()
		{
			AppRequest.Start("EXAMPLE");
			AppInfo app = new AppInfo("Example", false);
			TenantInfo tenant = app.Tenant;
			Assert.AreEqual(2, tenant.Id);
			Assert.AreEqual("Example", tenant.Name);
			Assert.IsTrue(tenant.IsActive);
			Assert.AreSame(tenant, app.Tenant);
			// ossys_Activation has no 'Server Mode' row.
			Assert.AreEqual(ServerModes.Development, app.ServerMode);

			HttpContext.Current.Items["osCurrentTenantName"] = "NoSuchTenant";
			StringAssert.StartsWith("Could not fetch Tenant Info", Assert.Throws<Exception>(delegate { object t = app.Tenant; }).Message);
			HttpContext.Current.Items.Remove("osCurrentTenantName");
			Assert.AreEqual("Current tenant not available", Assert.Throws<Exception>(delegate { object t = app.Tenant; }).Message);
			// Without a tenant the server mode can't be read: the default, logged.
			Assert.AreEqual(ServerModes.Development, new AppInfo("Example", false).ServerMode);

			string name = AppRequest.NewEspace("Inactive");
			AppRequest.Sql("UPDATE ossys_Tenant SET Is_Active = 0 WHERE Name = @p0", name);
			AppRequest.Start(name);
			Assert.IsFalse(new AppInfo(name, false).Tenant.IsActive);
		}

		/// <summary>Simultaneous first requests each build the tenant's TenantInfo, which watches its
		/// control file in the cache: all of them get the tenant.</summary>
		[Test]
		public void TenantOfSimultaneousFirstRequests()
		{
			string name = AppRequest.NewEspace("Tenants");
			AppRequest.Start(name);
			AppInfo app = new AppInfo(name, false);
			object[] found = AppRequest.AtOnce(8, delegate {
				AppRequest.Start(name);
				try { return app.Tenant.Name; } finally { DBTransactionManager.EndRequest(true); }
			});
			foreach (object tenant in found)
				Assert.AreEqual(name, tenant);
		}

		/// <summary>Each change announced through the tenant's control file is read again: the second too.</summary>
		[Test]
		public void TenantActiveFollowsItsControlFile()
		{
			string name = AppRequest.NewEspace("Active");
			AppRequest.Start(name);
			TenantInfo tenant = new AppInfo(name, false).Tenant;
			Assert.IsTrue(tenant.IsActive);
			foreach (bool active in new bool[] { false, true })
			{
				AppRequest.Sql("UPDATE ossys_Tenant SET Is_Active = @p1 WHERE Name = @p0", name, active ? 1 : 0);
				File.WriteAllText(AppInfo.CacheControlPath + "cacheFile_t" + tenant.Id + ".osc", DateTime.Now.ToString("o"));
				Assert.IsTrue(AppRequest.WaitFor(() => tenant.IsActive == active), "active " + active);
			}
		}

		[Test]
		public void SiteProperties()
		{
			AppInfo app = AppRequest.BootWithSiteProperties();
			TenantInfo tenant = app.Tenant;
			SitePropertiesInfo props = tenant.SiteProperties;
			string prefix = app.eSpaceName + ".";
			Assert.AreEqual(5, props[SitePropertiesInfoReadOnly.BuildSitePropertyName(app.eSpaceName, "Limit")]);
			Assert.AreEqual(2.25m, props[prefix.ToUpper() + "rate"]);
			Assert.AreEqual(true, props[prefix + "On"]);
			Assert.AreEqual(new DateTime(2024, 2, 29, 13, 14, 15), props[prefix + "Start"]);
			Assert.AreEqual("http://producer", props[prefix.Replace("Consumer", "Producer") + "Url"]);
			Assert.AreEqual(tenant.Name, props["tenantName"]);
			Assert.AreEqual(tenant.Id, props["TenantId"]);

			props[prefix + "Rate"] = 3.5m;
			props[prefix + "Start"] = new DateTime(2025, 1, 2, 3, 4, 5);
			Assert.AreEqual(3.5m, props[prefix + "Rate"]);
			DBTransactionManager.EndRequest(true);
			SitePropertiesInfoReadOnly stored = new SitePropertiesInfoReadOnly(tenant.Name, tenant.Id, app.eSpaceId);
			Assert.AreEqual(3.5m, stored[prefix + "Rate"]);
			Assert.AreEqual(new DateTime(2025, 1, 2, 3, 4, 5), stored[prefix + "Start"]);
			Assert.Throws<InvalidOperationException>(() => stored["TenantId"] = 1);
			StringAssert.Contains("system property", Assert.Throws<Exception>(delegate { props["TenantName"] = "x"; }).Message);
			StringAssert.Contains("does not exist", Assert.Throws<Exception>(delegate { props[prefix + "Nothing"] = 1; }).Message);
		}

		[Test]
		public void TenantAdministration()
		{
			AppInfo app = AppRequest.BootWithSiteProperties();
			HeContext context = app.OsContext;
			SitePropertiesInfo props = app.Tenant.SiteProperties;
			Assert.AreEqual(5, props[app.eSpaceName + ".Limit"]);
			string name = app.eSpaceName + "b";
			int id = 0;
			AppRequest.Remote(delegate {
				id = GenericExtendedActions.CreateTenant(context, app.eSpaceName, name);
				GenericExtendedActions.TenantDeploy(context, id);
			});
			Assert.AreEqual(id, AppRequest.Sql("SELECT Id FROM ossys_Tenant WHERE Name = @p0 AND Espace_Id = @p1", name, app.eSpaceId));

			// Redeploying the current tenant (id 0) touches its cache file: its site properties load again.
			AppRequest.Sql("UPDATE ossys_Site_Property SET Property_Value = '9' WHERE Tenant_Id = @p0 AND Site_Property_Definition_Id IN (SELECT Id FROM ossys_Site_Property_Definition WHERE Name = 'Limit')", app.Tenant.Id);
			AppRequest.Remote(delegate { GenericExtendedActions.TenantRedeploy(context, 0); });
			Assert.IsTrue(AppRequest.WaitFor(() => 9.Equals(props[app.eSpaceName + ".Limit"])));

			Exception unknown = Assert.Throws<Exception>(delegate { AppRequest.Remote(delegate { GenericExtendedActions.CreateTenant(context, "NoSuchEspace", name); }); });
			Assert.AreEqual("Unknown eSpace: NoSuchEspace", unknown.Message);
		}
	}

	/// <summary>Requests of an application in the test process, and the platform database.</summary>
	public static class AppRequest
	{
		public static readonly string ServerUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("BACKEND_HTTP_PORT") ?? "8080") + "/";

		/// <summary>A new request of the tenant; with a session id, in that session (its values in items).</summary>
		public static HttpContext Start(string tenant, string sessionId = null, SessionStateItemCollection items = null, bool newSession = true, string userAgent = null)
		{
			HttpContext context = HttpContext.Current = new HttpContext(new Worker(userAgent));
			context.Items["osCurrentTenantName"] = tenant;
			context.Items["osCurrentPTAName"] = "";
			context.Items["osIsLoadingScreen"] = false;
			if (sessionId != null)
				SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(sessionId, items ?? new SessionStateItemCollection(),
					new HttpStaticObjectsCollection(), 20, newSession, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			return context;
		}

		/// <summary>As Global.asax, the request's main transaction is committed; the eSpaces made go.</summary>
		public static void End()
		{
			if (HttpContext.Current != null)
				DBTransactionManager.EndRequest(true);
			HttpContext.Current = null;
			string espaces = " IN (SELECT Id FROM ossys_Espace WHERE Name LIKE 'AppT%')";
			Sql("DELETE FROM ossys_Site_Property WHERE Site_Property_Definition_Id IN (SELECT Id FROM ossys_Site_Property_Definition WHERE Espace_Id" + espaces + ")");
			foreach (string table in new[] { "Site_Property_Definition", "Espace_Configuration", "Tenant" })
				Sql("DELETE FROM ossys_" + table + " WHERE Espace_Id" + espaces);
			Sql("DELETE FROM ossys_Espace_Reference WHERE Consumer_Version_Id IN (SELECT Version_Id FROM ossys_Espace WHERE Name LIKE 'AppT%')");
			Sql("DELETE FROM ossys_Espace WHERE Name LIKE 'AppT%'");
		}

		/// <summary>Runs one statement in a transaction of its own; gives the first value it reads.</summary>
		public static object Sql(string sql, params object[] args)
		{
			IDbTransaction trans = DBTransactionManager.Current.GetPrivateTransaction();
			IDbCommand cmd = DBHelper.CreateCommand(trans, sql);
			for (int i = 0; i < args.Length; i++)
				DBHelper.AddParameter(cmd, "@p" + i, args[i]);
			object result = DBHelper.ExecuteScalar(cmd);
			DBTransactionManager.Current.CommitTransaction(trans);
			return result;
		}

		/// <summary>A new eSpace and its tenant, named AppT + prefix + a unique part.</summary>
		public static string NewEspace(string prefix, bool multitenant = false, string unique = null)
		{
			string name = "AppT" + prefix + (unique ?? Guid.NewGuid().ToString("N").Substring(0, 8));
			Sql("INSERT INTO ossys_Espace (Name, SS_Key, Is_Multitenant, Version_Id) VALUES (@p0, UUID(), @p1, FLOOR(RAND() * 1000000000))", name, multitenant ? 1 : 0);
			Sql("INSERT INTO ossys_Tenant (Espace_Id, Name) SELECT Id, Name FROM ossys_Espace WHERE Name = @p0", name);
			return name;
		}

		/// <summary>
		/// Boots AppTConsumerX with site properties Limit (integer, default 5), Rate (decimal, 2.25 for
		/// the tenant), On (boolean, no default), Start (date time); it uses actions of AppTProducerX (Url).
		/// </summary>
		public static AppInfo BootWithSiteProperties()
		{
			string name = NewEspace("Consumer"), producer = NewEspace("Producer", false, name.Substring(12));
			Sql("INSERT INTO ossys_Espace_Reference SELECT c.Version_Id, p.SS_Key, p.Version_Id, 'Action' FROM ossys_Espace c, ossys_Espace p WHERE c.Name = @p0 AND p.Name = @p1", name, producer);
			string[] defs = { name, "Limit", "rtInteger", "5", name, "Rate", "rtDecimal", "1.5", name, "On", "rtBoolean", "", name, "Start", "rtDateTime", "2024-02-29 13:14:15", producer, "Url", "rtText", "" };
			for (int i = 0; i < defs.Length; i += 4)
				Sql("INSERT INTO ossys_Site_Property_Definition (Espace_Id, SS_Key, Name, Data_Type, Default_Value) SELECT Id, @p1, @p1, @p2, @p3 FROM ossys_Espace WHERE Name = @p0", defs[i], defs[i + 1], defs[i + 2], defs[i + 3]);
			Sql("INSERT INTO ossys_Site_Property (Site_Property_Definition_Id, Tenant_Id, Property_Value) SELECT d.Id, t.Id, CASE d.Name WHEN 'Rate' THEN '2.25' WHEN 'Url' THEN 'http://producer' END"
				+ " FROM ossys_Site_Property_Definition d, ossys_Tenant t WHERE d.Espace_Id = t.Espace_Id AND t.Name IN (@p0, @p1)", name, producer);
			Start(name);
			return new AppInfo(name, false);
		}

		/// <summary>
		/// Calls the CompilerService on a thread of the request without NUnit's test context, which
		/// .NET Remoting would send along from the logical call context and the service cannot read.
		/// </summary>
		public static void Remote(ThreadStart job)
		{
			HttpContext context = HttpContext.Current;
			Exception error = null;
			Thread thread = new Thread(delegate() {
				HttpContext.Current = context;
				try { job(); } catch (Exception e) { error = e; }
			});
			using (ExecutionContext.SuppressFlow())
				thread.Start();
			thread.Join();
			if (error != null)
				throw error;
		}

		/// <summary>Runs the job on that many threads, started together; gives what each returned or threw.</summary>
		public static object[] AtOnce(int count, Func<object> job)
		{
			object[] results = new object[count];
			Barrier start = new Barrier(count);
			Thread[] threads = new Thread[count];
			for (int i = 0; i < count; i++)
			{
				int n = i;
				threads[i] = new Thread(delegate() {
					start.SignalAndWait();
					try { results[n] = job(); } catch (Exception e) { results[n] = e; }
				});
				threads[i].Start();
			}
			foreach (Thread thread in threads)
				thread.Join();
			return results;
		}

		/// <summary>Polls for up to ten seconds: cache dependencies fire on a watcher thread.</summary>
		public static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++)
				Thread.Sleep(50);
			return condition();
		}

		/// <summary>The request of a browser, as the web server hands it to ASP.NET.</summary>
		private class Worker : SimpleWorkerRequest
		{
			private string _userAgent;
			public Worker(string userAgent) : base("/", AppDomain.CurrentDomain.BaseDirectory, "Default.aspx", "", TextWriter.Null) { _userAgent = userAgent; }
			public override string GetKnownRequestHeader(int index) { return index == HeaderUserAgent ? _userAgent : null; }
			public override string MapPath(string path) { return Path.Combine(GetAppPathTranslated(), path.TrimStart('/')); }
		}
	}
}
