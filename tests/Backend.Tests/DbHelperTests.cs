/*
 * Tests the data layer against a live database. It covers DBHelper's command creation, parameter
 * rules, execution methods and slow-query logging; RecordList filling through ExecuteSimpleQuery;
 * and DBTransactionManager's bookkeeping of transactions per request and per thread. Each test
 * starts with no current request. TearDown ends what the thread's manager still holds, resets the
 * threshold and timeout, and deletes the rows the tests wrote, found by Prefix or a marker in
 * their messages. Rows go in through DBHelper inside a manager's transaction, while Committed and
 * GeneralLogRows count on a separate session, so a row shows there only once its transaction
 * commits. HeldTransactions reads the manager's private table to see what is still open.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;
using BridaNia.HubEdition.RuntimePlatform.Db;
using BridaNia.HubEdition.RuntimePlatform.Log;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>
	/// DBHelper and DBTransactionManager against the platform database of App.config's instance
	/// (MariaDB in Oracle mode through the OracleClient stand-in), outside a request unless a
	/// test makes one.
	/// </summary>
	[TestFixture]
	public class DbHelperTests
	{
		/// <summary>Every parameter row these tests write starts with this; TearDown deletes them.</summary>
		private const string Prefix = "DbHelperTests.";

		/// <summary>A list of parameter names, filled the way generated code fills its lists.</summary>
		[Serializable]
		public class ParameterNameList : RecordList
		{
			/// <summary>
			/// The string read from the reader's current row, used when the list streams rows
			/// instead of holding them in _data.
			/// </summary>
			private string current;

			public ParameterNameList(IDbTransaction trans) : base(trans) {}
			protected ParameterNameList(SerializationInfo info, StreamingContext context) : base(info, context) {}

			public override object Current {
				// With buffered rows, the value comes from _data at the current row number;
				// otherwise it is the last string Read took.
				get { return _data == null ? current : (string) _data[_currentRowNumber]; }
			}
			public override RecordList Duplicate() { return (RecordList) MemberwiseClone(); }
			/// <summary>
			/// Takes column 0 of the reader's current row as a string.
			/// </summary>
			public override void Read() { current = _reader.GetString(0); }
			public override bool Advance() {
				// Reads the new row only when streaming and only if there is one, so Current
				// follows each Advance; buffered lists need no read.
				bool more = base.Advance();
				if (more && _data == null) Read();
				return more;
			}
			/// <summary>
			/// The list holds plain strings, so there is nothing nested to reset or save.
			/// </summary>
			public override void RecursiveReset() {}
			public override void InternalRecursiveSave() {}
		}

		private static DBTransactionManager Manager {
			// Looked up on every use, so it follows HttpContext.Current: one manager per request,
			// and the thread's own outside one.
			get { return DBTransactionManager.Current; }
		}

		/// <summary>
		/// The transactions a manager still holds open (its private table, read by reflection:
		/// nothing public tells).
		/// </summary>
		private static int HeldTransactions(DBTransactionManager manager)
		{
			FieldInfo field = typeof(DBTransactionManager).GetField("transactions", BindingFlags.NonPublic | BindingFlags.Instance);
			// The count covers every transaction the manager still owns, including its main one.
			return ((Hashtable) field.GetValue(manager)).Count;
		}

		private static int Insert(IDbTransaction trans, string name, string value)
		{
			// The markers are written with '@'; DBHelper rewrites them to ':' before running, as
			// ExecuteReaderRewritesMarkersAndClosesWithItsTransaction shows. The result is the
			// affected row count, 1 for one insert.
			IDbCommand cmd = DBHelper.CreateCommand(trans, "INSERT INTO ossys_Parameter (Name, Val) VALUES (@name, @val)");
			DBHelper.AddParameter(cmd, "@name", DbType.String, name);
			DBHelper.AddParameter(cmd, "@val", DbType.String, value);
			return DBHelper.ExecuteNonQuery(cmd);
		}

		/// <summary>What another session sees: committed rows only.</summary>
		private static int Committed(string name)
		{
			return DbSettingsTests.Direct.Count("SELECT count(*) FROM ossys_Parameter WHERE Name = :n", ":n", name);
		}

		private static int GeneralLogRows(string messageLike)
		{
			return DbSettingsTests.Direct.Count("SELECT count(*) FROM oslog_General WHERE Message LIKE :m", ":m", messageLike);
		}

		/// <summary>
		/// A request of the tests' own making. Under it, Mono reads appSettings through
		/// WebConfigurationManager, which throws (NullReferenceException) outside a hosted web
		/// application, and Settings reads an unset global setting again on every Get: so the
		/// query timeout is set in the cache first.
		/// </summary>
		private static HttpContext NewRequest()
		{
			Settings.Set(Settings.Configs.QueryTimeout, "30");
			return new HttpContext(new HttpRequest("", "http://localhost/espace/", ""), new HttpResponse(new StringWriter()));
		}

		[SetUp]
		public void OutsideARequest()
		{
			// Clears any context left behind, so Manager here is the thread's manager.
			HttpContext.Current = null;
		}

		[TearDown]
		public void EndEverything()
		{
			HttpContext.Current = null;
			// Rolls back and closes everything the current manager still holds, so a test that
			// fails midway leaves no uncommitted rows or open connections.
			DBTransactionManager.EndRequest(false);
			// 200 ms is the threshold the slow-query tests lower and raise.
			DBHelper.QueryTreshold = 200;
			// Null clears the cached timeout, so a value a test set does not carry over.
			Settings.Set(Settings.Configs.QueryTimeout, null);
			// Every message these tests log contains "DbHelperTests", and every parameter name
			// starts with Prefix; only committed rows remain to delete here.
			DbSettingsTests.Direct.NonQuery("DELETE FROM ossys_Parameter WHERE Name LIKE :p", ":p", Prefix + "%");
			DbSettingsTests.Direct.NonQuery("DELETE FROM oslog_General WHERE Message LIKE :m", ":m", "%DbHelperTests%");
		}

		// ---- DBHelper

		[Test]
		public void CommandsCarryTheTransactionAndTheQueryTimeout()
		{
			IDbTransaction trans = Manager.GetTransaction();
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT 1 FROM dual");
			Assert.AreSame(trans, cmd.Transaction);
			Assert.AreSame(trans.Connection, cmd.Connection);
			Assert.AreEqual("SELECT 1 FROM dual", cmd.CommandText);
			// BridaNia.HubEdition.QueryTimeout is not in App.config: 30 seconds.
			Assert.AreEqual(30, DBTransactionManager.QueryTimeout);
			Assert.AreEqual(30, cmd.CommandTimeout);
			// Without text, the command gets an empty CommandText.
			Assert.AreEqual("", DBHelper.CreateCommand(trans).CommandText);

			Settings.Set(Settings.Configs.QueryTimeout, "5");
			// The setting is read on each CreateCommand, so the change applies at once.
			Assert.AreEqual(5, DBHelper.CreateCommand(trans).CommandTimeout);
			Settings.Set(Settings.Configs.QueryTimeout, "soon");
			// A value that is not a number falls back to the 30-second default.
			Assert.AreEqual(30, DBHelper.CreateCommand(trans).CommandTimeout);
		}

		/// <summary>The timeout is enforced: a query that runs past it fails, and soon.</summary>
		[Test]
		public void AQueryPastTheTimeoutFails()
		{
			Settings.Set(Settings.Configs.QueryTimeout, "1");
			IDbTransaction trans = Manager.GetTransaction();
			// Sleeps 10 seconds under a 1-second timeout; finishing in under 8 shows the query was
			// cut short, not just failed after running in full.
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT SLEEP(10) FROM dual");
			Stopwatch watch = Stopwatch.StartNew();
			Assert.Catch(delegate { DBHelper.ExecuteScalar(cmd); });
			Assert.Less(watch.Elapsed.TotalSeconds, 8);
		}

		[Test]
		public void AddParameterFollowsOraclesRules()
		{
			IDbCommand cmd = DBHelper.CreateCommand(Manager.GetTransaction());

			// Unicode strings go as ANSI; an empty string goes as one space.
			IDbDataParameter text = DBHelper.AddParameter(cmd, "@text", DbType.String, "abc");
			Assert.AreEqual(DbType.AnsiString, text.DbType);
			Assert.AreEqual("abc", text.Value);
			Assert.AreEqual(" ", DBHelper.AddParameter(cmd, "@empty", DbType.String, "").Value);
			Assert.AreEqual(" ", DBHelper.AddParameter(cmd, "@emptyAnsi", DbType.AnsiString, "").Value);
			Assert.AreEqual(" ", DBHelper.AddParameter(cmd, "@emptyDefault", "").Value);
			Assert.AreEqual(DbType.AnsiString, DBHelper.AddParameter(cmd, "@fixed", DbType.StringFixedLength, "x").DbType);
			// Only strings: a fixed-length empty string and other types keep their value.
			Assert.AreEqual("", DBHelper.AddParameter(cmd, "@emptyFixed", DbType.StringFixedLength, "").Value);
			IDbDataParameter number = DBHelper.AddParameter(cmd, "@number", DbType.Int32, 7);
			Assert.AreEqual(DbType.Int32, number.DbType);
			Assert.AreEqual(7, number.Value);

			// Date types become Oracle's local timestamp.
			foreach (DbType dateType in new DbType[] { DbType.DateTime, DbType.Date, DbType.Time }) {
				// The date itself does not matter; the message names the type when one of them
				// fails.
				OracleParameter date = (OracleParameter) DBHelper.AddParameter(cmd, "@" + dateType, dateType, new DateTime(2020, 2, 29));
				Assert.AreEqual(OracleType.TimestampLocal, date.OracleType, dateType.ToString());
			}

			// null is DBNull; an empty array is DBNull of size 0.
			Assert.AreEqual(DBNull.Value, DBHelper.AddParameter(cmd, "@null", DbType.String, null).Value);
			IDbDataParameter bytes = DBHelper.AddParameter(cmd, "@bytes", DbType.Binary, new byte[0]);
			Assert.AreEqual(DBNull.Value, bytes.Value);
			Assert.AreEqual(0, bytes.Size);
			Assert.AreEqual(new byte[] { 1 }, DBHelper.AddParameter(cmd, "@someBytes", DbType.Binary, new byte[] { 1 }).Value);

			// A second parameter of the same name gives back the first, unchanged.
			int count = cmd.Parameters.Count;
			// The same name with another type and value still returns the first parameter, with
			// neither a second parameter added nor the first one changed.
			Assert.AreSame(text, DBHelper.AddParameter(cmd, "@text", DbType.Int32, 1));
			Assert.AreEqual("abc", text.Value);
			Assert.AreEqual(count, cmd.Parameters.Count);
		}

		/// <summary>The same rules, through the database: an empty string is stored as a space,
		/// a date comes back as it went.</summary>
		[Test]
		public void ParametersReachTheDatabase()
		{
			IDbTransaction trans = Manager.GetTransaction();
			Assert.AreEqual(1, Insert(trans, Prefix + "Empty", ""));
			IDbCommand read = DBHelper.CreateCommand(trans, "SELECT Val FROM ossys_Parameter WHERE Name = @name");
			DBHelper.AddParameter(read, "@name", DbType.String, Prefix + "Empty");
			// The empty string was stored as one space and comes back that way.
			Assert.AreEqual(" ", DBHelper.ExecuteScalar(read));

			DateTime instant = new DateTime(2021, 3, 4, 5, 6, 7);
			IDbCommand date = DBHelper.CreateCommand(trans, "SELECT @d FROM dual");
			DBHelper.AddParameter(date, "@d", DbType.DateTime, instant);
			// The value has whole seconds only, so it must come back equal, with nothing shifted
			// on the way.
			Assert.AreEqual(instant, Convert.ToDateTime(DBHelper.ExecuteScalar(date)));
		}

		[Test]
		public void ExecuteReaderRewritesMarkersAndClosesWithItsTransaction()
		{
			IDbTransaction trans = Manager.GetTransaction();
			// The text writes @NAME2 in upper case while the parameter is @name2; the rewritten
			// text below shows ":name2", so markers are matched ignoring case and written with the
			// parameter's name.
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT Name, Val FROM ossys_Parameter WHERE upper(Name) = @name OR upper(Name) = @NAME2");
			DBHelper.AddParameter(cmd, "@name", DbType.String, "LOGSERVER.DB.CYCLESIZE");
			DBHelper.AddParameter(cmd, "@name2", DbType.String, "SERVERKIND");
			IDataReader reader = DBHelper.ExecuteReader(cmd);

			// Oracle's markers, in the text and the names.
			Assert.AreEqual("SELECT Name, Val FROM ossys_Parameter WHERE upper(Name) = :name OR upper(Name) = :name2", cmd.CommandText);
			Assert.AreEqual(":name", ((IDataParameter) cmd.Parameters[0]).ParameterName);
			Hashtable rows = new Hashtable();
			Assert.IsTrue(reader.Read());
			rows[reader.GetString(0)] = reader.GetString(1);
			Assert.IsTrue(reader.Read());
			rows[reader.GetString(0)] = reader.GetString(1);
			// The values are the instance's own parameter rows; the rows may come back in either
			// order, hence the Hashtable.
			Assert.AreEqual("9", rows["LogServer.Db.CycleSize"]);
			Assert.AreEqual("IIS", rows["ServerKind"]);

			// Released with the reader still open: the reader is closed first.
			Assert.IsFalse(reader.IsClosed);
			// Releasing closes the open reader before its connection.
			Manager.ReleaseTransaction(trans);
			Assert.IsTrue(reader.IsClosed);
		}

		[Test]
		public void ExecuteScalarAndNonQuery()
		{
			// A private transaction: its rows stay invisible to Committed until CommitTransaction.
			IDbTransaction trans = Manager.GetPrivateTransaction();
			Assert.AreEqual(1, Insert(trans, Prefix + "A", "1"));
			Assert.AreEqual(1, Insert(trans, Prefix + "B", "1"));

			IDbCommand update = DBHelper.CreateCommand(trans, "UPDATE ossys_Parameter SET Val = @val WHERE Name LIKE @prefix");
			DBHelper.AddParameter(update, "@val", DbType.String, "2");
			DBHelper.AddParameter(update, "@prefix", DbType.String, Prefix + "%");
			// Both rows match the prefix, so 2 are updated.
			Assert.AreEqual(2, DBHelper.ExecuteNonQuery(update));

			IDbCommand sum = DBHelper.CreateCommand(trans, "SELECT sum(Val) FROM ossys_Parameter WHERE Name LIKE @prefix");
			DBHelper.AddParameter(sum, "@prefix", DbType.String, Prefix + "%");
			// Two rows of "2" sum to 4.
			Assert.AreEqual(4, Convert.ToInt32(DBHelper.ExecuteScalar(sum)));

			IDbCommand none = DBHelper.CreateCommand(trans, "SELECT Val FROM ossys_Parameter WHERE Name = @name");
			DBHelper.AddParameter(none, "@name", DbType.String, Prefix + "None");
			// No row gives null, not DBNull.
			Assert.IsNull(DBHelper.ExecuteScalar(none));

			Assert.AreEqual(0, Committed(Prefix + "A"));
			Manager.CommitTransaction(trans);
			Assert.AreEqual(1, Committed(Prefix + "A"));
		}

		[Test]
		public void CreateAndFillDataSet()
		{
			IDbTransaction trans = Manager.GetTransaction();
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT Id, Name FROM ossys_Espace WHERE Id >= :first ORDER BY Id");
			// A marker already written with ':' works as given.
			DBHelper.AddParameter(cmd, ":first", DbType.Int32, 1);
			DataSet data = DBHelper.CreateAndFillDataSet(cmd);
			Assert.AreEqual(1, data.Tables.Count);
			DataTable table = data.Tables[0];
			Assert.AreEqual(2, table.Rows.Count);
			Assert.AreEqual("ServiceCenter", table.Rows[0]["Name"]);
			Assert.AreEqual("Example", table.Rows[1]["Name"]);
			Assert.AreEqual(2, Convert.ToInt32(table.Rows[1]["Id"]));
		}

		/// <summary>
		/// A query slower than QueryTreshold leaves a general log row, written at once
		/// (BridaNia.HubEdition.Log.Asynchronous is False) and committed on its own, while the
		/// query's transaction is still open.
		/// </summary>
		[Test]
		public void ASlowQueryIsLogged()
		{
			// A unique description lets the test find exactly its own log row.
			string description = "DbHelperTests slow " + Guid.NewGuid().ToString("N");
			IDbTransaction trans = Manager.GetTransaction();
			DateTime before = DateTime.Now;
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT SLEEP(0.3) FROM dual");
			// The 0.3-second sleep exceeds the 200 ms threshold. With true the message carries no
			// "OS: " prefix, as SlowQueryDescriptions shows.
			DBHelper.ExecuteScalar(cmd, description, true);

			using (OracleConnection connection = new OracleConnection(DbSettingsTests.Direct.ConnectionString)) {
				connection.Open();
				IDbCommand read = connection.CreateCommand();
				read.CommandText = "SELECT Instant, Session_Id, Espace_Id, Tenant_Id, User_Id, Message, Message_Type, Module_Name, Error_Id, Cycle FROM oslog_General WHERE Message LIKE :m";
				IDbDataParameter m = read.CreateParameter();
				m.ParameterName = ":m";
				m.Value = description + "%";
				read.Parameters.Add(m);
				using (IDataReader row = read.ExecuteReader()) {
					Assert.IsTrue(row.Read(), "no log row");
					DateTime instant = row.GetDateTime(0);
					// Logged within two seconds of the start of the query.
					Assert.That(instant, Is.EqualTo(before).Within(TimeSpan.FromSeconds(2)));
					// Espace, tenant and user are all 0 outside a request.
					Assert.AreEqual(0, Convert.ToInt32(row[2]));
					Assert.AreEqual(0, Convert.ToInt32(row[3]));
					Assert.AreEqual(0, Convert.ToInt32(row[4]));
					StringAssert.IsMatch("^" + description + " took [0-9]+ ms$", row.GetString(5));
					// The message reads "DbHelperTests slow <guid> took N ms": split on spaces,
					// index 3 is "took" and index 4 is N.
					int ms = Int32.Parse(row.GetString(5).Split(' ')[4]);
					// 290, not 300, allows for timer rounding.
					Assert.GreaterOrEqual(ms, 290);
					Assert.AreEqual("WARNING", row.GetString(6));
					Assert.AreEqual("SLOWSQL", row.GetString(7));
					// 9 is the cycle size in the LogServer.Db.CycleSize parameter, which
					// ExecuteReaderRewritesMarkersAndClosesWithItsTransaction reads back as "9".
					Assert.AreEqual(Logger.CalculateIndex(instant, 9), Convert.ToInt32(row[9]));
					Assert.IsFalse(row.Read());
				}
			}
			// The log's own transaction is committed and given back; the query's stays.
			Assert.AreEqual(1, HeldTransactions(Manager));
		}

		[Test]
		public void SlowQueryDescriptions()
		{
			IDbTransaction trans = Manager.GetTransaction();
			// A platform query (not the application's) is marked "OS: ".
			string description = "DbHelperTests os " + Guid.NewGuid().ToString("N");
			DBHelper.ExecuteNonQuery(DBHelper.CreateCommand(trans, "DO SLEEP(0.25)"), description, false);
			// With false the message starts with "OS: ", and LIKE's % stands for the measured
			// milliseconds.
			Assert.AreEqual(1, GeneralLogRows("OS: " + description + " took % ms"));

			// Without a description, the caller is named.
			DBHelper.ExecuteScalar(DBHelper.CreateCommand(trans, "SELECT SLEEP(0.25) FROM dual"));
			// The caller is named by its full type name and method name.
			Assert.AreEqual(1, GeneralLogRows("OS: " + typeof(DbHelperTests).FullName + ".SlowQueryDescriptions took % ms"));

			// Under the threshold: nothing; over a lowered one (strictly greater logs): logged.
			description = "DbHelperTests fast " + Guid.NewGuid().ToString("N");
			// 60000 ms is far above the query's time, so nothing is logged.
			DBHelper.QueryTreshold = 60000;
			DBHelper.ExecuteScalar(DBHelper.CreateCommand(trans, "SELECT 1 FROM dual"), description, true);
			Assert.AreEqual(0, GeneralLogRows(description + "%"));
			// With -1 even a 0 ms query is strictly greater, so it is logged.
			DBHelper.QueryTreshold = -1;
			DBHelper.ExecuteScalar(DBHelper.CreateCommand(trans, "SELECT 1 FROM dual"), description, true);
			Assert.AreEqual(1, GeneralLogRows(description + " took % ms"));

			// The ...WithoutSlowSqlLog and skip-log versions never log.
			description = "DbHelperTests skipped " + Guid.NewGuid().ToString("N");
			DBHelper.ExecuteNonQueryWithoutSlowSqlLog(DBHelper.CreateCommand(trans, "DO SLEEP(0.01)"));
			// The reader is closed at once, so it does not stay open on the transaction.
			DBHelper.ExecuteReader(DBHelper.CreateCommand(trans, "SELECT 1 FROM dual"), description, true, true, true).Close();
			Assert.AreEqual(0, GeneralLogRows(description + "%"));
			// Still only the one row from earlier: the skipped calls added none.
			Assert.AreEqual(1, GeneralLogRows("OS: " + typeof(DbHelperTests).FullName + ".SlowQueryDescriptions took % ms"));
		}

		/// <summary>
		/// Nothing calls Logger.SetUp: the first log sets the logger up from the parameter
		/// BridaNia.HubEdition.Log.Asynchronous (False here: straight to the log database).
		/// </summary>
		[Test]
		public void TheLoggerSetsItselfUpOnFirstUse()
		{
			FieldInfo instance = typeof(Logger).GetField("loggerInstance", BindingFlags.NonPublic | BindingFlags.Static);
			// Clears the logger singleton, so the next write must set it up again.
			instance.SetValue(null, null);
			string message = "DbHelperTests first use " + Guid.NewGuid().ToString("N");
			new GeneralLog().Write(DateTime.Now, "s1", 2, 2, 1, message, "INFO", "TESTS", "");
			Assert.IsInstanceOf<LoggerSynchronous>(instance.GetValue(null));
			Assert.AreEqual(1, GeneralLogRows(message));
			// The logger committed and returned its own transaction, leaving the manager holding
			// nothing.
			Assert.AreEqual(0, HeldTransactions(Manager));
		}

		// ---- RecordList

		[Test]
		public void ARecordListFilledFromAQueryReleasesItsTransaction()
		{
			IDbTransaction write = Manager.GetPrivateTransaction();
			// Inserted out of order, so ORDER BY is what makes the iteration spell "ABC".
			foreach (string name in new string[] { "C", "A", "B" })
				Insert(write, Prefix + name, name);
			Manager.CommitTransaction(write);

			IDbTransaction trans = Manager.GetTransaction();
			IDbConnection connection = trans.Connection;
			ParameterNameList list = new ParameterNameList(trans);
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT Name FROM ossys_Parameter WHERE Name LIKE @prefix ORDER BY Name");
			DBHelper.AddParameter(cmd, "@prefix", DbType.String, Prefix + "%");
			// Runs the query and ties its open reader to the list, which then streams rows as it
			// is iterated.
			DBHelper.ExecuteSimpleQuery(list, cmd, "DbHelperTests list");
			Assert.AreEqual(":prefix", ((IDataParameter) cmd.Parameters[0]).ParameterName);
			Assert.IsFalse(list.Empty);
			Assert.AreEqual(-1, list.ReturnedRowCount);

			string names = "";
			list.StartIteration();
			while (list.MoveNext()) {
				names += ((string) list.Current).Substring(Prefix.Length);
				// The connection stays open for as long as rows remain to be read.
				Assert.AreEqual(ConnectionState.Open, connection.State);
			}
			Assert.AreEqual("ABC", names);
			Assert.IsTrue(list.Eof);
			// Reading past the end closed the reader and released the transaction.
			Assert.AreEqual(ConnectionState.Closed, connection.State);
			Assert.AreEqual(0, HeldTransactions(Manager));
			list.EndIteration();
			// Releasing a transaction the list already released changes nothing.
			Manager.ReleaseTransaction(trans);
			Assert.AreEqual(0, HeldTransactions(Manager));
		}

		[Test]
		public void AnEmptyRecordListReleasesItsTransactionAtOnce()
		{
			IDbTransaction trans = Manager.GetTransaction();
			IDbConnection connection = trans.Connection;
			ParameterNameList list = new ParameterNameList(trans);
			IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT Name FROM ossys_Parameter WHERE Name = @name");
			DBHelper.AddParameter(cmd, "@name", DbType.String, Prefix + "None");
			// With no rows, the reader is closed and the transaction released during this call.
			DBHelper.ExecuteSimpleQuery(list, cmd, "DbHelperTests empty list");
			Assert.IsTrue(list.Empty);
			Assert.IsTrue(list.Eof);
			Assert.AreEqual(ConnectionState.Closed, connection.State);
			list.StartIteration();
			Assert.IsFalse(list.MoveNext());
			list.EndIteration();
			Assert.AreEqual(0, HeldTransactions(Manager));
		}

		// ---- DBTransactionManager

		[Test]
		public void EachGetTransactionIsANewTransaction()
		{
			IDbTransaction first = Manager.GetTransaction();
			IDbTransaction second = Manager.GetTransaction();
			Assert.AreNotSame(first, second);
			// Each transaction has its own open connection, and the manager holds both.
			Assert.AreNotSame(first.Connection, second.Connection);
			Assert.AreEqual(ConnectionState.Open, first.Connection.State);
			Assert.AreEqual(ConnectionState.Open, second.Connection.State);
			Assert.AreEqual(2, HeldTransactions(Manager));

			// Releasing commits and closes the connection.
			IDbConnection connection = first.Connection;
			Insert(first, Prefix + "Released", "x");
			// Not yet visible to the other session.
			Assert.AreEqual(0, Committed(Prefix + "Released"));
			Manager.ReleaseTransaction(first);
			Assert.AreEqual(1, Committed(Prefix + "Released"));
			Assert.AreEqual(ConnectionState.Closed, connection.State);
			Assert.AreEqual(1, HeldTransactions(Manager));
			Manager.ReleaseTransaction(second);
			Assert.AreEqual(0, HeldTransactions(Manager));
		}

		[Test]
		public void ReleaseToleratesNullTheMainTransactionAndASecondRelease()
		{
			IDbTransaction main = Manager.GetMainTransaction();
			IDbTransaction trans = Manager.GetTransaction();
			// Releasing null, the main transaction, and then a transaction already released are
			// all ignored; the main one stays held and open.
			Manager.ReleaseTransaction(null);
			Manager.ReleaseTransaction(main);
			Assert.AreSame(main, Manager.GetMainTransaction());
			Assert.AreEqual(ConnectionState.Open, main.Connection.State);

			Manager.ReleaseTransaction(trans);
			Manager.ReleaseTransaction(trans);
			Manager.CommitTransaction(trans);
			Manager.RollbackTransaction(trans);
			Manager.CommitTransaction(null);
			Manager.RollbackTransaction(null);
			// Another manager's transaction is not this one's to end.
			HttpContext request = NewRequest();
			HttpContext.Current = request;
			// Taken by the request's manager, not the thread's.
			IDbTransaction other = Manager.GetTransaction();
			HttpContext.Current = null;
			// The thread's manager does not own it, so this leaves it open; the one it holds is
			// its main transaction.
			Manager.ReleaseTransaction(other);
			Assert.IsNotNull(other.Connection);
			Assert.AreEqual(1, HeldTransactions(Manager));
			HttpContext.Current = request;
			DBTransactionManager.EndRequest(false);
			// Ending the request that owns it closes it, after which its Connection is null.
			Assert.IsNull(other.Connection);
		}

		[Test]
		public void TheMainTransactionIsCommittedAtTheEndOfTheRequest()
		{
			HttpContext request = NewRequest();
			HttpContext.Current = request;
			// Asked for twice within a request, it is the same transaction.
			IDbTransaction main = Manager.GetMainTransaction();
			Assert.AreSame(main, Manager.GetMainTransaction());
			IDbConnection mainConnection = main.Connection;
			Insert(main, Prefix + "Main", "x");
			// A transaction taken and never given back.
			IDbTransaction forgotten = Manager.GetTransaction();
			IDbConnection forgottenConnection = forgotten.Connection;
			Insert(forgotten, Prefix + "Forgotten", "x");
			Assert.AreEqual(0, Committed(Prefix + "Main"));

			// With true, both the main transaction and the forgotten one are committed and closed.
			DBTransactionManager.EndRequest(true);
			Assert.AreEqual(1, Committed(Prefix + "Main"));
			Assert.AreEqual(1, Committed(Prefix + "Forgotten"));
			Assert.AreEqual(ConnectionState.Closed, mainConnection.State);
			Assert.AreEqual(ConnectionState.Closed, forgottenConnection.State);
			Assert.AreEqual(0, HeldTransactions(Manager));

			// The next main transaction is a new one.
			IDbTransaction next = Manager.GetMainTransaction();
			// Ending the request dropped the old main transaction, so this call opens another.
			Assert.AreNotSame(main, next);
			Assert.AreEqual(ConnectionState.Open, next.Connection.State);
			// Ends the new main transaction, so nothing stays open after the test.
			DBTransactionManager.EndRequest(true);
		}

		[Test]
		public void EndRequestRollsBackWhenAsked()
		{
			HttpContext.Current = NewRequest();
			IDbTransaction main = Manager.GetMainTransaction();
			IDbConnection connection = main.Connection;
			Insert(main, Prefix + "RolledBack", "x");
			// A transaction other than the main one is rolled back too.
			Insert(Manager.GetTransaction(), Prefix + "AlsoRolledBack", "x");
			DBTransactionManager.EndRequest(false);
			Assert.AreEqual(0, Committed(Prefix + "RolledBack"));
			Assert.AreEqual(0, Committed(Prefix + "AlsoRolledBack"));
			Assert.AreEqual(ConnectionState.Closed, connection.State);
			Assert.AreEqual(0, HeldTransactions(Manager));
			// A second end, and the end of a request that never used the database, do nothing.
			DBTransactionManager.EndRequest(true);
			HttpContext.Current = NewRequest();
			// A new request that never used the database.
			DBTransactionManager.EndRequest(true);
		}

		/// <summary>One manager per request, one per thread outside a request.</summary>
		[Test]
		public void ManagersPerRequestAndPerThread()
		{
			DBTransactionManager threads = Manager;
			Assert.AreSame(threads, Manager);
			DBTransactionManager other = null;
			// Another thread gets a manager of its own.
			Thread thread = new Thread(delegate() { other = DBTransactionManager.Current; });
			thread.Start();
			thread.Join();
			Assert.IsNotNull(other);
			Assert.AreNotSame(threads, other);

			HttpContext first = NewRequest();
			HttpContext second = NewRequest();
			HttpContext.Current = first;
			DBTransactionManager firstManager = Manager;
			Assert.AreSame(firstManager, Manager);
			Assert.AreNotSame(threads, firstManager);
			IDbTransaction firstMain = Manager.GetMainTransaction();
			HttpContext.Current = second;
			Assert.AreNotSame(firstManager, Manager);
			IDbTransaction secondMain = Manager.GetMainTransaction();
			Assert.AreNotSame(firstMain, secondMain);

			// Ending the second request leaves the first one's transaction alone.
			DBTransactionManager.EndRequest(false);
			Assert.IsNull(secondMain.Connection);
			Assert.AreEqual(ConnectionState.Open, firstMain.Connection.State);
			HttpContext.Current = first;
			DBTransactionManager.EndRequest(false);
			Assert.IsNull(firstMain.Connection);
		}

		[Test]
		public void PrivateTransactionsCommitOrRollBack()
		{
			IDbTransaction committed = Manager.GetPrivateTransaction();
			IDbTransaction rolledBack = Manager.GetPrivateTransaction();
			Assert.AreNotSame(committed, rolledBack);
			// Outside a request this is the thread manager's main transaction, which stays held
			// after both private ones end.
			Assert.AreNotSame(committed, Manager.GetMainTransaction());
			IDbConnection committedConnection = committed.Connection;
			IDbConnection rolledBackConnection = rolledBack.Connection;
			Insert(committed, Prefix + "Committed", "x");
			Insert(rolledBack, Prefix + "RolledBack", "x");

			Manager.CommitTransaction(committed);
			Manager.RollbackTransaction(rolledBack);
			Assert.AreEqual(1, Committed(Prefix + "Committed"));
			Assert.AreEqual(0, Committed(Prefix + "RolledBack"));
			Assert.AreEqual(ConnectionState.Closed, committedConnection.State);
			Assert.AreEqual(ConnectionState.Closed, rolledBackConnection.State);
			// Only the main transaction is left.
			Assert.AreEqual(1, HeldTransactions(Manager));
		}

		/// <summary>CreateTransaction opens a connection of its own to the database named.</summary>
		[Test]
		public void CreateTransactionForTheLogDatabase()
		{
			string logConnection = Settings.Get(Settings.Configs.SQLDBLogConnectionString);
			// A transaction on its own connection, made from the log database's connection string.
			IDbTransaction log = Manager.CreateTransaction(logConnection);
			IDbTransaction platform = Manager.GetTransaction();
			Assert.AreNotSame(platform.Connection, log.Connection);
			Assert.IsInstanceOf<OracleConnection>(log.Connection);
			Assert.AreEqual(ConnectionState.Open, log.Connection.State);
			// Spaces are removed so "database=<name>;" matches however the setting is spaced.
			StringAssert.Contains("database=" + log.Connection.Database + ";", logConnection.Replace(" ", ""));

			IDbConnection connection = log.Connection;
			string message = "DbHelperTests log transaction " + Guid.NewGuid().ToString("N");
			// The row is written inside the uncommitted log transaction, with cycle size 9, so the
			// other session does not see it yet.
			DBRuntimePlatform.CreateGeneralLog(log, new GeneralLog(DateTime.Now, "s", 0, 0, 0, message, "INFO", "TESTS", ""), 9);
			Assert.AreEqual(0, GeneralLogRows(message));
			Manager.CommitTransaction(log);
			Assert.AreEqual(1, GeneralLogRows(message));
			Assert.AreEqual(ConnectionState.Closed, connection.State);
			Manager.ReleaseTransaction(platform);
			Assert.AreEqual(0, HeldTransactions(Manager));
		}

		[Test]
		public void ReadersAreClosedWhenTheirTransactionEnds()
		{
			IDbTransaction trans = Manager.GetTransaction();
			IDataReader released = DBHelper.ExecuteReader(DBHelper.CreateCommand(trans, "SELECT Name FROM ossys_Parameter"));
			Manager.ReleaseTransaction(trans);
			Assert.IsTrue(released.IsClosed);

			IDbTransaction rolledBack = Manager.GetPrivateTransaction();
			IDataReader first = DBHelper.ExecuteReader(DBHelper.CreateCommand(rolledBack, "SELECT Name FROM ossys_Parameter"));
			Manager.RollbackTransaction(rolledBack);
			Assert.IsTrue(first.IsClosed);

			// A reader associated by hand, and one on the main transaction, close at the end of
			// the request; one associated with no transaction is left alone.
			IDbTransaction main = Manager.GetMainTransaction();
			IDataReader onMain = DBHelper.ExecuteReader(DBHelper.CreateCommand(main, "SELECT Name FROM ossys_Parameter"));
			IDbTransaction other = Manager.GetTransaction();
			IDbCommand cmd = DBHelper.CreateCommand(other, "SELECT Name FROM ossys_Parameter");
			// Run directly, not through DBHelper, so the manager knows this reader only after
			// AssociateReader.
			IDataReader byHand = cmd.ExecuteReader();
			Manager.AssociateReader(other, byHand);
			Manager.AssociateReader(null, byHand);
			Assert.IsFalse(onMain.IsClosed);
			Assert.IsFalse(byHand.IsClosed);
			// Outside a request this ends the thread manager's main transaction and the other one,
			// closing the readers tied to them.
			DBTransactionManager.EndRequest(true);
			Assert.IsTrue(onMain.IsClosed);
			Assert.IsTrue(byHand.IsClosed);
			Assert.AreEqual(0, HeldTransactions(Manager));
		}
	}
}
