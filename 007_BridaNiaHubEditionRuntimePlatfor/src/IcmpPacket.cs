/*
 * Holds an ICMP packet's header fields and payload bytes as public fields.
 */
using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class IcmpPacket
	{
		public byte Type;
		public byte SubCode;
		public ushort CheckSum;
		public ushort Identifier;
		public ushort SequenceNumber;
		public byte[] Data;
	}
}
