using System;

namespace BridaNia.HubEdition.RuntimePlatform {
	// HEMessageType.cs
	// Description: Types of messages to be placed in HEMessageArrayList
	//		 The values should be powers of 2 to be able to do the target bitwise OR
	[Serializable()][Flags()]
	public enum HEMessageType { Info = 1, Warning = 2, Error = 4, DevWarn = 8, OK = 16 };
}  // End namespace BridaNia.HubEdition.RuntimePlatform
