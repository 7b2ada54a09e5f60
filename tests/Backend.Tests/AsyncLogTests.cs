using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Messaging;
using System.Reflection;
using BridaNia.HubEdition.RuntimePlatform.Log;
using BridaNia.HubEdition.SMS;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>
	/// Logging through the message queue (the Messaging stand-in, a folder per queue) and the log
	/// server's drain into the oslog_* tables. Each test starts as a fresh process would, with the
	/// logger not yet set up and BridaNia.HubEdition.Log.Asynchronous True; the settings, the
	/// logger's state and the slow-query threshold are put back after. A slow query logs to the
	/// queue, so the threshold is out of reach meanwhile.
	/// </summary>
	[TestFixture]
	public class AsyncLogTests : Backend.Tests.TempFolder
	{
		private static readonly string[] Keys = { Settings.Configs.Log_Asynchronous, Settings.Configs.Log_QueuePath, Settings.Configs.LogServer_MQ_Path };
		private static readonly string[] LoggerFields = { "loggerInstance", "forLogServer", "applicationName" };
		private string[] savedSettings;
		private object[] savedLogger;
		private int savedTreshold;
		private string queue;
		private string mark;

		[SetUp]
		public void GoAsynchronous()
		{
			savedLogger = Array.ConvertAll(LoggerFields, f => LoggerField(f).GetValue(null));
			savedTreshold = DBHelper.QueryTreshold;
			DBHelper.QueryTreshold = int.MaxValue;
			savedSettings = Array.ConvertAll(Keys, k => Settings.Get(k));
			LoggerField("loggerInstance").SetValue(null, null);
			LoggerField("forLogServer").SetValue(null, false);
			queue = PathOf("log");
			mark = Guid.NewGuid().ToString("N").Substring(0, 20);
			AsApplication(queue);
			Settings.Set(Settings.Configs.LogServer_MQ_Path, queue);
		}

		[TearDown]
		public void Restore()
		{
			for (int i = 0; i < Keys.Length; i++) Settings.Set(Keys[i], savedSettings[i]);
			for (int i = 0; i < LoggerFields.Length; i++) LoggerField(LoggerFields[i]).SetValue(null, savedLogger[i]);
			DBHelper.QueryTreshold = savedTreshold;
		}

		private static FieldInfo LoggerField(string name)
		{
			return typeof(Logger).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
		}

		private static void AsApplication(string queuePath)
		{
			Settings.Set(Settings.Configs.Log_Asynchronous, "True");
			Settings.Set(Settings.Configs.Log_QueuePath, queuePath);
		}

		/// <summary>One of each log the application writes, the SMS an Emergency to two numbers.</summary>
		private static string WriteLogs(string mark)
		{
			string errorId = ErrorLog.StaticWrite(DateTime.Now, "s1", 2, 2, 1, mark, "stack", "Tests");
			new GeneralLog().Write(DateTime.Now, "s1", 2, 2, 1, mark, "INFO", "Tests", errorId);
			ScreenLog.StaticWrite(DateTime.Now, 15, mark, "s1", 2, 2, 1, "", "WEB", "Tests", 10, 20, 1);
			MobileTerminatedMessage sms = new MobileTerminatedMessage();
			sms.MSISDN = "351911 351912";
			sms.Message = mark;
			sms.Priority = MobileMessagePriority.Emergency;
			SmsLog.Write(sms, "", 1);
			return errorId;
		}

		/// <summary>
		/// Takes every message off the queue as the log server does, writing each to the log
		/// tables when write is set; gives "label priority" of each, in the order taken.
		/// </summary>
		private string Drain(bool write)
		{
			List<string> taken = new List<string>();
			for (int n = 0; n < 20 && Directory.GetFiles(queue, "*.msg").Length > 0; n++) {
				Message message = Logger.PeekLog();
				if (write) {
					IDbTransaction trans = DBTransactionManager.Current.CreateTransaction(Settings.Get(Settings.Configs.SQLDBLogConnectionString));
					Logger.WriteServerLog(trans, message, Settings.GetInt(Settings.Configs.LogServer_Db_CycleSize));
					DBTransactionManager.Current.CommitTransaction(trans);
				}
				Logger.RemoveLog(message.Id);
				taken.Add(message.Label + " " + message.Priority);
			}
			return String.Join(", ", taken.ToArray());
		}

		private static int Rows(string table, string column, string value)
		{
			IDbTransaction trans = DBTransactionManager.Current.GetTransaction();
			try {
				IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT COUNT(*) FROM " + table + " WHERE " + column + " = @Value");
				DBHelper.AddParameter(cmd, "@Value", DbType.String, value);
				return Convert.ToInt32(DBHelper.ExecuteScalar(cmd));
			} finally {
				DBTransactionManager.Current.ReleaseTransaction(trans);
			}
		}

		/// <summary>
		/// Set-up sends the Dummy probe; each log is one message with its priority. The queue
		/// gives the highest priority first.
		/// </summary>
		[Test]
		public void ApplicationLogsGoOnTheQueue()
		{
			WriteLogs(mark);
			Assert.AreEqual(5, Directory.GetFiles(queue, "*.msg").Length);
			Assert.AreEqual("Error Highest, Sms High, Dummy Normal, Screen Low, General Lowest", Drain(false));
		}

		/// <summary>
		/// The application writes in a domain of its own, unloaded before the log server starts, so
		/// only the queue's files carry the logs over; the server's own probe is skipped too.
		/// </summary>
		[Test]
		public void LogServerDrainsTheQueueIntoTheLogTables()
		{
			AppDomain application = AppDomain.CreateDomain("application", null, AppDomain.CurrentDomain.SetupInformation);
			application.SetData("queue", queue);
			application.SetData("mark", mark);
			application.DoCallBack(WriteInApplication);
			string errorId = (string) application.GetData("errorId");
			AppDomain.Unload(application);

			Logger.SetUp(true, "LogServer");
			Assert.AreEqual("Error Highest, Sms High, Dummy Normal, Dummy Normal, Screen Low, General Lowest", Drain(true));
			Assert.AreEqual(1, Rows("oslog_Error", "Id", errorId));
			Assert.AreEqual(1, Rows("oslog_General", "Error_Id", errorId));
			Assert.AreEqual(1, Rows("oslog_Screen", "Screen", mark));
			Assert.AreEqual(2, Rows("oslog_Sms", "Message", mark));
		}

		private static void WriteInApplication()
		{
			AsApplication((string) AppDomain.CurrentDomain.GetData("queue"));
			AppDomain.CurrentDomain.SetData("errorId", WriteLogs((string) AppDomain.CurrentDomain.GetData("mark")));
		}

		[Test]
		public void MissingQueueIsCreatedAtSetUp()
		{
			Assert.IsFalse(Directory.Exists(queue));
			Assert.AreEqual("Dummy", Logger.PeekLog().Label);
			Assert.IsTrue(Directory.Exists(queue));
		}

		/// <summary>Within a priority the oldest comes first; peeking leaves it there.</summary>
		[Test]
		public void PeekLogGivesPriorityThenAge()
		{
			new GeneralLog().Write(DateTime.Now, "s1", 2, 2, 1, "first", "INFO", "Tests", "");
			ErrorLog.StaticWrite(DateTime.Now, "s1", 2, 2, 1, "error", "", "Tests");
			new GeneralLog().Write(DateTime.Now, "s1", 2, 2, 1, "second", "INFO", "Tests", "");
			Message head = Logger.PeekLog();
			Assert.AreEqual("error", ((ErrorLog) head.Body).Message);
			Assert.AreEqual(head.Id, Logger.PeekLog().Id);
			Logger.RemoveLog(head.Id);
			Logger.RemoveLog(Logger.PeekLog().Id);
			Assert.AreEqual("first", ((GeneralLog) Logger.PeekLog().Body).Message);
			Logger.RemoveLog(Logger.PeekLog().Id);
			Assert.AreEqual("second", ((GeneralLog) Logger.PeekLog().Body).Message);
		}

		[Test]
		public void SmsPriorityFollowsTheMessage()
		{
			foreach (int priority in new int[] { MobileMessagePriority.No_Route, MobileMessagePriority.Normal, MobileMessagePriority.Retransmit }) {
				MobileTerminatedMessage sms = new MobileTerminatedMessage();
				sms.MSISDN = "351911";
				sms.Priority = priority;
				SmsLog.Write(sms, "", 1);
			}
			Assert.AreEqual("Sms High, Dummy Normal, Sms Normal, Sms Lowest", Drain(false));
		}

		/// <summary>With the parameter False the entry goes straight to its table; no queue.</summary>
		[Test]
		public void SynchronousLogSkipsTheQueue()
		{
			Settings.Set(Settings.Configs.Log_Asynchronous, "False");
			string errorId = ErrorLog.StaticWrite(DateTime.Now, "s1", 2, 2, 1, mark, "", "Tests");
			Assert.AreEqual(1, Rows("oslog_Error", "Id", errorId));
			Assert.IsFalse(Directory.Exists(queue));
		}

		/// <summary>A failed set-up on first use is swallowed: entries are dropped.</summary>
		[Test]
		public void WithoutQueuePathEntriesAreDropped()
		{
			Settings.Set(Settings.Configs.Log_QueuePath, null);
			Assert.IsNotEmpty(ErrorLog.StaticWrite(DateTime.Now, "s1", 2, 2, 1, mark, "", "Tests"));
			Assert.IsNull(Logger.PeekLog());
			Assert.IsFalse(Directory.Exists(queue));
		}

		[Test]
		public void LogServerNeedsItsQueuePath()
		{
			Settings.Set(Settings.Configs.LogServer_MQ_Path, null);
			Exception e = Assert.Throws<Exception>(() => Logger.SetUp(true, "LogServer"));
			Assert.AreEqual("Missing LogServer.MQ.Path configuration parameter.", e.Message);
		}

		/// <summary>Removing an id that is not on the queue is logged to the server log only.</summary>
		[Test]
		public void RemoveLogOfUnknownIdLeavesTheQueue()
		{
			string dummy = Logger.PeekLog().Id;
			Logger.RemoveLog("no-such-message");
			Assert.AreEqual(dummy, Logger.PeekLog().Id);
		}
	}
}
