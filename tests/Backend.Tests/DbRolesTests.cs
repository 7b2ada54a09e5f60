/*
 * Exercises GenericExtendedActions against the database inside a request that FakeRequest fakes.
 * Begin builds the HttpContext, the tenant and the session user before AppInfo is made. End
 * discards whatever the test left uncommitted and clears the context. Tests commit partway through
 * with DBTransactionManager.EndRequest(true), then count the resulting rows with the Scalar and
 * Count queries brought in from DbLogTests. Every test works on keys made fresh from GUIDs, so
 * rows of earlier runs never match its queries; the queries expect eSpace and tenant id 2 and user
 * 1.
 */
using System;
using System.IO;
using System.Web;
using BridaNia.HubEdition.RuntimePlatform.Log;
using NUnit.Framework;
using static BridaNia.HubEdition.RuntimePlatform.Tests.DbLogTests;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>A request to Example, user 1 in the session. Mono's System.Web, hosted nowhere,
	/// can't read configuration under a made-up request: what reads it (global settings, the
	/// cache, Mono's System.Messaging) reads it first; QueryTimeout, unset, is pinned meanwhile.</summary>
	static class FakeRequest
	{
		public static HeContext Begin()
		{
			// Every configuration read in this method happens before HttpContext.Current is set;
			// moving any of them after the fake context is created would make that reader
			// initialise under it.
			foreach (string key in new[] { Settings.Configs.DBKind, Settings.Configs.SQLDBConnectionString, Settings.Configs.SQLDBLogConnectionString })
				Settings.Get(key);
			Settings.Set(Settings.Configs.QueryTimeout, DBTransactionManager.QueryTimeout.ToString());
			// Touching HttpRuntime.Cache here makes the cache start up while no request is
			// present.
			HttpRuntime.Cache.Insert("FakeRequest", 1);
			// Reaches System.Messaging.Message through the assembly that holds the type of
			// Logger.SendLog's third parameter, so no direct reference is needed; when that type
			// and a parameterless constructor exist, creating one instance makes the assembly read
			// its configuration now.
			Type message = typeof(Logger).GetMethod("SendLog").GetParameters()[2].ParameterType.Assembly.GetType("System.Messaging.Message");
			if (message != null && message.GetConstructor(Type.EmptyTypes) != null) Activator.CreateInstance(message);
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Example/Home.aspx", ""), new HttpResponse(new StringWriter()));
			// The tenant name goes into Items before AppInfo is constructed, in the same order
			// DbFixture.Request uses.
			HttpContext.Current.Items["osCurrentTenantName"] = "Example";
			HeContext ctx = new AppInfo("Example", false).OsContext;
			// User 1 is the session user that the Granted, billing and audit queries look for.
			ctx.Session["UserID"] = 1;
			return ctx;
		}

		public static void End()
		{
			// EndRequest(false) drops uncommitted work, as BillingRowGoesWithTheRequest expects of
			// its second row.
			DBTransactionManager.EndRequest(false);
			// Clears the AppInfo kept for this context and then the context itself, so the next
			// Begin builds both anew; QueryTimeout then goes back to unset.
			AppInfo.SetAppInfo(HttpContext.Current, null);
			HttpContext.Current = null;
			Settings.Set(Settings.Configs.QueryTimeout, null);
		}
	}

	[TestFixture]
	public class DbRolesTests
	{
		HeContext ctx;

		[SetUp] public void Begin() { ctx = FakeRequest.Begin(); }
		[TearDown] public void End() { FakeRequest.End(); }

		/// <summary>
		/// Inserts a permission area for eSpace 2 under a fresh GUID key, giving each test an area
		/// that nothing else has granted.
		/// </summary>
		static string Area()
		{
			string key = Guid.NewGuid().ToString();
			Scalar("insert into ossys_Permission_Area (Espace_Id, SS_Key) values (2, @p0)", key);
			return key;
		}

		/// <summary>
		/// Counts the grant rows of user 1 in tenant 2 for the area with this key.
		/// </summary>
		static int Granted(string key)
		{
			return Count("select count(*) from ossys_User_Permission p, ossys_Permission_Area a where p.Permission_Area_Id=a.Id and a.SS_Key=@p0 and p.User_Id=1 and p.Tenant_Id=2", key);
		}

		[Test]
		public void GrantCheckRevoke()
		{
			string key = Area();
			// No grant exists yet, so the check must be false.
			Assert.IsFalse(GenericExtendedActions.Check(ctx, key, 0, 2));
			// The test expects these two grants, for user 0 and for user 1, to end as a single row
			// for user 1, the session user.
			GenericExtendedActions.Grant(ctx, key, true, 0, 2);
			GenericExtendedActions.Grant(ctx, key, true, 1, 2);
			// Commits the request so that the row count sees the grants.
			DBTransactionManager.EndRequest(true);
			Assert.AreEqual(1, Granted(key));
			// Emptying the session's cached permissions makes the next Check answer from the
			// committed row.
			ctx.Session.Permissions.Clear();
			Assert.IsTrue(GenericExtendedActions.Check(ctx, key, 0, 2));
			GenericExtendedActions.Revoke(ctx, key, true, 0, 2);
			DBTransactionManager.EndRequest(true);
			Assert.AreEqual(0, Granted(key));
		}

		/// <summary>The session user's answers live in the session: a cached false wins over a row.</summary>
		[Test]
		public void SessionUserAnswersAreCached()
		{
			string key = Area();
			GenericExtendedActions.Grant(ctx, key, false, 0, 2);
			Assert.IsTrue(GenericExtendedActions.Check(ctx, key, 0, 2));
			GenericExtendedActions.Grant(ctx, key, true, 0, 2);
			// After the commit the row from the grants is still there (one row), yet the next
			// Check for the session user answers false.
			GenericExtendedActions.Revoke(ctx, key, false, 1, 2);
			DBTransactionManager.EndRequest(true);
			Assert.AreEqual(1, Granted(key));
			Assert.IsFalse(GenericExtendedActions.Check(ctx, key, 0, 2));
		}

		[Test]
		public void OtherUsersAreCheckedInTheDatabase()
		{
			string key = Area();
			// Switching the session user to 77 makes user 1 another user, whose checks go to the
			// database and leave Session.Permissions empty.
			ctx.Session["UserID"] = 77;
			GenericExtendedActions.Grant(ctx, key, true, 1, 2);
			DBTransactionManager.EndRequest(true);
			Assert.IsTrue(GenericExtendedActions.Check(ctx, key, 1, 2));
			Assert.AreEqual(0, ctx.Session.Permissions.Count);
			// An id with no user row makes Check throw rather than answer false.
			Assert.AreEqual("Invalid User Id", Assert.Throws<Exception>(() => GenericExtendedActions.Check(ctx, key, 999999, 2)).Message);
			GenericExtendedActions.Revoke(ctx, key, true, 1, 2);
			DBTransactionManager.EndRequest(true);
			Assert.IsFalse(GenericExtendedActions.Check(ctx, key, 1, 2));
		}

		/// <summary>The row is part of the request's transaction; an empty text is Oracle's space.</summary>
		[Test]
		public void BillingRowGoesWithTheRequest()
		{
			string kept = Key(), undone = Key();
			// Amount 12.5 with arguments a1, null, empty texts and a9; after the commit the row is
			// expected with 'No session' as session id, user 1, tenant and eSpace 2, a null Msisdn
			// and a null second argument.
			GenericExtendedActions.Billing(ctx, "node", kept, "acct", "desc", 12.5m, "a1", null, "", "", "", "", "", "", "a9");
			DBTransactionManager.EndRequest(true);
			GenericExtendedActions.Billing(ctx, "node", undone, "acct", "desc", 1, "", "", "", "", "", "", "", "", "");
			// Rolled back, so the undone key leaves no row.
			DBTransactionManager.EndRequest(false);
			Assert.AreEqual(1, Count("select count(*) from ossys_Billing where Event=@p0 and Session_Id='No session' and User_Id=1 and Tenant_Id=2 and Espace_Id=2 and Node_Key='node' and Msisdn is null and Amount=12.5 and Argument_1='a1' and Argument_2 is null and Argument_3=' ' and Argument_9='a9'", kept));
			Assert.AreEqual(0, Count("select count(*) from ossys_Billing where Event=@p0", undone));
			// A second AppInfo of the eSpace (a restart) takes the tenant's cache entry over.
			Assert.AreEqual(2, new AppInfo("Example", false).Tenant.Id);
		}

		/// <summary>Call 3001 of a request logs a notice instead; later ones log nothing. The session's
		/// earlier requests don't count.</summary>
		[Test]
		public void AuditLogsUserRowsUpToItsLimit()
		{
			// The first 15 characters of a fresh key give a module name used only by this run.
			string module = Key().Substring(0, 15);
			// A session counter already past the limit does not stop this call: its USER row is
			// written, as the next assertion shows.
			ctx.Session[GenericExtendedActions.ReqAuditCountSessionName] = 3001;
			GenericExtendedActions.Audit(ctx, "audited", module);
			Assert.AreEqual(1, Count("select count(*) from oslog_General where Module_Name=@p0 and Message='audited' and Message_Type='USER' and Espace_Id=2 and Tenant_Id=2 and User_Id=1", module));
			// The per-request counter in Context.Items is set to 3000: the next call is number
			// 3001 and logs the notice, the one after logs nothing, giving two rows in all for the
			// module.
			ctx.Context.Items[GenericExtendedActions.ReqAuditCountSessionName] = 3000;
			GenericExtendedActions.Audit(ctx, "audited", module);
			GenericExtendedActions.Audit(ctx, "audited", module);
			Assert.AreEqual(1, Count("select count(*) from oslog_General where Module_Name=@p0 and Message like 'The maximum number (3000)%'", module));
			Assert.AreEqual(2, Count("select count(*) from oslog_General where Module_Name=@p0", module));
		}

		/// <summary>"eSpace.Name" names another eSpace's property, set for that eSpace's tenant.</summary>
		[Test]
		public void ChangeSitePropertyUpdatesTheTenantsValue()
		{
			string key = Key();
			// Defines the property in eSpaces 1 and 2, each with the value 'old' for the tenant of
			// the same id.
			foreach (int id in new[] { 1, 2 }) {
				Scalar("insert into ossys_Site_Property_Definition (Espace_Id, SS_Key, Name, Data_Type, Default_Value) values (@p0, @p1, @p1, 'rtText', ' ')", id, key);
				Scalar("insert into ossys_Site_Property (Site_Property_Definition_Id, Tenant_Id, Property_Value) select Id, @p0, 'old' from ossys_Site_Property_Definition where Espace_Id=@p0 and SS_Key=@p1", id, key);
			}
			// A bare name targets the running eSpace 2 and its tenant; the DateTime is stored as
			// year-month-day text with 24-hour time.
			GenericExtendedActions.ChangeSiteProperty(ctx, key, key, new DateTime(2024, 1, 2, 3, 4, 5));
			// The prefixed name targets eSpace 1's property for tenant 1; 1.50m is stored as
			// "1.5".
			GenericExtendedActions.ChangeSiteProperty(ctx, key, "ServiceCenter." + key, 1.50m);
			// An unknown key in the first argument makes the call throw; the two earlier changes
			// still commit on the next line.
			StringAssert.StartsWith("Could not find property", Assert.Throws<Exception>(() => GenericExtendedActions.ChangeSiteProperty(ctx, "x" + key, key, 1)).Message);
			DBTransactionManager.EndRequest(true);
			// Tenant and eSpace share one parameter because each eSpace here has the tenant of its
			// own id.
			string value = "select Property_Value from ossys_Site_Property p, ossys_Site_Property_Definition d where p.Site_Property_Definition_Id=d.Id and d.SS_Key=@p0 and p.Tenant_Id=@p1 and d.Espace_Id=@p1";
			Assert.AreEqual("2024-01-02 03:04:05", Scalar(value, key, 2));
			Assert.AreEqual("1.5", Scalar(value, key, 1));
		}
	}
}
