using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[TestFixture]
	public class RuntimeBuiltInFunctionTests
	{
		private static readonly DateTime Null = new DateTime(1900, 1, 1);
		private CultureInfo _culture;

		[SetUp]
		public void KeepCulture() { _culture = Thread.CurrentThread.CurrentCulture; }

		[TearDown]
		public void RestoreCulture()
		{
			Thread.CurrentThread.CurrentCulture = _culture;
			HttpContext.Current = null;
		}

		[Test]
		public void Numbers()
		{
			Assert.AreEqual(1024m, BuiltInFunction.Power(2, 10));
			Assert.AreEqual(-1m, BuiltInFunction.Mod(-7, 3));
			Assert.AreEqual(1.5m, BuiltInFunction.Sqrt(2.25m));
			Assert.AreEqual(-2m, BuiltInFunction.Trunc(-2.7m));
		}

		/// <summary>
		/// Trunc went through double: 0.99999999999999999 became 1 and 16 digits lost the last one.
		/// </summary>
		[Test]
		public void TruncKeepsDecimalPrecision()
		{
			Assert.AreEqual(0m, BuiltInFunction.Trunc(0.99999999999999999m));
			Assert.AreEqual(1234567890123456m, BuiltInFunction.Trunc(1234567890123456.7m));
		}

		/// <summary>Division by zero, a result that is not a number and overflow all give 0.</summary>
		[Test]
		public void NumberFailuresGiveZero()
		{
			Assert.AreEqual(0m, BuiltInFunction.Mod(7, 0));
			Assert.AreEqual(0m, BuiltInFunction.Sqrt(-1));
			Assert.AreEqual(0m, BuiltInFunction.Power(10, 30));
		}

		[Test]
		public void TextBounds()
		{
			Assert.AreEqual("cd", BuiltInFunction.Substr("abcdef", 2, 2));
			// A length past the end gives the rest; a start outside the text gives "".
			Assert.AreEqual("cdef", BuiltInFunction.Substr("abcdef", 2, 10));
			Assert.AreEqual("", BuiltInFunction.Substr("abcdef", 6, 1));
			Assert.AreEqual("", BuiltInFunction.Substr(null, 0, 1));
			Assert.AreEqual(-1, BuiltInFunction.Index("abc", ""));
			Assert.AreEqual(-1, BuiltInFunction.Index(null, "a"));
			Assert.AreEqual(0, BuiltInFunction.Length(null));
			Assert.AreEqual("", BuiltInFunction.Chr(0x10000));
		}

		[Test]
		public void Encoders()
		{
			// The backslash is escaped first, so later escapes are not escaped again.
			Assert.AreEqual("a\\x27b\\x5c\\x22\\x3c\\x26\\x3e\\r\\n", BuiltInFunction.EncodeJavascript("a'b\\\"<&>\r\n"));
			Assert.AreEqual("a+b%27c", BuiltInFunction.EncodeUrl("a b'c"));
			Assert.AreEqual("&lt;a&gt;<br/>b\nc", BuiltInFunction.EncodeHtml("<a>\r\nb\nc"));
		}

		/// <summary>Differences count whole units of the calendar, not elapsed time.</summary>
		[Test]
		public void DateDifferencesAndBounds()
		{
			Assert.AreEqual(1, BuiltInFunction.DiffDays(new DateTime(2020, 1, 1, 23, 0, 0), new DateTime(2020, 1, 2, 1, 0, 0)));
			Assert.AreEqual(1, BuiltInFunction.DiffHours(new DateTime(2020, 1, 1, 10, 59, 0), new DateTime(2020, 1, 1, 11, 1, 0)));
			Assert.AreEqual(-86400, BuiltInFunction.DiffSeconds(new DateTime(2020, 1, 2), new DateTime(2020, 1, 1)));
			Assert.AreEqual(new DateTime(2020, 2, 29), BuiltInFunction.AddMonths(new DateTime(2020, 1, 31), 1));
			Assert.AreEqual(Null, BuiltInFunction.NewDate(2021, 2, 29));
			Assert.AreEqual(Null, BuiltInFunction.AddDays(DateTime.MaxValue, 1));
		}

		/// <summary>
		/// A difference too large for an int came back with a wrong sign (-2147483648 seconds from
		/// NullDate to 2020); it now takes the failure path, 0.
		/// </summary>
		[Test]
		public void DateDifferenceTooLargeGivesZero()
		{
			Assert.AreEqual(0, BuiltInFunction.DiffSeconds(BuiltInFunction.NullDate(), new DateTime(2020, 1, 1)));
			Assert.AreEqual(0, BuiltInFunction.DiffMinutes(BuiltInFunction.NullDate(), new DateTime(9000, 1, 1)));
		}

		/// <summary>Numbers are read and written with FormatInfo: "." and no grouping, whatever the thread's culture.</summary>
		[Test]
		public void NumberTextIgnoresCulture()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
			Assert.AreEqual(-1.5m, BuiltInFunction.TextToDecimal(" -1.5 "));
			Assert.AreEqual(0m, BuiltInFunction.TextToDecimal("1,5"));
			Assert.IsFalse(BuiltInFunction.TextToDecimalValidate("1,234.5"));
			Assert.AreEqual(42, BuiltInFunction.TextToInteger(" +42 "));
			Assert.AreEqual(0, BuiltInFunction.TextToInteger("2147483648"));
			Assert.IsFalse(BuiltInFunction.TextToIntegerValidate("1.0"));
			Assert.AreEqual("-1234567.5", BuiltInFunction.DecimalToText(-1234567.5m));
			Assert.AreEqual("10", BuiltInFunction.DecimalToText(10m));
			// Eight decimals at most, rounded.
			Assert.AreEqual("0.12345679", BuiltInFunction.DecimalToText(0.123456789m));
			Assert.AreEqual(0, BuiltInFunction.DecimalToInteger(3000000000m));
			Assert.IsFalse(BuiltInFunction.DecimalToIntegerValidate(3000000000m));
		}

		[Test]
		public void TextToDateAndTime()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
			Assert.AreEqual(new DateTime(2020, 1, 2, 3, 4, 0), BuiltInFunction.TextToDateTime("2020-1-2 3:4"));
			Assert.AreEqual(new DateTime(2020, 1, 2), BuiltInFunction.TextToDateTime("2020/1/2"));
			Assert.AreEqual(new DateTime(2020, 1, 2, 3, 4, 5), BuiltInFunction.TextToDateTime("2020.1.2 3:4:5"));
			Assert.AreEqual(new DateTime(2020, 1, 2), BuiltInFunction.TextToDate("2020-1-2 10:30:00"));
			Assert.AreEqual(new DateTime(1900, 1, 1, 10, 30, 0), BuiltInFunction.TextToTime("2020-1-2 10:30"));
			// Invalid text gives NullDate; a time alone is not a date time.
			Assert.AreEqual(Null, BuiltInFunction.TextToDateTime("2020-02-30"));
			Assert.AreEqual(Null, BuiltInFunction.TextToDateTime(""));
			Assert.AreEqual(Null, BuiltInFunction.TextToDateTime("10:30"));
			Assert.IsFalse(BuiltInFunction.TextToDateTimeValidate("10:30"));
			Assert.AreEqual(Null, BuiltInFunction.TextToTime("25:00"));
			Assert.IsFalse(BuiltInFunction.TextToTimeValidate("25:00"));
			Assert.IsFalse(BuiltInFunction.TextToDateValidate("2020-13-01"));
			// Times are written with ":" whatever the culture's separator.
			Assert.AreEqual("13:05:09", BuiltInFunction.TimeToText(new DateTime(2020, 12, 25, 13, 5, 9)));
		}

		/// <summary>The eSpace's date format replaces the first input format only; the built-in dash format still reads.</summary>
		[Test]
		public void DateFormatFromFormatInfo()
		{
			FormatInfo.SetDefaultDateAndDateTimeFormatString("dd-MM-yyyy", "dd-MM-yyyy");
			try {
				Assert.AreEqual(new DateTime(2020, 12, 25), BuiltInFunction.TextToDate("25-12-2020"));
				Assert.AreEqual(new DateTime(2020, 12, 25), BuiltInFunction.TextToDate("2020-12-25"));
				Assert.AreEqual(new DateTime(1900, 1, 1, 8, 5, 0), BuiltInFunction.TextToTime("8:05"));
				Assert.AreEqual("25-12-2020", BuiltInFunction.DateToText(new DateTime(2020, 12, 25)));
				Assert.AreEqual("25-12-2020 13:05:09", BuiltInFunction.DateTimeToText(new DateTime(2020, 12, 25, 13, 5, 9)));
			} finally {
				FormatInfo.SetDefaultDateAndDateTimeFormatString("yyyy-M-d", "");
			}
		}

		/// <summary>Halves round away from zero; with 0 digits the decimal separator is not used.</summary>
		[Test]
		public void FormatNumbers()
		{
			Assert.AreEqual("$ -1,234.57", BuiltInFunction.FormatCurrency(-1234.565m, "$", 2, ".", ","));
			Assert.AreEqual("EUR 1.235", BuiltInFunction.FormatCurrency(1234.5m, "EUR", 0, "", "."));
			Assert.AreEqual("-1.234.567,13", BuiltInFunction.FormatDecimal(-1234567.125m, 2, ",", "."));
			Assert.AreEqual("-1234,6%", BuiltInFunction.FormatPercent(-12.3456m, 1, ","));
			// An empty separator with decimals, or a negative digit count, gives "".
			Assert.AreEqual("", BuiltInFunction.FormatCurrency(1.5m, "$", 2, "", ","));
			Assert.AreEqual("", BuiltInFunction.FormatDecimal(1.5m, -1, ".", ","));
		}

		[Test]
		public void FormatPhoneNumber()
		{
			Assert.AreEqual("+351 21-3456789", BuiltInFunction.FormatPhoneNumber("351213456789", 3, 2, 7, "+", " ", "-"));
			// Text that is not all digits, or of another length, comes back unchanged.
			Assert.AreEqual("35121345678x", BuiltInFunction.FormatPhoneNumber("35121345678x", 3, 2, 7, "+", " ", "-"));
			Assert.AreEqual("3512134567", BuiltInFunction.FormatPhoneNumber("3512134567", 3, 2, 7, "+", " ", "-"));
			Assert.AreEqual("", BuiltInFunction.FormatPhoneNumber(null, 3, 2, 7, "+", " ", "-"));
		}

		/// <summary>The separators replace "/" and ":"; month names are English whatever the thread's culture.</summary>
		[Test]
		public void FormatDates()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
			DateTime dt = new DateTime(2020, 3, 4, 15, 6, 7);
			Assert.AreEqual("2020.03.04 15h06h07", BuiltInFunction.FormatShortDateTime(dt, ".", "h"));
			Assert.AreEqual("04 March 2020 15.06.07", BuiltInFunction.FormatFullDateTime(dt, " ", "."));
			Assert.AreEqual("04-March-2020", BuiltInFunction.FormatFullDate(dt, "-"));
			Assert.AreEqual("04 March", BuiltInFunction.FormatMonthDayDate(dt, " "));
			Assert.AreEqual("March/2020", BuiltInFunction.FormatYearMonthDate(dt, "/"));
			Assert.AreEqual("20200304", BuiltInFunction.FormatShortDate(dt, ""));
			Assert.AreEqual("15-06-07", BuiltInFunction.FormatTime(dt, "-"));
		}

		[Test]
		public void FormatBooleanAndText()
		{
			Assert.AreEqual("yes", BuiltInFunction.FormatBoolean(true, "yes", "no"));
			Assert.AreEqual("007", BuiltInFunction.FormatText("7", 3, 5, true, "0"));
			// Too long: left padding keeps the end, right padding keeps the start.
			Assert.AreEqual("def", BuiltInFunction.FormatText("abcdef", 2, 3, true, "0"));
			Assert.AreEqual("abc", BuiltInFunction.FormatText("abcdef", 2, 3, false, "0"));
			Assert.AreEqual("", BuiltInFunction.FormatText("7", 3, 5, false, ""));
		}

		/// <summary>MD5 of the salted text as UTF-16, upper-case hex without dashes.</summary>
		[Test]
		public void Encrypt()
		{
			Assert.AreEqual("F9C197E3F7F0D234B42E760AE12F7809", BuiltInFunction.Encrypt("abc"));
			Assert.AreEqual(BuiltInFunction.Encrypt(""), BuiltInFunction.Encrypt(null));
		}

		/// <summary>A negative length threw from the StringBuilder although the buffer allowed for it.</summary>
		[Test]
		public void GeneratePasswordLengthAndCharacters()
		{
			StringAssert.IsMatch("^[0-9]{12}$", BuiltInFunction.GeneratePassword(12, false));
			StringAssert.IsMatch("^[a-zA-Z0-9]{40}$", BuiltInFunction.GeneratePassword(40, true));
			Assert.AreEqual("", BuiltInFunction.GeneratePassword(0, true));
			Assert.AreEqual("", BuiltInFunction.GeneratePassword(-1, true));
		}

		/// <summary>
		/// AppInfo is built from the database, so the test takes one without its constructor and
		/// gives it an eSpace id (GetAppInfo discards id 0).
		/// </summary>
		[Test]
		public void PersonalAreaName()
		{
			FakeRequest("admin");
			AppInfo app = (AppInfo) FormatterServices.GetUninitializedObject(typeof(AppInfo));
			typeof(AppInfo).GetField("_eSpaceId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, 1);
			AppInfo.SetAppInfo(HttpContext.Current, app);
			try {
				Assert.AreEqual("admin", BuiltInFunction.GetPersonalAreaName());
			} finally {
				AppInfo.SetAppInfo(HttpContext.Current, null);
			}
		}

		[Test]
		public void PersonalAreaPathSegments()
		{
			FakeRequest("admin");
			// A page at the root has no eSpace segment to follow.
			Assert.AreEqual("http://host/default.aspx", BuiltInFunction.AddPersonalAreaToURLPath("http://host/default.aspx"));
			Assert.AreEqual("/default.aspx", BuiltInFunction.AddPersonalAreaToURLPath("/default.aspx"));
			// Only a whole "admin" segment counts as already there; the port stays with the host.
			Assert.AreEqual("http://host:8080/espace/admin/administration.aspx", BuiltInFunction.AddPersonalAreaToURLPath("http://host:8080/espace/administration.aspx"));
		}

		private static void FakeRequest(string personalArea)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/espace/", ""), new HttpResponse(new StringWriter()));
			HttpContext.Current.Items["osCurrentPTAName"] = personalArea;
		}
	}
}
