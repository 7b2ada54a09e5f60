using System;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// A cyclic job (timer) log.
	/// </summary>
	[Serializable]
	public class CyclicJobLog
	{
		public DateTime		Instant;
		public int			EspaceId;
		public int			TenantId;
		public int			Duration;
		public String		ExecutedBy;
		public String		CyclicJobKey;
		public String		ErrorId;
		public DateTime		ShouldHaveRunAt;
		public DateTime		NextRun;
	}
}
