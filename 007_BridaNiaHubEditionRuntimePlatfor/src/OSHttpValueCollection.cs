using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace BridaNia.HubEdition.RuntimePlatform {
	// OSHttpValueCollection.cs
	// Description: The name/value pairs of a query string; a name given more than once reads
	//		as its values joined with ","
	public class OSHttpValueCollection : NameValueCollection {
		public OSHttpValueCollection(string query, bool readOnly, bool urlEncoded, Encoding encoding) {
			if (query != null) {
				foreach (string pair in query.Split('&')) {
					if (pair.Length == 0) {
						continue;
					}
					int equals = pair.IndexOf('=');
					string name = equals < 0 ? null : pair.Substring(0, equals);
					string value = equals < 0 ? pair : pair.Substring(equals + 1);
					if (urlEncoded) {
						name = name == null ? null : HttpUtility.UrlDecode(name, encoding);
						value = HttpUtility.UrlDecode(value, encoding);
					}
					Add(name, value);
				}
			}
			IsReadOnly = readOnly;
		}
	}
}
