using System;

namespace BridaNia.HubEdition.SMS {

	/// <summary>
	/// An SMS sent by an application to phones. The first fields identify who sent it, for the
	/// SMS log.
	/// </summary>
	[Serializable]
	public class MobileTerminatedMessage : MobileMessage {
		public int eSpaceId;
		public int TenantId;
		public int UserId;
		public string TenantPath;
		public string ScreenName;
		public int CustomId;
		/// <summary>
		/// The MessageId of the inbound message this one answers, if any.
		/// </summary>
		public string OriginalMessageId;
		public string BillingDescription;
		public string BillingCode;
		public string OperatorCode;
	}
}
