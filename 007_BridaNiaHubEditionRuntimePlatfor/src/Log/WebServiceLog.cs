using System;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// A log of a call to a web service the application exposes.
	/// </summary>
	[Serializable]
	public class WebServiceLog
	{
		public DateTime		Instant;
		public int			Duration;
		public String		Name;
		public String		Method;
		public int			EspaceId;
		public int			TenantId;
		public String		Client_IP;
		public String		ExecutedBy;
		public String		ErrorId;
	}
}
