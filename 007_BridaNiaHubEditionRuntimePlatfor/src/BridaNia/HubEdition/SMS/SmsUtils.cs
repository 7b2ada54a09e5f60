using System;
using System.Globalization;
using System.Web;

namespace BridaNia.HubEdition.SMS {

	public class SmsUtils {

		private SmsUtils() {}

		/// <summary>
		/// Builds the inbound message an SMS gateway delivers as request parameters (query string,
		/// then form): msisdn, la (the large account), message, binarymessage, udh, messageid,
		/// priority, encoding, connection, operatorcode, sent, custom1, custom2, custom3. Names are
		/// not case sensitive. A missing text parameter gives "". A missing or unreadable priority
		/// gives MobileMessagePriority.Normal, encoding GSM0338 (an enum name or number) and sent
		/// the current time. Never throws, so a request that only happens to carry one of these
		/// names is served as usual.
		/// </summary>
		public static MobileOriginatedMessage BuildMsgFromRequest(HttpRequest request) {
			MobileOriginatedMessage msg = new MobileOriginatedMessage();
			msg.MSISDN = GetParam(request, "msisdn");
			msg.LargeAccount = GetParam(request, "la");
			msg.Message = GetParam(request, "message");
			msg.BinaryMessage = GetParam(request, "binarymessage");
			msg.UDH = GetParam(request, "udh");
			msg.MessageId = GetParam(request, "messageid");
			msg.Connection = GetParam(request, "connection");
			msg.OperatorCode = GetParam(request, "operatorcode");
			msg.Custom1 = GetParam(request, "custom1");
			msg.Custom2 = GetParam(request, "custom2");
			msg.Custom3 = GetParam(request, "custom3");

			int priority;
			if (Int32.TryParse(GetParam(request, "priority").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out priority))
				msg.Priority = priority;

			string encoding = GetParam(request, "encoding").Trim();
			if (encoding.Length > 0) {
				try {
					SmsEncoding value = (SmsEncoding)Enum.Parse(typeof(SmsEncoding), encoding, true);
					if (Enum.IsDefined(typeof(SmsEncoding), value))
						msg.Encoding = value;
				}
				catch {}
			}

			DateTime sent;
			if (DateTime.TryParse(GetParam(request, "sent").Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out sent))
				msg.Sent = sent;
			else
				msg.Sent = DateTime.Now;

			return msg;
		}

		private static string GetParam(HttpRequest request, string name) {
			try {
				string value = request.QueryString[name];
				if (value == null)
					value = request.Form[name];
				return value == null ? "" : value;
			}
			catch {
				return "";
			}
		}
	}
}
