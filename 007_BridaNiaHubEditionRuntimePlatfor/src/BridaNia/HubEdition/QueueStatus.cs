/*
 * Serializable value pairing a queue name with its size as an int.
 */
using System;

namespace BridaNia.HubEdition {

	[Serializable()]
	public struct QueueStatus {
		public string QueueName;
		public int QueueSize;
	}
}
