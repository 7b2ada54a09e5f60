using System.Data;

namespace BridaNia.HubEdition.RuntimePlatform.SessionState {
	// SqlSessionStateStore.cs
	// Description: Keeps each eSpace's session variables of a session as one serialized row of
	//		ASPStateTempSessionsExtVars in the session database (see SessionConfiguration)
	public class SqlSessionStateStore {
		// Data up to this size goes to DataShort (VARBINARY(7000)), larger data to DataLong.
		private const int ShortDataSize = 7000;

		/// <summary>
		/// The serialized variables of eSpace in the session, or null when there is no row.
		/// </summary>
		public static byte[] GetExternalItem(string sessionId, string eSpace) {
			IDbTransaction trans = CreateTransaction();
			try {
				IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT DataShort, DataLong FROM ASPStateTempSessionsExtVars WHERE SessionId=@sessionId AND Variable=@variable");
				DBHelper.AddParameter(cmd, "@sessionId", DbType.AnsiString, sessionId);
				DBHelper.AddParameter(cmd, "@variable", DbType.AnsiString, eSpace);
				using (IDataReader reader = DBHelper.ExecuteReader(cmd)) {
					if (!reader.Read()) {
						return null;
					}
					return (byte[]) (reader.IsDBNull(0) ? reader[1] : reader[0]);
				}
			} finally {
				DBTransactionManager.Current.CommitTransaction(trans);
			}
		}

		public static void InsertExternalItem(string sessionId, string eSpace, byte[] data) {
			Store("INSERT INTO ASPStateTempSessionsExtVars (SessionId, Variable, DataShort, DataLong) VALUES (@sessionId, @variable, @dataShort, @dataLong)", sessionId, eSpace, data);
		}

		public static void UpdateExternalItem(string sessionId, string eSpace, byte[] data) {
			Store("UPDATE ASPStateTempSessionsExtVars SET DataShort=@dataShort, DataLong=@dataLong WHERE SessionId=@sessionId AND Variable=@variable", sessionId, eSpace, data);
		}

		private static void Store(string sql, string sessionId, string eSpace, byte[] data) {
			IDbTransaction trans = CreateTransaction();
			try {
				IDbCommand cmd = DBHelper.CreateCommand(trans, sql);
				DBHelper.AddParameter(cmd, "@dataShort", DbType.Binary, data.Length <= ShortDataSize ? data : null);
				DBHelper.AddParameter(cmd, "@dataLong", DbType.Binary, data.Length <= ShortDataSize ? null : data);
				DBHelper.AddParameter(cmd, "@sessionId", DbType.AnsiString, sessionId);
				DBHelper.AddParameter(cmd, "@variable", DbType.AnsiString, eSpace);
				DBHelper.ExecuteNonQuery(cmd);
				DBTransactionManager.Current.CommitTransaction(trans);
			} catch {
				DBTransactionManager.Current.RollbackTransaction(trans);
				throw;
			}
		}

		private static IDbTransaction CreateTransaction() {
			return DBTransactionManager.Current.CreateTransaction(Settings.Get(Settings.Configs.SQLSessionDBConnectionString));
		}
	}
}
