/*
 * Holds a raw and a processed pattern plus fixup integers. AddFixup grows the array by one slot
 * per call and copies the old entries across, so the values keep their call order.
 */
using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class SmsPatternInfo
	{
		public string RawPattern = null;
		public string Pattern = null;
		public int[] Fixups = null;
		public void ResetFixupTable()
		{
			Fixups = null;
		}
		public void AddFixup(int value)
		{
			if (Fixups == null)
			{
				Fixups = new int[1];
			}
			else
			{
				int[] tmp = new int[Fixups.Length + 1];
				Array.Copy(Fixups, 0, tmp, 0, Fixups.Length);
				Fixups = tmp;
			}
			Fixups[Fixups.Length - 1] = value;
		}
	}
}
