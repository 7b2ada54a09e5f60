namespace BridaNia.HubEdition.RuntimePlatform {
	// ServerModes.cs
	// Description: Types of Development Environment Server Modes
	public enum ServerModes { Development, Production };
}  // End namespace BridaNia.HubEdition.RuntimePlatform
