/*
 * Writes each log straight to the log database in the caller's thread. It reuses
 * Logger.WriteServerLog, so records are stored the same way the log server stores a queued
 * message. The message is still built through CreateMessage, so that WriteServerLog can read its
 * label and body. Peeking and removing have no queue to act on and throw NotSupportedException,
 * which the Logger wrappers catch and log.
 */
using System;
using System.Data;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	public class LoggerSynchronous : LoggerImplementation
	{
		private int dbCycleSize;
		private String loggerConnectionString;

		public override void SetUp(bool forLogServer)
		{
			// Both settings are read once, at setup; the forLogServer flag is not used here.
			dbCycleSize = Settings.GetInt("LogServer.Db.CycleSize");
			loggerConnectionString = Settings.Get("BridaNia.HubEdition.SQLDBLogConnectionString");
		}

		public override void SendLog(Object log, String label, MessagePriority priority)
		{
			Message msg = CreateMessage(log, label, priority);
			IDbTransaction trans = DBTransactionManager.Current.CreateTransaction(loggerConnectionString);
			// Through the manager, which also closes the connection and forgets the transaction
			// (a plain Commit left both behind); rolled back if the write fails.
			try {
				Logger.WriteServerLog(trans, msg, dbCycleSize);
				DBTransactionManager.Current.CommitTransaction(trans);
			} finally {
				DBTransactionManager.Current.RollbackTransaction(trans);
			}
			msg.Dispose();
		}

		public override Message PeekLog()
		{
			throw new NotSupportedException();
		}
		
		public override void RemoveLog(String messageId)
		{
			throw new NotSupportedException();
		}
	}
}
