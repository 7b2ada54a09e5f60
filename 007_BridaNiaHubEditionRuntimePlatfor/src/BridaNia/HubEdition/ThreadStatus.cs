/*
 * Serializable value for a named thread: its status, seconds spent in it, maximum expected seconds
 * and detail.
 */
using System;

namespace BridaNia.HubEdition {

	[Serializable()]
	public struct ThreadStatus {
		public string Name;
		public string Status;
		public int SecondsInStatus;
		public int MaximumExpectedSeconds;
		public string Detail;
	}
}
