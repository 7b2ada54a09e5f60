/*
 * Static helpers that create commands bound to a transaction, attach parameters adjusted for the
 * active database kind, and run queries while timing them. Each execute method records a start
 * time, runs the command and passes that start time to LogSlowQuery, which writes a warning to the
 * general log when the elapsed time exceeds QueryTreshold. Most execute paths first hand the
 * command to DBTransactionManager.CleanParameterSyntax; the DontCleanParameters variants and
 * ExecuteReader called with transformParameters false skip that step. The database kind read from
 * DBTransactionManager also selects connection string templates, parameter type names and which
 * connection pools are cleared.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

using System.Data.SqlClient;
using System.Data.OracleClient;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class DBHelper
	{
		/// <summary>
		/// Each pattern captures the value after its key up to the first space or semicolon, and
		/// matches only when a semicolon follows, as the templates below produce; e.g. "user id= sa
		/// ; password=x;" yields "sa".
		/// </summary>
		private static Regex _userIdRegex = new Regex( "user id=\\s*([^ ;]+)\\s*;", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
		private static Regex _catalogRegex = new Regex( "initial catalog=\\s*([^ ;]+)\\s*;", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
		private static Regex _datasourceRegex = new Regex( "data source=\\s*([^ ;]+)\\s*;", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

		/// <summary>
		/// Elapsed milliseconds above this value make LogSlowQuery write a SLOWSQL warning; being
		/// public and static, a change applies to every later query in the process.
		/// </summary>
		public static int QueryTreshold = 200; //in milliseconds

		private const string TRANSCOUNT_QUERY = "select @@TRANCOUNT";
		/// <summary>
		/// String.Format fills the placeholders in the order user, password, server, database;
		/// templates without {3} ignore the database argument.
		/// </summary>
		private const string ConnString_MSSQL = "user id={0}; password={1}; data source={2}; initial catalog={3};";
		private const string ConnString_MSSQL_NoDB = "user id={0}; password={1}; data source={2};";
		private const string ConnString_Oracle = "user id={0}; password={1}; data source={2};";
		private const string ConnString_OracleJDBC = "jdbc:oracle:thin:{0}/{1}@{2}";
		
		/// <summary>
		/// Dereferences trans.Connection to create the command, so the transaction must still have
		/// a connection; the timeout comes from the shared DBTransactionManager setting.
		/// </summary>
		public static IDbCommand CreateCommand(IDbTransaction trans, string sql){
			IDbCommand command;

			command = trans.Connection.CreateCommand();
			command.Transaction = trans;
			command.CommandText = sql;
			command.CommandTimeout = DBTransactionManager.QueryTimeout;
			return command;
		}

		public static IDbCommand CreateCommand(IDbTransaction trans){			
			return CreateCommand(trans, "");
		}
	
		private static bool isDateTypeParameter(DbType dbType)
		{
			return (dbType == DbType.DateTime) || (dbType == DbType.Date) || (dbType == DbType.Time);
		}

		private static bool isUnicodeStringParameter(DbType dbType)
		{
			return (dbType == DbType.String) ||	(dbType == DbType.StringFixedLength);
		}

		/// <summary>
		/// On Oracle, date and time kinds become the provider's TimestampLocal type and Unicode
		/// strings are sent as AnsiString; other kinds, and every kind on any other database, are
		/// set unchanged. The Oracle branch casts to OracleParameter, so the command must come from
		/// the Oracle provider.
		/// </summary>
		private static void SetCorrectDBType(DbType dbType, IDbDataParameter param)
		{
			if (DBTransactionManager.DatabaseKind == DBKind.Oracle)
			{
				if (isDateTypeParameter(dbType))
				{
					((OracleParameter)param).OracleType = System.Data.OracleClient.OracleType.TimestampLocal;
				}
				else
				{
					if (isUnicodeStringParameter(dbType))
					{
						param.DbType = DbType.AnsiString;
					}
					else
					{
						param.DbType = dbType;
					}
				}
			}
			else
			{
				param.DbType = dbType;
			}

		}

		public static IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType dbType, object paramValue)
		{
			IDbDataParameter param = cmd.CreateParameter();
			param.ParameterName = name;
			DBHelper.SetCorrectDBType(dbType, param);

			// When a parameter with this name already exists, that one is returned untouched and
			// the parameter created above, with paramValue, is discarded, so a name is bound only
			// once per command.
			if (cmd.Parameters.Contains(name)){
				return (IDbDataParameter) cmd.Parameters[name];
			}

			string strValue = null;
			if (paramValue == null){
				param.Value = System.DBNull.Value;
			}
			else
			{
				// On Oracle an empty string is replaced by a single space, e.g. "" becomes " ",
				// while non-empty strings and other types pass through.
				if (DBTransactionManager.DatabaseKind == DBKind.Oracle && (dbType == DbType.AnsiString || dbType == DbType.String) && (strValue = (paramValue as string)) != null && strValue.Length == 0)
				{
					param.Value = " ";
				}
				else
				{
					param.Value=paramValue;
				}
			}

			// A zero-length array on Oracle is sent as DBNull with Size 0 instead of as an empty
			// value.
			if (DBTransactionManager.DatabaseKind == DBKind.Oracle 
				&& paramValue != null && paramValue is Array && ((Array)paramValue).Length == 0)
			{
				param.Value = System.DBNull.Value;
				param.Size = 0;
			}
			
			cmd.Parameters.Add(param);
			return param;
		}
		
		public static IDbDataParameter AddParameter(IDbCommand cmd, string name, object paramValue)
		{
			// Defaults to DbType.String, which SetCorrectDBType turns into AnsiString on Oracle.
			return AddParameter(cmd, name, DbType.String, paramValue);			
		}


		/// <summary>
		/// The adapter comes from DBTransactionManager so it matches the database kind; only Fill
		/// is timed, and a null description makes LogSlowQuery name the calling method.
		/// </summary>
		public static DataSet CreateAndFillDataSet(IDbCommand cmd, string description, bool isApplication){
			IDbDataAdapter adapter = DBTransactionManager.CreateDataAdapter();
			adapter.SelectCommand = cmd;
			DataSet dataSet =  new DataSet();

			DateTime queryStart = DateTime.Now;
			adapter.Fill(dataSet);
			LogSlowQuery(queryStart, description, isApplication);

			return dataSet;	
		}

		public static DataSet CreateAndFillDataSet(IDbCommand cmd){
			return CreateAndFillDataSet(cmd, null, false);
		}


		public static IDataReader ExecuteReader(IDbCommand cmd, string description, bool isApplication, bool transformParameters, bool skipLog){
			DateTime queryStart = DateTime.Now;
			if (transformParameters){
				DBTransactionManager.CleanParameterSyntax(cmd);
			}

			IDataReader reader = cmd.ExecuteReader();
	
			// The reader is registered with the transaction manager against the command's
			// transaction whatever skipLog is.
			DBTransactionManager.Current.AssociateReader(cmd.Transaction, reader);
			//don't log when the none log version is invoked
			if (!skipLog){
				LogSlowQuery(queryStart, description, isApplication);
			}
			return reader;
		}
		
		public static void ExecuteAdvancedQuery(Db.RecordList rl, IDbCommand cmd, string description){
			ExecuteQuery(rl, cmd, description, false);
		}

		public static void ExecuteSimpleQuery(Db.RecordList rl, IDbCommand cmd, string description){
			ExecuteQuery(rl, cmd, description, true);
		}

		public static void NewExecuteSimpleQuery(Db.RecordList rl, IDbCommand cmd, string description){
			ExecuteQuery(rl, cmd, description, false);
		}

		/// <summary>
		/// Calls ExecuteReader with logging suppressed and an empty description, then logs once
		/// itself with the caller's description and isApplication true, so the whole call yields at
		/// most one slow-query entry. transformParameters decides whether CleanParameterSyntax
		/// runs; only ExecuteSimpleQuery passes true.
		/// </summary>
		private static void ExecuteQuery(Db.RecordList rl, IDbCommand cmd, string description, bool transformParameters){
			DateTime queryStart = DateTime.Now;
			rl.Reader = ExecuteReader(cmd, "", true, transformParameters, true);
			LogSlowQuery(queryStart, description, true);			
		}

		public static IDataReader ExecuteReader(IDbCommand cmd, string description, bool isApplication){
			return ExecuteReader(cmd, description, isApplication, true, false);
		}
		
		public static IDataReader ExecuteReader(IDbCommand cmd){
			return ExecuteReader(cmd, null, false);
		}

		/// <summary>
		/// Takes SqlCommand because ExecuteXmlReader exists only on the SQL Server provider.
		/// </summary>
		public static XmlReader ExecuteXmlReader(SqlCommand cmd, string description, bool isApplication){
			DateTime queryStart = DateTime.Now;
			DBTransactionManager.CleanParameterSyntax(cmd);

			// execute query
			XmlReader reader = cmd.ExecuteXmlReader();

			LogSlowQuery(queryStart, description, isApplication);
			return reader;
		}

		public static XmlReader ExecuteXmlReader(SqlCommand cmd){
			return ExecuteXmlReader(cmd, null, false);
		}


		public static object ExecuteScalar(IDbCommand cmd, string description, bool isApplication){
			
			DateTime queryStart = DateTime.Now;
			DBTransactionManager.CleanParameterSyntax(cmd);

			//execute query
			object resultObject = cmd.ExecuteScalar();

			LogSlowQuery(queryStart, description, isApplication);
			return resultObject;
		}


		/// <summary>
		/// Runs the command exactly as built, without CleanParameterSyntax; a slow run is labelled
		/// with the calling method's name.
		/// </summary>
		public static object ExecuteScalarDontCleanParameters(IDbCommand cmd){
			
			DateTime queryStart = DateTime.Now;
			
			//execute query
			object resultObject = cmd.ExecuteScalar();

			LogSlowQuery(queryStart, null, false);
			return resultObject;
		}

		public static object ExecuteScalar(IDbCommand cmd){
			return ExecuteScalar(cmd, null, false);
		}

		/// <summary>
		/// skipLog lets ExecuteNonQueryWithoutSlowSqlLog run the same cleaning and execution with
		/// no log write.
		/// </summary>
		private static int ExecuteNonQuery(IDbCommand cmd, string description, bool isApplication, bool skipLog){
			DateTime queryStart = DateTime.Now;
			DBTransactionManager.CleanParameterSyntax(cmd);

			//execute query
			int affected = cmd.ExecuteNonQuery();
			//don't log when the none log version is invoked
			if (!skipLog){
				LogSlowQuery(queryStart, description, isApplication);
			}
			return affected;
		}
		

		public static int ExecuteNonQueryDontCleanParameters(IDbCommand cmd, string description, bool isApplication){
			
			DateTime queryStart = DateTime.Now;

			//execute query
			int affected = cmd.ExecuteNonQuery();

			LogSlowQuery(queryStart, description, isApplication);
			return affected; 

		}

		public static int ExecuteNonQueryWithoutSlowSqlLog(IDbCommand cmd){			
			return ExecuteNonQuery(cmd, null, false, true);
		}


		public static int ExecuteNonQuery(IDbCommand cmd, string description, bool isApplication){
			return ExecuteNonQuery(cmd, description, isApplication, false);
		}

		public static int ExecuteNonQuery(IDbCommand cmd){
			return ExecuteNonQuery(cmd, null, false, false);
		}
		

		public static string DbParameterType(){
			switch (DBTransactionManager.DatabaseKind)
			{
				case DBKind.SqlServer:
					return "System.Data.SqlClient.SqlParameter";
				case DBKind.Oracle:					
					return "System.Data.OracleClient.OracleParameter";
				default:
					throw new System.Exception("Unknown dbkind: " + DBTransactionManager.DatabaseKind.ToString());
			}
		}

		/// <summary>
		/// Walks the stack from the innermost frame outward and returns the first method whose
		/// declaring type is not DBHelper, formatted as type plus "." plus method name, so the log
		/// names the code that called into this class rather than its own overloads.
		/// </summary>
		private static string getCallerName(){
			System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
			int i=0;
			while (i<t.FrameCount){
				System.Reflection.MethodBase m;
				m = t.GetFrame(i).GetMethod();
				if (m.DeclaringType != typeof(DBHelper) )
					return m.DeclaringType + "." + m.Name;
				i++;
			}
			return "getCallerName: Cannot find caller...";
		}
		
		/// <summary>
		/// With the default threshold of 200 and a 350 ms query, the message reads the description
		/// followed by " took 350 ms". A null description is replaced by the caller's name and
		/// non-application queries get an "OS: " prefix. Session, eSpace, tenant and user come from
		/// the app's OsContext inside an HTTP request, and fall back to empty and zero otherwise.
		/// </summary>
		public static void LogSlowQuery(DateTime startTime, string description, bool isApplication)
		{
			TimeSpan queryTime = DateTime.Now.Subtract(startTime);
			double totalMilliseconds = queryTime.TotalMilliseconds;
			
			if (totalMilliseconds > DBHelper.QueryTreshold)
			{

				if (description == null)
					description = getCallerName();

				if (!isApplication)
					description = "OS: " + description;
                
				HeContext context = null;
				if (HttpContext.Current != null) {

					AppInfo app = AppInfo.GetAppInfo();
					if (app != null){
						if (app.eSpaceId == 0) return; // Remark: We cannot write to the logs of the platform app (eSpaceId = 0)
						context = AppInfo.GetAppInfo().OsContext;
					}
				}

				new Log.GeneralLog().Write(startTime,
					(context != null) ? context.Session.SessionID : "",
					(context != null) ? context.AppInfo.eSpaceId : 0,
					(context != null) ? context.AppInfo.Tenant.Id : 0,
					(context != null) ? context.Session.UserId : 0,
					description + " took " + Convert.ToInt32(totalMilliseconds) + " ms",
					Log.GeneralLogType.WARNING.ToString(), "SLOWSQL" , "");
			}
		}

		public static string CreateConnectionString(DBKind dbKind, string server, string database,
													string dbServer, string dbPort, string user, string password)
		{
			// Joins the parts as dbServer:dbPort:server, e.g. "db01", "1521" and "ORCL" give
			// "db01:1521:ORCL", which becomes the data source of the five-argument overload.
			return CreateConnectionString(dbKind, ((dbServer + ":" + dbPort) + ":" + server),
										  database, user, password);

		}

		public static string CreateConnectionString(DBKind dbKind, string server, string database, string user, string password)
		{
			string connString = null;
			switch (dbKind)
			{
				case DBKind.SqlServer :
					// Only a null database selects the template without initial catalog; an empty
					// string still uses the catalog template.
					connString = (database == null)? ConnString_MSSQL_NoDB : ConnString_MSSQL;
					break;

				case DBKind.Oracle :
					// The JDBC template yields user/password@server, e.g.
					// "jdbc:oracle:thin:u/p@db01:1521:ORCL".
					if (RuntimePlatformUtils.IsJava())
					{
						connString = ConnString_OracleJDBC;
					}
					else
					{
						connString = ConnString_Oracle;
					}
					break;

				default:
					throw new Exception("Unknown Database Kind : " + dbKind);
			}
			return String.Format(connString, user, password, server, database);
		}

		public static string CreateConnectionString(string server, string database, string user, string password)
		{
			return CreateConnectionString(DBTransactionManager.DatabaseKind, server, database, user, password);
		}

		public static string GetConnectionStringUsername( string connectionString )
		{
		    string username = null;
		    if ( connectionString != null )
		    {
		        Match m = _userIdRegex.Match( connectionString );
		        if ( m != null && m.Success && m.Groups[1] != null && m.Groups[1].Success )
		        {
		            username = m.Groups[1].Value;
		        }
		    }
		    return username;
		}

		public static string GetConnectionStringCatalog( string connectionString )
		{
		    string catalog = null;
		    if ( connectionString != null )
		    {
		        Match m = _catalogRegex.Match( connectionString );
		        if ( m != null && m.Success && m.Groups[1] != null && m.Groups[1].Success )
		        {
		            catalog = m.Groups[1].Value;
		        }
		    }
		    return catalog;
		}

		public static string GetConnectionStringDatasource( string connectionString )
		{
		    string datasource = null;
		    if ( connectionString != null )
		    {
		        Match m = _datasourceRegex.Match( connectionString );
		        if ( m != null && m.Success && m.Groups[1] != null && m.Groups[1].Success )
		        {
		            datasource = m.Groups[1].Value;
		        }
		    }
		    return datasource;
		}

		public static bool sqlServerTransactionExists(IDbTransaction trans){
			if (trans.Connection == null){
				return false;
			}

			IDbCommand sqlCommand = CreateCommand(trans);
			sqlCommand.CommandText = TRANSCOUNT_QUERY;
			int transactionCount = (int) ExecuteScalar(sqlCommand);

			return (transactionCount > 0);
		}

		public static string getOracleTimeZoneStr() {
			return "00:00";
		}

		/// <summary>
		/// Only the provider matching the active database kind is cleared; any other kind clears
		/// nothing.
		/// </summary>
		public static void releaseAllConnectionPools() {
			try {
				if (DBTransactionManager.DatabaseKind == DBKind.SqlServer) {
					SqlConnection.ClearAllPools();
				} else if (DBTransactionManager.DatabaseKind == DBKind.Oracle) {
					OracleConnection.ClearAllPools();
				}
			} catch {
				//there was an error releasing the Connection pool, but just ignore it since this is a pool management issue
			}
		}

		public static bool IsDummyColumn(IDataReader r, int index)
		{
			//dummy colums, are columns without name...
			String name = r.GetName(index);
			
			return (name == null) || (name == "");
		}
				

	}

}
