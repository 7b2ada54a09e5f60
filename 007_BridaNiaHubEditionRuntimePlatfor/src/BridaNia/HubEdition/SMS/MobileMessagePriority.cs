namespace BridaNia.HubEdition.SMS {

	/// <summary>
	/// Values of MobileMessage.Priority, which is a plain int. The SMS log of a No_Route or
	/// Emergency message goes to the log queue with high priority, that of a Retransmit with the
	/// lowest, any other with normal priority.
	/// </summary>
	public sealed class MobileMessagePriority {
		public const int Normal = 0;
		/// <summary>
		/// To be delivered before any other.
		/// </summary>
		public const int Emergency = 1;
		/// <summary>
		/// No application or connection was found to handle the message.
		/// </summary>
		public const int No_Route = 2;
		/// <summary>
		/// A new attempt to deliver a message that failed before.
		/// </summary>
		public const int Retransmit = 3;

		private MobileMessagePriority() {}
	}
}
