/*
 * Runs unit tests on runtime helpers. The helpers cover text trimming and escaping, removing
 * trailing zeros, reading a child process's output, a bounded newest-first history, temporary
 * files, persistent data files, SMS message sizes and the script that links edit-record elements
 * to their validators. Each test builds its own objects. The file tests work in a folder under the
 * temporary directory, named by a new Guid, and delete it at the end. ProcessOutput starts an "sh"
 * shell, so it needs one on the machine.
 */
using System;
using System.Globalization;
using System.IO;
using BridaNia.HubEdition.SMS;
using BridaNia.HubEdition.RuntimePlatform.Sms;
using BridaNia.HubEdition.RuntimePlatform.Web;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[TestFixture]
	public class RuntimeUtilsTests
	{
		[Test]
		public void TextHelpers()
		{
			// Trunc keeps at most the given count of characters, so "abcdef" with 3 gives "abc".
			Assert.AreEqual("abc", RuntimePlatformUtils.Trunc("abcdef", 3));
			Assert.AreEqual("ab", RuntimePlatformUtils.Trunc("ab", 3));
			Assert.AreEqual("", RuntimePlatformUtils.NoNull(null));
			// Each of "\r\n", "\n" and "\r" becomes one space, so "a\r\nb" gives "a b" and not two
			// spaces.
			Assert.AreEqual("a b c d", RuntimePlatformUtils.ConvertCRLFToWhitespace("a\r\nb\nc\rd"));
			Assert.AreEqual("Yes", RuntimePlatformUtils.BitToSSBoolean(1));
			Assert.AreEqual("No", RuntimePlatformUtils.BitToSSBoolean(null));
		}

		/// <summary>The backslash is escaped first, so the escapes added later stay single.</summary>
		[Test]
		public void ScriptAndHtmlEncoding()
		{
			// Each character here becomes "\x" plus two lower-case hex digits, while CR and LF
			// become "\r" and "\n".
			Assert.AreEqual("\\x5c\\x27\\x22\\x26\\x3cb\\x3e\\r\\n",
				RuntimePlatformUtils.JavaScriptEscString("\\'\"&<b>\r\n"));
			// Markup characters are encoded and "\r\n" becomes "<br/>".
			Assert.AreEqual("&lt;b&gt;&amp;<br/>x", RuntimePlatformUtils.ExtendedHtmlEncode("<b>&\r\nx"));
		}

		/// <summary>Only zeros after the format's decimal separator go, and a bare separator.</summary>
		[Test]
		public void RemoveTrailingZeros()
		{
			NumberFormatInfo point = CultureInfo.InvariantCulture.NumberFormat;
			// "10.0500" loses its two zeros after the point. In "200.00", removing both zeros
			// leaves a bare "." that also goes, giving "200".
			Assert.AreEqual("10.05", RuntimePlatformUtils.RemoveTrailingZeros("10.0500", point));
			Assert.AreEqual("200", RuntimePlatformUtils.RemoveTrailingZeros("200.00", point));
			Assert.AreEqual("100", RuntimePlatformUtils.RemoveTrailingZeros("100", point));
			// In pt-PT the decimal separator is ",", so the "." is not a decimal point and "1.000"
			// keeps its zeros.
			Assert.AreEqual("1.000", RuntimePlatformUtils.RemoveTrailingZeros("1.000", new CultureInfo("pt-PT").NumberFormat));
			Assert.IsNull(RuntimePlatformUtils.RemoveTrailingZeros(null, point));
		}

		/// <summary>A child that writes much to standard error still ends in time, with its output.</summary>
		[Test]
		public void ProcessOutput()
		{
			bool aborted;
			// The child writes 300000 bytes to standard error and "done" to standard output. The
			// (string) cast chooses the overload whose third parameter is a string.
			System.Diagnostics.Process child = RuntimePlatformUtils.LaunchProcess("sh", "-c \"head -c 300000 /dev/zero >&2; echo done\"", (string) null);
			Assert.AreEqual("done\n", RuntimePlatformUtils.ReadProcessOutputToEnd(child, 10000, out aborted));
			// A false aborted means the read ended before the 10000 limit cut it off.
			Assert.IsFalse(aborted);
		}

		/// <summary>Newest first; a key added again moves to the front, the rest keep their order; the
		/// oldest goes past the capacity, also through a synchronized wrapper.</summary>
		[Test]
		public void WAPHistoryOrder()
		{
			WAPHistory history = new WAPHistory(3);
			foreach (string key in new[] { "a", "b", "c", "b" })
				history.Add(key, key);
			// Traced: a, b and c give c, b, a. Adding b again moves it to the front, giving b, c,
			// a.
			Assert.AreEqual(new[] { "b", "c", "a" }, history.History);
			WAPHistory synchronized = WAPHistory.Synchronized(history);
			synchronized.Add("e", "e");
			Assert.AreEqual(new[] { "e", "b", "c" }, synchronized.History);
			// The wrapper shares the original's list, so adding "e" through it pushes out "a", the
			// oldest, from both.
			Assert.AreEqual(new[] { "e", "b", "c" }, history.History);
			Assert.IsFalse(history.Contains("a"));
		}

		[Test]
		public void TemporaryFilesAreNewAndEmpty()
		{
			string first = RuntimePlatformUtils.GetTemporaryFile();
			string second = RuntimePlatformUtils.GetTemporaryFile();
			// The second file is only needed to show that its name differs from the first, so it
			// is deleted at once.
			File.Delete(second);
			StringAssert.StartsWith(RuntimePlatformUtils.GetTemporaryDirectory(), first);
			StringAssert.EndsWith(".tmp", first);
			Assert.AreNotEqual(first, second);
			Assert.AreEqual(0, new FileInfo(first).Length);
			File.Delete(first);
		}

		private static string NewDir()
		{
			// The trailing separator matters because callers join the folder and file names by
			// plain concatenation, as "state.cache" is joined below.
			return RuntimePlatformUtils.GetTemporaryDirectory() + Guid.NewGuid() + Path.DirectorySeparatorChar;
		}

		[Test]
		public void PersistentData()
		{
			string dir = NewDir();
			Directory.CreateDirectory(dir);
			RuntimePlatformUtils.WritePersistentData(dir, "state", new int[] { 4, 2 });
			Assert.AreEqual(new int[] { 4, 2 }, RuntimePlatformUtils.ReadPersistentData(dir, "state"));
			RuntimePlatformUtils.DeletePersistentData(dir, "state");
			Assert.IsFalse(RuntimePlatformUtils.PersistentDataExists(dir, "state"));
			// Deleting a file that is not there does nothing.
			RuntimePlatformUtils.DeletePersistentData(dir, "state");
			Directory.Delete(dir);
		}

		/// <summary>A missing or unreadable file, or a missing folder, give an HEMessageException.</summary>
		[Test]
		public void PersistentDataErrors()
		{
			string dir = NewDir();
			// The folder has not been created yet, so both reading and writing fail.
			HEMessageException e = Assert.Throws<HEMessageException>(delegate { RuntimePlatformUtils.ReadPersistentData(dir, "state"); });
			Assert.AreEqual("PersistenceCacheReadError", e.HEMessage.Id);
			e = Assert.Throws<HEMessageException>(delegate { RuntimePlatformUtils.WritePersistentData(dir, "state", 1); });
			Assert.AreEqual("PersistenceCacheCreateError", e.HEMessage.Id);
			Directory.CreateDirectory(dir);
			// Writes text that is not serialized data under the name that key "state" reads from.
			// Reading then fails while deserializing, not because the file is missing.
			File.WriteAllText(dir + "state.cache", "not serialized");
			e = Assert.Throws<HEMessageException>(delegate { RuntimePlatformUtils.ReadPersistentData(dir, "state"); });
			Assert.AreEqual("PersistenceCacheReadError", e.HEMessage.Id);
			Directory.Delete(dir, true);
		}

		[Test]
		public void SmsMessageSize()
		{
			Assert.AreEqual(5, new SmsEncoder(SmsEncoding.GSM0338).GetCorrectMessageSize("Hello world", 5));
		}

		/// <summary>
		/// GSM extension characters take two septets (none half), any other one. Other encodings
		/// just cap at maxlen.
		/// </summary>
		[Test]
		public void SmsSeptets()
		{
			SmsEncoder gsm = new SmsEncoder(SmsEncoding.GSM0338);
			string extension = "{}[]~^|\\\u20AC\f";
			// Ten extension characters at two septets each need exactly 20, so all 10 fit.
			Assert.AreEqual(10, gsm.GetCorrectMessageSize(extension, 20));
			// With 19 septets, nine characters use 18 and the tenth would need 2, so only 9 fit.
			Assert.AreEqual(9, gsm.GetCorrectMessageSize(extension, 19));
			// "é" and "Ω" take one septet each and "{" takes two, which uses all 4, so the last
			// character is left out.
			Assert.AreEqual(3, gsm.GetCorrectMessageSize("\u00E9\u03A9{\u4E2D", 4));
			Assert.AreEqual(2, gsm.GetCorrectMessageSize("ab", 160));
			Assert.AreEqual(3, new SmsEncoder(SmsEncoding.UCS2).GetCorrectMessageSize("{{{{{", 3));
		}

		private const string Head = "<script type=\"text/javascript\">\r\n<!--\r\n";
		private const string Tail = "\r\n// -->\r\n</script>\r\n";

		[Test]
		public void ValidationScript()
		{
			JavaScriptManager manager = new JavaScriptManager();
			manager.addIdToParentEditRecord("name", "rec");
			manager.addIdToParentEditRecord("age", "rec");
			manager.addValidatorToParentEditRecord("check", "rec");
			// Element ids are listed in the order they were added, in an array named after the
			// record plus "Elements".
			Assert.AreEqual(Head + "recElements = new Array(\"name\", \"age\");\r\n\r\n"
				+ "document.getElementById(\"check\").elementsToValidate = recElements;\r\n" + Tail,
				manager.parentEditRecordValidatorsScript);
		}

		/// <summary>
		/// Elements are listed only for a record with validators; a validator of a record without
		/// elements validates none; a new line after every fifth element.
		/// </summary>
		[Test]
		public void ValidationScriptRules()
		{
			JavaScriptManager manager = new JavaScriptManager();
			Assert.AreEqual("", manager.parentEditRecordValidatorsScript);
			manager.addIdToParentEditRecord("a", "noValidators");
			Assert.AreEqual("", manager.parentEditRecordValidatorsScript);
			manager.addValidatorToParentEditRecord("v", "noElements");
			Assert.AreEqual(Head + "\r\ndocument.getElementById(\"v\").elementsToValidate = new Array();\r\n" + Tail,
				manager.parentEditRecordValidatorsScript);

			manager = new JavaScriptManager();
			for (int i = 1; i <= 6; i++)
				manager.addIdToParentEditRecord("e" + i, "r");
			manager.addValidatorToParentEditRecord("v", "r");
			// A comma, space and "\r\n" follow the fifth element before the sixth.
			StringAssert.StartsWith(Head + "rElements = new Array(\"e1\", \"e2\", \"e3\", \"e4\", \"e5\", \r\n\"e6\");\r\n",
				manager.parentEditRecordValidatorsScript);
		}
	}
}
