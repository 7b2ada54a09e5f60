namespace BridaNia.HubEdition.RuntimePlatform.Test
{
} //End namespace BridaNia.HubEdition.RuntimePlatform.Test
