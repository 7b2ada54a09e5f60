using BridaNia.HubEdition.SMS;
using BridaNia.HubEdition.SMS.Combination;

namespace BridaNia.HubEdition.RuntimePlatform.Sms
{
	/// <summary>
	/// Summary description for SmsEncoder.
	/// </summary>
	public class SmsEncoder
	{
		private SmsEncoding _encoding; 
		public SmsEncoding Encoding
		{
			set
			{
				_encoding = value;
			}
			get
			{
				return _encoding;
			}
		}

		public SmsEncoder() {}

        public SmsEncoder(SmsEncoding encoding)
        {
            _encoding = encoding;
        }
		
		/// <summary>
		/// Applies encode to the message given.
		/// </summary>
		/// <param name="message">Message to change/verify to known encoding sequences.</param>
		/// <returns>the max number of character (maxlen) that can be stripped from the message not splitting it.</returns>
		public int GetCorrectMessageSize(string message, int maxlen)
		{
			// A null message throws here, outside the try. Without GSM 03.38 the size is the
			// shorter of the message and maxlen, e.g. 5 characters with maxlen 3 give 3.
			int minlen = message.Length;
			try {			
				if(minlen>maxlen)
					minlen = maxlen;
				if(_encoding == SmsEncoding.GSM0338)
				{
					// Characters windows-1252 cannot represent are replaced before counting. Any
					// exception in this block leaves the capped length from above.
					byte[] bytes = System.Text.Encoding.GetEncoding("windows-1252").GetBytes(message);
					minlen = Latin1ToGSM.GetCorrectMessageSize(bytes, maxlen);
				}
			}
			catch {}
			return minlen;
		}		
	}
}
