using System;
using System.Collections;
using System.Web.Caching;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Per-eSpace boolean options read from the database and reloaded after the eSpace's control
	/// file changes.
	/// </summary>
	public class EspaceProperties
	{
		private AppInfo m_parentInfo;
		private Hashtable m_eSpaceProperties = new Hashtable();
		protected bool Valid;
		// Makes the entry's Remove and Insert one step for all instances.
		private static readonly object m_cacheEntryLock = new object();

		public EspaceProperties (AppInfo parentInfo)
		{
			m_parentInfo = parentInfo;

			loadProperties();
			initCache();
			Valid = true;
		}
		public bool AllowAuditing
		{
			get { return getBoolProp("AllowAuditing", true); }
		}

		public bool RemoteShowStack
		{
			get { return getBoolProp("RemoteShowStack", false); }
		}

		private void loadProperties()
		{
			System.Data.IDbTransaction tran = DBTransactionManager.Current.GetTransaction();
			System.Data.IDataReader r = null;

			try
			{
				r = DBRuntimePlatform.GetEspaceConfigInfo(tran, m_parentInfo.eSpaceId);
				// A reload starts empty, so a deleted row takes its default again.
				m_eSpaceProperties.Clear();

				string name, val;
				while (r.Read())
				{
					name = (string)r["Name"];
					val = RuntimePlatformUtils.TrimOracleSingleSpace((string)r["Val"]);

					// If a name is repeated the last row wins.
					if (!m_eSpaceProperties.Contains(name))
						m_eSpaceProperties.Add(name, val);
					else
						m_eSpaceProperties[name] = val;
				}
			}
			finally
			{
				if (r != null && !r.IsClosed)
					r.Close();
				DBTransactionManager.Current.ReleaseTransaction(tran);
			}
		}

		public void initCache()
		{
			System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
			// Uses the same control file as the site-property triggers, so one file change
			// invalidates both caches. The old entry goes first: Mono's cache fails to replace a
			// NotRemovable item.
			lock (m_cacheEntryLock)
			{
				cache.Remove("eSpacePropertiesRemCondition" + m_parentInfo.eSpaceId);
				cache.Insert("eSpacePropertiesRemCondition" + m_parentInfo.eSpaceId, m_parentInfo.eSpaceId,
						new System.Web.Caching.CacheDependency(AppInfo.CacheControlPath + "cacheFile_e" + m_parentInfo.eSpaceId + ".osc"),
						DateTime.Now.AddDays(1),
						TimeSpan.Zero,
						System.Web.Caching.CacheItemPriority.NotRemovable,
						new System.Web.Caching.CacheItemRemovedCallback(eSpacePropertiesRemovedCallback));
			}
		}

		private bool getBoolProp (string name, bool defaultVal)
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
		    }

		    if (m_eSpaceProperties.Contains(name))
				return ((string)m_eSpaceProperties[name]).ToLower() == "true";
			
			return defaultVal;
		}

		private void eSpacePropertiesRemovedCallback(string key, object val, System.Web.Caching.CacheItemRemovedReason reason)
		{
			lock (this)
			{
				Valid = false;
			}
		}

		public void ClearEspaceProperties ()
		{
			// make sure theres no recursive references involved
			m_parentInfo = null;

			if (m_eSpaceProperties != null)
				m_eSpaceProperties.Clear();
		}
	}
}
