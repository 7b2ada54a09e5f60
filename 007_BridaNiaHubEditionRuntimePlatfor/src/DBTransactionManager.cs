using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Text.RegularExpressions;
using System.Web;

namespace BridaNia.HubEdition.RuntimePlatform {
	// DBTransactionManager.cs
	// Description: Hands out the transactions on the platform database, one manager per request
	//		(or per thread outside a request). The main transaction lives until the request ends.
	public class DBTransactionManager {
		private const string ContextKey = "BridaNia.HubEdition.DBTransactionManager";

		[ThreadStatic]
		private static DBTransactionManager threadManager;

		/// <summary>
		/// While set, callers must not touch the database (not even to read a setting).
		/// </summary>
		public static bool BlockAccess = false;

		private IDbTransaction mainTransaction;
		// open transactions -> the readers opened on them
		private Hashtable transactions = new Hashtable();

		public static DBTransactionManager Current {
			get {
				HttpContext context = HttpContext.Current;
				if (context == null) {
					if (threadManager == null) {
						threadManager = new DBTransactionManager();
					}
					return threadManager;
				}
				DBTransactionManager manager = (DBTransactionManager) context.Items[ContextKey];
				if (manager == null) {
					manager = new DBTransactionManager();
					context.Items[ContextKey] = manager;
				}
				return manager;
			}
		}

		public static DBKind DatabaseKind {
			get {
				string kind = Settings.Get(Settings.Configs.DBKind);
				if (String.IsNullOrEmpty(kind)) {
					return DBKind.SqlServer;
				}
				return (DBKind) Enum.Parse(typeof(DBKind), kind, true);
			}
		}

		/// <summary>
		/// Query timeout in seconds; 30 when the setting is unset or not a number.
		/// </summary>
		public static int QueryTimeout {
			get {
				int timeout;
				if (!Int32.TryParse(Settings.Get(Settings.Configs.QueryTimeout), out timeout)) {
					return 30;
				}
				return timeout;
			}
		}

		public static IDbDataAdapter CreateDataAdapter() {
			if (DatabaseKind == DBKind.Oracle) {
				return new OracleDataAdapter();
			}
			return new SqlDataAdapter();
		}

		/// <summary>
		/// Oracle marks parameters with ':' where SQL Server uses '@': rewrites the command's
		/// parameter names and their markers in the text. Stored procedures are left as they are.
		/// </summary>
		public static void CleanParameterSyntax(IDbCommand cmd) {
			if (DatabaseKind != DBKind.Oracle || cmd.CommandType == CommandType.StoredProcedure) {
				return;
			}
			string text = cmd.CommandText;
			foreach (IDataParameter param in cmd.Parameters) {
				if (param.ParameterName.StartsWith("@")) {
					string name = param.ParameterName.Substring(1);
					text = Regex.Replace(text, "@" + Regex.Escape(name) + "(?!\\w)", ":" + name, RegexOptions.IgnoreCase);
					param.ParameterName = ":" + name;
				}
			}
			cmd.CommandText = text;
		}

		/// <summary>
		/// Commits (or rolls back) the request's transactions and closes their connections. Called
		/// when the request ends; does nothing when the request never used the database.
		/// </summary>
		public static void EndRequest(bool commit) {
			HttpContext context = HttpContext.Current;
			DBTransactionManager manager = (DBTransactionManager) (context != null ? context.Items[ContextKey] : threadManager);
			if (manager == null) {
				return;
			}
			foreach (IDbTransaction trans in new ArrayList(manager.transactions.Keys)) {
				manager.EndTransaction(trans, commit);
			}
		}

		/// <summary>
		/// A new transaction on the platform database; give it back with ReleaseTransaction.
		/// </summary>
		public IDbTransaction GetTransaction() {
			return CreateTransaction(Settings.Get(Settings.Configs.SQLDBConnectionString));
		}

		/// <summary>
		/// A transaction of its own, committed with CommitTransaction or undone with
		/// RollbackTransaction.
		/// </summary>
		public IDbTransaction GetPrivateTransaction() {
			return GetTransaction();
		}

		/// <summary>
		/// The request's transaction: the same one until the request ends.
		/// </summary>
		public IDbTransaction GetMainTransaction() {
			if (mainTransaction == null) {
				mainTransaction = GetTransaction();
			}
			return mainTransaction;
		}

		/// <summary>
		/// A transaction on a connection of its own to another database (the log database, say).
		/// </summary>
		public IDbTransaction CreateTransaction(string connectionString) {
			IDbTransaction trans = OpenTransaction(connectionString);
			transactions[trans] = new ArrayList();
			return trans;
		}

		/// <summary>
		/// Ends a transaction that GetTransaction gave. The main transaction, null and a
		/// transaction already released are left alone.
		/// </summary>
		public void ReleaseTransaction(IDbTransaction trans) {
			if (trans != null && trans != mainTransaction && transactions.ContainsKey(trans)) {
				EndTransaction(trans, true);
			}
		}

		public void CommitTransaction(IDbTransaction trans) {
			if (trans != null && transactions.ContainsKey(trans)) {
				EndTransaction(trans, true);
			}
		}

		public void RollbackTransaction(IDbTransaction trans) {
			if (trans != null && transactions.ContainsKey(trans)) {
				EndTransaction(trans, false);
			}
		}

		/// <summary>
		/// The reader is closed before its transaction ends.
		/// </summary>
		public void AssociateReader(IDbTransaction trans, IDataReader reader) {
			ArrayList readers = trans == null ? null : (ArrayList) transactions[trans];
			if (readers != null) {
				readers.Add(reader);
			}
		}

		private static IDbTransaction OpenTransaction(string connectionString) {
			IDbConnection connection;
			if (DatabaseKind == DBKind.Oracle) {
				connection = new OracleConnection(connectionString);
			} else {
				connection = new SqlConnection(connectionString);
			}
			connection.Open();
			try {
				return connection.BeginTransaction();
			} catch {
				connection.Close();
				throw;
			}
		}

		private void EndTransaction(IDbTransaction trans, bool commit) {
			ArrayList readers = (ArrayList) transactions[trans];
			transactions.Remove(trans);
			if (trans == mainTransaction) {
				mainTransaction = null;
			}
			IDbConnection connection = trans.Connection;
			try {
				foreach (IDataReader reader in readers) {
					if (!reader.IsClosed) {
						reader.Close();
					}
				}
				if (connection != null) {
					if (commit) {
						trans.Commit();
					} else {
						trans.Rollback();
					}
				}
			} finally {
				if (connection != null) {
					connection.Close();
				}
			}
		}
	}
}
