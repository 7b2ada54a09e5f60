namespace BridaNia.HubEdition.RuntimePlatform {
	// DBKind.cs
	// Description: Enumerates the possible Databasees for the Development Environment
	public enum DBKind {
		/// <summary>
		/// SqlServer is zero, so an unset DBKind reads as SqlServer.
		/// </summary>
		SqlServer,
		Oracle
	};
}// End BridaNia.HubEdition.RuntimePlatform
