/*
 * Holds process-wide number and date formats: the static constructor builds a NumberFormatInfo
 * with a '.' decimal separator, no grouping and eight decimal digits, and a DateTimeFormatInfo
 * using "-" and ":". Date format strings live in static fields that
 * SetDefaultDateAndDateTimeFormatString replaces and the getters read back, so every caller shares
 * them.
 */
using System;
using System.Globalization;


namespace BridaNia.HubEdition.RuntimePlatform
{

	public class FormatInfo
	{

		private static NumberFormatInfo numberFormatInfo;
		private static DateTimeFormatInfo dateTimeFormatInfo;
		private static char decimalSeparator;
		public static CultureInfo defaultHeCultureInfo = new CultureInfo("en-US");
		/// <summary>
		/// Only the first entry is rewritten by SetDefaultDateAndDateTimeFormatString; the others
		/// keep their fixed patterns.
		/// </summary>
		public static string[] defaultDateTimeFormats = new String[]{"yyyy-M-d H:m:s", "yyyy-M-d H:m:s", "yyyy/M/d H:m:s", "yyyy.M.d H:m:s"};
		private static string defaultDateFormat = "yyyy-M-d";
		private static string outputDateFormat = "";

		/// <summary>
		/// E.g. format "dd/MM/yyyy" makes the default date-time format "dd/MM/yyyy H:m:s".
		/// </summary>
		public static void SetDefaultDateAndDateTimeFormatString(String format, String outputFormat) {
			defaultDateFormat = format;
			defaultDateTimeFormats[0] = format + " H:m:s";	
			outputDateFormat = outputFormat;
		}

		/// <summary>
		/// Afterwards Number and DateTime return null, since the static constructor does not run
		/// again and nothing else assigns those fields.
		/// </summary>
		public static void ClearStaticVariables(){
			numberFormatInfo = null;
			dateTimeFormatInfo = null;
			defaultHeCultureInfo = null;
		}

		public static string GetDefaultDateFormatString(){
			return defaultDateFormat;
		}

		public static string GetDefaultDateTimeFormatString(){
			return defaultDateTimeFormats[0];
		}

		public static string GetOutputDateFormatString(){
			return outputDateFormat; 
		}

		public static string GetOutputDateTimeFormatString(){
			// With the initial empty output format this returns " HH:mm:ss".
			return outputDateFormat + " HH:mm:ss";
		}


		static FormatInfo()
		{

			decimalSeparator = '.';

			numberFormatInfo = new NumberFormatInfo();
			numberFormatInfo.NumberDecimalSeparator = decimalSeparator.ToString();
			numberFormatInfo.NumberDecimalDigits = 8;
			numberFormatInfo.NumberGroupSeparator = "";
			// A group size of 0 together with the empty separator leaves digits ungrouped, and
			// negative pattern 1 puts a leading minus sign, as in -5.
			numberFormatInfo.NumberGroupSizes[0] = 0;
			numberFormatInfo.NumberNegativePattern = 1;
			
			dateTimeFormatInfo = new DateTimeFormatInfo();
			dateTimeFormatInfo.DateSeparator = "-";
			dateTimeFormatInfo.TimeSeparator = ":";
			
		}

		public static NumberFormatInfo Number{
			get{ return numberFormatInfo; }
		}
		
		public static DateTimeFormatInfo DateTime{
			get{ return dateTimeFormatInfo; }
		}

		public static char DecimalSeparator{
			get{ return decimalSeparator; }
		}
	}
}
