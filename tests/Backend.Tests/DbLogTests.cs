/*
 * Tests synchronous database logging end to end. Each test writes log entries through the logging
 * classes under a fresh random key, then reads the log tables back with parameterised SQL filtered
 * on that key, so rows from other runs never match. Scalar and Count borrow a transaction from
 * DBTransactionManager for each query, Send calls Logger.SendLog by reflection, and Sms fills a
 * message inline. The SPID test runs its URL checks in a separate AppDomain and makes its
 * assertions afterwards from the main one.
 */
using System;
using System.Data;
using BridaNia.HubEdition.SMS;
using BridaNia.HubEdition.RuntimePlatform.Log;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>Synchronous logging (BridaNia.HubEdition.Log.Asynchronous False, LogServer.Db.CycleSize 9).</summary>
	[TestFixture]
	public class DbLogTests
	{
		// 1268 weeks after 2000-01-01: cycle 1268 % 9 = 8.
		static readonly DateTime At = new DateTime(2024, 4, 20, 12, 0, 0);

		/// <summary>
		/// Gives T plus the first 20 hex digits of a new GUID, 21 characters, so filtering on it
		/// picks out only this test's rows.
		/// </summary>
		internal static string Key() { return "T" + Guid.NewGuid().ToString("N").Substring(0, 20); }

		internal static object Scalar(string sql, params object[] args)
		{
			// The transaction is released in the finally block, so a failing query still returns
			// it.
			IDbTransaction t = DBTransactionManager.Current.GetTransaction();
			try {
				IDbCommand cmd = DBHelper.CreateCommand(t, sql);
				// Arguments bind by position: args[0] becomes @p0 and args[1] becomes @p1,
				// matching the placeholders in the SQL text.
				for (int i = 0; i < args.Length; i++) DBHelper.AddParameter(cmd, "@p" + i, args[i]);
				return DBHelper.ExecuteScalar(cmd);
			} finally { DBTransactionManager.Current.ReleaseTransaction(t); }
		}

		internal static int Count(string sql, params object[] args) { return Convert.ToInt32(Scalar(sql, args)); }

		// What generated code does for these types: Logger.SendLog(log, label, priority).
		static void Send(object log, LogType type)
		{
			// GetMethod with only a name finds a public SendLog and throws if that name is
			// overloaded.
			System.Reflection.MethodInfo m = typeof(Logger).GetMethod("SendLog");
			// The priority "Normal" is parsed into the type of SendLog's third parameter, so the
			// test never names that enum; the label is the LogType name, such as Cyclic_Job.
			m.Invoke(null, new object[] { log, type.ToString(), Enum.Parse(m.GetParameters()[2].ParameterType, "Normal") });
		}

		/// <summary>
		/// Returns the same message so it can be built inside a call argument.
		/// </summary>
		static T Sms<T>(T msg, string text, string msisdn) where T : MobileMessage { msg.Message = text; msg.MSISDN = msisdn; return msg; }

		[Test]
		public void EachLogLandsAsItsRowWithItsCycle()
		{
			string k = Key();
			string errorId = ErrorLog.StaticWrite(At, k, 2, 2, 1, "error", "stack", "Tests");
			new GeneralLog().Write(At, k, 2, 2, 1, "general", "INFO", "Tests", errorId);
			ScreenLog.StaticWrite(At, 12, "Home", k, 2, 2, 1, "", "WEB", "node", 3, 4, 5);
			// Two MSISDNs separated by one space give two MT rows, and both match the pattern
			// 35191_ below.
			SmsLog.Write(At, 2, 2, 1, "Example", "Home", 0, errorId, Sms(new MobileTerminatedMessage(), k, "351911 351912"));
			Send(new CyclicJobLog { Instant = At, EspaceId = 2, TenantId = 2, ExecutedBy = k, CyclicJobKey = "timer", ShouldHaveRunAt = At, NextRun = At }, LogType.Cyclic_Job);
			Send(new WebServiceLog { Instant = At, EspaceId = 2, TenantId = 2, ExecutedBy = k, Name = "Svc", Method = "Get", Client_IP = "127.0.0.1" }, LogType.Web_Service);
			Send(new WebReferenceLog { Instant = At, EspaceId = 2, TenantId = 2, Executed_By = k, URL = "http://127.0.0.1/ws", Method = "Get" }, LogType.Web_Reference);

			Assert.AreEqual("error", Scalar("select Message from oslog_Error where Id=@p0 and Session_Id=@p1 and Cycle=8", errorId, k));
			Assert.AreEqual(1, Count("select count(*) from oslog_General where Session_Id=@p0 and Error_Id=@p1 and Cycle=8", k, errorId));
			// Screen values 3, 4 and 5 concatenate to the string 345.
			Assert.AreEqual("345", Scalar("select Viewstate_Bytes||Session_Bytes||Session_Requests from oslog_Screen where Session_Id=@p0 and Cycle=8", k));
			Assert.AreEqual(2, Count("select count(*) from oslog_Sms where Message=@p0 and \"TYPE\"='MT' and Msisdn like '35191_' and Cycle=8", k));
			foreach (string table in new[] { "oslog_Cyclic_Job", "oslog_Web_Service", "oslog_Web_Reference" })
				Assert.AreEqual(1, Count("select count(*) from " + table + " where Executed_By=@p0 and Instant=@p1 and Cycle=8", k, At), table);
		}

		/// <summary>Trimmed, split on single spaces: an empty entry is logged as one space.</summary>
		[Test]
		public void MoSmsLogsOneRowPerMsisdn()
		{
			string k = Key();
			// Trimmed to "111  222" and split on single spaces, this gives 111, an empty entry and
			// 222: three rows, one of them with a Msisdn of one space.
			MobileOriginatedMessage mo = Sms(new MobileOriginatedMessage(), k, " 111  222 ");
			mo.OperatorCode = "op";
			SmsLog.Write(At, 2, 2, 1, "Example", "Home", 0, "", mo);
			Assert.AreEqual(3, Count("select count(*) from oslog_Sms where Message=@p0 and \"TYPE\"='MO' and Operator_Code='op'", k));
			Assert.AreEqual(1, Count("select count(*) from oslog_Sms where Message=@p0 and Msisdn=' '", k));
		}

		/// <summary>A stack over the 2000-character column keeps its first 998 and last 999 characters.</summary>
		[Test]
		public void LongStackKeepsHeadAndTail()
		{
			// 4 + 3000 + 4 = 3008 characters; the kept 998 + 3 + 999 = 2000 exactly fills the
			// column.
			string stack = "head" + new string('x', 3000) + "tail";
			string id = ErrorLog.StaticWrite(DateTime.Now, Key(), 2, 2, 1, "long", stack, "Tests");
			Assert.AreEqual(stack.Substring(0, 998) + "..." + stack.Substring(stack.Length - 999), Scalar("select Stack from oslog_Error where Id=@p0", id));
		}

		/// <summary>Each write commits on a connection of its own and gives it back, also when it
		/// fails (an SMS without MSISDN: Logger.SendLog swallows the error).</summary>
		[Test]
		public void LogWritesGiveTheirConnectionsBack()
		{
			string k = Key();
			// This write happens before the baseline is taken, so any connection it leaves open is
			// already counted.
			new GeneralLog().Write(DateTime.Now, k, 2, 2, 1, "first", "INFO", "Tests", "");
			int before = Count("select count(*) from information_schema.processlist where user=@p0", "backend");
			for (int i = 0; i < 20; i++) {
				new GeneralLog().Write(DateTime.Now, k, 2, 2, 1, "next", "INFO", "Tests", "");
				// A null MSISDN makes this write fail, yet its connection must still be returned.
				SmsLog.Write(DateTime.Now, 2, 2, 1, "", "", 0, "", Sms(new MobileTerminatedMessage(), k, null));
			}
			// There is slack of 5 over 40 writes, so a connection kept by each write would exceed
			// it.
			Assert.LessOrEqual(Count("select count(*) from information_schema.processlist where user=@p0", "backend"), before + 5);
			// 21 is the first write plus the 20 in the loop.
			Assert.AreEqual(21, Count("select count(*) from oslog_General where Session_Id=@p0", k));
			Assert.AreEqual(0, Count("select count(*) from oslog_Sms where Message=@p0", k));
		}

		/// <summary>Logged on the log connection, so the row stays though the request is rolled back.</summary>
		[Test]
		public void UrlWithTwoSpidValuesIsLogged()
		{
			string k = Key();
			// The new domain copies the current setup so it loads the same assemblies, and the key
			// reaches it through SetData.
			AppDomain domain = AppDomain.CreateDomain("spid", null, AppDomain.CurrentDomain.SetupInformation);
			try {
				domain.SetData("k", k);
				// CheckUrls runs inside the new domain, and unloading it in finally drops the path
				// settings it made.
				domain.DoCallBack(CheckUrls);
			} finally { AppDomain.Unload(domain); }
			// Only the URL with spid twice is logged, and its stack begins with the original URL.
			Assert.AreEqual(1, Count("select count(*) from oslog_Error where Message='Invalid SPID URL found' and Espace_Id=2 and Tenant_Id=2 and User_Id=1 and Stack like @p0", "Original Url : Home.aspx?spid=1&spid=2&k=" + k + "%"));
			Assert.AreEqual(0, Count("select count(*) from oslog_Error where Stack like @p0", "%spid=1&k=" + k + "%"));
		}

		// In a domain of its own: Response.ApplyAppPathModifier needs an application path, which
		// leaves Mono's configuration unfit for reading appSettings.
		static void CheckUrls()
		{
			string k = (string) AppDomain.CurrentDomain.GetData("k");
			FakeRequest.Begin();
			// These values give the domain the application path that ApplyAppPathModifier needs.
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			System.Web.HttpContext.Current.Request.ContentEncoding = System.Text.Encoding.UTF8;
			// A single spid must leave no row, as the second assertion in the main domain checks.
			RuntimePlatformUtils.CheckURLForInvalidSPID("Home.aspx?spid=1&k=" + k);
			RuntimePlatformUtils.CheckURLForInvalidSPID("Home.aspx?spid=1&spid=2&k=" + k);
			FakeRequest.End();
		}
	}
}
