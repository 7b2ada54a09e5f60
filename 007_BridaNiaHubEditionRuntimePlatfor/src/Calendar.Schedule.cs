/*
 * Tests whether a moment fits the calendar's schedule. When _schedule.PropValue is null, the
 * focused child must be an SsInterval, and the static SsInterval lists must hold the moment's week
 * day, hour and minute as keys. Only then does _schedule.kind decide the match against the
 * calendar's own day lists.
 */
using System;

namespace BridaNia.HubEdition.RuntimePlatform {
	public partial class SsCalendar {

		private bool MatchTime(ref DateTime b) {
			int d,h,m;
			bool childFocused = (_schedule.PropValue == null);
			if (childFocused && (_schedule.focusedChild.GetType() != typeof(SsInterval)))
				return false;
			d = SsDateTime.WeekDay(b);
			if (childFocused && SsInterval._weekDays.IndexOfKey(d)<0)
				return false;
			h = b.Hour;
			if (childFocused && SsInterval._hours.IndexOfKey(h)<0)
				return false;
			m = b.Minute;
			if (childFocused && SsInterval._minutes.IndexOfKey(m)<0)
				return false;
			switch (_schedule.kind) {
				case kind.Daily:
					return true;
				case kind.Weekly:
					if (_ssWeekDays.IndexOf(d)>-1)
						return true;
					break;
				case kind.DayOfMonth:
					if (_monthDays.IndexOf(b.Day)>-1 && !SsInterval._weekDays.Contains(d))
						return true;
					break;
				case kind.WeekdayOfMonth:
					// (b.Day-1)/7+1 is the week-of-month ordinal; for example, day 15 gives 14/7+1
					// = 3. _weekDaysMonth must contain both the week day and this ordinal.
					if ((_weekDaysMonth.Contains(d) && _weekDaysMonth.Contains((b.Day-1)/7+1)) && !SsInterval._weekDays.Contains(d))
						return true;
					break;
			}
			return false;
		}

	} // End partial class SsCalendar
}
