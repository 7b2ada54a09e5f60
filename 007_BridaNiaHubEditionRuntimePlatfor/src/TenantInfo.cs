/*
 * Caches one tenant of an application: its row (id, name, active flag), the virtual phone number
 * of each SMS entry, its site properties, and two tables created on demand and dropped when site
 * properties are invalidated. The constructor reads the row, retrying, then registers a cache
 * entry tied to the tenant's control file. When that file changes, TenantInfoRemovedCallback
 * refreshes the active flag, empties the phone numbers and marks the object invalid.
 * GetPhoneNumber then reloads on its next call, and it also reloads whenever a key is missing.
 * AppInfo.Tenant creates and holds these objects, and ClearTenantInfo drops their references.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
	using System;
	using System.Collections;
	using System.Data;
	using System.Threading;
	using System.Web.Caching;
	using System.Web;

	public class TenantInfo {
	    private int _tenantId;
	    private string _tenantName;
	    private bool _tenantActive;
	    private AppInfo _parentApp;
	    private SitePropertiesInfo _siteProperties;
	    private Hashtable _sitePropertiesCaptureGroups;
	    private Hashtable _dynamicSmsPatterns;
	    /// <summary>
	    /// Maps an SMS entry's SS_Key to its phone number; the value is null when no number is
	    /// configured.
	    /// </summary>
	    private Hashtable _phoneNumbers = new Hashtable();
	    /// <summary>
	    /// Set by LoadPhoneNumbers when an entry has no number; when several entries lack one, the
	    /// last one's message is kept.
	    /// </summary>
	    private Exception _phoneConfigException = null;

	    /// <summary>
	    /// False until the constructor completes, and again after the control file changes;
	    /// GetPhoneNumber uses it to decide whether to reload.
	    /// </summary>
	    protected bool Valid = false;
	    /// <summary>
	    /// Monitor locks are reentrant, so this flag, not the lock, stops a nested initCache call
	    /// on the same thread from registering twice.
	    /// </summary>
	    private bool inInitCache;
	    // Makes each entry's Remove and Insert one step for all instances.
	    private static readonly object _cacheEntryLock = new object();
	    /// <summary>
	    /// Created empty on first read. OnSitePropertiesInvalidated nulls it, so the next read
	    /// gives a fresh empty table.
	    /// </summary>
	    public Hashtable SitePropertiesCaptureGroups {
			get {
				if (this._sitePropertiesCaptureGroups != null)
					return this._sitePropertiesCaptureGroups;
				this._sitePropertiesCaptureGroups = new Hashtable();
				return this._sitePropertiesCaptureGroups;
		   }
		}

		public Hashtable DynamicSmsPatterns
	    {
			get {
				if (this._dynamicSmsPatterns != null)
					return this._dynamicSmsPatterns;
				this._dynamicSmsPatterns = new Hashtable();
				return this._dynamicSmsPatterns;
			}
		}

	    public AppInfo App {
	        get {
	            return this._parentApp;
	        }
	    }

	    public int Id {
	        get {
	            return this._tenantId;
	        }
	    }

	    public string Name {
	        get {
	            return this._tenantName;
	        }
	    }

	    public bool IsActive {
	        get {
	            return this._tenantActive;
	        }
	    }

		public Exception PhoneConfigException {
			get {
				return this._phoneConfigException;
			}
		}

	    /// <summary>
	    /// Created on first access and subscribed once, so invalidating site properties also drops
	    /// the two pattern tables.
	    /// </summary>
	    public SitePropertiesInfo SiteProperties {
	        get {
	            if (this._siteProperties == null) {
	                this._siteProperties = new SitePropertiesInfo(this);
	                this._siteProperties.SitePropertiesInvalidated += new SitePropertiesInfoEventHandler(OnSitePropertiesInvalidated);
	            }
	            return this._siteProperties;
	        }
	    }
	    
	    public TenantInfo(string tenantName, AppInfo appInfo) {
	        this._parentApp = appInfo;

	        IDbTransaction transaction = DBTransactionManager.Current.GetTransaction();
	        IDataReader reader = null;
	        try {
	            
	            // Checked inside the try so the finally still releases the transaction.
	            if (tenantName == null) {
	                throw new Exception("No tenant name given");
	            }

	            this._tenantId = 0;
	            // Up to three attempts with 500 ms pauses, as in the AppInfo constructor.
	            for (int i = 3; i > 0; i--) {
	                reader = DBRuntimePlatform.GetTenantInfo(transaction, tenantName, this._parentApp.eSpaceId);
	                if (reader.Read()) {
	                    this._tenantActive = Convert.ToBoolean(reader["Is_Active"]);
                        this._tenantName = (string) reader["Name"];
	                    this._tenantId = Convert.ToInt32(reader["Id"]);
	                    break;
	                } else {
	                    if (!reader.IsClosed)
	                        reader.Close();
	                    System.Threading.Thread.Sleep(500);
	                }
	            }
	            reader.Close();

	            // An id still 0 means the row wasn't found. Throwing here keeps AppInfo.Tenant
	            // from storing the object.
	            if (this._tenantId == 0) {
	                string msg = string.Format("Could not fetch Tenant Info from DB for tenant named '{0}' in eSpace with id '{1}'", tenantName, this._parentApp.eSpaceId);
	                throw new Exception(msg);
	            }

                this._phoneConfigException = null;
	            
	        } finally {
	            if (reader != null && !reader.IsClosed)
	                reader.Close();
	            DBTransactionManager.Current.ReleaseTransaction(transaction);
	        }
	        
	        // Runs after the transaction is released, so registering the cache entry needs no
	        // database access.
	        this.initCache();
	        this.Valid = true;
	    }

	    private void initCache() {

	        lock (this) {
                if (this.inInitCache)
                    return;
                this.inInitCache = true;
		        // The old entry goes first: Mono's cache fails to replace a NotRemovable item.
		        lock (_cacheEntryLock) {
		            // Removing fires the previous entry's callback with reason Removed, which
		            // TenantInfoRemovedCallback ignores, so an older object doesn't reload for
		            // this one. The static lock keeps another instance from slipping an entry in
		            // between the Remove and the Insert.
		            HttpRuntime.Cache.Remove("tenantInfoRemCondition" + this._tenantId);
		            HttpRuntime.Cache.Insert("tenantInfoRemCondition" + this._tenantId, this._tenantId,
		                                     new CacheDependency(AppInfo.CacheControlPath + "cacheFile_t" + this._tenantId + ".osc"),
		                                     DateTime.Now.AddDays(1), TimeSpan.Zero, CacheItemPriority.NotRemovable,
		                                     new CacheItemRemovedCallback(this.TenantInfoRemovedCallback));
		        }
                this.inInitCache = false;
	        }
	    }

	    /// <summary>
	    /// Runs when the tenant's control file changes or the entry expires. It drops the cached
	    /// phone numbers, re-reads only the active flag and marks the object invalid. The next
	    /// GetPhoneNumber call then reloads the numbers. initCache is called again so that the
	    /// following change is also noticed, from another thread: Mono's cache holds its lock while
	    /// it runs this callback and refuses an Insert made in it.
	    /// </summary>
	    private void TenantInfoRemovedCallback(String key, Object val, CacheItemRemovedReason reason) {
	        if (reason == CacheItemRemovedReason.Removed) return; // a newer TenantInfo took the entry over
	        IDbTransaction transaction;
	        IDataReader reader;
	        lock (this) {
	            // A new table is assigned instead of clearing the old one, so a reader already
	            // holding the old reference isn't changed under it.
	            this._phoneNumbers = new Hashtable();

	            // Runs with no request, so it uses a private transaction and commits it.
	            transaction = DBTransactionManager.Current.GetPrivateTransaction();
	            reader = null;
	            try {
	                reader = DBRuntimePlatform.GetTenantActive(transaction, this._tenantId);
	                if (reader.Read()) {
	                    this._tenantActive = Convert.ToBoolean(reader["Is_Active"]);
	                }
	            } finally {
	                if (reader != null && !reader.IsClosed)
	                    reader.Close();
	                DBTransactionManager.Current.CommitTransaction(transaction);
	            }

	            // Phone numbers reload lazily on the next GetPhoneNumber call.
	            this.Valid = false;
	            ThreadPool.QueueUserWorkItem(delegate { this.initCache(); });
	        }
	    }

	    /// <summary>
	    /// Two transactions are used because the entries reader stays open while each entry's
	    /// number is queried. A duplicate SS_Key keeps the last row's number. The method doesn't
	    /// lock; callers do.
	    /// </summary>
	    public void LoadPhoneNumbers() {
            IDbTransaction phonenumbersTrans = DBTransactionManager.Current.GetTransaction();
	        IDbTransaction trans = DBTransactionManager.Current.GetTransaction();
	        IDataReader entriesReader = null;

	        this._phoneConfigException = null;

	        try {
	            entriesReader = DBRuntimePlatform.GetSMSEntriesInfo(phonenumbersTrans, this._parentApp.eSpaceId);

	            while (entriesReader.Read()) {
                    string phoneNumber = RuntimePlatformUtils.TrimOracleSingleSpace((string) DBRuntimePlatform.GetPhoneNumber(trans, Convert.ToInt32(entriesReader["id"]), this.Id));

                    if (phoneNumber == null)
                        this._phoneConfigException = new Exception(
                            String.Format(
                                "Virtual phone not configured for entry {0} (eSpace {1}, Tenant {2})", 
                                (string) entriesReader["Name"], this._parentApp.eSpaceName, this.Name));
	                
                    if (this._phoneNumbers.ContainsKey((string) entriesReader["SS_Key"])) {
	                    this._phoneNumbers.Remove((string) entriesReader["SS_Key"]);
	                }
                    this._phoneNumbers.Add((string) entriesReader["SS_Key"], phoneNumber);
	            }

	        } finally {
	            if (entriesReader != null && !entriesReader.IsClosed)
	                entriesReader.Close();
	            DBTransactionManager.Current.ReleaseTransaction(trans);
	            DBTransactionManager.Current.ReleaseTransaction(phonenumbersTrans);
	        }
	    }

	    public string GetPhoneNumber(string numberKey) {
	        // Double-checked so that concurrent callers reload only once after an invalidation.
	        if (!this.Valid) {
	            lock (this) {
	                if (!this.Valid) {
	                    this.LoadPhoneNumbers();
	                    this.initCache();
	                    this.Valid = true;
	                }
	            }
	        }
	        // An unknown key triggers a full reload on every call and then yields null if it is
	        // still absent.
	        if (!this._phoneNumbers.ContainsKey(numberKey)) {
	            lock (this) {
	                LoadPhoneNumbers();
	            }
	        }
	        return (string) this._phoneNumbers[numberKey];
        }

	    /// <summary>
	    /// Drops both tables so they start empty the next time they are read.
	    /// </summary>
	    private void OnSitePropertiesInvalidated(Object sender, EventArgs e) {
            this._sitePropertiesCaptureGroups = null;
            this._dynamicSmsPatterns = null;
	    }
	    
	    /// <summary>
	    /// ClearTenantInfo
	    /// </summary>
	    public  void ClearTenantInfo() 
	    {
		    // After this the object has no parent app, so any later call that reads _parentApp
		    // throws.
		    if(this._phoneNumbers != null) 
		    {  
			    this._phoneNumbers.Clear();
			    this._phoneNumbers = null;
		    }

            this._parentApp = null;

            if (this._siteProperties != null) {
                this._siteProperties.ClearSitePropertiesInfo();
                this._siteProperties = null;
            }

            if (this._sitePropertiesCaptureGroups != null)
            {
                this._sitePropertiesCaptureGroups.Clear();
                this._sitePropertiesCaptureGroups = null;
            }

            if (this._dynamicSmsPatterns != null) {
                this._dynamicSmsPatterns.Clear();
                this._dynamicSmsPatterns = null;
            }

            this._phoneConfigException = null;
		}

	}
}
