using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Writable site properties bound to a tenant; identity values come from the tenant while it is
	/// attached.
	/// </summary>
	public class SitePropertiesInfo : SitePropertiesInfoReadOnly
	{
		protected TenantInfo _parentTenant;

		public override string TenantName
		{
			get { if (_parentTenant == null) return base.TenantName; else return _parentTenant.Name; }
		}

		public override int TenantId
		{
			get { if (_parentTenant == null) return base.TenantId; else return _parentTenant.Id; }
		}

		public override int eSpaceId
		{
			get { if (_parentTenant == null) return base.eSpaceId; else return _parentTenant.App.eSpaceId; }
		}

		/// <summary>
		/// Site properties indexer with support for both setting and getting
		///	This indexer will test validity of the cached properties before accessing them, also for setting
		/// </summary>
		/// <param name="name">Site Property Name</param>
		/// <returns></returns>
		public override object this[string name]
		{
			set
			{
				if (_properties[name] != null)
				{
					SiteProperty p = (SiteProperty)_properties[name];
					if (p.Key == "")	throw new Exception("The site property '"+name+"' is a system property and cannot be changed.");
					// The change is persisted through the tenant's context before the cached value
					// is updated, so a failed write leaves the cache unchanged.
					GenericExtendedActions.ChangeSiteProperty(_parentTenant.App.OsContext, p.Key, name, value);
					p.Value = value;
				}
				else	throw new Exception("The site property '"+name+"' does not exist.");
			}
		}

		public SitePropertiesInfo(TenantInfo tenant) : base(tenant.Name, tenant.Id, tenant.App.eSpaceId)
		{
			_parentTenant = tenant;
			// Loads again after the base constructor, which ran before _parentTenant was set.
			loadProperties();
			initCache();
			Valid = true;
		}

		public void ClearSitePropertiesInfo ()
		{
			// make sure theres no recursive references involved
			_parentTenant = null;

			if (_properties != null)
				_properties.Clear();
		}
	}
}
