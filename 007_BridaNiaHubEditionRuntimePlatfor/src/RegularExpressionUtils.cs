using System;
namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Use this class to communicate some relevant informations about the service studio regular expresision
	/// validation process.
	/// </summary>
	public class RegularExpressionUtils
	{
		/// <summary>
		/// Counts every unescaped '(' as a group, whatever kind of group it opens. A null pattern
		/// gives 0.
		/// </summary>
		public static int CountRegularExpressionGroups(string regex)
		{
			if(regex == null) {
				return 0;
			}
			// Doubled backslashes are removed first, so the '(' in \\( still counts while \( and
			// \) do not.
			regex = regex.Replace("\\\\","").Replace("\\(","").Replace("\\)","");
			int groupsNumber = 0;
			int lastIndex = 0;
			do {
				lastIndex = regex.IndexOf("(",lastIndex);
				if (lastIndex != -1) {
					groupsNumber++;
					lastIndex++;
				}
			}while(lastIndex != -1 && lastIndex < regex.Length);
			return groupsNumber;
		}
		
	}
}
