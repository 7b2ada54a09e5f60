namespace BridaNia.HubEdition {
	// ReqApplicationServerVersion.cs
	// Description: Enumerates the possible Application Servers (for the PING service).

	// WARNING: Due to the current strategy for PING (using Services Browser to send PING requests),
	// do not change these values!! (since otherwise an Application Server of one kind will not be able
	// to understand requests coming from an application running on another kind).

	public enum ApplicationServerKind {

		/// <summary>
		/// Each value is set explicitly, so reordering members does not change their numbers.
		/// </summary>
		IIS = 0,
		JBoss = 1,
		XSP = 2,
		// Add here additional Application Server Kind
		Unknown = 3
	} // End enum ApplicationServerKind
} // End namespace BridaNia.HubEdition
