namespace BridaNia.HubEdition.SMS.Combination {

	/// <summary>
	/// Sizes windows-1252 text for the GSM 03.38 default alphabet.
	/// </summary>
	public class Latin1ToGSM {

		/// <summary>
		/// The extension table: form feed, ^ { } \ [ ~ ] | and the euro sign, sent as the escape
		/// followed by 0x0A, 0x14, 0x28, 0x29, 0x2F, 0x3C, 0x3D, 0x3E, 0x40, 0x65.
		/// </summary>
		private const string ExtensionSet = "\f^{}\\[~]|\u20AC";

		/// <summary>
		/// Septets taken by each windows-1252 byte.
		/// </summary>
		private static readonly byte[] septets = BuildSeptets();

		private Latin1ToGSM() {}

		/// <summary>
		/// How many characters, from the start of the text, fit in maxSeptets septets: one each,
		/// two for an extension table character. A character that would only half fit is left out.
		/// </summary>
		public static int GetCorrectMessageSize(byte[] windows1252, int maxSeptets) {
			if (windows1252 == null)
				return 0;
			int used = 0;
			int count = 0;
			for (; count < windows1252.Length; count++) {
				used += septets[windows1252[count]];
				if (used > maxSeptets)
					break;
			}
			return count;
		}

		private static byte[] BuildSeptets() {
			byte[] table = new byte[256];
			for (int b = 0; b < 256; b++) {
				// windows-1252 is ISO-8859-1 outside 0x80-0x9F; of those only the euro sign (0x80)
				// is in GSM 03.38.
				char c = (b == 0x80) ? '\u20AC' : (char)b;
				// Every other character takes one septet: its own, or the one that replaces it
				// when GSM 03.38 has no such character.
				table[b] = (byte) (ExtensionSet.IndexOf(c) >= 0 ? 2 : 1);
			}
			return table;
		}
	}
}
