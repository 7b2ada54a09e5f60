using System;
using System.Collections;
using System.Collections.Specialized;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Per-tenant site properties loaded from the database, keyed case-insensitively as
	/// "eSpaceName.propertyName", and reloaded on the next read after a watched control file
	/// changes.
	/// </summary>
	public class SitePropertiesInfoReadOnly
	{
		protected class SiteProperty
		{
			public string Key;
			public object Value;

			public SiteProperty()
			{}

			public SiteProperty(string key, object val)
			{	Key = key; Value = val;	}
		}

		public event SitePropertiesInfoEventHandler SitePropertiesInvalidated;
		protected void FireSitePropertiesInvalidated()
		{	if (SitePropertiesInvalidated != null) SitePropertiesInvalidated(this, new EventArgs());	}
		public event SitePropertiesInfoEventHandler SitePropertiesLoaded;
		protected void FireSitePropertiesLoaded()
		{	if (SitePropertiesLoaded != null) SitePropertiesLoaded(this, new EventArgs());	}

		protected bool Valid;
		private string _tenantName;
		private int _tenantId;
		private int _eSpaceId;
		protected Hashtable _properties;
		// Makes each entry's Remove and Insert one step for all instances.
		private static readonly object _cacheEntryLock = new object();

		public virtual string TenantName
		{
			get { return _tenantName; }
		}

		public virtual int TenantId
		{
			get { return _tenantId; }
		}

		public virtual int eSpaceId
		{
			get { return _eSpaceId; }
		}


		/// <summary>
		/// Site properties indexer with support for both setting and getting
		///	This indexer will test validity of the cached properties before accessing them, also for setting
		/// </summary>
		/// <param name="name">Site Property Name</param>
		/// <returns></returns>
		public virtual object this[string name]
		{
			// Double-checked reload: the second Valid test inside the lock makes only one of
			// several concurrent readers reload after invalidation.
			get
			{
				if (!Valid)
				{
					lock (this)
					{
						if (!Valid)
						{
							loadProperties();
							initCache();
							Valid = true;
						}
					}
					// Fired outside the lock, and by every reader that saw Valid false, so
					// handlers can run more than once per reload.
					FireSitePropertiesLoaded();
				}

				SiteProperty p = (SiteProperty)_properties[name];
				if (p == null)	return null;
				return p.Value;
			}
			set
			{
				// This read-only variant rejects every write; SitePropertiesInfo overrides the
				// setter.
				throw new InvalidOperationException();
			}
		}

		public SitePropertiesInfoReadOnly(string tenantName, int tenantId, int eSpaceId)
		{
			_tenantName = tenantName;
			_tenantId = tenantId;
			_eSpaceId = eSpaceId;
			loadProperties();
			initCache();
			Valid = true;
		}

		//converts a string to a native type
		protected object convertFromString(string val, string datatype)
		{
			DateTime dt;

			switch (datatype)
			{
				case "rtText": case "rtPhoneNumber":
											return val;
				// Empty values get defaults: 0 for numbers, true for booleans and 1900-01-01
				// 00:00:00 for dates and times.
				case "rtInteger":			if (val == "") val = "0";				 return Convert.ToInt32(val);
				case "rtDecimal": case "rtCurrency":
											// en-US is fixed so that a value such as "1234.5"
											// parses the same whatever the server culture is.
											if (val == "") val = "0";				return Convert.ToDecimal(val, new System.Globalization.CultureInfo("en-US"));
				case "rtBoolean":			if (val == "") val = "true";			return val.ToLower() == "true";
				
				case "rtDateTime":			if (val == "") val = "1900-01-01 00:00:00";
											return DateTime.ParseExact(val, "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
				
				case "rtDate":				if (val == "") val = "1900-01-01 00:00:00";
											try
											{	string dtVal = DateTime.ParseExact(val, "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US")).ToString("yyyy-MM-dd");
												dt = DateTime.ParseExact(dtVal+" 00:00:00", "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
											}catch
											{
												dt = DateTime.ParseExact(val+" 00:00:00", "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
											}
											
											return dt;

				case "rtTime":				if (val == "") val = "1900-01-01 00:00:00";
											// grab only the time part from nzdate and send it to the sitepropertiesweb
											// nzdate needs a zero date
											try
											{
												string hhmmssVal = DateTime.ParseExact(val, "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US")).ToString("HH:mm:ss");
												// The date part is replaced by 1900-01-01:
												// "2010-05-03 14:20:00" becomes 1900-01-01 14:20:00;
												// a bare "HH:mm:ss" value goes through the catch
												// branch.
												dt = DateTime.ParseExact("1900-01-01 "+hhmmssVal, "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
											}
											catch
											{
												dt = DateTime.ParseExact("1900-01-01 "+val, "yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
											}
				
											return dt;
				default:					throw new Exception("Don't know how to convert "+datatype);
			}
		}

		protected void reset()
		{
			_properties.Clear();
			_properties = null;
		}

		#region Site Properties Operations
		/// <summary>
		/// Build a site property name out of an eSpace name and a property name
		/// </summary>
		/// <param name="eSpaceName">Name of the eSpace that owns the property</param>
		/// <param name="name">Name of the site property</param>
		/// <returns></returns>
		public static string BuildSitePropertyName(string eSpaceName, string name)
		{
			// TenantName and TenantId are built-in properties with no eSpace prefix; the
			// comparison ignores case.
			if (name.ToLower() != "tenantname" && name.ToLower() != "tenantid")
				return eSpaceName+"."+name;
			else
				return name;
		}

		// Site Properties
		// - Hashtable of <SitePropertyName, PropertyValue>, where SitePropertyName = eSpaceName.propertyNana
		// - Function to Synchronize the cache with the DB
		// - Function to initialize the cache
		// - TenantName site property virtual
		// - TenantId  site property virtual
		protected void loadProperties()
		{
			if (_properties == null)
			{
				_properties = CollectionsUtil.CreateCaseInsensitiveHashtable();

				// Built-in entries use an empty Key, which the writable subclass uses to refuse
				// changes to them.
				_properties.Add("TenantName", new SiteProperty("", TenantName));
				_properties.Add("TenantId", new SiteProperty("", TenantId));
			}

			// The transaction comes from the shared manager and is always handed back in finally,
			// even when reading or conversion throws.
			System.Data.IDbTransaction tran = DBTransactionManager.Current.GetTransaction();
			System.Data.IDataReader r = null;

			try
			{
				r = DBRuntimePlatform.GetSitePropertiesInfo(tran, eSpaceId, TenantId);

				SiteProperty prop;
				string eSpaceDotName;
				while (r.Read())
				{
					prop = new SiteProperty();
					prop.Key = (string)r["SS_Key"];

					if (r["Value"] is System.DBNull)
						prop.Value = convertFromString(RuntimePlatformUtils.TrimOracleSingleSpace((string)r["Default_Value"]), (string)r["Data_Type"]);
					else
						prop.Value = convertFromString(RuntimePlatformUtils.TrimOracleSingleSpace((string)r["Value"]), (string)r["Data_Type"]);
						eSpaceDotName = (string)r["Espace_Name"] + "." + (string)r["Name"];

					if (!_properties.Contains(eSpaceDotName))
						_properties.Add(eSpaceDotName, prop);
					else
						_properties[eSpaceDotName] = prop;
				}
				r.Close();

				ArrayList eSpacesDoneList = new ArrayList(); // All info is already loaded for these eSpaces
				ArrayList eSpacesNewList = new ArrayList(); // Info still needs to be loaded for these eSpaces
				eSpacesNewList.Add(eSpaceId); // Used to load and hold information about site properties used from sessions

				// Breadth-first walk over producers: every eSpace is handled at most once, so
				// loops in the producer graph still end.
				do
				{
					initProducerSiteProperties(tran, eSpacesDoneList, eSpacesNewList);
				}
				while (eSpacesNewList.Count>0);
			}
			finally
			{
				if (r != null && !r.IsClosed)
					r.Close();
				DBTransactionManager.Current.ReleaseTransaction(tran);
			}
		}

		//This method loads all site properties from all producers of the Espace
		protected void initProducerSiteProperties(System.Data.IDbTransaction tran, ArrayList eSpacesDoneList, ArrayList eSpacesNewList)
		{
			int currEspaceID = (int)eSpacesNewList[0];
			eSpacesNewList.RemoveAt(0);
			//We want to get all new producers of this eSpace (new producers means producers that we didn't yet visit)
			System.Data.IDataReader reader = null;
			reader = DBRuntimePlatform.GetProducers(tran, currEspaceID);
			while (reader.Read())
			{
				int producerId = Convert.ToInt32(reader["id"]);
				// Skipping ids already queued or done keeps each producer from being loaded twice.
				if (!eSpacesNewList.Contains(producerId) && !eSpacesDoneList.Contains(producerId))
				{
					eSpacesNewList.Add(producerId);
				}
			}
			reader.Close(); reader = null;

			reader = DBRuntimePlatform.GetProducerSitePropertiesInfo(tran, currEspaceID);

			SiteProperty prop;
			string eSpaceDotName;
			while (reader.Read())
			{
				prop = new SiteProperty();
				prop.Key = (string)reader["ss_key"];

				if (reader["property_value"] is System.DBNull)
					prop.Value = convertFromString(RuntimePlatformUtils.TrimOracleSingleSpace((string)reader["default_value"]), (string)reader["data_type"]);
				else
					prop.Value = convertFromString(RuntimePlatformUtils.TrimOracleSingleSpace((string)reader["property_value"]), (string)reader["data_type"]);

				eSpaceDotName = (string)reader["Espace_Name"] + "." + (string)reader["name"];

				// Later rows for the same name replace earlier ones, so producer values loaded
				// afterwards win over the eSpace's own rows.
				if (!_properties.Contains(eSpaceDotName))
					_properties.Add(eSpaceDotName, prop);
				else
					_properties[eSpaceDotName] = prop;
			}
			reader.Close();
			eSpacesDoneList.Add(currEspaceID);
		}

		protected void initCache()
		{
			System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;

			string cacheIndex = "siteProperties" + TenantId;

			// The entry is only a trigger: changing the tenant control file removes it and the
			// callback marks the properties invalid; it also expires after one day. The old entries
			// go first: Mono's cache fails to replace a NotRemovable item.
			lock (_cacheEntryLock)
			{
				cache.Remove(cacheIndex);
				cache.Insert(cacheIndex, TenantId, new System.Web.Caching.CacheDependency(AppInfo.CacheControlPath + "cacheFile_t" + TenantId + ".osc"),
										 DateTime.Now.AddDays(1),
										 TimeSpan.Zero,
										 System.Web.Caching.CacheItemPriority.NotRemovable,
										 new System.Web.Caching.CacheItemRemovedCallback(SitePropRemovedCallback));
			}

			// List with the EspacesId (and id of all this Espaces' Blocks Espaces)
			foreach (int id in RuntimePlatformUtils.GetActionAndBlockReferencesEspaceIds(eSpaceId))
			{
				// Each referenced eSpace's control file gets its own trigger, so changes to any of
				// them also force a reload.
				lock (_cacheEntryLock)
				{
					cache.Remove("siteProperties" + TenantId + "Ref" + id);
					cache.Insert("siteProperties" + TenantId + "Ref" + id, TenantId, new System.Web.Caching.CacheDependency(AppInfo.CacheControlPath + "cacheFile_e" + id + ".osc"),
									 DateTime.Now.AddDays(1),
									 TimeSpan.Zero,
									 System.Web.Caching.CacheItemPriority.NotRemovable,
									 new System.Web.Caching.CacheItemRemovedCallback(SitePropRemovedCallback));
				}
			}
		}

		/// <summary>
		/// The callback runs on a cache thread; setting Valid under the lock keeps it ordered
		/// against a reload in progress.
		/// </summary>
		protected void SitePropRemovedCallback(string key, object val, System.Web.Caching.CacheItemRemovedReason reason)
		{
			lock (this)
			{
				Valid = false; // since site properties are not cached we will only invalidate at this point
				FireSitePropertiesInvalidated();
			}
		}
		#endregion
	}
}
