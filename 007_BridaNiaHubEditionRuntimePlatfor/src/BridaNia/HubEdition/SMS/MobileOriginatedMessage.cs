using System;

namespace BridaNia.HubEdition.SMS {

	/// <summary>
	/// An SMS sent by a phone to a large account and received by the runtime (SmsUtils.BuildMsgFromRequest).
	/// </summary>
	[Serializable]
	public class MobileOriginatedMessage : MobileMessage {
		public string OperatorCode;
	}
}
