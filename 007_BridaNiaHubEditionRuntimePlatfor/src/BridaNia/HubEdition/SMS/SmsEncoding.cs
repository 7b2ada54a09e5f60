namespace BridaNia.HubEdition.SMS {

	/// <summary>
	/// The alphabets of an SMS (GSM 03.38 data coding). GSM0338, the default 7-bit alphabet, is 0,
	/// so a message that names none uses it.
	/// </summary>
	public enum SmsEncoding {
		GSM0338 = 0,
		/// <summary>
		/// 8-bit data.
		/// </summary>
		Binary = 1,
		/// <summary>
		/// 16-bit UCS-2.
		/// </summary>
		UCS2 = 2
	}
}
