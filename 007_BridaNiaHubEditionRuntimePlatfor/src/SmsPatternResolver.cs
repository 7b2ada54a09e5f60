/*
 * Replaces each <name> token, made of ASCII letters and digits, with the value that the event's
 * handlers return for the lowercased name. Each value is wrapped in parentheses so it becomes one
 * regex group. Matches are found once on the input and then spliced in order into the string as it
 * grows. A null result, or no handler at all, turns the token into "()". With ignoreReserved set,
 * sentence, word and number tokens stay as written. A null pattern returns null.
 */
using System;
using System.Text.RegularExpressions;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Flexible class to resolve &lt;sitePropName&gt; values.
	/// The mechanism uses events to obtain the site properties values.
	/// </summary>
	public class SmsPatternResolver
	{
		private SitePropertyLookupEventHandler _handlers;

		private static Regex _sitePropertyRegexp = new Regex(@"\<([0-9a-zA-Z]+)\>", RegexOptions.Compiled);

		public SmsPatternResolver()
		{
		}
		
		public event SitePropertyLookupEventHandler SitePropertyLookup
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				_handlers += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				_handlers -= value;
			}
		}

		/// <summary>
		/// Calls the subscribed handlers. When several are subscribed, a multicast delegate returns
		/// only the last one's value. With no subscriber this returns null, which Resolve turns
		/// into an empty group.
		/// </summary>
		protected virtual string OnSitePropertyLookup(string name, object extraInfo)
		{
			if (_handlers == null)
				return null;
			else
				return _handlers(this, new SitePropertyLookupEventArgs(name, extraInfo));
		}

		public virtual string Resolve(string pattern)
		{
			return Resolve(pattern, null, false);
		}

		public virtual string Resolve(string pattern, Object extraInfo)
		{
			return Resolve(pattern, extraInfo, false);
		}

		public virtual string Resolve(string pattern, Object extraInfo, bool ignoreReserved)
		{
			Object value;
		
			if (pattern == null)
				return pattern;
			
			int offset = 0;
			MatchCollection mc = _sitePropertyRegexp.Matches(pattern);
			for (int i = 0; i < mc.Count; i++)
			{
				Match m = mc[i];
				if (m.Success && m.Groups[1].Success)
				{
					string name = m.Groups[1].Value;
					name = name.ToLower();
					if (!ignoreReserved ||
						(
							(String.Compare(name, "sentence") != 0) 
							&& (String.Compare(name, "word") != 0) 
							&& (String.Compare(name, "number") != 0)
						)
					)
					{
						value = OnSitePropertyLookup(name, extraInfo);
						if (value == null)
							value = String.Empty;
						
						value = "(" + value + ")";
						pattern = pattern.Substring(0, m.Index + offset) + value + pattern.Substring(m.Index + offset + m.Length);
						// Match indices point into the original string, so offset adds up each
						// change in length. For example, "<Misc>" (6 characters) becoming
						// "(misc_2)" (8 characters) shifts every later index by 2.
						offset += value.ToString().Length - m.Value.Length;
					}
				}
			}

			return pattern;
		}
	}
}
