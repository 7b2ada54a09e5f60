using System;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform {
	// HEMessage.cs
	// Description: A message reported by the platform or its services, with its type and code
	[Serializable()]
	public class HEMessage {
		public string Id;
		public string Message;
		public string Detail;
		public int Code;
		public string ExtraInfo;
		public HEMessageType Type;
		public bool IsInternal;

		public HEMessage(string id, string message, string detail, int code, string extraInfo, HEMessageType type, bool isInternal) {
			this.Id = id;
			this.Message = message;
			this.Detail = detail;
			this.Code = code;
			this.ExtraInfo = extraInfo;
			this.Type = type;
			this.IsInternal = isInternal;
		}
	}

	[Serializable()]
	public class HEMessageArrayList : ArrayList {
		public new HEMessage this[int index] {
			get { return (HEMessage) base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// The messages whose type is in the mask (types are flags: Error | Warning takes both).
		/// </summary>
		public HEMessageArrayList Filter(HEMessageType types) {
			HEMessageArrayList result = new HEMessageArrayList();
			foreach (HEMessage message in this) {
				if ((message.Type & types) != 0) {
					result.Add(message);
				}
			}
			return result;
		}
	}
}
