/*
 * Delegate taking a sender and SitePropertyLookupEventArgs, returning a string.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
	public delegate string SitePropertyLookupEventHandler(object sender, SitePropertyLookupEventArgs e);
}
