using System;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// A log of a call the application makes to an external web service.
	/// </summary>
	[Serializable]
	public class WebReferenceLog
	{
		public DateTime		Instant;
		public int			EspaceId;
		public int			TenantId;
		public int			Duration;
		public String		Executed_By;
		public String		URL;
		public String		ErrorId;
		public String		Method;
	}
}
