/*
 * DbFixture gives each test a request, an eSpace and a tenant named by a fresh tag, and a SQL
 * helper that runs on the current transaction. After each test it deletes every row tied to names
 * starting with the tag. DbTimerTests adds a cyclic job for that eSpace and tenant and checks how
 * timers are claimed, scheduled, marked running and read back. These checks call DBRuntimePlatform
 * and RuntimePlatformUtils on the same row that Col reads.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using NUnit.Framework;
using Dbr = BridaNia.HubEdition.RuntimePlatform.DBRuntimePlatform;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>A request of an eSpace and tenant of the test's own (tag), AppInfo without limits;
	/// the tag's rows go after.</summary>
	public abstract class DbFixture
	{
		/// <summary>
		/// Gives eSpaces version ids from 1,000,000 up to 2,000,000,000, so fixtures seldom share a
		/// version.
		/// </summary>
		static Random random = new Random();
		protected AppInfo app;
		protected static DBTransactionManager Tm { get { return DBTransactionManager.Current; } }
		protected string tag;
		protected int espace, tenant;

		/// <summary>Plain SQL through DBHelper: a SELECT's value, an INSERT's new id.</summary>
		protected static object Sql(string sql, params object[] args)
		{
			// Parameters are named @p0, @p1 and so on in order, typed from the argument: int as
			// Int32, DateTime as DateTime, anything else (null too) as String.
			IDbTransaction t = Tm.GetTransaction();
			try {
				IDbCommand cmd = DBHelper.CreateCommand(t, sql);
				for (int i = 0; i < args.Length; i++)
					DBHelper.AddParameter(cmd, "@p" + i, args[i] is int ? DbType.Int32 : args[i] is DateTime ? DbType.DateTime : DbType.String, args[i]);
				// A statement starting with uppercase SELECT returns its scalar; one starting with
				// INSERT returns the new identity as an int; any other returns the affected row
				// count.
				if (sql.StartsWith("SELECT"))
					return DBHelper.ExecuteScalar(cmd);
				int n = DBHelper.ExecuteNonQuery(cmd);
				// The identity is read in the same transaction right after the insert; NewEspace
				// and NewJob cast it to their ids.
				return sql.StartsWith("INSERT") ? Convert.ToInt32(DBHelper.ExecuteScalar(DBHelper.CreateCommand(t, "SELECT oshe_globals.getidentity FROM dual"))) : n;
			} finally {
				// Released in finally, so a failing statement still hands the transaction back.
				Tm.ReleaseTransaction(t);
			}
		}

		/// <summary>An eSpace (SS_Key = name, a version of its own) and a tenant of its name.</summary>
		protected static int NewEspace(string name, out int tenant)
		{
			// @p0 fills both Name and SS_Key.
			int id = (int) Sql("INSERT INTO ossys_Espace (Name, SS_Key, Version_Id) VALUES (@p0, @p0, @p1)", name, random.Next(1000000, 2000000000));
			tenant = (int) Sql("INSERT INTO ossys_Tenant (Espace_Id, Name) VALUES (@p0, @p1)", id, name);
			return id;
		}

		[SetUp]
		public void Request()
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
			// "t" plus 32 hex digits; tag + "%" in Drop also matches eSpaces named tag + "b" or
			// tag + "p".
			tag = "t" + Guid.NewGuid().ToString("N");
			espace = NewEspace(tag, out tenant);
			// The tenant name is set before AppInfo is built for it.
			HttpContext.Current.Items["osCurrentTenantName"] = tag;
			app = new AppInfo(tag, false);
		}

		[TearDown]
		public void Drop()
		{
			string es = " IN (SELECT Id FROM ossys_Espace WHERE Name LIKE @p0)", ts = " WHERE Tenant_Id IN (SELECT Id FROM ossys_Tenant WHERE Espace_Id" + es + ")";
			// Children go first: physical numbers are found through the virtual numbers, so they
			// are deleted before them; then the other tenant-keyed tables, entry points through
			// areas, and references through the consumer version.
			foreach (string rows in new string[] { "Physical_Number WHERE Id IN (SELECT Physical_Number_Id FROM ossys_Virtual_Number" + ts + ")",
				"Virtual_Number" + ts, "Cyclic_Job" + ts, "User" + ts, "Area_Entry_Point WHERE Area_Id IN (SELECT Id FROM ossys_Area WHERE Espace_Id" + es + ")",
				"Espace_Reference WHERE Consumer_Version_Id IN (SELECT Version_Id FROM ossys_Espace WHERE Name LIKE @p0)" })
				Sql("DELETE FROM ossys_" + rows, tag + "%");
			// Assembly_Dependency goes before Assembly, Assembly before Area, and Tenant last,
			// because earlier deletes find their rows through tenants and areas.
			foreach (string table in "Assembly_Dependency Assembly Area Meta_Cyclic_Job SMS_Entry Tenant".Split(' '))
				Sql("DELETE FROM ossys_" + table + " WHERE Espace_Id" + es, tag + "%");
			Sql("DELETE FROM ossys_Espace WHERE Name LIKE @p0", tag + "%");
			// Session rows use tag as their session id.
			Sql("DELETE FROM ASPStateTempSessionsExtVars WHERE SessionId LIKE @p0", tag + "%");
			AppInfo.SetAppInfo(HttpContext.Current, null);
			HttpContext.Current = null;
		}
	}

	[TestFixture]
	public class DbTimerTests : DbFixture
	{
		int job;

		static int NewJob(string key, int espace, int tenant)
		{
			// The meta job links the key to the eSpace; the job itself belongs to the tenant and
			// starts with a far-future Next_Run, so an earlier value shows a change.
			int meta = (int) Sql("INSERT INTO ossys_Meta_Cyclic_Job (Espace_Id, SS_Key) VALUES (@p0, @p1)", espace, key);
			return (int) Sql("INSERT INTO ossys_Cyclic_Job (Meta_Cyclic_Job_Id, Tenant_Id, Next_Run) VALUES (@p0, @p1, @p2)", meta, tenant, new DateTime(2099, 1, 1));
		}

		[SetUp]
		public void NewJob()
		{
			job = NewJob(tag, espace, tenant);
		}

		object Col(string column)
		{
			return Sql("SELECT " + column + " FROM ossys_Cyclic_Job WHERE Id=@p0", job);
		}

		bool Claim(string key, int producer)
		{
			return RuntimePlatformUtils.TestAndSetTimerNextRun(app.OsContext, key, producer);
		}

		/// <summary>A free job is claimed, its next run set to the database's now.</summary>
		[Test]
		public void ClaimFreeJob()
		{
			Assert.IsTrue(Claim(tag, espace));
			// Claiming sets Next_Run to within 5 seconds of the database clock.
			Assert.That((DateTime) Col("Next_Run"), Is.EqualTo((DateTime) Sql("SELECT getdate() FROM dual")).Within(5).Seconds);
		}

		/// <summary>Not a running job (its next run still moves), nor a missing one; another
		/// producer's job is found through that eSpace's tenant.</summary>
		[Test]
		public void ClaimRules()
		{
			// A job marked running since now cannot be claimed, yet its Next_Run is still moved
			// earlier.
			Sql("UPDATE ossys_Cyclic_Job SET Is_Running_Since=getdate() WHERE Id=@p0", job);
			Assert.IsFalse(Claim(tag, espace));
			Assert.Less(((DateTime) Col("Next_Run")).Year, 2099);
			// No job has this key.
			Assert.IsFalse(Claim(tag + "x", espace));
			int other, otherTenant;
			// The second job belongs to a new eSpace and its tenant; passing that eSpace as
			// producer finds it.
			NewJob(tag + "p", other = NewEspace(tag + "p", out otherTenant), otherTenant);
			Assert.IsTrue(Claim(tag + "p", other));
		}

		/// <summary>The generated timer's run: schedule, running-by, last run, next run.</summary>
		[Test]
		public void RunCycle()
		{
			DateTime since, last, next, at = new DateTime(2024, 5, 6, 7, 8, 9);
			string schedule, by;
			IDbTransaction t = Tm.GetTransaction();
			try {
				// With no run yet, the last run reads as the null date.
				Assert.AreEqual(BuiltInFunction.NullDate(), Dbr.GetTimerLastRun(t, espace, tenant, tag));
				Dbr.SetTimerSchedule(t, espace, tenant, tag, "5 min");
				// The id is looked up by eSpace, tenant and key, then the job is marked running by
				// node1.
				Dbr.SetTimerRunningBy(t, Dbr.GetCyclicJobId(t, espace, tenant, tag), "node1");
				Assert.IsTrue(Dbr.GetCyclicJobForUpdate(t, job, out since, out schedule, out last, out next, out by));
				// Is_Running_Since comes from the current clock, so it is later than the fixed
				// time at.
				Assert.AreEqual(new object[] { "5 min", "node1", true }, new object[] { schedule, by, since > at });
				Dbr.SetTimerLastRun(t, job, at, 12);
				Dbr.SetTimerNextRun(t, job, at.AddMinutes(5));
				Assert.AreEqual(at.AddMinutes(5), Dbr.GetTimerNextRun(t, espace, tenant, tag));
				// The overload by key overwrites the next run with 10 minutes after at.
				Dbr.SetTimerNextRun(t, espace, tenant, tag, at.AddMinutes(10));
			} finally {
				Tm.ReleaseTransaction(t);
			}
			// Read after release; Is_Running_Since is expected null although no clear was called
			// after SetTimerRunningBy.
			Assert.AreEqual(new object[] { "5 min", at, 12, DBNull.Value, at.AddMinutes(10) },
				new object[] { Col("Schedule"), Col("Last_Run"), Col("Last_Duration"), Col("Is_Running_Since"), Col("Next_Run") });
		}

		/// <summary>A run released with ClearTimerRunningBy leaves the job free to be claimed.</summary>
		[Test]
		public void ClearedJobIsFree()
		{
			// Marks the job running and clears it again before checking that a claim succeeds.
			IDbTransaction t = Tm.GetTransaction();
			Dbr.SetTimerRunningBy(t, job, "node1");
			Dbr.ClearTimerRunningBy(t, job);
			Tm.ReleaseTransaction(t);
			Assert.AreEqual(DBNull.Value, Col("Is_Running_Since"));
			Assert.IsTrue(Claim(tag, espace));
		}

		/// <summary>No such job: readers give "none" or throw, writers by id throw.</summary>
		[Test]
		public void MissingJob()
		{
			IDbTransaction t = Tm.GetTransaction();
			try {
				// For a missing key the readers give id 0 and the null date; GetTimerLastRun
				// throws, and so does a write to id -1.
				Assert.AreEqual(0, Dbr.GetCyclicJobId(t, espace, tenant, "x"));
				Assert.AreEqual(BuiltInFunction.NullDate(), Dbr.GetTimerNextRun(t, espace, tenant, "x"));
				Assert.Throws<DataBaseException>(() => Dbr.GetTimerLastRun(t, espace, tenant, "x"));
				Assert.Throws<DataBaseException>(() => Dbr.SetTimerLastRun(t, -1, DateTime.Now, 1));
			} finally {
				Tm.ReleaseTransaction(t);
			}
		}
	}
}
