/*
 * Wraps .NET regular expressions behind a COM-visible interface. Callers set the pattern and
 * option flags, then call Init, which builds one compiled Regex from them. Test, Replace and
 * Execute all run against that stored Regex, so property changes made after Init take effect only
 * when Init runs again. A null input is treated as an empty string.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace DotNetDependencies
{
	[Guid("C5994465-EFCC-420f-A223-F9B7A27CA3F5")]
	public interface IDotNetRegExp
	{
		String Pattern { get; set; }
		Boolean Singleline { get; set; }
		Boolean Multiline { get; set; }
		Boolean IgnoreCase { get; set; }
		void Init();
		Boolean Test(String input);
		String Replace(String input, String replacement);
		IDotNetRegExpMatches Execute(String input);
	}

	/// <summary>
	/// ClassInterfaceType.None generates no class interface, so COM clients reach these members
	/// only through IDotNetRegExp.
	/// </summary>
	[Guid("baa204cf-ee43-45b4-b28e-6e619cac3da3")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DotNetRegExp : IDotNetRegExp
	{
		private Regex _regex;
		private string _pattern;
		private Boolean _singleline;
		private Boolean _multiline;
		private Boolean _ignoreCase;

		String IDotNetRegExp.Pattern
		{
			get { return _pattern; }
			set
			{
				// A null pattern is stored as empty, so Init never hands null to the Regex
				// constructor. An empty pattern matches at every position.
				if (value == null) _pattern = String.Empty;
				else _pattern = value;
			}
		}
		Boolean IDotNetRegExp.Singleline
		{
			get { return _singleline; }
			set { _singleline = value; }
		}
		Boolean IDotNetRegExp.Multiline
		{
			get { return _multiline; }
			set { _multiline = value; }
		}
		Boolean IDotNetRegExp.IgnoreCase
		{
			get { return _ignoreCase; }
			set { _ignoreCase = value; }
		}

		//It is mandatory to call this method after setting the initial properties of the DotNetRegExp.
		//http://msdn.microsoft.com/en-us/library/system.text.regularexpressions.regexoptions.aspx
		void IDotNetRegExp.Init()
		{
			// Compiled is always set, and each true flag adds its option. For example, Multiline
			// and IgnoreCase set to true give Compiled|Multiline|IgnoreCase.
			RegexOptions options = RegexOptions.Compiled;
			if (_singleline) options |= RegexOptions.Singleline;
			if (_multiline) options |= RegexOptions.Multiline;
			if (_ignoreCase) options |= RegexOptions.IgnoreCase;
			_regex = new Regex(_pattern, options);
		}

		Boolean IDotNetRegExp.Test(String input)
		{
			if (input == null) input = String.Empty;
			return _regex.IsMatch(input);
		}
		String IDotNetRegExp.Replace(String input, String replacement)
		{
			if (input == null) input = String.Empty;
			// A null replacement becomes empty, so each match is simply deleted from the result.
			if (replacement == null) replacement = String.Empty;
			return _regex.Replace(input, replacement);
		}
		IDotNetRegExpMatches IDotNetRegExp.Execute(string input)
		{
			if (input == null) input = String.Empty;
			MatchCollection matches = _regex.Matches(input);
			// The caller gets the enumerator rather than the collection and steps through the
			// matches one at a time.
			return new DotNetRegExpMatches(matches.GetEnumerator());
		}

	}//class DotNetRegExp
}
