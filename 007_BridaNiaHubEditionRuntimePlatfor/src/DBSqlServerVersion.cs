namespace BridaNia.HubEdition.RuntimePlatform {
	// DBSqlServerVersion.cs
	// Description: Enumerates the possible SQL Server Versions
	public enum DBSqlServerVersion {
		Sql2000,
		Sql2005,
		/// <summary>
		/// Unknown stands for any other version. Adding a member before it shifts its value.
		/// </summary>
		Unknown  //Other
	};
}// End BridaNia.HubEdition.RuntimePlatform
