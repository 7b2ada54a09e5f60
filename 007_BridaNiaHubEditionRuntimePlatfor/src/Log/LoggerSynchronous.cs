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
			dbCycleSize = Settings.GetInt("LogServer.Db.CycleSize");
			loggerConnectionString = Settings.Get("BridaNia.HubEdition.SQLDBLogConnectionString");
		}

		public override void SendLog(Object log, String label, MessagePriority priority)
		{
			Message msg = CreateMessage(log, label, priority);
			IDbTransaction trans = DBTransactionManager.Current.CreateTransaction(loggerConnectionString);
			Logger.WriteServerLog(trans, msg, dbCycleSize);
			trans.Commit();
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
