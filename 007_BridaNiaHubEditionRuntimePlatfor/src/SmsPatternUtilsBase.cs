/*
 * Subscribes its own overridable lookup method to the base event when constructed. Subclasses
 * override that method to supply values; here it returns null.
 */
using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class SmsPatternUtilsBase : SmsPatternResolver
	{
		public SmsPatternUtilsBase()
		{
			base.SitePropertyLookup += new SitePropertyLookupEventHandler(this.OnSitePropertyLookup);
		}

		protected virtual string OnSitePropertyLookup(Object sender, SitePropertyLookupEventArgs e)
		{
			return null;
		}
	}
}
