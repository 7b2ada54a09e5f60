/*
 * Resolves tokens from the current tenant's site properties, keyed by the eSpace name and the
 * token name. For each value found, it records the value's regex group count in the SmsPatternInfo
 * passed as extra info. Resolver creates one shared instance on first access.
 */
using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class TenantSmsPatternUtils : SmsPatternUtilsBase
	{
		protected static TenantSmsPatternUtils _resolver;
		public static TenantSmsPatternUtils Resolver
		{
			get
			{
				if (_resolver == null)
					_resolver = new TenantSmsPatternUtils();
				return _resolver;
			}
		}

		protected override string OnSitePropertyLookup(object sender, SitePropertyLookupEventArgs e)
		{
			// Resolve must get an SmsPatternInfo as extraInfo. Any other type fails this cast, and
			// a null one fails at AddFixup once a value is found.
			SmsPatternInfo info = (SmsPatternInfo)e.ExtraInfo;
			SitePropertiesInfo properties = AppInfo.GetAppInfo().Tenant.SiteProperties;
			Object value = properties[SitePropertiesInfoReadOnly.BuildSitePropertyName(AppInfo.GetAppInfo().eSpaceName, e.Name)];

			if (value == null)
				return null;

			// Counts only the groups inside the value; the wrapping group that Resolve adds is not
			// included.
			info.AddFixup(RegularExpressionUtils.CountRegularExpressionGroups(value.ToString()));

			return value.ToString();
		}
	}
}
