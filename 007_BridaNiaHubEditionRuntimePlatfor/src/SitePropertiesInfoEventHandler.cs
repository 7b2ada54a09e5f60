using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
// This event is fired when some property of SiteProperties is accessed.
	public delegate void SitePropertiesInfoEventHandler(object sender, EventArgs e);
}
