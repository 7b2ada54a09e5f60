// Stand-in for System.Data.OracleClient (shared/DESIGN.md): the Oracle server is not to be had
// here, so these classes hand on to MariaDB through MySqlConnector, with sql_mode=ORACLE on every
// connection. They do only what Oracle would do and MariaDB doesn't: ':name' parameter markers
// become '@name', a parameterless package function called without parentheses
// (oshe_globals.getidentity) gets them, and OracleType dates are sent as DateTime.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OracleClient {
	public enum OracleType {
		TimestampLocal
	}

	public sealed class OracleConnection : DbConnection {
		internal readonly MySqlConnection Inner;

		public OracleConnection(string connectionString) {
			Inner = new MySqlConnection(connectionString);
		}

		public static void ClearAllPools() {
			MySqlConnection.ClearAllPools();
		}

		public override string ConnectionString {
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = value; }
		}
		public override string Database { get { return Inner.Database; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }

		public override void Open() {
			Inner.Open();
			using (MySqlCommand mode = new MySqlCommand("SET SESSION sql_mode='ORACLE'", Inner)) {
				mode.ExecuteNonQuery();
			}
		}

		public override void Close() {
			Inner.Close();
		}

		public override void ChangeDatabase(string databaseName) {
			Inner.ChangeDatabase(databaseName);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
			return new OracleTransaction(this, Inner.BeginTransaction(isolationLevel));
		}

		protected override DbCommand CreateDbCommand() {
			OracleCommand command = new OracleCommand();
			command.Connection = this;
			return command;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				Inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public sealed class OracleTransaction : DbTransaction {
		private OracleConnection connection;
		internal readonly MySqlTransaction Inner;

		internal OracleTransaction(OracleConnection connection, MySqlTransaction inner) {
			this.connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection { get { return connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

		public override void Commit() {
			Inner.Commit();
			connection = null;
		}

		public override void Rollback() {
			Inner.Rollback();
			connection = null;
		}
	}

	public sealed class OracleCommand : DbCommand {
		// a quoted literal (left as it is) or a ':name' marker
		private static readonly Regex markers = new Regex("'(?:[^']|'')*'|(?<![:\\w]):(\\w+|\"\\w+\")");
		private static readonly Regex packageFunctions = new Regex("\\boshe_globals\\.getidentity\\b(?!\\s*\\()", RegexOptions.IgnoreCase);
		private readonly OracleParameterCollection parameters = new OracleParameterCollection();
		private OracleConnection connection;
		private OracleTransaction transaction;

		public OracleCommand() {
			CommandType = CommandType.Text;
			CommandTimeout = 30;
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		protected override DbConnection DbConnection {
			get { return connection; }
			set { connection = (OracleConnection) value; }
		}
		protected override DbTransaction DbTransaction {
			get { return transaction; }
			set { transaction = (OracleTransaction) value; }
		}
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

		public override void Cancel() {}
		public override void Prepare() {}

		protected override DbParameter CreateDbParameter() {
			return new OracleParameter();
		}

		public override int ExecuteNonQuery() {
			using (MySqlCommand command = ToMySql()) {
				return command.ExecuteNonQuery();
			}
		}

		public override object ExecuteScalar() {
			using (MySqlCommand command = ToMySql()) {
				return command.ExecuteScalar();
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
			return ToMySql().ExecuteReader(behavior);
		}

		private MySqlCommand ToMySql() {
			string text = markers.Replace(CommandText ?? "", delegate(Match m) {
				return m.Groups[1].Success ? "@" + m.Groups[1].Value : m.Value;
			});
			MySqlCommand command = new MySqlCommand(packageFunctions.Replace(text, "$0()"), connection.Inner, transaction == null ? null : transaction.Inner);
			command.CommandType = CommandType;
			command.CommandTimeout = CommandTimeout;
			foreach (OracleParameter param in parameters) {
				MySqlParameter inner = command.CreateParameter();
				inner.ParameterName = "@" + OracleParameterCollection.BareName(param.ParameterName);
				inner.DbType = param.DbType;
				inner.Direction = param.Direction;
				inner.Size = param.Size;
				inner.Value = param.Value ?? DBNull.Value;
				command.Parameters.Add(inner);
			}
			return command;
		}
	}

	public sealed class OracleParameter : DbParameter {
		private OracleType oracleType;

		public OracleParameter() {
			DbType = DbType.AnsiString;
			Direction = ParameterDirection.Input;
		}

		/// <summary>
		/// Oracle's date and time types go to MariaDB as DateTime.
		/// </summary>
		public OracleType OracleType {
			get { return oracleType; }
			set {
				oracleType = value;
				DbType = DbType.DateTime;
			}
		}

		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }

		public override void ResetDbType() {
			DbType = DbType.AnsiString;
		}
	}

	public sealed class OracleParameterCollection : DbParameterCollection {
		private readonly List<OracleParameter> items = new List<OracleParameter>();

		// "name", ":name" and "@name" name the same parameter.
		internal static string BareName(string name) {
			return (name ?? "").TrimStart(':', '@');
		}

		public override int Count { get { return items.Count; } }
		public override object SyncRoot { get { return items; } }

		public override int Add(object value) {
			items.Add((OracleParameter) value);
			return items.Count - 1;
		}

		public override void AddRange(Array values) {
			foreach (object value in values) {
				Add(value);
			}
		}

		public override void Clear() {
			items.Clear();
		}

		public override bool Contains(object value) {
			return items.Contains(value as OracleParameter);
		}

		public override bool Contains(string value) {
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index) {
			((ICollection) items).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator() {
			return items.GetEnumerator();
		}

		public override int IndexOf(object value) {
			return items.IndexOf(value as OracleParameter);
		}

		public override int IndexOf(string parameterName) {
			return items.FindIndex(delegate(OracleParameter p) {
				return String.Equals(BareName(p.ParameterName), BareName(parameterName), StringComparison.OrdinalIgnoreCase);
			});
		}

		public override void Insert(int index, object value) {
			items.Insert(index, (OracleParameter) value);
		}

		public override void Remove(object value) {
			items.Remove(value as OracleParameter);
		}

		public override void RemoveAt(int index) {
			items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName) {
			items.RemoveAt(IndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index) {
			return items[index];
		}

		protected override DbParameter GetParameter(string parameterName) {
			return items[IndexOf(parameterName)];
		}

		protected override void SetParameter(int index, DbParameter value) {
			items[index] = (OracleParameter) value;
		}

		protected override void SetParameter(string parameterName, DbParameter value) {
			items[IndexOf(parameterName)] = (OracleParameter) value;
		}
	}

	public sealed class OracleDataAdapter : DbDataAdapter {
	}
}
