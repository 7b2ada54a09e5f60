/*
 * Static data-access helpers that read and write the platform's system tables. Users and
 * permissions, areas and assemblies, eSpace and tenant lookups, site properties, cyclic-job
 * scheduling, log inserts and activation checks are all covered. Each method builds its command
 * through DBHelper.CreateCommand on the transaction passed in, binds named parameters with
 * DBHelper.AddParameter, and runs it through DBHelper's scalar, non-query, reader or DataSet
 * helpers, so all work joins the caller's transaction and the caller sets the order. The only
 * state read between calls is DBTransactionManager.DatabaseKind, which switches between SQL Server
 * and Oracle forms: identity retrieval, row locks, TOP 1, and stored procedures versus inline
 * INSERTs. Methods that return an IDataReader leave it open, and the caller must read and close
 * it.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace BridaNia.HubEdition.RuntimePlatform {
	// CoreDB Common Access Provider
	public class DBRuntimePlatform {

		#region Users

		/*
		 * Get number of users with ID 'userId'
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetNumUsersWithId (IDbTransaction tran, int userId){
			// Returns the COUNT(*) scalar untouched, as a provider-typed numeric object rather
			// than an int, so the caller converts it. The value is 0 when no user has the Id, and
			// otherwise the number of rows carrying that Id.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT COUNT(*) FROM ossys_User WHERE Id=@userId");
			DBHelper.AddParameter(command, "@userId", DbType.Int32, userId);
			return DBHelper.ExecuteScalar(command);
		}

		/// <summary>
		/// Looks up an Oracle sequence by name in user_sequences, applying upper() to both the
		/// column and the parameter so case does not matter. The result is the stored sequence name
		/// when it exists; otherwise it is whatever DBHelper.ExecuteScalar yields for an empty
		/// result, which callers must check before use.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetSequenceOracle (IDbTransaction tran, string seqname) {
			IDbCommand command = DBHelper.CreateCommand(tran, "select sequence_name from user_sequences where upper(sequence_name) = upper(@seqname)");
			DBHelper.AddParameter(command, "@seqname", DbType.String, seqname);
			return DBHelper.ExecuteScalar(command);
		}



		/// <summary>
		/// Counts the user's permission rows for the area found by the subquery on eSpace and SS
		/// key. The subquery is compared with "=", so it must yield at most one Id. If no area
		/// matches, it yields NULL, nothing equals NULL, and the count is 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetNumUserPermissions (IDbTransaction tran, int userId, int espaceId, string permAreaSSKey) {
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT count(*) FROM ossys_User_Permission WHERE User_Id=@userId AND Permission_Area_Id = ( SELECT Id from ossys_Permission_Area where Espace_Id=@espaceId AND SS_Key=@permAreaSSKey )");
			DBHelper.AddParameter(command, "@userId", DbType.Int32, userId);
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter(command, "@permAreaSSKey", DbType.String, permAreaSSKey);
			return DBHelper.ExecuteScalar(command);
		}

		/*
		 * Get number of permissions that a user has
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetNumUserPermissions (IDbTransaction tran, int userId, int permAreaId){
			// Gives the same count as the overload above, but the caller supplies the permission
			// area Id already resolved, for example from GetPermissionsAreaId, so no subquery
			// runs.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT COUNT(*) FROM ossys_User_Permission WHERE User_Id=@userId AND Permission_Area_Id=@permAreaId");
			DBHelper.AddParameter(command, "@userId", DbType.Int32, userId);
			DBHelper.AddParameter(command, "@permAreaId", DbType.Int32, permAreaId);
			return DBHelper.ExecuteScalar(command);
		}

		/*
		 * Get permission area ID
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetPermissionsAreaId (IDbTransaction tran, int espaceId, string permAreaSSKey){
			// Returns the area Id as an untyped scalar, so the caller must handle the empty-result
			// case before converting. The (eSpace, SS key) pair is expected to pick at most one
			// area, because only the first row's column is read.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT Id from ossys_Permission_Area where Espace_Id=@espaceId AND SS_Key=@permAreaSSKey");
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter(command, "@permAreaSSKey", DbType.String, permAreaSSKey);
			return DBHelper.ExecuteScalar(command);
		}

		/*
		 * Create a user permission
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CreateUserPermission (IDbTransaction tran, int userId, int tenantId, int permAreaId){
			// Inserts one grant row with no check for an existing one. Calling it twice for the
			// same user, tenant and area writes two rows unless the table rejects that, so
			// GetNumUserPermissions can be used beforehand to test.
			IDbCommand command = DBHelper.CreateCommand(tran, "INSERT INTO ossys_User_Permission (User_Id, Tenant_Id, Permission_Area_Id) VALUES (@userId, @tenantId, @permAreaId)");
			DBHelper.AddParameter(command, "@userId", DbType.Int32, userId);
			DBHelper.AddParameter(command, "@tenantId", DbType.Int32, tenantId);
			DBHelper.AddParameter(command, "@permAreaId", DbType.Int32, permAreaId);
			DBHelper.ExecuteNonQuery(command);
		}

		#endregion

		#region Area and Assembly

		/*
		 * Remove the area from the database
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ResetArea(IDbTransaction tran, int areaId){
			// Clears an area's assemblies and entry points but keeps the ossys_Area row, so the
			// area Id stays valid for GetOrCreateArea, CreateAssembly and CreateEntryPoint to
			// reuse.
			IDbCommand command = DBHelper.CreateCommand(tran, "DELETE FROM ossys_Assembly WHERE Area_Id = @areaId");
			DBHelper.AddParameter(command, "@areaId", areaId);
			DBHelper.ExecuteNonQuery(command);

			// The second delete reuses the variable for a fresh command. Both deletes run in the
			// caller's transaction, so a rollback there restores both tables together.
			command = DBHelper.CreateCommand(tran, "DELETE FROM ossys_Area_Entry_Point WHERE Area_Id = @areaId");
			DBHelper.AddParameter(command, "@areaId", areaId);
			DBHelper.ExecuteNonQuery(command);
		}

		/*
		 * Get the 'Area ID' for the eSpace/User combination
		 * Otherwise, Create Area
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetOrCreateArea(IDbTransaction tran, int espaceId, int userId){

			// Get area ID
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT Id FROM ossys_Area " + 
				" WHERE Espace_Id=@espaceId AND User_Id " + (userId == 0 ? "IS NULL" : "=@userId"));
			// A userId of 0 stands for the shared area with no owner. The SQL text switches to
			// "User_Id IS NULL" because "= NULL" never matches, and @userId is then not bound
			// since the text has no placeholder for it. Example: espaceId 7 and userId 0 give
			// "WHERE Espace_Id=@espaceId AND User_Id IS NULL" with one parameter.
			DBHelper.AddParameter(command, "@espaceId", espaceId);
			if (userId != 0)
				DBHelper.AddParameter(command, "@userId", userId);
			object result = DBHelper.ExecuteScalar(command);
			// Any non-null scalar is taken as the existing area Id and returned at once, so the
			// insert below runs only when no row matched.
			if (result != null)
				return Convert.ToInt32(result);

			// Does not exist, create area
			command = DBHelper.CreateCommand(tran, "INSERT INTO ossys_Area (Espace_Id, User_Id) VALUES(@espaceId, @userId)");
			// The INSERT always names @userId. For userId 0 it binds DBNull.Value, storing NULL so
			// the IS NULL lookup above finds this row next time. Storing 0 instead would make
			// every later lookup miss and create a new area each time.
			DBHelper.AddParameter(command, "@espaceId", espaceId);
			if (userId != 0) {
				DBHelper.AddParameter(command, "@userId", userId);
			} else {
				DBHelper.AddParameter(command, "@userId", DBNull.Value);
			}
			DBHelper.ExecuteNonQuery(command);

			// The new Id is read back with a second query on the same transaction. SQL Server uses
			// @@IDENTITY, the last identity value generated on the connection; every other
			// database kind selects oshe_globals.getidentity from dual.
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer) {
				command = DBHelper.CreateCommand(tran, "SELECT @@IDENTITY");
			} else {
				command = DBHelper.CreateCommand(tran, "select oshe_globals.getidentity from dual");
			}

			// Convert.ToInt32 accepts whichever numeric type the provider returns for the
			// identity; a null result here would become 0.
			result = DBHelper.ExecuteScalar(command);
			return Convert.ToInt32(result);
		}

		/*
		 * Get the 'Area ID' for the eSpace/User combination
		 * Returns 0 if no area/assembly loaded into db
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetAreaId(IDbTransaction tran, int espaceId, int userId){
			
			//Get Area ID
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT Id FROM ossys_Area"
				+ " WHERE Espace_Id = @espaceId AND "
				+ " User_Id " + (userId == 0 ? "IS NULL" : " = @userId"));
			// Builds the same WHERE clause as GetOrCreateArea, including the IS NULL form and the
			// skipped @userId for userId 0, but never inserts anything.
			DBHelper.AddParameter(command, "@espaceId", espaceId);
			if (userId != 0)
				DBHelper.AddParameter(command, "@userId", userId);

			// A missing area returns 0, so 0 is reserved for "no area" and callers must not treat
			// it as a real Id.
			object result = DBHelper.ExecuteScalar(command);
			if (result == null)
				return 0;				//No Area or no assembly loaded

			return Convert.ToInt32(result);
		}

		/*
		 * Create a new Assembly Record
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CreateAssembly(IDbTransaction tran, int areaId, int espaceId, 
			string hash, string signature, bool inDebugMode, string debuggerVersion){

			// Writes one assembly row per call. The debug flag is bound with DbType.Boolean; the
			// other values use the AddParameter overload that takes no DbType.
			IDbCommand command = DBHelper.CreateCommand(tran, "INSERT INTO ossys_Assembly (Area_Id, Espace_Id, Hash, Signature, In_Debug, Debugger_Version) VALUES(@areaId, @espaceId, @hash, @signature, @inDebug, @debuggerVersion)");
			DBHelper.AddParameter(command, "@areaId", areaId);
			DBHelper.AddParameter(command, "@espaceId", espaceId);
			DBHelper.AddParameter(command, "@hash", hash);
			DBHelper.AddParameter(command, "@signature", signature);
			// inDebugMode is stored here and read back by IsPublicAreaInDebugMode through the
			// In_Debug column.
			DBHelper.AddParameter(command, "@inDebug", DbType.Boolean, inDebugMode);
			DBHelper.AddParameter(command, "@debuggerVersion", debuggerVersion);
			DBHelper.ExecuteNonQuery(command);
		}

		/*
		 * Returns the signature of an assembly or null if
		 * no assembly found
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetAssemblySignature(IDbTransaction tran, int areaId, int espaceId){

			// Matches on the (area, eSpace) pair, the same key GetAssemblyId uses; only the first
			// matching row's signature is read.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT Signature FROM ossys_Assembly WHERE Area_Id = @areaId AND Espace_Id = @espaceId");
			DBHelper.AddParameter(command, "@areaId", areaId);
			DBHelper.AddParameter(command, "@espaceId", espaceId);
			// Convert.ToString turns both a null reference and DBNull into an empty string, so "no
			// assembly" comes back as "" from this code, not null.
			return Convert.ToString(DBHelper.ExecuteScalar(command));
		}

		/*
		 * Add in the assembly dependencies relation
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CreateAssemblyDependency(IDbTransaction tran, int assemblyId, int espaceId, string signatureInUse){

			// Records that the assembly with this Id uses the producer eSpace at the given
			// signature. assemblyId is an ossys_Assembly Id such as GetAssemblyId returns, and one
			// row is added per call.
			IDbCommand command = DBHelper.CreateCommand(tran, "INSERT INTO ossys_Assembly_Dependency (Assembly_Id, Espace_Id, Signature_In_Use) VALUES(@assemblyId, @espaceId, @signatureInUse)");
			DBHelper.AddParameter(command, "@assemblyId", DbType.Int32, assemblyId);
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter(command, "@signatureInUse", signatureInUse);
			DBHelper.ExecuteNonQuery(command);
		}

		/* 
		 * Get in an area, the dependences for a specific producer
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetAssemblyUse(IDbTransaction tran, int areaId, int producerEspaceId){

			// Lists the signature that each assembly in the area records for the given producer,
			// with one row per dependency row. Several consumers in the same area therefore give
			// several rows, possibly with repeated values.
			IDbCommand command = DBHelper.CreateCommand(tran,
				"SELECT Signature_In_Use " +
				" FROM ossys_Assembly " +
				"  INNER JOIN ossys_Assembly_Dependency ON " +
				"  ossys_Assembly.Id = ossys_Assembly_Dependency.Assembly_Id " +
				" WHERE ossys_Assembly.Area_Id = @areaId AND " +
				"  ossys_Assembly_Dependency.Espace_Id = @producerEspaceId");
			DBHelper.AddParameter(command, "@areaId", DbType.Int32, areaId);
			DBHelper.AddParameter(command, "@producerEspaceId", DbType.Int32, producerEspaceId);

			// The reader is returned open; the caller owns it and must close it.
			return DBHelper.ExecuteReader(command);
		}

		/* 
		 * Get in an area, for a specific consumer and a specific producer
		 * the signature used
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetAssemblyUse(IDbTransaction tran, int areaId, int producerEspaceId, int consumerEspaceId){

			// Adds the consumer eSpace to the filter, so at most one signature is expected per
			// area, consumer and producer triple; only the first row is read.
			IDbCommand command = DBHelper.CreateCommand(tran, 
				"SELECT Signature_In_Use " +
				" FROM ossys_Assembly " + 
				"  INNER JOIN ossys_Assembly_Dependency ON " + 
				"  ossys_Assembly.Id = ossys_Assembly_Dependency.Assembly_Id " +
				" WHERE ossys_Assembly.Area_Id = @areaId AND " + 
				"  ossys_Assembly.Espace_Id = @consumerEspaceId AND " +
				"  ossys_Assembly_Dependency.Espace_Id = @producerEspaceId");
			DBHelper.AddParameter(command, "@areaId", DbType.Int32, areaId);
			DBHelper.AddParameter(command, "@producerEspaceId", DbType.Int32, producerEspaceId);
			DBHelper.AddParameter(command, "@consumerEspaceId", DbType.Int32, consumerEspaceId);

			// As in GetAssemblySignature, a missing dependency or a NULL signature yields ""
			// through Convert.ToString.
			return Convert.ToString(DBHelper.ExecuteScalar(command));
		}

		/*
		 * Return whether a Producer eSpace is in Debug Mode
		 * False - does not exist or is not in debug,
		 * True - exists and is in debug 
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsPublicAreaInDebugMode(IDbTransaction tran, string espaceName){

			// Joins area to assembly to eSpace and keeps only the shared area (User_Id IS NULL)
			// and the assembly compiled for that same eSpace. The name match ignores case because
			// the column is wrapped in upper() and the argument is uppercased before binding.
			IDbCommand command = DBHelper.CreateCommand(tran, 
				"SELECT In_Debug FROM ossys_Area " + 
				"  INNER JOIN ossys_Assembly ON ossys_Assembly.Area_Id = ossys_Area.Id " +  
				"  INNER JOIN ossys_Espace ON ossys_Espace.Id = ossys_Area.Espace_Id " + 
				"WHERE ossys_Area.User_Id is NULL " + 
				"  AND ossys_Assembly.Espace_Id = ossys_Espace.Id " +
				"  AND upper(ossys_Espace.Name) = @espaceName");
			// espaceName must not be null, since ToUpper is called on it before the query runs.
			DBHelper.AddParameter(command, "@espaceName", espaceName.ToUpper());
			object result = DBHelper.ExecuteScalar(command);
			
			// No matching row gives false. Otherwise the unboxing cast needs In_Debug to arrive as
			// a boolean; DBNull or a numeric type there would raise InvalidCastException.
			if (result == null)
				return false;
			
			return (bool)result;
		}

		/*
		 * Store the Area entry point
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CreateEntryPoint(IDbTransaction tran, int areaId, string name, bool isDefault){
			// Adds one entry point to the area; duplicates are not checked. ResetArea removes
			// every entry point of an area, so a reset followed by these inserts rebuilds the set.
			IDbCommand command = DBHelper.CreateCommand(tran, "INSERT INTO ossys_Area_Entry_Point (Area_Id, Name, Is_Default) VALUES(@areaId, @name, @isDefault)");
			DBHelper.AddParameter(command, "@areaId", areaId);
			DBHelper.AddParameter(command, "@name", name);
			DBHelper.AddParameter(command, "@isDefault", DbType.Boolean, isDefault);
			DBHelper.ExecuteNonQuery(command);
		}
		#endregion

		#region Misc

		/*
		 * Get number of users for use in activation
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetNumUsers (IDbTransaction tran, int userId){
			// Runs the same COUNT query as GetNumUsersWithId and likewise returns the untyped
			// scalar, which the caller must convert.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT COUNT(*) FROM ossys_User WHERE Id=@userId");
			DBHelper.AddParameter(command, "@userId", DbType.Int32, userId);
			return DBHelper.ExecuteScalar(command);
		}

		/*
		 * Remove a user's permission
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DeleteUserPermission (IDbTransaction tran, int userId, int espaceId, string permAreaSSKey){
			// Deletes through the same area subquery as the three-argument GetNumUserPermissions.
			// An unknown SS key or eSpace leaves the subquery NULL, so nothing is deleted and no
			// error is raised.
			IDbCommand command = DBHelper.CreateCommand(tran, "DELETE FROM ossys_User_Permission WHERE User_Id=@userId AND Permission_Area_Id=(SELECT Id from ossys_Permission_Area where Espace_Id=@espaceId AND SS_Key=@permAreaSSKey)");
			DBHelper.AddParameter(command, "@userId", DbType.Int32, userId);
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter(command, "@permAreaSSKey", DbType.String, permAreaSSKey);
			DBHelper.ExecuteNonQuery(command);
		}

		/*
		 * Billing Log
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CreateBilling (IDbTransaction tran, DateTime instant, string sessionId, int userId, int tenantId, 
			int espaceId, string nodeKey, string msISDN, string eventName, string account, string description, decimal amount,
			string argument1, string argument2, string argument3, string argument4, string argument5,
			string argument6, string argument7, string argument8, string argument9) {

			// Inserts one billing row. The twenty placeholders map one-to-one, in order, onto the
			// column list, and each value is bound with an explicit DbType, with the amount as
			// Decimal. Adding a column needs a matching placeholder and a matching AddParameter
			// call.
			IDbCommand command = DBHelper.CreateCommand(tran, "INSERT INTO ossys_Billing (Instant, Session_Id, User_Id, Tenant_Id, Espace_Id, Node_Key, Msisdn, Event, Account, Description, Amount, Argument_1, Argument_2, Argument_3, Argument_4, Argument_5, Argument_6, Argument_7, Argument_8, Argument_9) VALUES(@instant, @sessionId, @userId, @tenantId, @espaceId, @nodeKey, @msISDN, @eventName, @account, @description, @amount, @argument1, @argument2, @argument3, @argument4, @argument5, @argument6, @argument7, @argument8, @argument9)");
			DBHelper.AddParameter (command, "@instant", DbType.DateTime, instant);
			DBHelper.AddParameter (command, "@sessionId", DbType.String, sessionId);
			DBHelper.AddParameter (command, "@userId", DbType.Int32, userId);
			DBHelper.AddParameter (command, "@tenantId", DbType.Int32, tenantId);
			DBHelper.AddParameter (command, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter (command, "@nodeKey", DbType.String, nodeKey);
			DBHelper.AddParameter (command, "@msISDN", DbType.String, msISDN);
			DBHelper.AddParameter (command, "@eventName", DbType.String, eventName);
			DBHelper.AddParameter (command, "@account", DbType.String, account);
			DBHelper.AddParameter (command, "@description", DbType.String, description);
			DBHelper.AddParameter (command, "@amount", DbType.Decimal, amount);
			DBHelper.AddParameter (command, "@argument1", DbType.String, argument1);
			DBHelper.AddParameter (command, "@argument2", DbType.String, argument2);
			DBHelper.AddParameter (command, "@argument3", DbType.String, argument3);
			DBHelper.AddParameter (command, "@argument4", DbType.String, argument4);
			DBHelper.AddParameter (command, "@argument5", DbType.String, argument5);
			DBHelper.AddParameter (command, "@argument6", DbType.String, argument6);
			DBHelper.AddParameter (command, "@argument7", DbType.String, argument7);
			DBHelper.AddParameter (command, "@argument8", DbType.String, argument8);
			DBHelper.AddParameter (command, "@argument9", DbType.String, argument9);
			DBHelper.ExecuteNonQuery (command);
		}

		
		/*
		 * Get eSpace ID from the name
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetEspaceId (IDbTransaction tran, string espaceName){
			// Matches the name regardless of case by uppercasing both sides, and returns 0 when no
			// eSpace has the name. espaceName must not be null because of the ToUpper call.
			IDbCommand command = DBHelper.CreateCommand(tran, "select id from ossys_espace where upper(name)=@espaceName");
			DBHelper.AddParameter(command, "@espaceName", DbType.String, espaceName.ToUpper());
			object result = DBHelper.ExecuteScalar(command);
			if (result == null)
				return 0;
			return Convert.ToInt32(result);
		}

		/*
		 * Get eSpace Name from the key
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetEspaceName (IDbTransaction tran, string espaceKey){
			// Matches ss_key exactly, with no upper(), unlike the name lookups. A missing eSpace
			// and a NULL name both come back as "".
			IDbCommand command = DBHelper.CreateCommand(tran, "select name from ossys_espace where ss_key=@espaceKey");
			DBHelper.AddParameter(command, "@espaceKey", DbType.String, espaceKey);
			object result = DBHelper.ExecuteScalar(command);
			return Convert.ToString(result);
		}

		/*
		 * Get eSpace ID from the UID
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetEspaceIdByUID (IDbTransaction tran, string espaceUID){
			// Uses the same key column as GetEspaceName but returns the numeric Id, or 0 when no
			// eSpace has that key.
			IDbCommand command = DBHelper.CreateCommand(tran, "select id from ossys_espace where SS_KEY=@espaceUID");
			DBHelper.AddParameter (command, "@espaceUID", DbType.String, espaceUID);
			object result = DBHelper.ExecuteScalar(command);
			if (result == null)
				return 0;
			return Convert.ToInt32(result);
		}

		
		/*
		 * Get user provider key for eSpace
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetUserProviderKey(IDbTransaction tran, string espaceKey) {
			// Reads the user provider key stored on the eSpace row; a missing eSpace and a NULL
			// column both give "".
			IDbCommand command = DBHelper.CreateCommand(tran, "select user_provider_key from ossys_espace where ss_key=@espaceKey");
			DBHelper.AddParameter(command, "@espaceKey", DbType.String, espaceKey);
			return Convert.ToString(DBHelper.ExecuteScalar(command));
		}

		/*
		 * Get User ID from the user name
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetUserId (IDbTransaction tran, int tenantId, string username){
			// The lookup is scoped to one tenant and ignores case in the username, since both
			// sides are uppercased. It returns 0 when no user matches, and username must not be
			// null.
			IDbCommand command = DBHelper.CreateCommand(tran, "select id from ossys_user where tenant_id = @tenantId and upper(username)=@username");
			DBHelper.AddParameter (command, "@tenantId", DbType.Int32, tenantId);
			DBHelper.AddParameter (command, "@username", DbType.String, username.ToUpper());
			object result = DBHelper.ExecuteScalar(command);
			if (result == null)
				return 0;
			return Convert.ToInt32(result);
		}

		/*
		 * Get assembly ID
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetAssemblyId (IDbTransaction tran, int areaId, int espaceId){
			// Returns the assembly Id for an (area, eSpace) pair, or 0 when none is stored. The Id
			// is the one CreateAssemblyDependency expects.
			IDbCommand command = DBHelper.CreateCommand(tran, "select id from ossys_assembly where area_id = @areaId and espace_id = @espaceId");
			DBHelper.AddParameter (command, "@areaId", DbType.Int32, areaId);
			DBHelper.AddParameter (command, "@espaceId", DbType.Int32, espaceId);
			object result = DBHelper.ExecuteScalar(command);
			if (result == null)
				return 0;
			return Convert.ToInt32(result);
		}


		/////////////////// SITE PROPERTIES
		/*
		 * GetSitePropertyDefinitionId
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetSitePropertyId(IDbTransaction tran, string siteSSKey, int espaceId){
			// Returns the site property definition Id as an untyped scalar, matched on exact SS
			// key and eSpace. The caller checks for the empty result before converting.
			IDbCommand command = DBHelper.CreateCommand(tran, "select Id from ossys_site_property_definition where ss_key=@siteSSKey and espace_id=@espaceId");
			DBHelper.AddParameter(command, "@siteSSKey", DbType.String, siteSSKey);
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			return DBHelper.ExecuteScalar(command);
		}
		

		/*
		 * GetSitePropertyValue
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetSitePropertyByName(IDbTransaction tran, string propertyName, string eSpaceName, string tenantName) {

			// The implicit joins tie the definition to its eSpace, the value row to its
			// definition, and the value row to the named tenant. All three names are compared
			// exactly, so case must match the stored text.
			IDbCommand command = DBHelper.CreateCommand(tran,
				"select sp.property_value from ossys_site_property_definition spd, ossys_site_property sp, ossys_espace espace, ossys_tenant tenant " + 
				"where spd.name=@propName and tenant.name = @tenantName and espace.name=@eSpaceName and spd.espace_id=espace.id and spd.id=sp.site_property_definition_id and sp.tenant_id = tenant.id");
			DBHelper.AddParameter(command, "@propName", DbType.String, propertyName);
			DBHelper.AddParameter(command, "@espaceName", DbType.String, eSpaceName);
			DBHelper.AddParameter(command, "@tenantName", DbType.String, tenantName);
			return DBHelper.ExecuteScalar(command);
		}


		/*
		 * Update a site property value for a tenant
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateSiteProperty(IDbTransaction tran, int sitePropId, int tenantId, string sitePropValue){

			// Changes an existing value row only. If the tenant has no row for this definition,
			// the UPDATE affects nothing, nothing is inserted, and the method returns without
			// error.
			IDbCommand command = DBHelper.CreateCommand(tran,
				"update ossys_site_property set property_value=@sitePropValue where site_property_definition_id=@sitePropId and tenant_id=@tenantId");

			DBHelper.AddParameter(command, "@sitePropId", DbType.Int32, sitePropId);
			DBHelper.AddParameter(command, "@tenantId", DbType.Int32, tenantId);
			DBHelper.AddParameter(command, "@sitePropValue", DbType.String, sitePropValue);
			DBHelper.ExecuteNonQuery(command);
		}
		///////////////////END SITE PROPERTIES

		/*
		 * Get the actual date from the database [getdate()]
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DateTime GetDbDatetime(IDbTransaction tran) {
			// Returns the database server's clock rather than the local one. The direct cast needs
			// the scalar to be a DateTime.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT getdate() FROM dual");
			return (DateTime)DBHelper.ExecuteScalar(command);
		}

		/*
		 * Schedules
		 */

		/*
		 * Get Timer LastRun
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DateTime GetTimerLastRun(IDbTransaction tran, int eSpaceId, int tenantId, string timerKey) {

			// Reads through a reader rather than ExecuteScalar so that a missing job, which
			// throws, can be told apart from a job whose last_run is NULL, which returns NullDate.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT last_run FROM ossys_Cyclic_Job, ossys_Meta_Cyclic_Job "
				+ "WHERE Espace_Id = @espaceid AND SS_Key = @timerkey "
				+ "AND ossys_Meta_Cyclic_Job.Id = Meta_cyclic_Job_Id AND tenant_id = @tenantid");
			DBHelper.AddParameter(cmd, "@tenantid", DbType.Int32, tenantId);
			DBHelper.AddParameter (cmd, "@espaceid", DbType.Int32, eSpaceId);
			DBHelper.AddParameter (cmd, "@timerkey", DbType.String, timerKey);
			IDataReader reader = DBHelper.ExecuteReader(cmd);
			// The reader is closed before throwing, so the connection is not left with an open
			// reader when the exception propagates.
			if (!reader.Read()) {
				reader.Close();
				throw new DataBaseException("Unable to find cyclic job");
			}

			// The column value is copied out before Close, because a closed reader can no longer
			// be indexed.
			object result = reader[0];
			reader.Close();

			// DBNull is not a DateTime, so a job that has never run returns
			// BuiltInFunction.NullDate() instead of failing the cast.
			if( !(result is DateTime) )
				return BuiltInFunction.NullDate();
			return (DateTime)result;
		}

		/*
		 * Get Timer NextRun
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DateTime GetTimerNextRun(IDbTransaction tran, int eSpaceId, int tenantId, string timerKey) {

			// Uses the same join and filter as GetTimerLastRun but reads next_run.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"SELECT ossys_Cyclic_Job.Next_Run " + 
				"FROM ossys_Cyclic_Job, ossys_Meta_Cyclic_Job " + 
				"WHERE Espace_Id = @espaceid AND SS_Key = @timerkey AND ossys_Meta_Cyclic_Job.Id = Meta_cyclic_Job_Id AND Tenant_Id = @tenantid");
			DBHelper.AddParameter(cmd, "@tenantid", DbType.Int32, tenantId);
			DBHelper.AddParameter(cmd, "@espaceid", DbType.Int32, eSpaceId);
			DBHelper.AddParameter(cmd, "@timerkey", DbType.String, timerKey);
			// Unlike GetTimerLastRun, ExecuteScalar here cannot tell a missing job from a NULL
			// next_run; both return BuiltInFunction.NullDate().
			object result = DBHelper.ExecuteScalar(cmd);
			if (!(result is DateTime))
				return BuiltInFunction.NullDate();
			return (DateTime)result;
		}

		/// <summary>
		/// Reads a cyclic job's run state under a row lock: the UPDLOCK hint on SQL Server, FOR
		/// UPDATE on Oracle. The lock lasts until the caller's transaction ends, so a claim made in
		/// that same transaction, such as SetTimerRunningBy, cannot interleave with another reader
		/// taking the same lock. It returns false when no row has the Id.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool GetCyclicJobForUpdate(IDbTransaction tran, int cyclicJobId, out DateTime isRunnSince, out string schedule, out DateTime lastRun, out DateTime nextRun, out string isRunnBy) {

			// Every out parameter gets a default first, because C# requires them assigned on all
			// paths, including the early false return. These defaults also stand in for NULL
			// columns below.
			isRunnSince = BuiltInFunction.NullDate();
			schedule = "";
			lastRun = BuiltInFunction.NullDate();
			nextRun = BuiltInFunction.NullDate();
			isRunnBy = "";

			// The lock syntax goes in different places: SQL Server takes a table hint right after
			// the table name, while Oracle takes a FOR UPDATE clause at the end of the statement.
			bool isOracle = (DBTransactionManager.DatabaseKind == DBKind.Oracle);

			//Get Cyclic Job's Info
			IDbCommand command = DBHelper.CreateCommand(tran,
				"SELECT Is_Running_Since, Schedule, Last_Run, Next_Run, Is_Running_By " +
				"FROM ossys_Cyclic_Job "+ (isOracle ? "" : " WITH ( UPDLOCK) ") +
				"WHERE id = @cyclicJobId" + (isOracle ? " FOR UPDATE" : ""));
			DBHelper.AddParameter(command, "@cyclicJobId", DbType.Int32, cyclicJobId);
			// The caller's transaction must stay open after this read, since closing the reader
			// does not release the row lock.
			IDataReader reader = DBHelper.ExecuteReader(command);
			if (!reader.Read()) {
				reader.Close();
				return false;
			}

			// Each column is read in its own try block. GetDateTime and GetString throw on a NULL
			// column, so any exception from one read leaves that field at its preset default
			// without affecting the others.
			try {
				isRunnSince = reader.GetDateTime(0);
			} catch (Exception){}

			try {
				schedule = reader.GetString(1);
			} catch (Exception){}

			try {
				lastRun = reader.GetDateTime(2);
			} catch (Exception){}

			try {
				nextRun = reader.GetDateTime(3);
			} catch (Exception){}

			try {
				isRunnBy = reader.GetString(4);
			} catch (Exception){}

			// The method returns true once the row is found, even if every column was NULL and all
			// outputs kept their defaults.
			reader.Close();
			return true;
		}


		/*
		 * Get the Cyclic Job ID given it's key and the eSpace Id and the tenant id
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetCyclicJobId(IDbTransaction tran, int eSpaceId, int tenantId, string timerKey) {

			// Resolves the concrete job row for a timer key, eSpace and tenant through the
			// meta-job join.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"SELECT ossys_Cyclic_Job.id " + 
				"FROM ossys_Cyclic_Job, ossys_Meta_Cyclic_Job " + 
				"WHERE Espace_Id = @espaceid AND SS_Key = @timerkey " +
				"AND ossys_Meta_Cyclic_Job.Id = Meta_cyclic_Job_Id" +
				" AND Tenant_Id = @tenantid");

			DBHelper.AddParameter(cmd, "@tenantid", DbType.Int32, tenantId);
			DBHelper.AddParameter(cmd, "@espaceid", DbType.Int32, eSpaceId);
			DBHelper.AddParameter(cmd, "@timerkey", DbType.String, timerKey);
			// Convert.ToInt32 maps a null scalar to 0, so a missing job returns 0 rather than
			// throwing.
			return Convert.ToInt32(DBHelper.ExecuteScalar(cmd));
		}


		/*
		 * Get Schedule
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetTimerSchedule(IDbTransaction tran, int eSpaceId, int tenantId, string timerKey) {

			// Reads the stored schedule text for the timer in the given tenant.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"SELECT ossys_Cyclic_Job.schedule " + 
				"FROM ossys_Cyclic_Job, ossys_Meta_Cyclic_Job " + 
				"WHERE Espace_Id = @espaceid AND SS_Key = @timerkey " + 
				"AND ossys_Meta_Cyclic_Job.Id = Meta_cyclic_Job_Id " +
				"AND Tenant_Id = @tenantid");
			DBHelper.AddParameter(cmd, "@tenantid", DbType.Int32, tenantId);
			DBHelper.AddParameter(cmd, "@espaceid", DbType.Int32, eSpaceId);
			DBHelper.AddParameter(cmd, "@timerkey", DbType.String, timerKey);
			object result = DBHelper.ExecuteScalar(cmd);
			// A NULL column or a missing row is not a String, so both return "".
			if (!(result is String))
				return "";
			// Trailing whitespace is trimmed, so stored padding does not reach callers. Example:
			// "abc   " returns "abc".
			return ((string)result).TrimEnd();
		}

		/*
		 * Get Schedule, Db Date and NextRun given the Cyclic Job ID
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void GetTimerScheduleNextRunAndDbDate (IDbTransaction tran, int cyclicJobId, out string schedule, out DateTime dbDate, out DateTime nextRun){

			// Fetches the schedule, the database's GETDATE() and next_run in one round trip, so
			// the current time and the job's values are read together. A missing Id throws
			// DataBaseException after the reader is closed.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT schedule , GETDATE(), next_run FROM ossys_Cyclic_Job WHERE id = @cyclicJobId");
			DBHelper.AddParameter(cmd, "@cyclicJobId", DbType.Int32, cyclicJobId);
			IDataReader reader = DBHelper.ExecuteReader(cmd);
			if (!reader.Read()) {
				reader.Close();
				throw new DataBaseException("Unable to find cyclic job with id "+cyclicJobId);
			}

			// schedule and nextRun are preset because their getters throw on NULL; a NULL schedule
			// leaves "" and a NULL next_run leaves NullDate.
			schedule = "";
			try {
				schedule = reader.GetString(0);
			} catch (Exception) {}

			// dbDate has no guard: GETDATE() always yields a value, so the getter is expected to
			// succeed.
			dbDate = reader.GetDateTime(1);

			nextRun = BuiltInFunction.NullDate();
			try {
				nextRun = reader.GetDateTime(2);
			} catch (Exception) {}

			reader.Close();
		}


		/*
		 * Set Timer Schedule
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTimerSchedule(IDbTransaction tran, int eSpaceId, int tenantId, string timerKey, string schedule) {
			// The subquery resolves the meta job by eSpace and key, and the tenant limits the
			// update to one job row. When nothing matches, the update affects no rows and no error
			// is raised, unlike the Id-based setters below.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET Schedule = @schedule " + 
				"WHERE Tenant_Id = @tenantid " + 
				"AND Meta_cyclic_Job_Id =(SELECT id FROM ossys_Meta_Cyclic_Job WHERE Espace_Id = @espaceid AND SS_Key = @timerkey)");
			DBHelper.AddParameter(cmd, "@tenantid", DbType.Int32, tenantId);
			DBHelper.AddParameter(cmd, "@espaceid", DbType.Int32, eSpaceId);
			DBHelper.AddParameter(cmd, "@timerkey", DbType.String, timerKey);
			DBHelper.AddParameter(cmd, "@schedule", DbType.String, schedule);
			DBHelper.ExecuteNonQuery(cmd);
		}



		/*
		 * Set Timer Next Run
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTimerNextRun(IDbTransaction tran, int eSpaceId, int tenantId, string timerKey, DateTime nextRun) {
			// Follows the same subquery pattern as SetTimerSchedule; an unknown key or tenant
			// updates nothing without error.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET next_run = @nextrun " + 
				"WHERE Tenant_Id = @tenantid "+
				"AND Meta_cyclic_Job_Id =(SELECT id FROM ossys_Meta_Cyclic_Job WHERE Espace_Id = @espaceid AND SS_Key = @timerkey)");
			DBHelper.AddParameter(cmd, "@tenantid", DbType.Int32, tenantId);
			DBHelper.AddParameter(cmd, "@espaceid", DbType.Int32, eSpaceId);
			DBHelper.AddParameter(cmd, "@timerkey", DbType.String, timerKey);
			DBHelper.AddParameter(cmd, "@nextrun", DbType.DateTime, nextRun);
			DBHelper.ExecuteNonQuery(cmd);
		}

		/*
		 * Set Timer Next Run
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTimerNextRun(IDbTransaction tran, int cyclicJobId, DateTime nextRun) {
			// This overload targets the job row by its Id.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET next_run = @nextrun " +
				"WHERE Id = @cyclicjobid");
			DBHelper.AddParameter(cmd, "@cyclicjobid", DbType.Int32, cyclicJobId);
			DBHelper.AddParameter(cmd, "@nextrun", DbType.DateTime, nextRun);
			// ExecuteNonQuery's affected-row count is used as an existence check: 0 rows means no
			// job has the Id, and that raises DataBaseException.
			if (DBHelper.ExecuteNonQuery(cmd) == 0)
				throw new DataBaseException("Unable to find cyclic job with id "+cyclicJobId);
		}

		/*
		 * Set Timer Last Run
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTimerLastRun(IDbTransaction tran, int cyclicJobId, DateTime lastRun, int duration) {
			// Records a finished run. It stores last_run and the duration and releases the running
			// claim by setting is_running_since to NULL and is_running_by to a single space.
			// ClearTimerRunningBy binds an empty string to is_running_by instead.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET last_run = @lastrun , last_duration = @duration , is_running_since = null, is_running_by = ' ' " +
				"WHERE Id = @cyclicjobid");
			DBHelper.AddParameter(cmd, "@cyclicjobid", DbType.Int32, cyclicJobId);
			DBHelper.AddParameter(cmd, "@lastrun", DbType.DateTime, lastRun);
			DBHelper.AddParameter(cmd, "@duration", DbType.Int32, duration);
			if (DBHelper.ExecuteNonQuery(cmd) == 0)
				throw new DataBaseException("Unable to find cyclic job with id "+cyclicJobId);
		}

		/*
		 * Returns the information about a cyclic job
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetCyclicJobInfo (IDbTransaction tran, int espaceId, string timerSSKey, int tenantId){

			// Returns Id and Is_Running_Since under the same row lock as GetCyclicJobForUpdate,
			// but looked up by eSpace, timer key and tenant. The lock is held until the caller's
			// transaction ends, not until the reader is closed.
			bool isOracle = (DBTransactionManager.DatabaseKind == DBKind.Oracle);

			//Get Cyclic Job's Info
			IDbCommand command = DBHelper.CreateCommand(tran,
				"SELECT ossys_Cyclic_Job.Id, Is_Running_Since " +
				"FROM ossys_Cyclic_Job " + (isOracle ? "" : " WITH (UPDLOCK)") + ", ossys_Meta_Cyclic_Job " + 
				"WHERE Meta_Cyclic_Job_Id=ossys_Meta_Cyclic_Job.Id AND eSpace_Id=@espaceId AND SS_Key=@timerSSKey AND Tenant_Id=@tenantId" + (isOracle ? " FOR UPDATE" : ""));
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter(command, "@timerSSKey", DbType.String, timerSSKey);
			DBHelper.AddParameter(command, "@tenantId", DbType.Int32, tenantId);
			// The reader is returned open; the caller must read it and close it before running
			// other commands that need the connection.
			return DBHelper.ExecuteReader(command);
		}

		/*
		 * Set Timer RunningSince=now , IsRunningBy = isRunningBy
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTimerRunningBy(IDbTransaction tran, int timerId, string isRunningBy){

			// Claims the job: it stamps is_running_since with the database's GETDATE() and stores
			// the runner. Run in the same transaction after one of the locked reads, the check and
			// the claim cannot interleave with another runner's.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET is_running_since=GETDATE() , is_running_by = @isRunningBy " +
				"WHERE Id=@timerId");
			DBHelper.AddParameter (cmd, "@timerId", DbType.Int32, timerId);
			DBHelper.AddParameter(cmd, "@isRunningBy", DbType.String, isRunningBy);
			if (DBHelper.ExecuteNonQuery(cmd) == 0) 
				throw new DataBaseException("Unable to update timer. No rows affected");
		}


		/*
		 * Clear Timer RunningSince , IsRunningBy
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ClearTimerRunningBy(IDbTransaction tran, int timerId) {

			// Releases a claim without touching last_run or last_duration, so the job stays as it
			// was before SetTimerRunningBy.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET is_running_since=@nulldate , is_running_by = @isRunningBy " +
				"WHERE Id=@timerId");
			DBHelper.AddParameter (cmd, "@timerId", DbType.Int32, timerId);
			DBHelper.AddParameter(cmd, "@isRunningBy", DbType.String, "");
			// A database NULL: TestAndSetTimerNextRun takes only a NULL is_running_since as free.
			DBHelper.AddParameter(cmd, "@nulldate", DbType.DateTime, DBNull.Value);

			// An unknown Id affects no rows and raises DataBaseException, the same as
			// SetTimerRunningBy.
			if (DBHelper.ExecuteNonQuery(cmd) == 0) 
				throw new DataBaseException("Unable to update timer. No rows affected");
		}

		/*
		 * Force the next run of the cyclic job
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateCyclicJob(IDbTransaction tran, int cyclicJobId) {

			// Sets next_run to the database's current time, forcing the job's next run to "now" as
			// the database sees it. An unknown Id raises DataBaseException.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"UPDATE ossys_Cyclic_Job SET Next_Run=GETDATE() WHERE Id=@timerId");
			DBHelper.AddParameter (cmd, "@timerId", DbType.Int32, cyclicJobId);

			if (DBHelper.ExecuteNonQuery(cmd) == 0) 
				throw new DataBaseException("Unable to update timer. No rows affected");
		}


		#endregion

		#region Multi-tenancy

		/*
		 * Get Tenant ID from the eSpace id
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetTenantIdByEspaceId (IDbTransaction tran, int espaceId){
			// TOP 1 is added only for SQL Server; the Oracle text has no row limit, and
			// ExecuteScalar still takes the first row. There is no ORDER BY, so with several
			// tenants the database decides which one comes back.
			bool isOracle = (DBTransactionManager.DatabaseKind == DBKind.Oracle);
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT " + (isOracle ? "" : " TOP 1") + " id from ossys_tenant WHERE espace_id=@espaceId");
			DBHelper.AddParameter(command, "@espaceId", DbType.Int32, espaceId);
			object result = DBHelper.ExecuteScalar(command);
			// Both an empty result and a NULL id map to 0, which callers read as "no tenant".
			if (result == null || result == DBNull.Value)
				return 0;
			return Convert.ToInt32(result);
		}

		/*
		 * Get Tenant ID from the eSpace name
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetTenantIdByEspaceName (IDbTransaction tran, string eSpaceName){
			bool isOracle = (DBTransactionManager.DatabaseKind == DBKind.Oracle);
			// Despite the argument's name, the value is compared with ossys_tenant.name, exactly
			// and case-sensitively as stored. As above, TOP 1 applies on SQL Server only and there
			// is no ordering.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT " + (isOracle ? "" : " TOP 1") + " id from ossys_tenant WHERE name=@espaceName");
			DBHelper.AddParameter(command, "@espaceName", DbType.String, eSpaceName);
			object result = DBHelper.ExecuteScalar(command);
			if (result == null || result == DBNull.Value)
				return 0;
			return Convert.ToInt32(result);
		}

		/*
		 * Get Tenant ID from the eSpace key
		 * Get 1st tenant.
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetTenantIdByEspaceKey(IDbTransaction tran, string eSpaceKey) {
			bool isOracle = (DBTransactionManager.DatabaseKind == DBKind.Oracle);
			// Joins tenants to their eSpace by the eSpace key. With several tenants on one eSpace
			// the first row wins, in whatever order the database returns it.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT " + (isOracle ? "" : " TOP 1") + " ossys_tenant.id FROM ossys_tenant INNER JOIN ossys_espace ON ossys_tenant.espace_id = ossys_espace.id WHERE ossys_espace.ss_key=@espaceKey");
			DBHelper.AddParameter(command, "@espaceKey", DbType.String, eSpaceKey);
			object result = DBHelper.ExecuteScalar(command);
			if (result == null || result == DBNull.Value)
				return 0;
			return Convert.ToInt32(result);
		}



		/*
		 * Get Tenant ID from the eSpace name and the tenant name
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetTenantIdByName (IDbTransaction tran, string eSpaceName, string tenantName){

			// The tenant is found by both names, eSpace and tenant, compared exactly. The result
			// is the raw scalar, and the caller handles the empty case.
			IDbCommand command = DBHelper.CreateCommand(tran, "SELECT tenant.id from ossys_tenant tenant, ossys_espace espace " +
				"WHERE espace.name=@espaceName and tenant.espace_id = espace.id and tenant.name=@tenantName" );
			DBHelper.AddParameter(command, "@espaceName", DbType.String, eSpaceName);
			DBHelper.AddParameter(command, "@tenantName", DbType.String, tenantName);
			return DBHelper.ExecuteScalar(command);
		}

		#region SIte Properties and Configuration and Activation

		/*
		 * Return 'Site Properties definitions and values' for a given 'espaceId/tenantId'
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetSitePropertiesInfo(IDbTransaction tran, int espaceId, int tenantId){
			// Returns one row per active definition of the eSpace. Value comes from a correlated
			// subquery, so it is NULL when the tenant has no stored value, and Default_Value is
			// returned beside it. That subquery must find at most one value row per tenant and
			// definition.
			IDbCommand cmd = DBHelper.CreateCommand(tran, 
				"SELECT spd.Id, spd.SS_Key, spd.Name, spd.Data_Type, spd.Default_Value, " 
				+ "(SELECT Property_Value FROM ossys_Site_Property WHERE Tenant_Id=@tenantId AND Site_Property_Definition_Id=spd.Id) AS Value,"
				+ " e.name as Espace_Name "
				+ "FROM ossys_Site_Property_Definition spd INNER JOIN ossys_espace e ON e.id=spd.espace_id WHERE spd.Is_Active=1 and spd.Espace_Id=@espaceId");
			DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, espaceId);
			DBHelper.AddParameter(cmd, "@tenantId", DbType.Int32, tenantId);
			return DBHelper.ExecuteReader(cmd);
		}

		/*
		 * Return the site properties of all producers for a given espace's tenant.
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetProducerSitePropertiesInfo (IDbTransaction tran, int espaceId){

			// Lists site property values of the producers referenced by this eSpace's current
			// version, skipping multi-tenant producers and inactive definitions. The first column
			// is the value row's Id, not the definition Id, and a producer with values for several
			// tenants yields one row per value.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
			"select sp.id, spd.ss_key, spd.name, spd.data_type, spd.default_value, sp.property_value, spd.espace_id, esp.name as Espace_Name from ossys_espace esp " +
					"inner join ossys_site_property_definition spd on spd.espace_id = esp.id " +
					"inner join ossys_site_property sp on sp.site_property_definition_id = spd.id " +
					"where " +
					"spd.IS_ACTIVE = 1 and " +
					"esp.IS_MULTITENANT != 1 and " +
					"esp.ss_key in ( " +
						"select producer_ss_key " + 
							"from ossys_espace_reference " + 
							"where consumer_version_id = (select version_id from ossys_espace where id = @espaceId))"
			);
			DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, espaceId);
			return DBHelper.ExecuteReader(cmd);
		}

		/*
		 * Return a list of all the eSpace's producers
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetProducers (IDbTransaction tran, int espaceId){
			// Resolves the producer eSpace Ids through ossys_espace_reference, using the
			// consumer's version_id. The embedded CR, LF and tab characters are only whitespace
			// inside the SQL text.
			IDbCommand cmd = DBHelper.CreateCommand(tran, 
			    "select esp.id\r\n"
				+"				from ossys_espace_reference osr inner join ossys_espace esp\r\n"
				+"				on osr.producer_ss_key = esp.ss_key\r\n"
				+"				where consumer_version_id = (select version_id from ossys_espace where id = @espaceId)"
			);
			DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, espaceId);
			return DBHelper.ExecuteReader(cmd);
		}


		/*
		 * Get eSpace Config info
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetEspaceConfigInfo (IDbTransaction tran, int espaceId){
			// Returns the eSpace's Name/Val configuration pairs as an open reader that the caller
			// must close.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT Name, Val from ossys_espace_configuration where Espace_Id=@espaceId");
			DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, espaceId);
			return DBHelper.ExecuteReader(cmd);
		}

		/*
		 * Get tenant info
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetTenantInfo (IDbTransaction tran, string tenantName, int espaceId){
			// The tenant name is matched regardless of case, both sides uppercased, within one
			// eSpace; tenantName must not be null.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "select Id, Is_Active, Name from ossys_Tenant where upper(Name)=@tenantName and Espace_id=@espaceId");
			DBHelper.AddParameter(cmd, "@tenantName", DbType.String, tenantName.ToUpper());
			DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, espaceId);
			return DBHelper.ExecuteReader(cmd);
		}

		/*
		 * Is tenant active
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetTenantActive (IDbTransaction tran, int tenantId){
			// The reader has no rows when the tenant Id is unknown, so the caller must check
			// Read() before using Is_Active.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT Is_Active FROM ossys_Tenant WHERE Id=@tenantId");
			DBHelper.AddParameter(cmd, "@tenantId", DbType.Int32, tenantId);
			return DBHelper.ExecuteReader(cmd);
		}

		/*
		 * Get eSpace entry name and their respective id's
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetSMSEntriesInfo (IDbTransaction tran, int espaceId){
			// Only active SMS entries of the eSpace are returned, each with its Id, SS key and
			// name.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT id, SS_Key, Name FROM ossys_sms_entry WHERE espace_id=@espaceId AND Is_Active = 1");
			DBHelper.AddParameter (cmd, "@espaceId", DbType.Int32, espaceId);
			return DBHelper.ExecuteReader(cmd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetPhoneNumber(IDbTransaction tran, int entryId, int tenantId) {
			// Returns the physical phone number for the entry and tenant, only when both the
			// virtual and the physical number are active. It is the first row's value when several
			// match, or the empty result when none do.
			IDbCommand cmd = DBHelper.CreateCommand(tran, 
				"select Phone_Number from ossys_Virtual_Number, ossys_Physical_Number where "
				+ "ossys_Virtual_Number.Smsentry_Id=@entryId AND ossys_Virtual_Number.Tenant_Id=@tenantId "
				+ "AND ossys_Virtual_Number.Physical_Number_Id=ossys_Physical_Number.Id AND ossys_Virtual_Number.Is_Active=1 AND ossys_Physical_Number.Is_Active=1");
			DBHelper.AddParameter (cmd, "@entryId", DbType.Int32, entryId);
			DBHelper.AddParameter (cmd, "@tenantId", DbType.Int32, tenantId);

			return DBHelper.ExecuteScalar(cmd);
		}

		/*
		 * Get eSpace ID, Key, Multi-tenant and User Provider flags
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetEspaceInfo (IDbTransaction tran, string espaceName){
			// Matches the eSpace name regardless of case, by uppercasing both sides, and returns
			// the flags as an open reader.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "select Id, SS_Key, Is_Multitenant, Is_User_Provider from ossys_Espace where upper(Name)=@espaceName");
			DBHelper.AddParameter (cmd, "@espaceName", DbType.String, espaceName.ToUpper());
			return DBHelper.ExecuteReader(cmd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetParameterValue (IDbTransaction tran, string parmName){
			// Looks up a parameter value by name, ignoring case on both sides. The raw scalar is
			// returned: empty result when the name is unknown, DBNull when the value is NULL.
			// GetServerVersion depends on this.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT Val FROM ossys_Parameter Parameter where upper(Name)=@parmName");
			DBHelper.AddParameter (cmd, "@parmName", DbType.String, parmName.ToUpper());
			return DBHelper.ExecuteScalar(cmd);
		}

		/*
		 * Create a new Parameter
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CreateParameter (IDbTransaction tran, string name, string val){
			// The name is stored exactly as given. Lookups by GetParameterValue and
			// UpdateParameter uppercase both sides, so later matches ignore case.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "INSERT INTO ossys_parameter (name, val) VALUES (@name, @val)");
			DBHelper.AddParameter (cmd, "@name", DbType.String, name);
			DBHelper.AddParameter (cmd, "@val", DbType.String, val);
			DBHelper.ExecuteNonQuery(cmd);
		}


		/*
		 * Update a Parameter
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool UpdateParameter (IDbTransaction tran, string name, string val){
			// Returns true when at least one row changed. False means no parameter with that name
			// exists, so a caller can fall back to CreateParameter.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "UPDATE ossys_parameter set val=@val where upper(name)=@name");
			DBHelper.AddParameter (cmd, "@name", DbType.String, name.ToUpper());
			DBHelper.AddParameter (cmd, "@val", DbType.String, val);
			return DBHelper.ExecuteNonQuery(cmd) > 0;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetVersionIdFromEspaceId(IDbTransaction tran, int eSpaceId) {
			// Returns the eSpace's version_id as an untyped scalar; GetProducerSitePropertiesInfo
			// and GetProducers resolve references through the same column.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "SELECT version_id from ossys_espace where id=@espaceId");
			DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, eSpaceId);
			return DBHelper.ExecuteScalar(cmd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DataSet GetActionAndBlockReferencesInfo(IDbTransaction tran, int eSpaceVersionId) {

			// Finds the distinct producer eSpaces, by Id and version, whose published version is
			// referenced by the given consumer version through Action, WebWidget or WapWidget
			// references. The int is written into the SQL text as a number rather than bound as a
			// parameter.
			IDbCommand cmd = DBHelper.CreateCommand(tran,
				"SELECT distinct ossys_espace.id, version_id from ossys_espace inner join ossys_espace_reference on version_id = published_prod_version_id where consumer_version_id = " + eSpaceVersionId
				+ " and (kind = 'Action' or kind = 'WebWidget' or kind = 'WapWidget')");
			// The result is filled into a DataSet, so no reader is left open on the connection.
			return DBHelper.CreateAndFillDataSet(cmd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetServerVersion(IDbTransaction tran) {
			// Reads the "version" parameter through GetParameterValue; both a missing row and a
			// NULL value give an empty string.
			object result = GetParameterValue(tran, "version");
			if (result == null || result == DBNull.Value)
				return String.Empty;
			return Convert.ToString(result);
		}

		/*
		 * Get callbacks by eSpace
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDataReader GetCallbacksByEspace(IDbTransaction tran, int eSpaceId) {

			// Returns callback rows for the eSpace's active tenants plus the rows with no tenant.
			// SELECT * means the column order follows the table definition.
			IDbCommand cmd = DBHelper.CreateCommand(tran, 
				"SELECT * FROM ossys_callback_URL WHERE tenantId in (SELECT id FROM ossys_tenant WHERE eSpace_Id = @eSpaceId AND is_active = 1) OR tenantId is null");
			DBHelper.AddParameter(cmd, "@eSpaceId", DbType.Int32, eSpaceId);
			return DBHelper.ExecuteReader(cmd);
		}

		#endregion
		#endregion

		#region LOGGING

		/*
		 * Inserts an error log entry.
		 * It returns the number of rows inserted.
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateErrorLog(IDbTransaction trans, Log.ErrorLog log, int cycleSize) {

			//Get the SP
			IDbCommand command;
			// On SQL Server the log row goes through the insert_oslog_Error stored procedure;
			// other database kinds run the inline INSERT. Both forms use the same parameter names,
			// so the binding below serves either.
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
				command = DBHelper.CreateCommand(trans, "insert_oslog_Error");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				command = DBHelper.CreateCommand(trans, "insert into oslog_Error(\r\n					  id, instant, session_id, user_id, espace_id, tenant_id, message, stack, module_name, server, cycle) values \r\n					(@Id,@Instant,@Session_Id,@User_Id,@Espace_Id,@Tenant_Id,@Message,@Stack,@Module_Name,@Server,@Cycle)");
			}

			// Each string is passed through RuntimePlatformUtils.NoNull and then
			// RuntimePlatformUtils.Trunc with the per-field length shown, here 50, 24, 2000, 15
			// and 50, before binding.
			DBHelper.AddParameter(command, "@Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Id),50));
			DBHelper.AddParameter(command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter(command, "@Session_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.SessionId),24));
			DBHelper.AddParameter(command, "@User_Id", DbType.Int32, log.UserId);
			DBHelper.AddParameter(command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter(command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter(command, "@Message", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message),2000));
			DBHelper.AddParameter(command, "@Stack", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Stack),2000));
			DBHelper.AddParameter(command, "@Module_Name", DbType.String,  RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ModuleName),15));
			DBHelper.AddParameter(command, "@Server", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Server),50));
			// Cycle is computed by Logger.CalculateIndex from the entry's Instant and the
			// cycleSize argument; every log writer in this region computes it the same way.
			DBHelper.AddParameter(command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));
			// Returns the affected-row count reported for the insert.
			return DBHelper.ExecuteNonQuery(command);
		}

		/// <summary>
		/// Writes one general log entry; the SQL Server versus inline INSERT choice and the string
		/// limits follow the same pattern as CreateErrorLog.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateGeneralLog(IDbTransaction trans, Log.GeneralLog log, int cycleSize) {

			//Get the SP
			IDbCommand command;
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
				command = DBHelper.CreateCommand(trans, "insert_oslog_General");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				command = DBHelper.CreateCommand(trans, @"INSERT INTO oslog_general
					       ( Instant, Session_Id, User_Id, Espace_Id, Tenant_Id, Message, Message_Type, Module_Name, Error_Id, Cycle)
					VALUES (@Instant,@Session_Id,@User_Id,@Espace_Id,@Tenant_Id,@Message,@Message_Type,@Module_Name,@Error_Id,@Cycle)");
			}

			DBHelper.AddParameter(command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter(command, "@Session_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.SessionId),24));
			DBHelper.AddParameter(command, "@User_Id", DbType.Int32, log.UserId);
			DBHelper.AddParameter(command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter(command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter(command, "@Message", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message),200));
			DBHelper.AddParameter(command, "@Message_Type", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.MessageType),10));
			DBHelper.AddParameter(command, "@Module_Name", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ModuleName),15));
			DBHelper.AddParameter(command, "@Error_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ErrorId),50));
			DBHelper.AddParameter(command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));
			// Unlike the other log writers here, this one runs through
			// DBHelper.ExecuteNonQueryWithoutSlowSqlLog rather than ExecuteNonQuery.
			return DBHelper.ExecuteNonQueryWithoutSlowSqlLog(command);
		}

		/// <summary>
		/// Writes one screen log entry, including the session size, request count and view state
		/// size values as Int32 parameters.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateScreenLog(IDbTransaction trans, Log.ScreenLog log, int cycleSize) {

			//Get the SP
			IDbCommand command;
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer) {
				command = DBHelper.CreateCommand(trans, "insert_oslog_Screen");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				command = DBHelper.CreateCommand(trans, @"INSERT INTO oslog_screen
					       ( Instant, Session_Id, User_Id, Espace_Id, Tenant_Id, Screen, Duration, Msisdn, Screen_Type, Executed_By, Cycle, Session_Bytes, Session_Requests, Viewstate_Bytes)
                    VALUES (@Instant,@Session_Id,@User_Id,@Espace_Id,@Tenant_Id,@Screen,@Duration,@Msisdn,@Screen_Type,@Executed_By,@Cycle,@Session_Bytes,@Session_Requests,@Viewstate_Bytes)");
			}


			DBHelper.AddParameter (command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter (command, "@Session_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.SessionId),24));
			DBHelper.AddParameter (command, "@User_Id", DbType.Int32, log.UserId);
			DBHelper.AddParameter (command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter (command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter (command, "@Screen", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Screen),50));
			DBHelper.AddParameter (command, "@Duration", DbType.Int32, log.Duration);
			DBHelper.AddParameter (command, "@Msisdn", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Msisdn),20));
			DBHelper.AddParameter (command, "@Screen_Type", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ScreenType),10));
			DBHelper.AddParameter (command, "@Executed_By", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ExecutedBy),50));
			DBHelper.AddParameter (command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));
			DBHelper.AddParameter (command, "@Session_Bytes", DbType.Int32, log.SessionBytes);
			DBHelper.AddParameter (command, "@Session_Requests", DbType.Int32, log.SessionRequests);
			DBHelper.AddParameter (command, "@Viewstate_Bytes", DbType.Int32, log.ViewstateBytes);
			return DBHelper.ExecuteNonQuery(command);
		}
		
		/// <summary>
		/// Writes one cyclic job log entry; Should_Have_Run_At and Next_Run are bound as DateTime
		/// values taken straight from the entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateCyclicJobLog(IDbTransaction trans, Log.CyclicJobLog log, int cycleSize) {

			//Get the SP
			IDbCommand command;
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
				command = DBHelper.CreateCommand(trans, "insert_oslog_Cyclic_Job");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				command = DBHelper.CreateCommand(trans, @"INSERT INTO oslog_cyclic_job
						   ( Instant, Espace_Id, Tenant_Id, Duration, Executed_By, Cyclic_Job_Key, Error_Id, Should_Have_Run_At, Next_Run, Cycle)
					VALUES (@Instant,@Espace_Id,@Tenant_Id,@Duration,@Executed_By,@Cyclic_Job_Key,@Error_id,@Should_Have_Run_At,@Next_Run,@Cycle)");
			}

			DBHelper.AddParameter(command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter(command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter(command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter(command, "@Duration", DbType.Int32, log.Duration);
			DBHelper.AddParameter(command, "@Executed_By", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ExecutedBy),50));
			DBHelper.AddParameter(command, "@Cyclic_Job_Key", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.CyclicJobKey),20));
			DBHelper.AddParameter(command, "@Error_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ErrorId),50));
			DBHelper.AddParameter(command, "@Should_Have_Run_At", DbType.DateTime, log.ShouldHaveRunAt);
			DBHelper.AddParameter(command, "@Next_Run", DbType.DateTime, log.NextRun);
			DBHelper.AddParameter(command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));
			return DBHelper.ExecuteNonQuery(command);
		}

		/// <summary>
		/// Writes one SMS log row per MSISDN in the message. The shared fields are bound once, the
		/// fields that differ between originated and terminated messages are bound by type, and the
		/// command is then re-executed for each number.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateSmsLog(IDbTransaction trans, Log.SmsLog log, int cycleSize) {

			//Create the message parameters.
			BridaNia.HubEdition.SMS.MobileMessage message = log.Message;

			//Get the SP
			IDbCommand command;
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
				command = DBHelper.CreateCommand(trans, "insert_oslog_Sms");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				// TYPE is quoted as an identifier in the inline INSERT, and its placeholder is
				// written @"Type" to match.
				command = DBHelper.CreateCommand(trans,
					"INSERT INTO oslog_sms " + 
					"( Instant, Espace_Id, Tenant_Id, Error_Id, User_Id, Tenant_Path, Screen_Name, DLR_Status, Large_Account, Message, Message_Id, Connection, Custom_1, Custom_2, Custom_3, \"TYPE\", Custom_Id, Original_Message_Id, Billing_Description, Billing_Code, Operator_Code, Cycle, Msisdn) " + 
					"VALUES (@Instant,@Espace_Id,@Tenant_Id,@Error_Id,@User_Id,@Tenant_Path,@Screen_Name,@DLR_Status,@Large_Account,@Message,@Message_Id,@Connection,@Custom_1,@Custom_2,@Custom_3,@\"Type\",@Custom_Id,@Original_Message_id,@Billing_Description,@Billing_Code,@Operator_Code,@Cycle,@Msisdn)");
			}

			DBHelper.AddParameter(command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter(command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter(command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter(command, "@Error_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Error_Id),50));
			DBHelper.AddParameter(command, "@User_Id", DbType.Int32, log.UserId);
			DBHelper.AddParameter(command, "@Tenant_Path", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Tenant_Path),56));
			DBHelper.AddParameter(command, "@Screen_Name", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Screen_Name),50));
			DBHelper.AddParameter(command, "@DLR_Status", DbType.Int32, log.DLR_Status);
			DBHelper.AddParameter(command, "@Large_Account", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.LargeAccount), 50));
			DBHelper.AddParameter(command, "@Message", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.Message),480));
			DBHelper.AddParameter(command, "@Message_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.MessageId),50));
			DBHelper.AddParameter(command, "@Connection", DbType.String,  RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.Connection),50));
			DBHelper.AddParameter(command, "@Custom_1", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.Custom1),50));
			DBHelper.AddParameter(command, "@Custom_2", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.Custom2),50));
			DBHelper.AddParameter(command, "@Custom_3", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Message.Custom3),50));

			// Declared up front, but only the variable for the matching branch is assigned and
			// read.
			BridaNia.HubEdition.SMS.MobileOriginatedMessage mo;
			BridaNia.HubEdition.SMS.MobileTerminatedMessage mt;

			//Discover the message type
			if (message is BridaNia.HubEdition.SMS.MobileOriginatedMessage) {
				mo = (BridaNia.HubEdition.SMS.MobileOriginatedMessage)message;
				// The Type parameter name depends on the database kind so it matches the command:
				// "@Type" for the stored procedure, "@\"Type\"" for the inline text. For
				// originated messages the billing fields are blank and Custom_Id is 0.
				if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
					DBHelper.AddParameter(command, "@Type", DbType.String, "MO");
				}
				else {
					DBHelper.AddParameter(command, "@\"Type\"", DbType.String, "MO");
				}
				DBHelper.AddParameter(command, "@Custom_Id", DbType.Int32, 0);
				DBHelper.AddParameter(command, "@Original_Message_Id", DbType.String, "");
				DBHelper.AddParameter(command, "@Billing_Description", DbType.String, "");
				DBHelper.AddParameter(command, "@Billing_Code", DbType.String, "");
				DBHelper.AddParameter(command, "@Operator_Code", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(mo.OperatorCode),20));
			}
			else if (message is BridaNia.HubEdition.SMS.MobileTerminatedMessage) {
				// For terminated messages the Custom_Id, original message Id, billing fields and
				// operator code come from the message, each string cut to its listed length.
				mt = (BridaNia.HubEdition.SMS.MobileTerminatedMessage)message;
				if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
					DBHelper.AddParameter(command, "@Type", DbType.String, "MT");
				}
				else {
					DBHelper.AddParameter(command, "@\"Type\"", DbType.String, "MT");
				}
				DBHelper.AddParameter(command, "@Custom_Id", DbType.Int32, mt.CustomId);
				DBHelper.AddParameter(command, "@Original_Message_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(mt.OriginalMessageId),50));
				DBHelper.AddParameter(command, "@Billing_Description", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(mt.BillingDescription),80));
				DBHelper.AddParameter(command, "@Billing_Code", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(mt.BillingCode),20));
				DBHelper.AddParameter(command, "@Operator_Code", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(mt.OperatorCode),20));
			}

			// Cycle is computed from Instant and cycleSize as in the other log writers.
			DBHelper.AddParameter(command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));

			//We don't create an sms log record for the general case, we create one for every msisdn and launch this command as many times as the msisdns are.
			//This way, there are no parameter collection miss matches on the stored procedure
			IDbDataParameter msisdn = DBHelper.AddParameter(command, "@MSISDN", DbType.String, "");
			// rowCount sums the rows inserted across all executions of the reused command.
			int rowCount = 0;
			// The MSISDN string is trimmed and split on single spaces. Example: "111 222" gives
			// two executions; "111  222" gives "111", "" and "222", so three. log.Message.MSISDN
			// must not be null.
			string[] msisdns = log.Message.MSISDN.Trim().Split(' ');
			foreach (string curMsisdn in msisdns) {
				// An empty piece is stored as a single space rather than skipped. An MSISDN of ""
				// still produces one row.
				if (curMsisdn.Length == 0) {
					msisdn.Value = " ";
				} else {
					msisdn.Value = RuntimePlatformUtils.Trunc(curMsisdn,50);
				}
				// Only the @MSISDN value changes between executions; all other parameters keep the
				// values bound above.
				rowCount += DBHelper.ExecuteNonQuery(command);
			}


			// Returns the total rows inserted, normally one per MSISDN piece.
			return rowCount;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateWebServiceLog(IDbTransaction trans, Log.WebServiceLog log, int cycleSize) {

			//Get the SP
			IDbCommand command;
			// Writes one web service call log; the stored procedure and inline INSERT split
			// matches the other writers.
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
				command = DBHelper.CreateCommand(trans, "insert_oslog_Web_Service");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				command = DBHelper.CreateCommand(trans, "INSERT INTO oslog_Web_Service " + 
					"( Instant, Duration, Name, Method, Espace_Id, Tenant_Id, Client_Ip, Executed_By, Error_Id, Cycle) " + 
					"VALUES (@Instant,@Duration,@Name,@Method,@Espace_Id,@Tenant_Id,@Client_Ip,@Executed_By,@Error_Id,@Cycle)");
			}

			// Strings go through NoNull and Trunc with limits 50, 50, 100, 100 and 15, and Cycle
			// is derived from Instant and cycleSize.
			DBHelper.AddParameter(command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter(command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter(command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter(command, "@Duration", DbType.Int32, log.Duration);
			DBHelper.AddParameter(command, "@Executed_By", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ExecutedBy),50));
			DBHelper.AddParameter(command, "@Error_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ErrorId),50));
			DBHelper.AddParameter(command, "@Name", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Name),100));
			DBHelper.AddParameter(command, "@Method", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Method),100));
			DBHelper.AddParameter(command, "@Client_IP", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Client_IP),15));
			DBHelper.AddParameter(command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));
			return DBHelper.ExecuteNonQuery(command);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CreateWebReferenceLog(IDbTransaction trans, Log.WebReferenceLog log, int cycleSize) {

			//Get the SP
			IDbCommand command;
			// Writes one outbound web reference log. The URL is cut to 1000 characters and the
			// method to 100 before binding.
			if (DBTransactionManager.DatabaseKind == DBKind.SqlServer){
				command = DBHelper.CreateCommand(trans, "insert_oslog_Web_Reference");
				command.CommandType = System.Data.CommandType.StoredProcedure;
			}
			else {
				command = DBHelper.CreateCommand(trans, 
					"INSERT INTO oslog_Web_Reference " +
					"( Instant, Espace_Id, Tenant_Id, Duration, Executed_By, URL, Error_Id, Method, Cycle) " +
					"VALUES (@Instant,@Espace_Id,@Tenant_Id,@Duration,@Executed_By,@URL,@Error_Id,@Method,@Cycle)");
			}

			DBHelper.AddParameter(command, "@Instant", DbType.DateTime, log.Instant);
			DBHelper.AddParameter(command, "@Espace_Id", DbType.Int32, log.EspaceId);
			DBHelper.AddParameter(command, "@Tenant_Id", DbType.Int32, log.TenantId);
			DBHelper.AddParameter(command, "@Duration", DbType.Int32, log.Duration);
			DBHelper.AddParameter(command, "@Executed_By", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Executed_By),50));
			DBHelper.AddParameter(command, "@URL", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.URL),1000));
			DBHelper.AddParameter(command, "@Error_Id", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.ErrorId),50));
			DBHelper.AddParameter(command, "@Method", DbType.String, RuntimePlatformUtils.Trunc(RuntimePlatformUtils.NoNull(log.Method),100));
			DBHelper.AddParameter(command, "@Cycle", DbType.Int32, BridaNia.HubEdition.RuntimePlatform.Log.Logger.CalculateIndex(log.Instant, cycleSize));
			return DBHelper.ExecuteNonQuery(command);
		}	
		#endregion

		#region License Check
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int CountEspaceEndUsers(IDbTransaction tran, int eSpaceId) {
			// The LEFT JOIN keeps tenants with no users. COUNT(ossys_User.Id) ignores the NULL Ids
			// those produce, so they add 0. Tenants and users count when Is_Active is '1' or NULL;
			// every other value is excluded.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "select count(ossys_User.Id) from ossys_Tenant left join ossys_User on ossys_Tenant.Id = ossys_User.Tenant_Id where ossys_Tenant.Espace_Id = @eSpaceId and (ossys_Tenant.Is_Active = '1' or ossys_Tenant.Is_Active is null) and (ossys_User.Is_Active = '1' or ossys_User.Is_Active is null)");
			DBHelper.AddParameter(cmd, "@eSpaceId", DbType.Int32, eSpaceId);
			object result = DBHelper.ExecuteScalar(cmd);
			if (result == null || result == DBNull.Value)
				return 0;
			return Convert.ToInt32(result);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsUserActive(IDbTransaction tran, int userId) {
			// Reads the user's Is_Active value by Id.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "select ossys_User.Is_Active from ossys_User where ossys_User.Id = @userId");
			DBHelper.AddParameter(cmd, "@userId", DbType.Int32, userId);
			object result = DBHelper.ExecuteScalar(cmd);
			// A missing user or a NULL Is_Active counts as inactive.
			if (result == null || result == DBNull.Value)
				return false;
			// Convert.ToBoolean accepts a boolean, a number (nonzero is true), or the strings
			// "True"/"False"; any other text such as "1" throws FormatException.
			return Convert.ToBoolean(result);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetUncheckedServerMode(IDbTransaction tran) {
			// Returns the raw Text for the 'Server Mode' activation row with no conversion, and
			// the empty result when no such row exists.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "Select Text From ossys_Activation Where Info = 'Server Mode'");
			return DBHelper.ExecuteScalar(cmd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetActivationCache(IDbTransaction tran, string info) {
			// Matches the activation Info regardless of case; a missing row or NULL Text returns
			// an empty string.
			IDbCommand cmd = DBHelper.CreateCommand(tran, "Select Text From ossys_Activation Where upper(Info)=@info");
			DBHelper.AddParameter(cmd, "@info", DbType.String, info.ToUpper());
			object result = DBHelper.ExecuteScalar(cmd);
			if (result == null || result == DBNull.Value)
				return string.Empty;
			return Convert.ToString(result);
		}

		/*
		 * Whether a license record exists
		 */
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CheckLicenseExistence(IDbTransaction trans) {
			// Returns true when an activation row with Info 'License' exists; the value itself is
			// not examined further.
			string sql = "Select Info From ossys_Activation Where Info = 'License'";
			IDbCommand cmd = DBHelper.CreateCommand(trans, sql);
			object result = DBHelper.ExecuteScalar(cmd);
			if (result == null || result == DBNull.Value || Convert.ToString(result).Length == 0)
				return false;
			return true;
		}

		#endregion License Check

	}
}
