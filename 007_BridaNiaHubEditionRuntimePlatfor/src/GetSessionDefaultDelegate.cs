namespace BridaNia.HubEdition.RuntimePlatform {
	// Creates a delegate for custom user session default data
	public delegate object GetSessionDefaultDelegate(string varName);
	// End of GetSessionDefaultDelegate delegate creation
}
