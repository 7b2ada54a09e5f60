/*
 * Static functions that interpreted code calls for arithmetic, text handling, dates, type
 * conversion, formatting and details of the current web request. Nearly every function catches any
 * exception and returns a fixed fallback, so script code never sees an exception. The fallback is
 * 0, "", -1, false or the year-1900 value that NullDate also returns; EncodeSql, EncodeUrl,
 * EncodeHtml, EncodeJavascript and the text-to-date parsers are the exceptions and pass errors to
 * the caller. Time-only values are carried on that same year-1900 day, so date and time parts can
 * be split and rejoined. Text parsing and output share the FormatInfo providers, and each Validate
 * function mirrors its converter branch for branch.
 */
using System;
using System.Web;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using System.Web.Mobile;

namespace BridaNia.HubEdition.RuntimePlatform {
/* Built-in functions available to programmers in iterpretable code.
 * Currently, all member functions (methods) are static, but this
 * may change in the future. Nevertheless, all programming-level
 * calls to built-in functions must be made through this class,
 * which will not be allowed to have instance attributes or methods.
 */
	public abstract class BuiltInFunction {
		/**************** Numeric built-in functions ****************/

		public static decimal Abs(decimal n) {
			try {
				return Math.Abs(n);
			} catch {
				return 0;
			}
		}

		public static decimal Mod(decimal n, decimal m) {
			try { 
				// Decimal remainder keeps the sign of n, so Mod(-7, 3) is -1; a zero m throws
				// DivideByZeroException and the catch returns 0.
				return n % m;
			} catch {
				return 0;
			}
		}

		public static decimal Power(decimal n, decimal m) {
			try { 
				// The power is computed through double, so precision drops to about 15–17
				// significant digits. A NaN or infinite result, such as Power(-8, 0.5) or a huge
				// exponent, makes Convert.ToDecimal throw, and 0 is returned.
				return Convert.ToDecimal(Math.Pow(Convert.ToDouble(n), Convert.ToDouble(m)));
			} catch {
				return 0;
			}
		}

		public static decimal Round(decimal n) {
			try { 
				// Math.Round on a decimal rounds halves to the even neighbour, so 2.5 gives 2 and
				// 3.5 gives 4.
				return Math.Round(n);
			} catch {
				return 0;
			}
		}

		public static decimal Sqrt(decimal n) {
			try { 
				// A negative n yields NaN from Math.Sqrt, which Convert.ToDecimal rejects, so
				// Sqrt(-4) returns 0.
				return Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(n)));
			} catch {
				return 0;
			}
		}

		public static decimal Trunc(decimal n) {
			try { 
				// Truncate drops the fraction toward zero: 2.7 gives 2 and -2.7 gives -2.
				return decimal.Truncate(n);
			} catch {
				return 0;
			}
		}

		public static decimal Min(decimal n, decimal m) {
			try {
				return Math.Min(n, m);
			} catch {
				return 0;
			}
		}

		public static decimal Max(decimal n, decimal m) {
			try {
				return Math.Max(n, m);
			} catch {
				return 0;
			}
		}

		public static int Sign(decimal n) {
			try {
				// Returns only -1, 0 or 1.
				return Math.Sign(n);
			} catch {
				return 0;
			}
		}

		/**************** Textual built-in functions ****************/

		public static int Length(string t) {
			try {
				// A null t throws here and the catch reports length 0, so null and empty text look
				// alike to the script.
				return t.Length;
			} catch {
				return 0;
			}
		}

		public static string Concat(string t1, string t2) {
			try {
				// String concatenation treats a null operand as empty, so Concat(null, "a") is
				// "a".
				return t1 + t2;
			} catch {
				return "";
			}
		}

		public static string ToLower(string t) {
			try {
				// Uses the current thread culture's casing rules; null input returns "".
				return t.ToLower();
			} catch {
				return "";
			}
		}

		public static string ToUpper(string t) {
			try {
				return t.ToUpper();
			} catch {
				return "";
			}
		}

		public static string TrimStart(string t) {
			try {
				// Only the space character is removed; tabs and line breaks stay.
				return t.TrimStart(' ');
			} catch {
				return "";
			}
		}

		public static string TrimEnd(string t) {
			try {
				return t.TrimEnd(' ');
			} catch {
				return "";
			}
		}

		public static int Index(string t, string s) {
			try {
				// An empty search text counts as not found, where IndexOf would report a match at
				// position 0. The result is zero-based, and -1 also covers a null t or s.
				if (s.Length == 0) {
					return -1;
				}
				return t.IndexOf(s);
			} catch {
				return -1;
			}
		}

		public static string Replace(string t, string s, string r) {
			try {
				// Every occurrence is replaced; an empty or null s makes Replace throw, which
				// gives "" rather than t.
				return t.Replace(s, r);
			} catch {
				return "";
			}
		}

		public static string Substr(string t, int s, int l) {
			try {
				// Substring throws when s is negative or when s + l runs past the end of the text.
				return t.Substring(s, l);
			} catch 
			{
				try {
					// If the start lies inside the text and a positive length was asked for, the
					// rest of the text from s is returned, so Substr("hello", 2, 10) gives "llo".
					// A start outside the text, a length of 0 or less, or a null t gives "".
					int length = t.Length;
					if (s >= 0 && s < length && l > 0) {
						return t.Substring(s, length - s);
					} else {
						return "";
					}
				} catch
				{
					return "";
				}
			}
		}

		public static string EncodeSql(string s) {
			// Doubles single quotes so the text can sit inside a quoted SQL literal, so it's
			// becomes it''s. A null s is not caught, and the exception reaches the caller.
			return s.Replace("'", "''");
		}

		public static string EncodeUrl(string s) {
			// HttpUtility.UrlEncode leaves the apostrophe as it is, so it is escaped afterwards as
			// %27; spaces come out as +.
			return HttpUtility.UrlEncode(s).Replace("'", "%27");
		}

		public static string EncodeHtml(string s) {
			// Encoding runs first so the inserted <br/> tags are not themselves escaped. Only CRLF
			// pairs are converted; a lone \n stays a plain line break.
			return HttpUtility.HtmlEncode(s).Replace("\r\n", "<br/>");
		}

		public static string EncodeJavascript(string s) {
			// The backslash is replaced first, because replacing it later would double the
			// backslashes added by the other steps. Each listed character becomes a \xNN escape,
			// so a'b turns into a\x27b, and line breaks become \r and \n escapes.
			return s.Replace("\\", "\\x5c").Replace("'", "\\x27").Replace("\"", "\\x22").Replace("&", "\\x26").Replace("<", "\\x3c").Replace(">", "\\x3e").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		public static string Chr(int unicodeCharCode) {
			try {
				// Only values in the 16-bit char range map to a one-character string; anything
				// else, including negative codes, gives "".
				if (unicodeCharCode >= 0 && unicodeCharCode <= 0xFFFF) {
					return Convert.ToChar(unicodeCharCode).ToString();
				} else {
					return "";
				}

			} catch {
				return "";
			}
		}

		/**************** Date built-in functions ****************/

		public static DateTime CurrDate() {
			try {
				// Midnight at the start of the current local day.
				return DateTime.Today;
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime CurrTime() {
			try {
				// The clock time is moved onto the fixed year-1900 day and milliseconds are
				// dropped. Comparisons between such values therefore ignore the calendar day.
				DateTime dt = DateTime.Now;
				return new DateTime(1900, 1, 1, dt.Hour, dt.Minute, dt.Second);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime CurrDateTime() {
			try {
				DateTime dt = DateTime.Now;
				// Rebuilt field by field so milliseconds and sub-second ticks are dropped.
				return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static int Day(DateTime dt) {
			try {
				return dt.Day;
			} catch {
				return 1;
			}
		}

		public static int Month(DateTime dt) {
			try {
				return dt.Month;
			} catch {
				return 1;
			}
		}

		public static int Year(DateTime dt) {
			try {
				return dt.Year;
			} catch {
				return 1900;
			}
		}

		public static int DayOfWeek(DateTime dt) {
			try {
				// Casts the DayOfWeek enum: Sunday is 0 through Saturday 6.
				return (int) dt.DayOfWeek;
			} catch {
				return 0;
			}
		}

		public static int Hour(DateTime dt) {
			try {
				return dt.Hour;
			} catch {
				return 0;
			}
		}

		public static int Minute(DateTime dt) {
			try {
				return dt.Minute;
			} catch {
				return 0;
			}
		}

		public static int Second(DateTime dt) {
			try {
				return dt.Second;
			} catch {
				return 0;
			}
		}

		public static DateTime BuildDateTime(DateTime d, DateTime t) {
			try {
				// Takes the calendar day from d and the clock time from t, dropping t's
				// milliseconds; it rejoins what DateTimeToDate and DateTimeToTime split apart.
				return new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime NewDate(int y, int mo, int d) {
			try {
				// An impossible date, such as month 13 or day 31 in a 30-day month, throws and
				// yields the NullDate value.
				return new DateTime(y, mo, d);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime NewTime(int h, int mi, int s) {
			try {
				// Hours must be 0–23 and minutes and seconds 0–59. Out-of-range parts give
				// midnight on the sentinel day rather than rolling over.
				return new DateTime(1900, 1, 1, h, mi, s);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime NewDateTime(int y, int mo, int d, int h, int mi, int s) {
			try {
				return new DateTime(y, mo, d, h, mi, s);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime AddDays(DateTime dt, int n) {
			try {
				// A result outside the DateTime range throws ArgumentOutOfRangeException and
				// becomes the year-1900 fallback.
				return dt.AddDays(Convert.ToDouble(n));
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}
		
		public static DateTime AddMonths(DateTime dt, int n) {
			try {
				// AddMonths clamps to the last day of the target month, so the 31st plus one month
				// lands on the 30th or at the end of February.
				return dt.AddMonths(n);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}
		
		public static DateTime AddYears(DateTime dt, int n) {
			try {
				return dt.AddYears(n);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime AddHours(DateTime dt, int n) {
			try {
				return dt.AddHours(Convert.ToDouble(n));
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime AddMinutes(DateTime dt, int n) {
			try {
				return dt.AddMinutes(Convert.ToDouble(n));
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime AddSeconds(DateTime dt, int n) {
			try {
				return dt.AddSeconds(Convert.ToDouble(n));
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static int DiffDays(DateTime dt, DateTime dt2) {
			try {
				// Both values are cut to midnight before subtracting, so 23:59 on one day to 00:01
				// on the next counts as 1 day. The result is negative when dt2 is earlier.
				DateTime t1 = DateTimeToDate(dt);
				DateTime t2 = DateTimeToDate(dt2);

				return t2.Subtract(t1).Days;
			} catch {
				return 0;
			}
		}

		public static int DiffHours(DateTime dt, DateTime dt2) {
			try {
				// Minutes and seconds are zeroed, so 10:59 to 11:01 counts as 1 hour, while 10:01
				// to 10:59 counts as 0.
				DateTime t1 = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
				DateTime t2 = new DateTime(dt2.Year, dt2.Month, dt2.Day, dt2.Hour, 0, 0);

				return (int) t2.Subtract(t1).TotalHours;
			} catch {
				return 0;
			}
		}

		public static int DiffMinutes(DateTime dt, DateTime dt2) {
			try {
				DateTime t1 = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
				DateTime t2 = new DateTime(dt2.Year, dt2.Month, dt2.Day, dt2.Hour, dt2.Minute, 0);

				// Checked cast: a span too large for int throws OverflowException and returns 0.
				return checked((int) t2.Subtract(t1).TotalMinutes);
			} catch {
				return 0;
			}
		}


		public static int DiffSeconds(DateTime dt, DateTime dt2) {
			try {
				// Values are not truncated first, so fractional seconds are cut toward zero by the
				// cast: a gap of 1.9 seconds gives 1. Spans beyond int range, roughly 68 years,
				// give 0.
				return checked((int) dt2.Subtract(dt).TotalSeconds);
			} catch {
				return 0;
			}

		}


		/**************** Data conversion functions ****************/

		public static int TextToInteger(string t) {
			int retVal = 0;
			// NumberStyles.Integer allows surrounding white space and a leading sign but no group
			// or decimal separators, so "1,000" and "1.5" both give 0. Such a failure looks like a
			// real 0, and TextToIntegerValidate tells them apart.
			if (int.TryParse(t, NumberStyles.Integer, FormatInfo.Number, out retVal))
			{
				return retVal;
			}
			else 
			{
				return 0;
			}
		}
		
		public static bool TextToIntegerValidate(string t)
		{
			int retVal = 0;
			// Uses the same style and provider as TextToInteger so that validation and conversion
			// agree.
			return int.TryParse(t, NumberStyles.Integer, FormatInfo.Number, out retVal);
		}
		
		public static decimal TextToDecimal(string t) {
			decimal retVal = 0;
			// NumberStyles.Number also accepts group separators and one decimal separator, both
			// taken from FormatInfo.Number.
			if (decimal.TryParse(t, NumberStyles.Number, FormatInfo.Number, out retVal))
			{
				return retVal;
			}
			else 
			{
				return 0.0M;
			}
		}

		public static bool TextToDecimalValidate(string t) {
			decimal retVal = 0;
			return decimal.TryParse(t, NumberStyles.Number, FormatInfo.Number, out retVal);
		}
		
		public static DateTime TextToDateTime(string t) {
			DateTime retVal;
			int i;
			// i is the index of the first colon and later anchors the search for a second one.
			i = t.IndexOf(":");
			// Text with no space can only be a date. It is completed with a midnight time so that
			// one set of full date-time formats serves every branch.
			if (t.IndexOf(" ") < 0) {
				if (i < 0) {
					if (DateTime.TryParseExact(t + " 00:00:00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return NullDate();
				} else {
					// A colon without a space means time-only text, which this function rejects
					// with NullDate.
					return NullDate();
				}
			} else {
				// One colon means hh:mm, so seconds are appended; two or more colons mean seconds
				// are already present, and the text is parsed as it is.
				if (t.IndexOf(":", i + 1) < 0) {
					if (DateTime.TryParseExact(t + ":00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return NullDate();
				} else {
					if (DateTime.TryParseExact(t, FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return NullDate();
				}
			}
		}

		public static bool TextToDateTimeValidate(string t) {
			DateTime retVal;
			int i;
			i = t.IndexOf(":");
			// Same branching as TextToDateTime; a change to either must be made in both.
			if (t.IndexOf(" ") < 0) {
				if (i < 0) {
					return DateTime.TryParseExact(t + " 00:00:00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);					
				} else {
					return false;
				}
			} else {
				if (t.IndexOf(":", i + 1) < 0) {
					return DateTime.TryParseExact(t + ":00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
				} else {
					return DateTime.TryParseExact(t, FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
				}
			}
		}



		public static DateTime TextToDate(string t) {
			
			DateTime retVal;	
			// Only the text before the first space is used, so any time part is ignored even when
			// it is malformed.
			if (t.IndexOf(" ") < 0) {
				if (DateTime.TryParseExact(t + " 00:00:00", FormatInfo.defaultDateTimeFormats,
					FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
					return retVal;
				else
					return new DateTime(1900, 1, 1, 0, 0, 0);
			} else {
				if (DateTime.TryParseExact(t.Substring(0, t.IndexOf(" ")) + " 00:00:00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
					return retVal;
				else 
					return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}
		
		public static bool TextToDateValidate(string t) {
			DateTime retVal;
			// Mirrors TextToDate branch for branch.
			if (t.IndexOf(" ") < 0) {
				return DateTime.TryParseExact(t + " 00:00:00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
			} else {
				return DateTime.TryParseExact(t.Substring(0, t.IndexOf(" ")) + " 00:00:00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
			}
		}

		
		public static DateTime TextToTime(string t) {
			DateTime retVal;
			int i;

			// Unlike TextToDateTime, time-only text is accepted here: it is prefixed with the
			// fixed year-1900 day and parsed with the same date-time formats.
			i = t.IndexOf(":");
			if (t.IndexOf(" ") < 0) {
				// A single colon means hh:mm, so seconds are appended and 9:30 is tried as
				// 9:30:00.
				if (t.IndexOf(":", i + 1) < 0) {
					if (DateTime.TryParseExact("1900-01-01 " + t + ":00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return new DateTime(1900, 1, 1, 0, 0, 0);
				} else {
					if (DateTime.TryParseExact("1900-01-01 " + t, FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return new DateTime(1900, 1, 1, 0, 0, 0);
				}
			} else {
				// With a space, everything before it is discarded and only the time portion is
				// parsed.
				if (t.IndexOf(":", i + 1) < 0) {
					if (DateTime.TryParseExact("1900-01-01 " + t.Substring(t.IndexOf(" ") + 1) + ":00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return new DateTime(1900, 1, 1, 0, 0, 0);
				} else {
					if (DateTime.TryParseExact("1900-01-01 " + t.Substring(t.IndexOf(" ") + 1), FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal))
						return retVal;
					else
						return new DateTime(1900, 1, 1, 0, 0, 0);
				}
			}
		}

		public static bool TextToTimeValidate(string t) {
			DateTime retVal;
			int i;

			i = t.IndexOf(":");
			// Mirrors TextToTime branch for branch.
			if (t.IndexOf(" ") < 0) {
				if (t.IndexOf(":", i + 1) < 0) {
					return DateTime.TryParseExact("1900-01-01 " + t + ":00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);					
				} else {
					return DateTime.TryParseExact("1900-01-01 " + t, FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
				}
			} else {
				if (t.IndexOf(":", i + 1) < 0) {
					return DateTime.TryParseExact("1900-01-01 " + t.Substring(t.IndexOf(" ") + 1) + ":00", FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
				} else {
					return DateTime.TryParseExact("1900-01-01 " + t.Substring(t.IndexOf(" ") + 1), FormatInfo.defaultDateTimeFormats, FormatInfo.defaultHeCultureInfo, DateTimeStyles.None, out retVal);
				}
			}
		}

		public static string IntegerToText(int i) {
			try {
				// Formatted with FormatInfo.Number, the provider that the numeric parsers use.
				return i.ToString(FormatInfo.Number);
			} catch {
				return "";
			}
		}

		public static decimal IntegerToDecimal(int i) {
			try {
				return Convert.ToDecimal(i);
			} catch {
				return 0.0M;
			}
		}

		public static bool IntegerToBoolean(int i) {
			try {
				// Any non-zero value is true.
				return Convert.ToBoolean(i);
			} catch {
				return false;
			}
		}

		public static string DecimalToText(decimal d) {
			try {
                // "N" adds group separators and the provider's default number of decimal places;
                // trailing zeros, then a dangling separator, are removed. With two decimal places
                // and a dot, 12.50 gives 12.50 then 12.5, and 12 gives 12.00, then 12., then 12.
                return d.ToString("N", FormatInfo.Number).TrimEnd('0').TrimEnd(FormatInfo.DecimalSeparator);
			} catch {
				return "";
			}
		}

		public static int DecimalToInteger(decimal d) {
			try {
				// Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; values
				// outside int range throw and return 0.
				return Convert.ToInt32(d);
			} catch {
				return 0;
			}
		}

		public static bool DecimalToIntegerValidate(decimal d) {
			try {
				// True exactly when DecimalToInteger would not fall back to 0 through overflow.
				Convert.ToInt32(d);
                return true;
			} catch {
				return false;
			}
		}

		public static bool DecimalToBoolean(decimal d) {
			try {
				return Convert.ToBoolean(d);
			} catch {
				return false;
			}
		}

		public static string BooleanToText(bool b) {
			try {
				// Gives "True" or "False".
				return b.ToString();
			} catch {
				return "";
			}
		}

		public static int BooleanToInteger(bool b) {
			try {
				// true becomes 1, false becomes 0.
				return Convert.ToInt32(b);
			} catch {
				return 0;
			}
		}

		public static string DateTimeToText(DateTime dt) {		
			try {
				// The output pattern comes from FormatInfo.GetOutputDateTimeFormatString, written
				// with defaultHeCultureInfo, the culture the date parsers use.
				return dt.ToString(FormatInfo.GetOutputDateTimeFormatString(), FormatInfo.defaultHeCultureInfo);
			} catch {
				return "";
			}
		}

		public static DateTime DateTimeToDate(DateTime dt) {
			try {
				// Keeps the day and sets the time to midnight.
				return dt.Date;
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static DateTime DateTimeToTime(DateTime dt) {
			try {
				// Moves the clock time onto the sentinel day used by all time-only values,
				// dropping milliseconds.
				return new DateTime(1900, 1, 1, dt.Hour, dt.Minute, dt.Second);
			} catch {
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}

		public static string DateToText(DateTime d) {
			try {
                return d.ToString(FormatInfo.GetOutputDateFormatString(), FormatInfo.defaultHeCultureInfo);
			} catch {
				return "";
			}
		}


		public static DateTime DateToDateTime(DateTime d) {
			return d;
		}

		public static string TimeToText(DateTime t) {
			try {
				// Fixed 24-hour pattern; the ':' placeholders take their separator from
				// FormatInfo.DateTime.
				return t.ToString("HH:mm:ss", FormatInfo.DateTime);
			} catch {
				return "";
			}
		}

		public static int EntityRefIntegerToInteger(int er) {
			// Entity references and plain values share one representation, so these conversions
			// pass values through unchanged.
			return er;
		}

		public static int IntegerToEntityRefInteger(int i) {
			return i;
		}

		public static string EntityRefTextToText(string er) {
			return er;
		}

		public static string TextToEntityRefText(string t) {
			return t;
		}

		public static int NullIdentifier() {
			// 0 and "" stand for an unset identifier.
			return 0;
		}

		public static string NullTextIdentifier() {
			return "";
		}

		public static DateTime NullDate() {
			// This is the same value the failing date functions return, so comparing with NullDate
			// catches both unset and failed dates.
			return new DateTime(1900, 1, 1);
		}

		public static object NullObject() {
			return null;
		}

		public static object ToObject(object obj) {
			return obj; 
		}

		/**************** Format functions ****************/

		public static string FormatCurrency(decimal val, string symbol, int decimal_digits, string decimal_separator, string group_separator) {
			try {
				// A new NumberFormatInfo starts from invariant-culture settings, so only the
				// fields assigned below differ from invariant formatting.
				NumberFormatInfo nfi = new NumberFormatInfo();
				
				nfi.CurrencySymbol = symbol;
				nfi.CurrencyDecimalDigits = decimal_digits;
				// The separator is assigned only when decimals are shown, so an empty separator
				// passed together with zero digits is never assigned.
				if (decimal_digits != 0) {
	                nfi.CurrencyDecimalSeparator = decimal_separator;
				}
				nfi.CurrencyGroupSeparator = group_separator;
				nfi.CurrencyGroupSizes[0] = 3;
				// Negative pattern 12 is "$ -n" and positive pattern 2 is "$ n", symbol first with
				// a space. For -1234.5 with "$", 2 digits, "." and "," this gives "$ -1,234.50".
				nfi.CurrencyNegativePattern = 12;
				nfi.CurrencyPositivePattern = 2;

				return val.ToString("C", nfi);
			} catch {
				return "";
			}
		}

		public static string FormatDecimal(decimal val, int decimal_digits, string decimal_separator, string group_separator) {
			try {
				NumberFormatInfo nfi = new NumberFormatInfo();

				nfi.NumberDecimalDigits = decimal_digits;
				if(decimal_digits != 0) {
                    nfi.NumberDecimalSeparator = decimal_separator;
				}
				nfi.NumberGroupSeparator = group_separator;
				nfi.NumberGroupSizes[0] = 3;
				// Pattern 1 puts a plain minus sign in front: -1234.567 with 2 digits, "." and ","
				// gives -1,234.57.
				nfi.NumberNegativePattern = 1;

				return val.ToString("N", nfi);
			} catch {
				return "";
			}
		}

		public static string FormatPercent(decimal val, int decimal_digits, string decimal_separator) {
			try {
				NumberFormatInfo nfi = new NumberFormatInfo();
				
				nfi.PercentDecimalDigits = decimal_digits;
				if (decimal_digits != 0) {
					nfi.PercentDecimalSeparator = decimal_separator;
				}
				// Percent output is never grouped.
				nfi.PercentGroupSeparator = "";
				nfi.PercentGroupSizes[0] = 0;
				nfi.PercentNegativePattern = 1;
				// "P" multiplies by 100, and both patterns 1 give n% and -n% with no space, so
				// 0.1234 with one digit and "." gives 12.3%.
				nfi.PercentPositivePattern = 1;
				nfi.PercentSymbol = "%";

				return val.ToString("P", nfi);
			} catch {
				return "";
			}
		}

		public static string FormatPhoneNumber(string val, int int_code_digits, int area_code_digits, int phone_digits, string int_separator, string area_separator, string phone_separator) {
			try {
				// Any non-digit, including a space or a plus sign already present, means the text
				// is not a bare digit string, and it is returned untouched.
				foreach (char c in val) {
					if (!char.IsDigit(c)) {
						return val;
					}
				}
				// The three part lengths must add up exactly to the text length; otherwise the
				// text is returned as it is.
				if (val.Length != int_code_digits + area_code_digits + phone_digits) {
					return val;
				}

				// Each separator comes before its part: "0012345678" with 2, 2, 6 and separators
				// "+", " ", " " gives "+00 12 345678". A null val or a negative part length ends
				// in the catch and returns "".
				return (int_separator + val.Substring(0, int_code_digits) + area_separator + val.Substring(int_code_digits, area_code_digits) + phone_separator + val.Substring(int_code_digits + area_code_digits, phone_digits));
			} catch {
				return "";
			}
		}

		public static string FormatShortDateTime(DateTime dt, string date_separator, string time_separator) {
			try {
				// A fresh DateTimeFormatInfo is invariant, so month names are English. In the
				// patterns below, '/' and ':' are replaced by these separators, so "-" and "."
				// give yyyy-MM-dd HH.mm.ss.
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.DateSeparator = date_separator;
				dtfi.TimeSeparator = time_separator;

				return dt.ToString("yyyy/MM/dd HH:mm:ss", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatFullDateTime(DateTime dt, string date_separator, string time_separator) {
			try {
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.DateSeparator = date_separator;
				dtfi.TimeSeparator = time_separator;

				// MMMM writes the full month name rather than its number.
				return dt.ToString("dd/MMMM/yyyy HH:mm:ss", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatFullDate(DateTime d, string date_separator) {
			try {
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.DateSeparator = date_separator;

				return d.ToString("dd/MMMM/yyyy", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatTime(DateTime t, string time_separator) {
			try {
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.TimeSeparator = time_separator;

				return t.ToString("HH:mm:ss", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatMonthDayDate(DateTime d, string date_separator) {
			try {
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.DateSeparator = date_separator;

				return d.ToString("dd/MMMM", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatShortDate(DateTime d, string date_separator) {
			try {
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.DateSeparator = date_separator;

				return d.ToString("yyyy/MM/dd", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatYearMonthDate(DateTime d, string date_separator) {
			try {
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				
				dtfi.DateSeparator = date_separator;

				return d.ToString("MMMM/yyyy", dtfi);
			} catch {
				return "";
			}
		}

		public static string FormatBoolean(bool val, string true_value, string false_value) {
			try {
				// A plain choice between two texts; internalIf below does exactly the same.
				return (val ? true_value : false_value);
			} catch {
				return "";
			}
		}
		
		public static string internalIf(bool val, string true_value, string false_value) {
			try {
				return (val ? true_value : false_value);
			} catch {
				return "";
			}
		}

		public static string FormatText(string val, int min_chars, int max_chars, bool left_padding, string padding_char) {
			try {
				// Padding is decided before truncation, so text shorter than min_chars is padded
				// even when min_chars exceeds max_chars.
				if (val.Length < min_chars) {
					if (left_padding) {
						// Only the first character of padding_char is used; an empty or null
						// padding_char throws, and the function returns "".
						return val.PadLeft(min_chars, padding_char[0]);
					} else {
						return val.PadRight(min_chars, padding_char[0]);
					}
				} else {
					if (val.Length > max_chars) {
						if (left_padding) {
							// left_padding also decides which end survives a cut. When true, the
							// last max_chars characters are kept, so "abcdef" with max 4 gives
							// "cdef"; when false, it gives "abcd".
							return val.Substring(val.Length - max_chars, max_chars);
						} else {
							return val.Substring(0, max_chars);
						}
					} else {
						return val;
					}
				}
			} catch {
				return "";
			}
		}

        public static string GetCurrentLocale() {
            // Name of the culture held by the runtime's OsContext, such as en-US.
            return AppInfo.GetAppInfo().OsContext.CurrentCulture.Name;
        }

        public static string GetDatabaseProvider() {
            // Name of the DatabaseKind value held by DBTransactionManager.
            return DBTransactionManager.DatabaseKind.ToString();
        }

        public static string GetApplicationServerType() {
            return ".Net";
        }

        public static string GetUserAgent() {
            try {
                // Outside a web request HttpContext.Current is null, the access throws, and "" is
                // returned.
                return HttpContext.Current.Request.UserAgent;
            } catch {
                return "";
            }
        }

        public static HttpBrowserCapabilities GetBrowserCapabilities() {
            try {
                // Null when no request is available.
                return HttpContext.Current.Request.Browser;
            } catch {
                return null;
            }
        }

        public static string GetBrowserType() {
            try {
                AppInfo appInfo = AppInfo.GetAppInfo();
                // The session's TerminalType marks WAP clients, and only then is the browser
                // object cast to MobileCapabilities; if that cast fails, the catch returns "".
                if ((string)appInfo.OsContext.Session["TerminalType"] == "WAP")  {
                    MobileCapabilities mobileBrowser = (MobileCapabilities) HttpContext.Current.Request.Browser;
                    return mobileBrowser.Type;
                } else {
                    HttpBrowserCapabilities browser = HttpContext.Current.Request.Browser;
                    return browser.Type;
                }

            } catch {
                return "";
            }
        }

        public static string GetMobileDeviceModel() {
            try {
                AppInfo appInfo = AppInfo.GetAppInfo();
                // Non-WAP clients always get "".
                if ((string)appInfo.OsContext.Session["TerminalType"] == "WAP")  {
                    MobileCapabilities mobileBrowser = (MobileCapabilities) HttpContext.Current.Request.Browser;
                    return mobileBrowser.MobileDeviceModel;
                } else {
                    return "";
                }
            } catch {
                return "";
            }
        }

        public static string GetMobileDeviceManufacturer() {
            try {
                AppInfo appInfo = AppInfo.GetAppInfo();
                if ((string)appInfo.OsContext.Session["TerminalType"] == "WAP")  {
                    MobileCapabilities mobileBrowser = (MobileCapabilities) HttpContext.Current.Request.Browser;
                    return mobileBrowser.MobileDeviceManufacturer;
                } else {
                    return "";
                }
            } catch {
                return "";
            }
        }

        public static string GetCapability(string capName) {
            try {
                AppInfo appInfo = AppInfo.GetAppInfo();
                // Looks up the named capability through AppInfo's Context rather than
                // HttpContext.Current; an unknown name gives null, which is mapped to "".
                string capValue = appInfo.Context.Request.Browser[capName];
                return ((capValue != null) ? capValue : "");
            } catch {
                return "";
            }
        }

        public static string Encrypt(string s) {
            try {
                // Produces a fixed-length one-way hash, not a reversible encryption. A constant
                // suffix is appended, the UTF-16 bytes are hashed with MD5, and the 16 bytes come
                // back as 32 uppercase hex digits.
                MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
                s = s + "SALT_PLACEHOLDER";
                string password = "";
                // Encode our input string, update our hash, and encode as a string
                string[] passwordParts = BitConverter.ToString(md5Hasher.ComputeHash((new UnicodeEncoding()).GetBytes(s))).Split('-');
                // BitConverter separates byte pairs with dashes, and joining the parts removes
                // them.
                foreach (string part in passwordParts) {
                    password += part;
                }
                return password;

            } catch {
                return "";
            }
        }
        
        public static string GeneratePassword(int ssLength, bool ssAlphanumeric) {
			// Delegates to RandomHelper with the same arguments.
			return RandomHelper.GeneratePassword(ssLength, ssAlphanumeric);			
		}
		
		public static string GetBookmarkableURL() {
            // Only screens that implement IBookmarkableURL can supply a URL; any other screen, or
            // none, gives "".
            IBookmarkableURL oCurrScreen = AppInfo.GetAppInfo().OsContext.CurrentScreen as IBookmarkableURL;
			string sRetVal = "";
			
			if (oCurrScreen != null)
				sRetVal = oCurrScreen.GetBookmarkableURL();
				
			return sRetVal;
		}
		
		public static string GetPersonalAreaName() {
			// Name of the personal area held by AppInfo.
			return AppInfo.GetAppInfo().PtaName;
		}
		
		public static string AddPersonalAreaToURLPath(string url)
		{
			string urlOriginal = url;
			
			// When the item is missing, "/" + null is "/", so with no current personal area the
			// url comes back unchanged.
			string sCurrentRelPTAPath = "/" + (string)HttpContext.Current.Items["osCurrentPTAName"];
			
			//The repository personal area is already the root of the application, no personal area should be added.
			if (sCurrentRelPTAPath == "/")
				return urlOriginal;
				
			// Remove querystring from url		
			int ndxQMark;
			// The query string is split off here and reattached unchanged at the end.
			ndxQMark = url.IndexOf('?');
			string urlQuery = "";
			if (ndxQMark != -1)
			{
				urlQuery = url.Substring(ndxQMark);
				url = url.Substring(0, ndxQMark);
			}
			
			// Check for protocol (if any) and strip it to advance in the url processing
			string protocol = "";
			// The match ignores case, but the prefix is cut from the text as given, so its casing
			// is kept.
			if (url.ToLower().IndexOf("http://") != -1)
			{
				protocol = url.Substring(0, 7);
				url = url.Substring(7);
			}
			else if (url.ToLower().IndexOf("https://") != -1)
			{
				protocol = url.Substring(0, 8);
				url = url.Substring(8);
			}

			// Check if url contains a server (only if protocol was specified)
			string sServer = ""; // Keeps the server the URL was pointing to
			int ndx = url.IndexOf("/");
			if (protocol != "")
			{
				// If no '/' is present in the URL after the protocol, we cannot process it.
				if (ndx == -1)
					return urlOriginal;
					
				// We have now the server that was being pointed to
				sServer = url.Substring(0, ndx + 1);
				url = url.Substring(ndx + 1);
			}
			else
			{
				// If there was no protocol specified, the URL must start with '/', or we cannot process it.
				if (ndx != 0)
					return urlOriginal;
				else if (ndx == 0)
				{
					sServer = "/";
					url = url.Substring(1);
				}
			}
			
			// Check if url begins with the current application relative path (context relative)
			ndx = url.IndexOf("/");
			// The first segment is taken as the application path, and the personal area is
			// inserted right after it.
			string sFirstPath = "";
			string sRestPath = "";
			if (ndx == -1)
				sFirstPath = url;
			else
			{
				sFirstPath = url.Substring(0, ndx);
				sRestPath = url.Substring(ndx);
			}
			
			// Check if there's a page at the root
			if (sFirstPath == "" || sFirstPath.IndexOf(".") != -1)
				return urlOriginal;
				
			// Check if the called page is in the personal area already
			if (sRestPath.IndexOf(sCurrentRelPTAPath + "/") == 0 || sRestPath == sCurrentRelPTAPath)
				return urlOriginal;
				
			return protocol + sServer + sFirstPath + sCurrentRelPTAPath + sRestPath + urlQuery;
		}
		
		public static bool IsLoadingScreen()
		{
			// Reads the flag held by AppInfo for the current request.
			return AppInfo.GetAppInfo().IsLoadingScreen;
		}
		


	}
}
