/*
 * Defines the calendar's internal enums and turns raw arrays into ArrayLists without duplicates,
 * each sorted by a comparer from OrderInterval_Comparer. Duplicates are dropped before sorting,
 * keeping the first occurrence. The int overload picks a comparer by the list type's ordinal, with
 * OrderInterval_Comparer.Default as fallback. The DayOfTheWeek overload always uses the WeekDay
 * comparer.
 */
using System;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform {

	internal enum kind {Daily,Weekly,DayOfMonth,WeekdayOfMonth};
	internal enum listType {Time,WeekDay,MonthDay};
	internal enum ssWeekDay {Sun,Mon,Tue,Wed,Thu,Fri,Sat};
	internal enum ssWeekDayOrder {_last=0,_1st=1,_2nd=2,_3rd=3,_4th=4};

	public partial class SsCalendar {

		private static ArrayList Normalize(int[] dTmp, listType lType) {
			ArrayList dList = new ArrayList();
			Int32 w;
			for (int d=0;d <= dTmp.GetUpperBound(0);d++) {
        if (!dList.Contains(dTmp[d]))
				  dList.Add(dTmp[d]);
			}
			dTmp = null;
			// On an int-based enum, GetHashCode gives its underlying value, and listType has three
			// values. So the interval comparer applies only when lType's ordinal is below both 3
			// and the list's count. For example, a one-element list with WeekDay (1) gives w = 1,
			// and 1 < 1 fails, so Default is used.
			w = Math.Min(dList.Count,Enum.GetValues(typeof(listType)).GetUpperBound(0)+1);
			if (lType.GetHashCode() < w)
				dList.Sort(0,dList.Count,OrderInterval_Comparer.interval[lType.GetHashCode()]);
			else
				dList.Sort(0,dList.Count,OrderInterval_Comparer.Default);
			return dList;
		}

		private static ArrayList Normalize(DayOfTheWeek[] dTmp) {
			ArrayList dList = new ArrayList();
			for (int d=0;d <= dTmp.GetUpperBound(0);d++) {
        if (!dList.Contains(dTmp[d]))
				  dList.Add(dTmp[d]);
			}
			dTmp = null;
			dList.Sort(0,dList.Count,OrderInterval_Comparer.interval[listType.WeekDay.GetHashCode()]);
			return dList;
		}
	}
}
