/*
 * Hands regex matches to COM callers as a forward-only cursor. Call MoveNext first, then read
 * CurrentValue and CurrentIndex while it returns true. The DispIds give late-bound callers fixed
 * dispatch numbers.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Runtime.InteropServices;

namespace DotNetDependencies
{
    [Guid("FAF7DDEA-2240-45f1-A458-6438B02CF88E")]
    public interface IDotNetRegExpMatches
    {
        [DispId(1)]
        Boolean MoveNext();
        [DispId(2)]
        String CurrentValue { get; }
        [DispId(3)]
        Int32 CurrentIndex { get; }
    }

	[ClassInterface(ClassInterfaceType.None)]
    [Guid("dbd006d0-8dd6-4a21-a2a2-84e3aa0ae597")]
	public class DotNetRegExpMatches : IDotNetRegExpMatches
	{
		private IEnumerator _enumerator;

		//Not visible to COM
		internal DotNetRegExpMatches(IEnumerator enumerator)
		{
			_enumerator = enumerator;
		}
		Boolean IDotNetRegExpMatches.MoveNext()
		{
			return _enumerator.MoveNext();
		}
		String IDotNetRegExpMatches.CurrentValue
		{
			get 
			{
				// The cast relies on the enumerator coming from a MatchCollection, whose items are
				// Match objects.
				Match match = (Match)_enumerator.Current;
				return match.Value;
			}
		}
		Int32 IDotNetRegExpMatches.CurrentIndex
		{
			get {
				Match match = (Match)_enumerator.Current;
				// Index is the zero-based character offset of the match in the searched string.
				return match.Index;
			}
		}
	}
}
