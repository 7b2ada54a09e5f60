using System;

namespace BridaNia.HubEdition.SMS {

	/// <summary>
	/// An SMS, inbound (MobileOriginatedMessage) or outbound (MobileTerminatedMessage). It travels
	/// inside SmsLog through the log queue, so it and its subclasses are serializable.
	/// </summary>
	[Serializable]
	public abstract class MobileMessage {
		/// <summary>
		/// One or more phone numbers separated by single spaces; the SMS log writes one row per
		/// number.
		/// </summary>
		public string MSISDN;
		public string LargeAccount;
		public string Message;
		public string MessageId;
		public string Connection;
		public string Custom1;
		public string Custom2;
		public string Custom3;
		public string BinaryMessage;
		public string UDH;
		/// <summary>
		/// One of the MobileMessagePriority constants.
		/// </summary>
		public int Priority = MobileMessagePriority.Normal;
		public SmsEncoding Encoding = SmsEncoding.GSM0338;
		public DateTime Sent;
	}
}
