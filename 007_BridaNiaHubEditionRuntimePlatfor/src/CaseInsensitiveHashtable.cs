using System;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform {
	
	
	/// <summary>
	/// This class is used, in alternative to .NET's HybridDictionary, because it key names are case insensitive.
	/// </summary>
	public class CaseInsensitiveHashtable {
	
		private Hashtable data = new Hashtable();

		/// <summary>
		/// Keeps every key with its first casing, in insertion order, for display; lookups use the
		/// lower-cased copy in data.
		/// </summary>
		private ArrayList allKeys = new ArrayList();

		public CaseInsensitiveHashtable() {}

		public object this[ string key ]
		{
			get
			{
				// The key names are always lower-case.
				return data[key.ToLower()];
			}
			
			set
			{
				string normalizedName = key.ToLower();
			
				if (! data.ContainsKey(normalizedName)) {
					allKeys.Add(key);
				}
				
				// The key names are always lower-case.
				data[normalizedName] = value;
			}
		}

		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key.ToLower());
		}

		public ArrayList Keys
		{
			get { return allKeys; }
		}
	}
}
