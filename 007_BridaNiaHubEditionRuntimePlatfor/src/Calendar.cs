using System;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform {

	public partial class SsCalendar {
		private SsSchedule _schedule = new SsSchedule();
		/// <summary>
		/// Weekday numbers (SsDateTime.WeekDay) of a Weekly schedule.
		/// </summary>
		private ArrayList _ssWeekDays = new ArrayList();
		/// <summary>
		/// Days of the month (1-31) of a DayOfMonth schedule.
		/// </summary>
		private ArrayList _monthDays = new ArrayList();
		private ArrayList _weekDaysMonth = new ArrayList();
	} // End partial class SsCalendar

	/// <summary>
	/// What a calendar runs on. PropValue null means the schedule is given by its focused child.
	/// </summary>
	internal class SsSchedule {
		internal object PropValue;
		internal object focusedChild;
		internal kind kind;
	}

	/// <summary>
	/// The weekday numbers, hours (0-23) and minutes (0-59) allowed, as keys.
	/// </summary>
	internal class SsInterval {
		internal static SortedList _weekDays = new SortedList();
		internal static SortedList _hours = new SortedList();
		internal static SortedList _minutes = new SortedList();
	}

	internal class SsDateTime {
		/// <summary>
		/// The ssWeekDay number of the date: 0 for Sunday to 6 for Saturday.
		/// </summary>
		internal static int WeekDay(DateTime d) {
			return (int)d.DayOfWeek;
		}
	}

	/// <summary>
	/// A weekday in a month, such as the 2nd Tuesday or the last Friday.
	/// </summary>
	internal struct DayOfTheWeek {
		internal ssWeekDay Day;
		internal ssWeekDayOrder Order;

		internal DayOfTheWeek(ssWeekDay day, ssWeekDayOrder order) {
			Day = day;
			Order = order;
		}
	}

	internal class OrderInterval_Comparer : IComparer {
		/// <summary>
		/// Indexed by listType. Times and days of the month sort as numbers; weekdays sort in
		/// week order from Sunday, and DayOfTheWeek values as they come in a month: by order
		/// (1st to 4th, then the last) and then by weekday.
		/// </summary>
		internal static IComparer[] interval = new IComparer[] {
			Comparer.Default,
			new OrderInterval_Comparer(),
			Comparer.Default
		};
		internal static IComparer Default = Comparer.Default;

		public int Compare(object x, object y) {
			if (x is DayOfTheWeek && y is DayOfTheWeek) {
				DayOfTheWeek a = (DayOfTheWeek)x;
				DayOfTheWeek b = (DayOfTheWeek)y;
				if (a.Order != b.Order)
					return Rank(a.Order).CompareTo(Rank(b.Order));
				return ((int)a.Day).CompareTo((int)b.Day);
			}
			return Comparer.Default.Compare(x, y);
		}

		private static int Rank(ssWeekDayOrder order) {
			return order == ssWeekDayOrder._last ? 5 : (int)order;
		}
	}
}
