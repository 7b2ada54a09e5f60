/*
 * Finds and prepares a SQL Server session database. It reads the connection string from settings
 * and opens a connection. It looks for ASPStateTempSessions first in the connection's own database
 * and then in tempdb. It then creates ASPStateTempSessionsExtVars and its two indexes in that same
 * place, accepting each one that already exists. SQL failures come back as plain Exceptions that
 * carry an Errors message and the original SqlException, and an opened connection is closed on
 * every path.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace BridaNia.HubEdition.RuntimePlatform {
	public class SessionConfiguration {
		//------------------------------------------------------------------------------
		public static string GetSessionDBConnectionString(out bool inTempDB) {
            // A missing or empty setting fails here, before any connection is attempted.
            string connectionString = Settings.Get("BridaNia.HubEdition.SQLSessionDBConnectionString");
			if (String.IsNullOrEmpty(connectionString))
				throw new Exception(Errors.CONNECTIONSTRING_NOT_FOUND);

			// Runs the full check-and-create pass on every call, so callers get the string only
			// after the tables and indexes are in place.
			CheckSessionDB(connectionString, out inTempDB);

			return connectionString;
		}
		//------------------------------------------------------------------------------
		public static void CheckSessionDB(string connectionString, out bool inTempDB) {
			IDbConnection connection = null;
			// Empty means the tables live in the connection's default database; "tempdb.." targets
			// tempdb's default schema, and every later statement reuses this prefix.
			string session_db_tempDB_prefix = "";

			try {
				try {
					connection = new SqlConnection(connectionString);
					connection.Open();
				} catch (SqlException e) {
					throw new Exception(Errors.UNABLE_TO_CONNECT + ": " + e.Message, e);
				}

				try {
					IDbCommand check_table_command = connection.CreateCommand();
					check_table_command.CommandText = "select top 1 sessionid from ASPStateTempSessions";
					// The select serves only as an existence probe; a missing table raises SQL
					// error 208.
					check_table_command.ExecuteNonQuery();
				} catch (SqlException e) {
					// Only an unknown-object error triggers the tempdb retry; any other error,
					// such as a permission failure, is reported at once.
					if (e.Number == Errors.SQL_ERROR_INVALID_OBJECT_NAME) {
						session_db_tempDB_prefix = "tempdb..";
						try {
							IDbCommand check_table_command = connection.CreateCommand();
							check_table_command.CommandText = "select top 1 sessionid from " + session_db_tempDB_prefix + "ASPStateTempSessions";
							check_table_command.ExecuteNonQuery();
						} catch (SqlException e2) {
							throw new Exception(Errors.TABLES_NOT_FOUND + ": " + e2.Message, e2);
						}
					} else
						throw new Exception(Errors.TABLES_NOT_FOUND + ": " + e.Message, e);
				}

				try {
					IDbCommand create_table_command = connection.CreateCommand();
					create_table_command.CommandText = "CREATE TABLE " + session_db_tempDB_prefix + "ASPStateTempSessionsExtVars " +
						"(SessionId VARCHAR(50) NOT NULL," +
						"Variable VARCHAR(100) NOT NULL," +
						"DataShort VARBINARY(7000) NULL," +
						"DataLong IMAGE DEFAULT NULL)";
					create_table_command.ExecuteNonQuery();
				} catch (SqlException e) {
					// Error 2714 means the name is already taken, so a select confirms that the
					// table really exists and can be read.
					if (e.Number == Errors.SQL_ERROR_CREATING_TABLE) {
						// Check if table exists
						try {
							IDbCommand check_table_command = connection.CreateCommand();
							check_table_command.CommandText = "select top 1 sessionid from " + session_db_tempDB_prefix + "ASPStateTempSessionsExtVars";
							check_table_command.ExecuteNonQuery();
						} catch {
							// Reports the original CREATE error e, not the probe's error, which is
							// discarded.
							throw new Exception(Errors.UNABLE_TO_CREATE_TABLE + ": " + e.Message, e);
						}
					} else
						throw new Exception(Errors.UNABLE_TO_CREATE_TABLE + ": " + e.Message, e);
				}

				try {
					IDbCommand create_sid_index_command = connection.CreateCommand();
					create_sid_index_command.CommandText = "CREATE NONCLUSTERED INDEX OXB_STATE__SESSIONID ON " + session_db_tempDB_prefix + "ASPStateTempSessionsExtVars (SessionId)";
					create_sid_index_command.ExecuteNonQuery();
				} catch (SqlException e) {
					// Error 1913 means the index already exists, so repeated runs pass this step
					// silently.
					if (e.Number != Errors.SQL_INDEX_ALREADY_EXISTS)
						throw new Exception(Errors.UNABLE_TO_CREATE_INDEX + ": " + e.Message, e);
				}

				try {
					IDbCommand create_sid_variable_index_command = connection.CreateCommand();
					create_sid_variable_index_command.CommandText = "CREATE NONCLUSTERED INDEX OXB_STATE__SESSIONID_VARIABLE ON " + session_db_tempDB_prefix + "ASPStateTempSessionsExtVars (SessionId,Variable)";
					create_sid_variable_index_command.ExecuteNonQuery();
				} catch (SqlException e) {
					if (e.Number != Errors.SQL_INDEX_ALREADY_EXISTS)
						throw new Exception(Errors.UNABLE_TO_CREATE_INDEX + ": " + e.Message, e);
				}

			} finally {
				if (connection != null)
					connection.Close();
			}

			// For example, when the first probe fails with 208 and the tempdb probe succeeds, the
			// prefix is "tempdb.." and inTempDB is true.
			inTempDB = session_db_tempDB_prefix != "";
		}
		//------------------------------------------------------------------------------

        public class Errors
        {
            /// <summary>
            /// SQL Server error numbers compared against SqlException.Number in the catch blocks
            /// above.
            /// </summary>
            public const int SQL_ERROR_INVALID_OBJECT_NAME = 208;
            public const int SQL_ERROR_CREATING_TABLE = 2714;
            public const int SQL_INDEX_ALREADY_EXISTS = 1913;

            public const string CONNECTIONSTRING_NOT_FOUND = "The machine.config doesn't contain the session state connection string.";
            public const string UNABLE_TO_CONNECT = "Unable to connect to the session DB.";
            public const string TABLES_NOT_FOUND = "Unable to find the session DB tables.";
            public const string UNABLE_TO_CREATE_TABLE = "Unable to create table ASPStateTempSessionsExtVars.";
            public const string UNABLE_TO_CREATE_INDEX = "Unable to create index on ASPStateTempSessionsExtVars.";
        }

	}
}
