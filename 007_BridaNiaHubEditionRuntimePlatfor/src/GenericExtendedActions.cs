/*
 * Static actions that an application calls with its HeContext. They cover permission checks,
 * grants and revokes, which are cached in the session and persisted through DBRuntimePlatform, and
 * tenant operations forwarded to a remote compiler service. The rest are per-request capped
 * auditing, billing records, site property updates, and readers for Windows identity, inbound SMS
 * and client certificate details. The permission methods key the session cache as the permission
 * key, an underscore and the eSpace id, so a Grant or Revoke for the session user changes what a
 * later Check returns without a database read. The tenant methods share one helper that validates
 * settings and builds a remoting proxy, and each turns the first error message it receives into an
 * exception.
 */
using System;
using System.Data;
using System.Globalization;

namespace BridaNia.HubEdition.RuntimePlatform {
    public class GenericExtendedActions
    {
        /// <summary>
        /// Key under which Audit keeps its per-request count in heContext.Context.Items, not in the
        /// session.
        /// </summary>
        public static readonly string ReqAuditCountSessionName = "__reqAuditCount__";

        /// <summary>
        /// Returns whether the user holds the permission key in the eSpace, and a userId of 0 means
        /// the session user. For the session user the session cache answers first. On a cache miss
        /// the database is queried, and only a hit is cached, so a permission the user lacks is
        /// queried again on every call. Any other user is checked directly against the database and
        /// must exist exactly once.
        /// </summary>
        public static bool Check(HeContext heContext, string key, int userId, int eSpaceId) {
            if (userId == 0) userId = (int) heContext.Session["UserID"];
            if (userId == (int) heContext.Session["UserID"]) {
                // The query runs only when the entry is absent. A present entry may be true from
                // an earlier hit or a Grant, or false from a Revoke.
                if (heContext.Session.Permissions[key + "_" + eSpaceId] == null) {
                    bool found = false;
                    IDbTransaction dbTransaction = DBTransactionManager.Current.GetMainTransaction();
                    string sql = "SELECT SS_Key FROM OSSYS_Permission_Area, OSSYS_User_Permission WHERE Espace_Id = @Espace_Id AND User_Id = @User_Id AND Permission_Area_Id = OSSYS_Permission_Area.\"ID\" AND SS_Key = @key";
                    IDbCommand cmd = DBHelper.CreateCommand(dbTransaction, sql);
                    cmd.Parameters.Clear();
                    DBHelper.AddParameter(cmd, "@Espace_Id", DbType.Int32, eSpaceId);
                    DBHelper.AddParameter(cmd, "@User_Id", DbType.Int32, userId);
                    DBHelper.AddParameter(cmd, "@key", DbType.String, key);
                    cmd.CommandText = sql;
                    IDataReader reader = null;
                    try {
                        // Each returned row caches true under its own key and the eSpace id. When
                        // no row matches, found stays false and nothing is cached.
                        reader = DBHelper.ExecuteReader(cmd, "GenericExtendedActions (check permission areas)", true);
                        while (reader.Read()) {
                            string key1 = reader.GetString(0);
                            heContext.Session.Permissions[key1 + "_" + eSpaceId] = true;
                            found = true;
                        }
                    }
                    finally {
                        if (reader != null) reader.Close(); 
                    }
                    return found;
                }
                // Cached value, which Revoke can have set to false.
                return (bool) heContext.Session.Permissions[key + "_" + eSpaceId];
            } else {
                // This branch takes its own transaction and releases it in finally, while the
                // cached branch reads on the main transaction.
                IDbTransaction dbTransaction = DBTransactionManager.Current.GetTransaction();
                try {
                    // Throws when the id matches zero users or several users, before any
                    // permission count is read.
                    if (Convert.ToInt32(DBRuntimePlatform.GetNumUsersWithId(dbTransaction, userId)) != 1)
                        throw new Exception("Invalid User Id");
                    int result = Convert.ToInt32(DBRuntimePlatform.GetNumUserPermissions(dbTransaction, userId, eSpaceId, key));
                    // A count of one or more means the permission is granted.
                    return result >= 1;
                }
                finally {
                    DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
                }
            }
        }

        /// <summary>
        /// Grants the key to a user in an eSpace. For userId 0 or the session user, the session
        /// cache is set to true and userId becomes the session user id. When isPersistent is true,
        /// a permission row is also created in the database unless one already exists. A grant for
        /// another user touches only the database, and only when isPersistent is true.
        /// </summary>
        public static void Grant(HeContext heContext, string key, bool isPersistent, int userId, int eSpaceId) {
            if (userId == 0 || userId == (int) heContext.Session["UserID"]) {
                heContext.Session.Permissions[key + "_" + eSpaceId] = true;
                userId = (int) heContext.Session["UserID"];
            }
            if (isPersistent) {
                AppInfo ai = heContext.AppInfo;
                // Skips the database when the resolved id is 0. For example, userId 0 with a
                // session UserID of 0 updates only the cache.
                if (userId != 0) {
                    IDbTransaction dbTransaction = DBTransactionManager.Current.GetMainTransaction();
                    try {
                        if (Convert.ToInt32(DBRuntimePlatform.GetNumUsersWithId(dbTransaction, userId)) != 1)
                            throw new Exception("Invalid User Id");
                        // Resolves the permission area id first and then counts existing rows for
                        // it, so repeated grants leave a single row.
                        int id = Convert.ToInt32(DBRuntimePlatform.GetPermissionsAreaId(dbTransaction, eSpaceId, key));
                        int num = Convert.ToInt32(DBRuntimePlatform.GetNumUserPermissions(dbTransaction, userId, id));
                        // The new row is tied to the application's user provider tenant.
                        if (num == 0) DBRuntimePlatform.CreateUserPermission(dbTransaction, userId, ai.UserProviderTenantId, id);
                    } finally {
                        DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Grant. It caches false for the session user, and when isPersistent is true and
        /// the id is non-zero, it checks that the user exists exactly once and then deletes the
        /// database row.
        /// </summary>
        public static void Revoke(HeContext heContext, string key, bool isPersistent, int userId, int eSpaceId) {
            if (userId == 0 || userId == (int) heContext.Session["UserID"]) {
                heContext.Session.Permissions[key + "_" + eSpaceId] = false;
                userId = (int) heContext.Session["UserID"];
            }
            if (isPersistent && userId != 0) {
                IDbTransaction dbTransaction = DBTransactionManager.Current.GetMainTransaction();
                try {
                    if (Convert.ToInt32(DBRuntimePlatform.GetNumUsers(dbTransaction, userId)) != 1)
                        throw new Exception("Invalid User Id");
                    DBRuntimePlatform.DeleteUserPermission(dbTransaction, userId, eSpaceId, key);
                } finally {
                    DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
                }
            }
        }

        /// <summary>
        /// Asks the compiler service to deploy the tenant as the session user name. The first error
        /// message in the reply is thrown as its Message and Detail joined by a colon, and messages
        /// of other types are not thrown.
        /// </summary>
        public static void TenantDeploy(HeContext heContext, int tenantId) {
            HEMessageArrayList ret = new HEMessageArrayList();

            ret.AddRange(ValidateCompilerServiceSettings().DeployTenant(tenantId, heContext.Session.UserName));
            HEMessageArrayList errorsList = ret.Filter(HEMessageType.Error);

            if(errorsList.Count > 0)
                throw new Exception(errorsList[0].Message + ": " + errorsList[0].Detail);
        }

        /// <summary>
        /// Creates a tenant for the named eSpace through the compiler service and returns the id
        /// from IntValue. If the returned messages contain an error, the first one is thrown as an
        /// exception instead.
        /// </summary>
        public static int CreateTenant(HeContext heContext, string espaceName, string tenantName)
        {
            int tenantId=0;
            HEMessageArrayList ret = new HEMessageArrayList();
            ICompilerIntOutput output = ValidateCompilerServiceSettings().CreateTenant(espaceName, tenantName);
            HEMessageArrayList messages = output.HEMessage;
            tenantId = output.IntValue;
            ret.AddRange(messages);
            HEMessageArrayList errorsList = ret.Filter(HEMessageType.Error);
            if (errorsList.Count > 0)
                throw new Exception(errorsList[0].Message + ": " + errorsList[0].Detail);
            return tenantId;
        }

        /// <summary>
        /// A tenantId of 0 targets the current application's tenant. The redeploy asks the service
        /// to invalidate that tenant's cache.
        /// </summary>
        public static void TenantRedeploy(HeContext heContext, int tenantId) {
            if (tenantId == 0) tenantId = heContext.AppInfo.Tenant.Id;
            HEMessageArrayList ret = new HEMessageArrayList();

            ret.AddRange(ValidateCompilerServiceSettings().TenantInvalidateCache(tenantId));
            HEMessageArrayList errorsList = ret.Filter(HEMessageType.Error);

            if (errorsList.Count > 0)
                throw new Exception(errorsList[0].Message + ": " + errorsList[0].Detail);
        }

        /// <summary>
        /// Validates the CompilerService Uri, Port and HostName settings in that order and throws
        /// at the first one that is missing or invalid. It then returns a .NET Remoting proxy to
        /// ICompiler, addressed by the tcp scheme, the host, the port and the Uri joined together.
        /// Each tenant action calls this before its remote call.
        /// </summary>
        private static ICompiler ValidateCompilerServiceSettings() {
            if (string.IsNullOrEmpty(Settings.Get("CompilerService.Uri")))
                throw new Exception("Missing 'CompilerService.Uri' setting.");

            if (string.IsNullOrEmpty(Settings.Get("CompilerService.Port")))
                throw new Exception("Missing 'CompilerService.Port' setting.");
            else {
                // The port must start with a digit and parse to a non-zero number, so a value of
                // "0" is rejected here.
                if (!char.IsNumber(Settings.Get("CompilerService.Port"), 0) || int.Parse(Settings.Get("CompilerService.Port")) == 0)
                    throw new Exception("Invalid 'CompilerService.Port' setting.");
            }

            if (string.IsNullOrEmpty(Settings.Get("CompilerService.HostName")))
                throw new Exception("Invalid 'CompilerService.HostName' setting.");

            ICompiler server = null;
            
            try {
                // Any exception while getting the proxy is swallowed. The null check below then
                // reports it with a message naming the Uri and host.
                server = (ICompiler) Activator.GetObject(typeof(ICompiler), "tcp://" + Settings.Get("CompilerService.HostName") + ":" + int.Parse(Settings.Get("CompilerService.Port")) + "/" + Settings.Get("CompilerService.Uri"));
            } catch {}

            if (server == null) {
                throw new Exception("Could not locate service " + Settings.Get("CompilerService.Uri") + " on server " + Settings.Get("CompilerService.HostName"));
            }

            return server;

        }

        /// <summary>
        /// Writes a user-type entry to the general log with the session, eSpace, tenant and user
        /// ids, unless auditing is disabled for the application. Within one request, calls at
        /// counts 0 to 2999 log their own message and the call at count 3000 logs a limit notice
        /// instead. Every later call returns early, so a request writes at most 3001 entries.
        /// </summary>
        public static void Audit(HeContext heContext, string ssMessage, string ssModuleName)
        {
            if (!heContext.AppInfo.Properties.AllowAuditing)
                return;

            // The counter lives in the request's items and starts at 0 on first use in a request.
            if (heContext.Context.Items[ReqAuditCountSessionName] == null)
                heContext.Context.Items[ReqAuditCountSessionName] = 0;
       
            int reqAuditCount = (int) heContext.Context.Items[ReqAuditCountSessionName];
            
            // A count above 3000 means the limit notice has already been written in this request.
            if (reqAuditCount > 3000)
                return;

            if (reqAuditCount == 3000)
                ssMessage = "The maximum number (" + 3000 + ") of allowed Audits per request has been exceeded. No more Audit messages will be logged in current request.";
            
            BridaNia.HubEdition.RuntimePlatform.Log.GeneralLog log = new BridaNia.HubEdition.RuntimePlatform.Log.GeneralLog();
            log.Write(DateTime.Now, heContext.Session.SessionID, heContext.AppInfo.eSpaceId, heContext.AppInfo.Tenant.Id, (int) heContext.Session["UserID"], ssMessage, BridaNia.HubEdition.RuntimePlatform.Log.GeneralLogType.USER.ToString(), ssModuleName, "");
            
            // The count is incremented only after the write, so a log write that throws leaves the
            // count unchanged.
            heContext.Context.Items[ReqAuditCountSessionName] = reqAuditCount + 1;
        }

        /// <summary>
        /// Stores one billing record on the main transaction and releases the transaction even when
        /// the insert throws. The record is stamped with the current time, session id, user id, the
        /// application's tenant and eSpace, and the session's MSISDN. It also holds the caller's
        /// node key, event, account, description, amount and nine free arguments.
        /// </summary>
        public static void Billing(HeContext heContext, string nodeKey, string eventName, string account, string description, decimal amount, string argument1, string argument2, string argument3, string argument4, string argument5, string argument6, string argument7, string argument8, string argument9) {
            IDbTransaction dbTransaction = DBTransactionManager.Current.GetMainTransaction();
            try {
                DBRuntimePlatform.CreateBilling(dbTransaction, DateTime.Now, heContext.Session.SessionID, (int) heContext.Session["UserID"], heContext.AppInfo.Tenant.Id, heContext.AppInfo.eSpaceId, nodeKey, (string) heContext.Session["MSISDN"], eventName, account, description, amount, argument1, argument2, argument3, argument4, argument5, argument6, argument7, argument8, argument9);
            }
            finally {
                DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
            }
        }

        /// <summary>
        /// Sets a site property value for a tenant. The part of name before the first dot selects
        /// the eSpace, while the property itself is found by propKey in that eSpace. The value is
        /// stored as text.
        /// </summary>
        public static void ChangeSiteProperty(HeContext heContext, string propKey, string name, object val) {
            string convVal;
            string[] eName = name.Split('.');

            IDbTransaction dbTransaction = DBTransactionManager.Current.GetMainTransaction();
            try {
                int tenantId, espaceId;
                // With no dot, or with the current eSpace name before the dot, the current tenant
                // and eSpace are used. Otherwise, for example with "Sales.Limit" called from an
                // eSpace not named Sales, the Sales eSpace is looked up by name and its running
                // ids are resolved.
                if (eName.Length == 1 || eName[0] == heContext.AppInfo.eSpaceName) {
                    tenantId = heContext.AppInfo.Tenant.Id;
                    espaceId = heContext.AppInfo.eSpaceId;
                } else {
                    int tEspaceId = DBRuntimePlatform.GetEspaceId(dbTransaction, eName[0]);
                    RuntimePlatformUtils.GetRunningIDs(tEspaceId, out tenantId, out espaceId);
                }

                if (val is DateTime) {
                    // Dates use a fixed year-month-day and hour-minute-second pattern under the
                    // en-US culture, so the stored text does not depend on the current culture.
                    convVal = ((DateTime) val).ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US"));
                } else if (val is decimal) {
                    // Decimals go through DecimalToText, and any other value uses its own
                    // ToString.
                    convVal = BuiltInFunction.DecimalToText((decimal) val);
                } else {
                    convVal = val.ToString();
                }

                object siteProp = DBRuntimePlatform.GetSitePropertyId(dbTransaction, propKey, espaceId);
                // A null id means the lookup found no property with this key for the chosen
                // eSpace.
                if (siteProp == null) throw new Exception("Could not find property '" + propKey + "' or non customizable entity.");
                DBRuntimePlatform.UpdateSiteProperty(dbTransaction,Convert.ToInt32(siteProp), tenantId, convVal);
            }
            finally {
                DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
            }
        }

        /// <summary>
        /// Returns true only for an authenticated request whose user is a WindowsPrincipal in the
        /// role. Every other case returns false rather than throwing.
        /// </summary>
        public static bool IntegratedSecurityCheckRole(HeContext heContext, string roleName) {
            if (!heContext.Context.Request.IsAuthenticated) return false;
            if (!(heContext.Context.User is System.Security.Principal.WindowsPrincipal)) return false;
            return ((System.Security.Principal.WindowsPrincipal) heContext.Context.User).IsInRole(roleName);
        }

        /// <summary>
        /// Fills in the Windows identity details of the request. The outputs start empty or false
        /// and stay that way when the request is unauthenticated or the user or identity is not a
        /// Windows one.
        /// </summary>
        public static void IntegratedSecurityGetDetails(HeContext heContext, out string Username, out bool isGuest, out bool isSystem, out bool isAnonymous, out bool isAuthenticated) {
            Username = "";
            isGuest = false;
            isSystem = false;
            isAnonymous = false;
            isAuthenticated = false;
            if (!heContext.Context.Request.IsAuthenticated) return;
            if (!(heContext.Context.User is System.Security.Principal.WindowsPrincipal)) return;
            System.Security.Principal.WindowsPrincipal principal = (System.Security.Principal.WindowsPrincipal) heContext.Context.User;
            if (principal == null) return;
            if (!(principal.Identity is System.Security.Principal.WindowsIdentity)) return;
            System.Security.Principal.WindowsIdentity identity = (System.Security.Principal.WindowsIdentity) principal.Identity;
            if (identity == null) return;
            Username = identity.Name;
            isAuthenticated = identity.IsAuthenticated;
            isGuest = identity.IsGuest;
            isSystem = identity.IsSystem;
            isAnonymous = identity.IsAnonymous;
        }

        /// <summary>
        /// Copies the fields of the inbound SMS that the runtime is handling into the outputs, with
        /// Encoding returned as the name of its value. When there is no current message, it throws
        /// after the defaults have been set.
        /// </summary>
        public static void InboundSmsGetDetails(HeContext heContext, out string MSISDN, out string LargeAccount, out string Message, out string BinaryMessage, out string UDH, out string MessageId, out int Priority, out string Encoding, out string Connection, out string OperatorCode, out System.DateTime Sent, out string Custom1, out string Custom2, out string Custom3) {
            MSISDN = "";
            LargeAccount = "";
            Message = "";
            BinaryMessage = "";
            UDH = "";
            MessageId = "";
            Priority = 0;
            Encoding = "";
            Connection = "";
            OperatorCode = "";
            Sent = new System.DateTime(1900, 1, 1, 0, 0, 0);
            Custom1 = "";
            Custom2 = "";
            Custom3 = "";
            if (heContext.MOMsg == null)
                throw new Exception("Runtime is not processing an inbound SMS");
            BridaNia.HubEdition.SMS.MobileOriginatedMessage msg = heContext.MOMsg;
            MSISDN = msg.MSISDN;
            LargeAccount = msg.LargeAccount;
            Message = msg.Message;
            BinaryMessage = msg.BinaryMessage;
            UDH = msg.UDH;
            MessageId = msg.MessageId;
            Priority = msg.Priority;
            Encoding = msg.Encoding.ToString();
            Connection = msg.Connection;
            OperatorCode = msg.OperatorCode;
            Sent = msg.Sent;
            Custom1 = msg.Custom1;
            Custom2 = msg.Custom2;
            Custom3 = msg.Custom3;
        }

        /// <summary>
        /// Reads the client certificate of the current HTTP request through HttpContext.Current
        /// rather than heContext, replacing each default with the certificate's value.
        /// </summary>
        public static void ClientCertificateGetDetails(HeContext heContext, out string cookie, out int flags, out bool isPresent, out string issuer, out bool isValid, out string serialNumber, out string serverIssuer, out string serverSubject, out string subject, out System.DateTime validFrom, out System.DateTime validUntil) {
            cookie = "";
            flags = 0;
            isPresent = false;
            issuer = "";
            isValid = false;
            serialNumber = "";
            serverIssuer = "";
            serverSubject = "";
            subject = "";
            validFrom = BuiltInFunction.NullDate();
            validUntil = BuiltInFunction.NullDate();
            System.Web.HttpClientCertificate cert = System.Web.HttpContext.Current.Request.ClientCertificate;
            cookie = cert.Cookie;
            flags = cert.Flags;
            isPresent = cert.IsPresent;
            issuer = cert.Issuer;
            isValid = cert.IsValid;
            serialNumber = cert.SerialNumber;
            serverIssuer = cert.ServerIssuer;
            serverSubject = cert.ServerSubject;
            subject = cert.Subject;
            validFrom = cert.ValidFrom;
            validUntil = cert.ValidUntil;
        }

        /// <summary>
        /// Returns one named field of the client certificate, or an empty string if the lookup
        /// throws.
        /// </summary>
        public static string ClientCertificateGetValue(HeContext heContext, string key) {
            try {
                return System.Web.HttpContext.Current.Request.ClientCertificate[key];
            } catch {
                return "";
            }
        }

        /// <summary>
        /// Replaces the culture on heContext with the one named by locale. An unknown name makes
        /// the CultureInfo constructor throw, which leaves the culture unchanged.
        /// </summary>
        public static void SetCurrentLocale(HeContext heContext, string locale) {
            heContext.CurrentCulture = new System.Globalization.CultureInfo(locale);
        }
    }
}
