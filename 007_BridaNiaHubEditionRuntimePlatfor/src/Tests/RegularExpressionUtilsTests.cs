/*
 * Checks CountRegularExpressionGroups against paired inputs and expected counts. Null and empty
 * inputs give 0, each unescaped parenthesis pair counts as one group, and backslash-escaped
 * parentheses are not counted.
 */
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[TestFixture]
	public class RegularExpressionUtilsTests
	{
		private string[] _patterns = new string[] {
			null,
			"",
			"(a|b)",
			"(\\(aut\\)|\\(out\\))",
			"\\(aut\\)|\\(out\\)",
			"\\((aut)|(out)\\)",
		};
		private int[] _results_good = new int[] { 
			0,
			0,
			1,
			1,
			0,
			2
		};

		[Test]
		public void CountRegularExpressionGroups()
		{
			for (int i = 0; i < _patterns.Length; i++)
			{
				Assert.AreEqual(_results_good[i], RegularExpressionUtils.CountRegularExpressionGroups(_patterns[i]));
			}
		}
	}
}
