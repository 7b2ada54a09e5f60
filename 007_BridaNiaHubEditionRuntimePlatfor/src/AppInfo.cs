/*
 * Holds one application's state for the web runtime: its eSpace identity, which it reads from the
 * database when built, the limits it fetches from a remote compiler service (or from a database
 * copy when that service can't be reached), and a TenantInfo per tenant name, created on first
 * use. One instance lives in ASP.NET application state under "appInfo". The constructor stores
 * itself there, and GetAppInfo reads it back and drops it if its id is 0. Tenant, PTA name,
 * loading flag and HeContext come from HttpContext.Items, so those members only work inside a
 * request. Server mode and the callback cache stay current through ASP.NET cache entries that
 * depend on control files under CacheControlPath; removing such an entry clears or rebuilds that
 * state.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
	using System;
	using System.Threading;

	using System.Data;

	using System.Web;
	using System.Web.Caching;

	using BridaNia.HubEdition.RuntimePlatform.Db;
	using System.Collections;
	using System.Configuration;

	public class AppInfo {

		/// <summary>
		/// Null until CacheControlPath is first read; after that it keeps the normalised value for
		/// the life of the process.
		/// </summary>
		private static string _cacheControlPath = null;

		public static int TimersTimeout = 0;
		/// <summary>
		/// Built by the constructor right after the instance is placed in application state.
		/// </summary>
		public EspaceProperties Properties;
		/// <summary>
		/// Holds the name of a ServerModes member. Null means the next ServerMode read loads it
		/// from the database; ServerModeChanged resets it to null.
		/// </summary>
		private string _serverMode;
		private int _eSpaceId;
		private string _eSpaceUID;
		private string _eSpaceName;
		private bool _isMultitenant;
		/// <summary>
		/// Maps tenant name to TenantInfo. Only the Tenant getter fills it. ClearAppInfo sets it to
		/// null, and any later Tenant read then fails at the lock.
		/// </summary>
		private Hashtable _tenants = new Hashtable();
		/// <summary>
		/// The user provider fields name the eSpace whose users are counted against the end-user
		/// limit. The constructor sets them only when hasRuntimeLimits is true; otherwise they stay
		/// null/0.
		/// </summary>
		private string _userProviderEspaceKey;
		private int _userProviderId;
		private string _userProviderName;
		/// <summary>
		/// 0 means no separate provider tenant, so UserProviderTenantId falls back to the current
		/// request's tenant.
		/// </summary>
		private int _userProviderTenantId;

		/// <summary>
		/// -1 marks "not read". The constructor always overwrites it with the default or the
		/// setting, so the lazy branch in WAPHistorySize runs only if the setting itself is -1.
		/// </summary>
		private int _WAPHistorySize = -1;
		private int _defaultWAPHistorySize = 10;

		private Hashtable _variables = new Hashtable();

		/// <summary>
		/// These fields stay empty or -1 unless the constructor fetches limits. For both numeric
		/// limits, -1 means unlimited.
		/// </summary>
		private string _developmentLimitURLParameter = string.Empty;
		private string _developmentLimitWatermark = string.Empty;
		/// <summary>
		/// 0 is a real limit: every Create is denied, because any count is &gt;= 0.
		/// </summary>
		private int _runtimeLimitEndUsers = -1;
		private string _runtimeLimitEndUsersCreateDenial = string.Empty;
		private string _runtimeLimitEndUsersEnableDenial = string.Empty;
		/// <summary>
		/// Requests allowed per minute. Only values above 0 throttle; 0 behaves like unlimited in
		/// NotifyBeginRequest.
		/// </summary>
		private int _runtimeLimitRequests = -1;
		/// <summary>
		/// The earliest time the next request may start. NotifyBeginRequest reads and writes it
		/// while holding this object's lock.
		/// </summary>
		private DateTime _nextRequest = DateTime.Now;
	    
	    /// <summary>
	    /// Returns null for a name that was never set. Setting null stores null, and reads then
	    /// can't tell that apart from an absent name.
	    /// </summary>
	    public object this[string name] {
	        get { 
	            if (this._variables[name] == null)
	                return null;

	            return this._variables[name];
	        }
	        set { this._variables[name] = value; }
	    }
        
	    public string GetURLParameter() {
	        return  this._developmentLimitURLParameter;
	    }

	    /// <summary>
	    /// An empty configured watermark is returned as is. Otherwise a cookie holding the current
	    /// session ID means the watermark was already served in this session, so empty is returned.
	    /// The exception is a brand-new session: the cookie is rewritten to "Reset" and the
	    /// watermark is served again. Needs an HTTP session.
	    /// </summary>
	    public string GetWatermark(){
	        if (string.Empty == this._developmentLimitWatermark) {
	            return this._developmentLimitWatermark;
	        }
	        string sessionId = HttpContext.Current.Session.SessionID;
	        HttpCookie watermarkCookie = HttpContext.Current.Request.Cookies.Get("OSWatermark");
	        if (watermarkCookie != null && sessionId == watermarkCookie.Value) {
	            if (HttpContext.Current.Session.IsNewSession) {
	                watermarkCookie.Value = "Reset";
	                HttpContext.Current.Response.Cookies.Add(watermarkCookie);
	            } else {
	                return String.Empty;
	            }
	        }
	        // Fills the session ID into the "[SessionId]" placeholder, so the returned markup is
	        // unique to each session.
	        return this._developmentLimitWatermark.Replace("[SessionId]", sessionId);
	    }

	    /// <summary>
		/// Returns the Trial support content
		/// </summary>
		/// <returns></returns>
		public string GetFeedbackContent()
		{
			// A missing value or a value of the wrong type makes a cast throw; the catch turns
			// that into "".
			try
			{
				// An application-level _ShowFeedback flag takes precedence. If it is set to false,
				// the session flag is never consulted and the method returns "".
				if(_variables["_ShowFeedback"]!=null)
				{
					if((bool)_variables["_ShowFeedback"])
					{
						// The HTML comes from the application variable if present, otherwise from
						// the session.
						if(_variables["FeedbackHtml"]==null)
						{
							return (string)(this.OsContext.Session["FeedbackHtml"]);
						}
						return (string)_variables["FeedbackHtml"];
					}									
					
				}
				else if(this.OsContext.Session["_ShowFeedback"]!=null && (bool)this.OsContext.Session["_ShowFeedback"])
				{					
					if(_variables["FeedbackHtml"]==null)
					{
						return (string)(this.OsContext.Session["FeedbackHtml"]);
					}
					return (string)_variables["FeedbackHtml"];
				}
					
			}
			catch
			{return "";}			
			return "";
		}


        /// <summary>
        /// The checks run only while an end-user limit is set (&gt;= 0). Users are counted for the
        /// user provider eSpace inside the caller's transaction. A failed check throws
        /// LicensingException carrying the configured denial message.
        /// </summary>
        public void ValidateEndUserAction(IDbTransaction trans, EndUserAction action, int userId, bool toBeActive) {

            if (this._runtimeLimitEndUsers < 0)
                return;

            switch (action) {

                case EndUserAction.Create:

                    int currentUsers = DBRuntimePlatform.CountEspaceEndUsers(trans,this._userProviderId);
                    
                    // Example: with a limit of 5 and 5 users counted, creating a sixth throws the
                    // create-denial message.
                    if (currentUsers >= this._runtimeLimitEndUsers)
                        throw new LicensingException(this._runtimeLimitEndUsersCreateDenial);

                    break;

                case EndUserAction.Update:
                    
                    // An update is checked only when it would activate a user who is currently
                    // inactive; keeping an active user or deactivating one never counts.
                    if (userId > 0) {
                        if (toBeActive && !DBRuntimePlatform.IsUserActive(trans, userId)
                            && ((int) DBRuntimePlatform.CountEspaceEndUsers(trans, this._userProviderId)) >=
                            this._runtimeLimitEndUsers)
                            throw new LicensingException(this._runtimeLimitEndUsersEnableDenial);
                    }
                        
                    break;

                case EndUserAction.CreateOrUpdate: 
                    
                    // A userId of 0 or below means the user doesn't exist yet, so the call is
                    // treated as a creation.
                    if (userId <= 0) {
                        this.ValidateEndUserAction(trans, EndUserAction.Create, userId, toBeActive);
                    } else {
                        this.ValidateEndUserAction(trans, EndUserAction.Update, userId, toBeActive);
                    }
                        
                    break;
            }
        }

        /// <summary>
        /// Spaces request starts evenly across a minute instead of counting them. Each caller polls
        /// every 10 ms until _nextRequest has passed, then pushes _nextRequest forward by one
        /// interval.
        /// </summary>
        public void NotifyBeginRequest() {
            
            if (this._runtimeLimitRequests > 0) {

                bool waitForNextRequest = true;
                
                while (waitForNextRequest) {
                    lock (this) {
                        waitForNextRequest = DateTime.Now < this._nextRequest;
                    }
                    if (waitForNextRequest) {
                        Thread.Sleep(10);
                    }
                }

                lock (this) {
                    // The interval is 60000 ms divided by the limit, rounded up. Example: 7
                    // requests per minute gives ceil(8571.43) = 8572 ms between starts.
                    this._nextRequest = DateTime.Now.AddMilliseconds((int) Math.Ceiling(60000.0 / this._runtimeLimitRequests));
                }
            }

        }

        public int eSpaceId {
            get {
                return this._eSpaceId;
            }
        }
        public string eSpaceUID {
            get {
                return this._eSpaceUID;
            }
        }
        public string eSpaceName {
            get {
                return this._eSpaceName;
            }
        }

        public bool IsMultiTenant {
            get {
                return this._isMultitenant;
            }
        }

        /// <summary>
        /// Stored per request in HttpContext.Items. Reading it before it has been set in the
        /// request throws, because null can't be unboxed to bool.
        /// </summary>
        public bool IsLoadingScreen {
            get {
                return (bool) HttpContext.Current.Items["osIsLoadingScreen"];
            }
            set {
                HttpContext.Current.Items["osIsLoadingScreen"] = value;
            }
        }

        public string PtaName {
            get {
                return ((string) HttpContext.Current.Items["osCurrentPTAName"]);
            }
        }
            
        public string PtaPath {
            get {
                // Example: a PTA name of "m" gives "m/"; an empty name gives "".
                return this.PtaName == "" ? "" : this.PtaName + "/";
            }
        }

        public string TenantPath {
            get {
                // Example: in a multitenant eSpace "Sales" with tenant "T1" this yields
                // "Sales/T1"; in a single-tenant eSpace it yields just "Sales".
                return this.IsMultiTenant ? this.eSpaceName + "/" + this.Tenant.Name : this.eSpaceName;
            }
        }

        /// <summary>
        /// TenantInfo objects are created on first use for each tenant name in the request and then
        /// reused. The Hashtable is written under its own lock. An object whose id is 0
        /// is logged, discarded and returned as null, and the next call builds a new one.
        /// </summary>
        public TenantInfo Tenant {
            get {
                // Set per request in HttpContext.Items; without it no tenant can be resolved, so
                // the getter throws.
                string tenantName = (string) HttpContext.Current.Items["osCurrentTenantName"];
                if (tenantName == null)
                    throw new Exception("Current tenant not available");

                // The check and the add share one lock, so each name gets a single TenantInfo. The
                // TenantInfo constructor's database read happens inside this lock. If that
                // constructor throws, nothing is stored.
                lock (this._tenants) {
                    if (this._tenants[tenantName] == null)
                        this._tenants[tenantName] = new TenantInfo(tenantName, this);
                }
                
                TenantInfo tenant = (TenantInfo) this._tenants[tenantName];
                
                // If invalid tenant detected, destroy it. 
                if (tenant != null && tenant.Id == 0) {
                    string tenantEspaceName = "";
                    // App is null after ClearTenantInfo, so the name lookup is guarded and falls
                    // back to "".
                    try{tenantEspaceName = tenant.App.eSpaceName;} catch {}
                    try{
                        BridaNia.HubEdition.RuntimePlatform.Log.ErrorLog.StaticWrite(DateTime.Now, "", 0, 0, 0,
                            "Invalid TenantInfo found for eSpace '" + tenantEspaceName + ". Discarding it.", "", "RuntimePlatform");
                    } catch {}
                    // Removing the entry makes the next Tenant read build a fresh TenantInfo; this
                    // call returns null.
                    lock (this._tenants) this._tenants.Remove(tenantName);
                    tenant = null;
                }
                
                return tenant;
            }
        }
        
        public string UserProviderEspaceKey {
            get { return this._userProviderEspaceKey; }
        }

        public int UserProviderId {
            get { return this._userProviderId; }
        }

        public string UserProviderName {
            get { return this._userProviderName; }
        }

        public int UserProviderTenantId {
            get { return this._userProviderTenantId == 0 ? this.Tenant.Id : this._userProviderTenantId; }
        }

        public ServerModes ServerMode {
            get {

                try {
                    // The field is copied into a local once. If ServerModeChanged nulls it
                    // concurrently, the value being parsed doesn't change between the check and
                    // Enum.Parse.
                    string serverMode = this._serverMode;
                    if (serverMode == null) {
                        lock (this) {
                            if (this._serverMode == null) {
                                this.InitServerMode();
                            }
                            serverMode = this._serverMode;
                        }
                    }

                    // Enum.Parse throws for null or unknown text; the catch below handles both.
                    return (ServerModes) Enum.Parse(typeof(ServerModes), serverMode);

                } catch (Exception e) {

                    string sessId = "No Session"; int userId = 0, tenantId = 0;
                    try { userId = this.OsContext.Session.UserId; sessId = this.OsContext.Session.SessionID; } catch {}
                    try { tenantId = this.Tenant.Id; } catch {}
                    BridaNia.HubEdition.RuntimePlatform.Log.ErrorLog.StaticWrite(DateTime.Now, sessId, this.eSpaceId, tenantId, userId, 
                        "Warning: Unable to get server mode, " +
                        "returning default value: 'Development'.",
                        "Server mode in DB: " + ( this._serverMode == null ? "null\n" : this._serverMode + "\n") + e.ToString(), "RuntimePlatform");
                    // Storing "Development" keeps later reads from hitting the database again
                    // until ServerModeChanged clears the field.
                    this._serverMode = "Development";
                    return ServerModes.Development;
                }
            }

        }

        /// <summary>
        /// Loads the mode and registers a cache entry that depends on the ServiceCenter tenant's
        /// control file. When that file changes, or after one day, ServerModeChanged clears
        /// _serverMode so the next read reloads it. Uses Tenant, so it needs a request with a
        /// current tenant.
        /// </summary>
        private void InitServerMode() {
            IDbTransaction trans = DBTransactionManager.Current.GetTransaction();
            try {
                int serviceCenterId = Convert.ToInt32(DBRuntimePlatform.GetTenantIdByName(trans, "ServiceCenter", "ServiceCenter"));
                this._serverMode = (string) DBRuntimePlatform.GetUncheckedServerMode(trans);
                // The entry is keyed by the current tenant id, so each tenant that triggers a
                // reload adds its own entry, and they all watch the same file.
                HttpRuntime.Cache.Insert("serverMode" + this.Tenant.Id, this.Tenant.Id,
                                new CacheDependency(CacheControlPath + "cacheFile_t" + serviceCenterId + ".osc"),
                                DateTime.Now.AddDays(1), TimeSpan.Zero, CacheItemPriority.NotRemovable,
                                new CacheItemRemovedCallback(this.ServerModeChanged)
                            );
            } finally {
                // Released in finally so a failed query doesn't hold the transaction; the
                // exception still reaches ServerMode's catch.
                DBTransactionManager.Current.ReleaseTransaction(trans);
            }
        }

           
        private void ServerModeChanged(String key, Object value, CacheItemRemovedReason reason) {
            lock (this) {
                this._serverMode = null;
            }
        }

        public int WAPHistorySize {
            get {
                // A missing, empty or non-numeric setting all end in the catch and use the default
                // of 10.
                if (this._WAPHistorySize == -1) {
                    try {
                        string historySizeSetting = Settings.Get("BridaNia.HubEdition.WAPHistorySize");
                        if (historySizeSetting != null && historySizeSetting != "") {
                            this._WAPHistorySize = Convert.ToInt32(historySizeSetting);
                        } else {
                            throw new Exception();
                        }
                    } catch {
                        this._WAPHistorySize = this._defaultWAPHistorySize;
                    }
                }
                return this._WAPHistorySize;
            }
        }

        public HttpContext Context {
            get {
                return HttpContext.Current;
            }
        }

        /// <summary>
        /// Creates one HeContext per request on first access and keeps it in HttpContext.Items.
        /// </summary>
        public HeContext OsContext {
            get {
                if (this.Context.Items["osContext"] == null) {
                    this.Context.Items["osContext"] = new HeContext();
                }
                return (HeContext) this.Context.Items["osContext"];
            }
            set {
                this.Context.Items["osContext"] = value;
            }
        }

        /// <summary>
        /// Throws instead of returning null or "" when the setting is absent.
        /// </summary>
        public static string UserDbConnectionString {
            get {
                string connString = Settings.Get("BridaNia.HubEdition.SQLDBConnectionString");

                if (string.IsNullOrEmpty(connString)) {
                    throw new Exception(
                        "Could not get user database connection string. Missing 'BridaNia.HubEdition.SQLDBConnectionString' setting.");
                }

                return connString;
            }
        }

        public static string UserSQLDbConnectionString {

            get {
                string connString = Settings.Get("BridaNia.HubEdition.SQLDBConnectionString");

                if (string.IsNullOrEmpty(connString)) {
                    throw new Exception(
                        "Could not get user database connection string. Missing 'BridaNia.HubEdition.SQLDBConnectionString' setting.");
                }

                return connString;
            }
        }
        
        /// <summary>
        /// Adds a trailing separator if the setting lacks one, so callers can append file names
        /// directly. A null setting throws at EndsWith. Concurrent first reads may each compute the
        /// value, but they store the same text.
        /// </summary>
        public static string CacheControlPath {
            get {
                if (_cacheControlPath == null) {
                    lock (typeof(AppInfo)) {
                        string value = Settings.Get("Cache.ControlPath");
                        value = value.EndsWith(RuntimePlatformUtils.PathSeparator) ? value : value + RuntimePlatformUtils.PathSeparator;
                        _cacheControlPath = value;
                    }

                }
                return _cacheControlPath;
            }
        }

        protected string GetQueryString(HttpRequest request) {
            // Returns empty when the request has no query collection.
            if (request.QueryString == null) {
                return string.Empty;
            }
            return request.QueryString.ToString();
        }
	    
        /// <summary>
		///		Constructor 
		/// </summary>
		public AppInfo(string eSpaceName, bool hasRuntimeLimits) {

		    // Starts from the default; a valid setting overrides it, and a bad one is ignored.
		    this._WAPHistorySize = this._defaultWAPHistorySize;
		    
		    try {
		        string historySizeSetting = Settings.Get("BridaNia.HubEdition.WAPHistorySize");
		        if (historySizeSetting != null && historySizeSetting != "") {
		            this._WAPHistorySize = Convert.ToInt32(historySizeSetting);
		        }
		    } catch {
		    }

		    IDbTransaction transaction = DBTransactionManager.Current.GetTransaction();
		    IDataReader reader = null;

            try {
                // Tries up to three reads with a 500 ms pause after each miss, so a row that
                // appears shortly after start-up is still found.
                for (int i = 3; i > 0; i--) {
                    reader = DBRuntimePlatform.GetEspaceInfo(transaction, eSpaceName);
		            
                    if (reader.Read()) {

                        this._eSpaceId = System.Convert.ToInt32(reader["Id"]);
                        this._eSpaceUID = System.Convert.ToString(reader["SS_Key"]);
                        this._eSpaceName = eSpaceName;
                        this._isMultitenant = System.Convert.ToBoolean(reader["Is_Multitenant"]);
                        break;

                    } else {
                        if (!reader.IsClosed)
                            reader.Close();
                        System.Threading.Thread.Sleep(500);
                    }
                }

                // After three misses _eSpaceId is 0 and the || short-circuits before _eSpaceName,
                // which is still null, is touched.
                if (this._eSpaceId <= 0 || this._eSpaceName.Length == 0)
                {
                    throw new Exception("Invalid eSpace info provided to AppInfo : eSpace Id: " + _eSpaceId + ", eSpace Name: '" + _eSpaceName + "'");
                }
                    
            } finally {
                if (reader != null && !reader.IsClosed)
                    reader.Close();
                DBTransactionManager.Current.ReleaseTransaction(transaction);
            }

            // Published before EspaceProperties is built, so anything that reaches AppInfo through
            // application state during that construction sees this instance. It stays published
            // even if the limit loading below throws.
            SetAppInfo(HttpContext.Current, this);
            this.Properties = new EspaceProperties(this);
            
        
		    // Without runtime limits, every limit keeps its unlimited or empty default and the
		    // user provider fields stay unset.
		    if (hasRuntimeLimits) { 
                try {
                    // Check limitations
                    transaction = DBTransactionManager.Current.GetTransaction();
                    {
                        ICompilerActivationResponse answer = null;

                        ICompiler compilerService = null;
                        try {

                            // Builds a .NET Remoting TCP proxy from the host, port and URI
                            // settings. A socket error here is tolerated, and the per-limit blocks
                            // below then fall back to the database copy.
                            compilerService = (ICompiler)Activator.GetObject(
                                typeof(ICompiler), "tcp://" +
                                Settings.Get("CompilerService.HostName") + ":" +
                                Settings.Get("CompilerService.Port") + "/" +
                                Settings.Get("CompilerService.Uri")
                                );

                        } catch (Exception ex) {
                            if (!RuntimePlatformUtils.IsSocketException(ex)) {
                                throw ex;
                            }
                        }

                        // Each limit follows one pattern: ask the service, and turn an "Error"
                        // answer into an exception that propagates. Only socket failures fall back
                        // to the value cached in the database under the same name.
                        try {
                            answer = compilerService.ActivationGetDevelopmentLimitation("URLParameter");
                            if (answer.Answer == "Error") {
                                throw new HEMessageException(answer.Message);
                            }
                            this._developmentLimitURLParameter = answer.Answer;
                        } catch (Exception e) {
                            if (!RuntimePlatformUtils.IsSocketException(e)) {
                                throw e;
                            }
                            this._developmentLimitURLParameter =
                                (string) DBRuntimePlatform.GetActivationCache(transaction, "URLParameter");
                        }

                        try {
                            answer = compilerService.ActivationGetDevelopmentLimitation("Watermark");
                            if (answer.Answer == "Error") {
                                throw new HEMessageException(answer.Message);
                            }
                            this._developmentLimitWatermark = answer.Answer;
                        } catch (Exception e) {
                            if (!RuntimePlatformUtils.IsSocketException(e)) {
                                throw e;
                            }
                            this._developmentLimitWatermark =
                                (string) DBRuntimePlatform.GetActivationCache(transaction, "Watermark");
                        }

                        try {
                            answer = compilerService.ActivationGetRuntimeLimitation("EndUsers");
                            if (answer.Answer == "Error") {
                                throw new HEMessageException(answer.Message);
                            }
                            // "Unlimited" leaves the -1 default. Any other answer is parsed, e.g.
                            // "50" becomes a limit of 50, and the two denial messages are fetched
                            // with it.
                            if ("Unlimited" != answer.Answer) {
                                this._runtimeLimitEndUsers = int.Parse(answer.Answer);
                                this._runtimeLimitEndUsersCreateDenial =
                                    compilerService.ActivationGetRuntimeLimitation("EndUsersCreateDenial").Answer;
                                this._runtimeLimitEndUsersEnableDenial =
                                    compilerService.ActivationGetRuntimeLimitation("EndUsersEnableDenial").Answer;
                            }
                        } catch (Exception e) {
                            if (!RuntimePlatformUtils.IsSocketException(e)) {
                                throw e;
                            }
                            string endusers = (string) DBRuntimePlatform.GetActivationCache(transaction, "EndUsers");
                            if ("Unlimited" != endusers) {
                                this._runtimeLimitEndUsers = int.Parse(endusers);
                                this._runtimeLimitEndUsersCreateDenial =
                                    (string) DBRuntimePlatform.GetActivationCache(transaction,
                                                                                  "EndUsersCreateDenial");
                                this._runtimeLimitEndUsersEnableDenial =
                                    (string) DBRuntimePlatform.GetActivationCache(transaction,
                                                                                  "EndUsersEnableDenial");
                            }
                        }
                        try {
                            answer = compilerService.ActivationGetRuntimeLimitation("Requests");
                            if (answer.Answer == "Error") {
                                throw new HEMessageException(answer.Message);
                            }
                            if ("Unlimited" != answer.Answer) {
                                this._runtimeLimitRequests = int.Parse(answer.Answer);
                            }
                        } catch (Exception e) {
                            if (!RuntimePlatformUtils.IsSocketException(e)) {
                                throw e;
                            }
                            string requests = (string) DBRuntimePlatform.GetActivationCache(transaction, "Requests");
                            if ("Unlimited" != requests) {
                                this._runtimeLimitRequests = int.Parse(requests);
                            }
                        }

                    }
                } catch (Exception e) {
                    // Logs with tenant 0, because no tenant is resolved here, then rethrows so
                    // construction fails.
                    string sessId = "No Session"; int userId = 0;
                    try{ sessId = this.OsContext.Session.SessionID;} catch {};
                    try{ userId = this.OsContext.Session.UserId;} catch {};
                    BridaNia.HubEdition.RuntimePlatform.Log.ErrorLog.StaticWrite(DateTime.Now, sessId, this.eSpaceId, 0, userId, e.Message, e.StackTrace, "RuntimePlatform" );
                    throw e;
                } finally {
                    DBTransactionManager.Current.ReleaseTransaction(transaction);
                }

                // A non-empty unified key means end users are counted in that eSpace and its
                // tenant; otherwise this eSpace counts its own users.
                this._userProviderEspaceKey = ConfigurationManager.AppSettings["BridaNia.HubEdition.UnifiedEspaceKey"];
                if (this._userProviderEspaceKey != null && this._userProviderEspaceKey != "") {
                    transaction = DBTransactionManager.Current.GetTransaction();
                    try {
                        this._userProviderId = DBRuntimePlatform.GetEspaceIdByUID(transaction, this._userProviderEspaceKey);
                        this._userProviderName = DBRuntimePlatform.GetEspaceName(transaction, this._userProviderEspaceKey);
                        this._userProviderTenantId = DBRuntimePlatform.GetTenantIdByEspaceKey(transaction, this._userProviderEspaceKey);
                    } finally {
                        DBTransactionManager.Current.ReleaseTransaction(transaction);
                    }
                } else {
                    // _userProviderTenantId stays 0 here, so UserProviderTenantId resolves to the
                    // request's tenant.
                    this._userProviderId   = this._eSpaceId;
                    this._userProviderName = this._eSpaceName;
                }
            }
		}
        
        /// <summary>
        /// Registers a per-tenant entry that depends on that tenant's control file. The stored
        /// value is the tenant id, which InvalidateCallbackCache passes back in to re-register.
        /// Inserting again under the same key replaces the old entry.
        /// </summary>
        public void SetupInvalidateCallbackCache(int tenantId) {
            HttpRuntime.Cache.Insert("callbackCache" + tenantId, tenantId,
                            new CacheDependency(CacheControlPath + "cacheFile_t" + tenantId + ".osc"),
                            DateTime.Now.AddDays(1), TimeSpan.Zero, CacheItemPriority.NotRemovable,
                            new CacheItemRemovedCallback(this.InvalidateCallbackCache)
                        );
        }

        public void SetupInvalidateCallbackCache() {
            this.SetupInvalidateCallbackCache(this.Tenant.Id);
        }

		/// <summary>
		/// Runs on a change to the control file and also on the one-day expiry. It resets the
		/// callback cache, rebuilds it and runs "InvalidateCache", then registers a new entry so
		/// the next change is caught too.
		/// </summary>
		private void InvalidateCallbackCache(String key, Object value, CacheItemRemovedReason reason) {
		    RuntimePlatformUtils.ResetCallbackCache(this, null);
            RuntimePlatformUtils.InitCallbackCache(this, this.eSpaceId);
            RuntimePlatformUtils.RunCallbackCache(null, this, "InvalidateCache", this.eSpaceId, 0, 0);
            // Registered from another thread: Mono's cache holds its lock while it runs this
            // callback and refuses an Insert made in it.
            ThreadPool.QueueUserWorkItem(delegate { this.SetupInvalidateCallbackCache((int)value); });
        }
        
        /// <summary>
		///		Gets the AppInfo from the given context
		/// </summary>
		/// <returns>AppInfo instance or null in case of errors</returns>
		public static AppInfo GetAppInfo(HttpContext context) {
		    // Unlike the parameterless overload, this does no validity check.
		    return (AppInfo) context.Application["appInfo"];
		}
        
        /// <summary>
		///		Gets the AppInfo from current context
		/// </summary>
		/// <returns>AppInfo instance or null in case of errors</returns>
        public static AppInfo GetAppInfo() {
            // An instance whose eSpaceId is 0 is logged, removed from application state and
            // returned as null.
            AppInfo res = (AppInfo) HttpContext.Current.Application["appInfo"];
            if (res != null && res.eSpaceId == 0) {
                // Discard invalid AppInfo
                int tenantId = 0; try { tenantId = res.Tenant.Id; } catch { }
                try {
                    BridaNia.HubEdition.RuntimePlatform.Log.ErrorLog.StaticWrite(DateTime.Now, "", 0, 0, 0,
                    "Invalid AppInfo found for eSpace '" + res.eSpaceName + "' with TenantId=" + tenantId + ". Discarding it.", "", "RuntimePlatform");
                    
                } catch { }
                AppInfo.SetAppInfo(HttpContext.Current, null);
                res = null;
            }
            
            return res;
        }
        
        /// <summary>
		///		Sets the AppInfo instance in the current context
		/// </summary>
		/// <param name="context">HttpContext instance to set the app context</param>
		/// <param name="appInfo">AppInfo instance to be set in the context</param>
		public static void SetAppInfo(HttpContext context, AppInfo appInfo) {
		    // Passing null clears the slot.
		    context.Application["appInfo"] = appInfo;
		}
        
        /// <summary>
		///		Gets a specific parameter. A Setting in a database.
		/// </summary>
		/// <returns>
		///	value of the parameter or null in case of error
		/// </returns>
		public static string GetParameter(string name) {
            // Any database error returns null, the same result as a parameter that doesn't exist.
            IDbTransaction dbTransaction = DBTransactionManager.Current.GetTransaction();
            string res = null;
            try {
                res = (string) DBRuntimePlatform.GetParameterValue(dbTransaction, name);
			} catch {
			    res = null;
			} finally {
                DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
			}
			return res;
		}

        public static void SetParameter(string name, string val)
        {
            bool exists = false;
            // A parameter stored with a null value counts as absent, so a create is attempted. The
            // check runs in its own transaction, separate from the write.
            if (GetParameter(name) != null)
            {
                exists = true;
            }
            
            IDbTransaction dbTransaction;
            dbTransaction = DBTransactionManager.Current.GetTransaction();
            try
            {
                if (exists)
                {
                    DBRuntimePlatform.UpdateParameter(dbTransaction, name, val);
                } else
                {
                    DBRuntimePlatform.CreateParameter(dbTransaction, name, val);
                }
            } finally {
                DBTransactionManager.Current.ReleaseTransaction(dbTransaction);
            }
        }

        /// <summary>
        /// Same pattern as SetupInvalidateCallbackCache, but the caller supplies the removal
        /// callback.
        /// </summary>
        public static void InitSitePropertiesCache(int tenantId, CacheItemRemovedCallback removeCallback) {
            string dependencyFile = CacheControlPath + "cacheFile_t" + tenantId + ".osc";
            HttpRuntime.Cache.Insert("sitePropertiesRemCondition" + tenantId, tenantId, new CacheDependency(dependencyFile), 
                                     DateTime.Now.AddDays(1), TimeSpan.Zero, CacheItemPriority.NotRemovable, removeCallback);
        }

        
		/// <summary>
		/// ClearAppInfo
		/// </summary>
		public  void ClearAppInfo() {
		    // Clears every tenant before dropping the table. After this, Tenant and anything that
		    // depends on it throw.
		    if(this._tenants != null)
		    {
		    	foreach(TenantInfo info in this._tenants.Values) 
		    		info.ClearTenantInfo();

			    this._tenants.Clear();
		    }
		    this._tenants = null;

            if (this.Properties != null) {
                this.Properties.ClearEspaceProperties();
            }

		}

	}
}
