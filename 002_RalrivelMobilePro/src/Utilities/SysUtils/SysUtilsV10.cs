using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Xamarin.Essentials;

using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities.SyncLog;

namespace Ralrivel.MobilePro.Utilities.SysUtils
{ 
	internal class SysUtilsV10
	{
		#region constants

		public const string CSTR_DATE = @"yyyy/MM/dd";
		public const string CSTR_DATETIME = @"yyyy/MM/dd HH:mm";
		public const string CSTR_LANGUAGE_US = @"en-US";
		public const string CSTR_MIN_DATE = @"1900/1/1";
		public const string CSTR_MIN_DATETIME = @"1900/1/1 00:00";
		public const string CSTR_NUMBER = @"0.######;-0.######;0";
		public const string CSTR_MONTHYEAR = @"MMMM yyyy";
		public const string CSTR_UTC_TIMEZONE = @"UTC";
		public const int cintInitialValueForNewIntegerPrimaryKeyRecords = -1;
		#endregion

		#region Properties

		/// <summary>
		/// Returns the current date time value, but only with hours/minutes
		/// </summary>
		public static DateTime DateTimeNowHoursMinutes
		{
			get
			{
				// Reads DateTime.Now once per component, so a call that crosses a minute or day
				// boundary can mix parts from two different moments.
				return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
			}
		}
		/// <summary>
		/// Returns the current date time value, but only with hours,minutes,seconds,milliseconds
		/// </summary>
		public static DateTime DateTimeNowHoursMinutesSecondsMilliseconds
		{
			get
			{
				return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 
									DateTime.Now.Hour, DateTime.Now.Minute,DateTime.Now.Second,DateTime.Now.Millisecond);
			}
		}
		#endregion
		#region Methods pertaining to both formatted and unformated values
		/// <summary>
		/// Returns true if a formatted value is valid
		/// </summary>
		/// <param name="pstrFormattedValue"></param>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <returns></returns>
		public static bool IsValidFormattedValue(string pstrFormattedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			return TryUnformatValue(pstrFormattedValue, penmFIELD_DATA_TYPE, out object lobjValue);	
		}
		/// <summary>
		/// Returns true if an unformatted value is valid
		/// </summary>
		/// <param name="pstrUnformattedValue"></param>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <returns></returns>
		public static bool IsValidUnformattedValue(string pstrUnformattedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			return TryFormatValue(pstrUnformattedValue, penmFIELD_DATA_TYPE, out string lstrFormattedValue);
		}
		#endregion
		#region Methods for Formatting Values for Display
		/// <summary>
		/// Converts the given user formatted data value into an unformatted unambiguous string using the current user's locale/culture.
		/// Data typically comes from storage in unformatted ambiguous values and is displayed to the user in a valid formatted value.
		/// The user can change the value and then we have to format is correctly before saving back to storage.
		/// </summary>
		/// <param name="pstrUnformattedValue">unformatted (numeric, native, valid,unambiguous) value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the value. Used to format the value</param>
		/// <returns>the string formatted value appropriate for the ralrivel client device</returns>
		public static string FormatValue(string pstrUnformattedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			// Throws with the user-facing invalid-value text so callers can show it directly.
			if (!TryFormatValue(pstrUnformattedValue, penmFIELD_DATA_TYPE, out string lstrFormattedValue))
				throw new System.Exception(InvalidValueMessage(pstrUnformattedValue, penmFIELD_DATA_TYPE));

			return lstrFormattedValue;
		}
		/// <summary>
		/// Converts the given Object formatted data value into an unformatted unambiguous string using the current user's locale/culture.
		/// Data typically comes from storage in unformatted ambiguous values and is displayed to the user in a valid formatted value.
		/// The user can change the value and then we have to format is correctly before saving back to storage.
		/// </summary>
		/// <param name="pobjUnformatedValue">unformatted (numeric, native, valid,unambiguous) value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the value. Used to format the value</param>
		/// <returns>the string formatted value appropriate for the ralrivel client device</returns>
		public static string FormatValue(object pobjUnformatedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			string lstrFormattedValue = string.Empty;

			// Strings are formatted like the other types; any other non-string value fails the
			// string cast and throws.
			if (pobjUnformatedValue is int)
				lstrFormattedValue =FormatValue((int?)pobjUnformatedValue, penmFIELD_DATA_TYPE);
			else if(pobjUnformatedValue is DateTime)
				lstrFormattedValue = FormatValue((DateTime?)pobjUnformatedValue, penmFIELD_DATA_TYPE);
			else if (pobjUnformatedValue is double)
				lstrFormattedValue = FormatValue((double?)pobjUnformatedValue, penmFIELD_DATA_TYPE);
			else if (pobjUnformatedValue is long)
				lstrFormattedValue = FormatValue((long?)pobjUnformatedValue, penmFIELD_DATA_TYPE);
			else
				lstrFormattedValue = FormatValue((string)pobjUnformatedValue, penmFIELD_DATA_TYPE);

			return lstrFormattedValue;
		}
		/// <summary>
		/// Converts the given nullable integer into an unformatted unambiguous string using the current user's locale/culture.
		/// Data typically comes from storage in unformatted ambiguous values and is displayed to the user in a valid formatted value.
		/// The user can change the value and then we have to format is correctly before saving back to storage.
		/// </summary>
		/// <param name="pintUnformatedValue">nullable integer unformatted (numeric, native, valid,unambiguous) value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the integer value. Used to format the value</param>
		/// <returns>the string formatted value appropriate for the ralrivel client device</returns>
		public static string FormatValue(int? pintUnformatedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			return FormatValue(pintUnformatedValue.HasValue == true ? pintUnformatedValue.Value.ToString() : null, penmFIELD_DATA_TYPE);
		}
		/// <summary>
		/// Converts the given nullable datetime into an unformatted unambiguous string using the current user's locale/culture.
		/// Data typically comes from storage in unformatted ambiguous values and is displayed to the user in a valid formatted value.
		/// The user can change the value and then we have to format is correctly before saving back to storage.
		/// </summary>
		/// <param name="pdatUnformatedValue">nullable datetime unformatted (numeric, native, valid,unambiguous) value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the datetime value. Used to format the value</param>
		/// <returns>the string formatted value appropriate for the ralrivel client device</returns>
		public static string FormatValue(DateTime? pdatUnformatedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			return FormatValue(pdatUnformatedValue.HasValue == true ? FENREBEXRecordXmlNode.FormatFENREBEXDateTime(pdatUnformatedValue.Value) : null, penmFIELD_DATA_TYPE);
		}
		/// <summary>
		/// Converts the given nullable double into an unformatted unambiguous string using the current user's locale/culture.
		/// Data typically comes from storage in unformatted ambiguous values and is displayed to the user in a valid formatted value.
		/// The user can change the value and then we have to format is correctly before saving back to storage.
		/// </summary>
		/// <param name="pdblUnformatedValue">nullable double unformatted (numeric, native, valid,unambiguous) value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the double value. Used to format the value</param>
		/// <returns>the string formatted value appropriate for the ralrivel client device</returns>
		public static string FormatValue(double? pdblUnformatedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			return FormatValue(pdblUnformatedValue.HasValue == true ? pdblUnformatedValue.Value.ToString() : null, penmFIELD_DATA_TYPE);
		}
		/// <summary>
		/// Converts the given nullable long into an unformatted unambiguous string using the current user's locale/culture.
		/// Data typically comes from storage in unformatted ambiguous values and is displayed to the user in a valid formatted value.
		/// The user can change the value and then we have to format is correctly before saving back to storage.
		/// </summary>
		/// <param name="plngUnformatedValue">nullable long unformatted (numeric, native, valid,unambiguous) value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the long value. Used to format the value</param>
		/// <returns>the string formatted value appropriate for the ralrivel client device</returns>
		public static string FormatValue(long? plngUnformatedValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			return FormatValue(plngUnformatedValue.HasValue == true ? plngUnformatedValue.Value.ToString() : null, penmFIELD_DATA_TYPE);
		}
		#endregion
		#region Methods for Converting Formatted Values for Database Storage

		/// <summary>
		/// Converts the given user formatted date/time data value into an unformatted unambiguous string using the current user's locale/culture
		/// </summary>
		/// <param name="pstrFormattedValue">string formatted value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the value...used to format the value</param>
		/// <returns>returns an object containing the unformattted unambiguous data for the selected type</returns>
		public static object UnformatValue(string pstrFormattedValue, FieldDataType penmFIELD_DATA_TYPE)
		{

			if (!TryUnformatValue(pstrFormattedValue, penmFIELD_DATA_TYPE, out object lobjValue))
				throw new System.Exception(InvalidValueMessage(pstrFormattedValue, penmFIELD_DATA_TYPE));

			return lobjValue;
		}
		/// <summary>
		/// Converts the given parameter value to a unformatted string value. An exception is thrown if the value is not a valid object 
		/// type.
		/// </summary>
		/// <param name="objValue">object whose value is to be returned as an unformatted string</param>
		/// <returns>unformatted string value of the parameter object</returns>
		public static string UnformatedValueAsString(object objValue)
		{
			string lstrRet = null;

			if (objValue == null)
			{
				lstrRet = null;
			}
			else if (objValue is string)
			{
				lstrRet = (string)objValue;
			}
			else if ((objValue.GetType() == typeof(int?)) && (((int?)objValue) != null))
			{
				lstrRet = ((int?)objValue)?.ToString() ?? null;
			}
			else if (objValue.GetType() == typeof(int))
			{
				lstrRet = ((int)objValue).ToString();
			}
			else if ((objValue.GetType() == typeof(double?)) && (((double?)objValue) != null))
			{
				lstrRet = ((double?)objValue)?.ToString() ?? null;
			}
			else if (objValue.GetType() == typeof(double))
			{
				lstrRet = ((double)objValue).ToString();
			}
			else if ((objValue.GetType() == typeof(DateTime?)) && (((DateTime?)objValue) != null))
			{
				// Local times are written without a zone; other kinds get a "T" separator and a
				// zone offset suffix in hours and minutes, so the two kinds stay distinguishable in
				// storage and a half-hour offset reads back as the same time.
				lstrRet = ((DateTime?)objValue)?.ToString((((DateTime?)objValue).Value.Kind == DateTimeKind.Local 
														? @"yyyy/MM/dd HH:mm:ss" : @"yyyy/MM/ddTHH:mm:sszzz")) ?? null;
			}
			else if (objValue.GetType() == typeof(DateTime))
			{
				lstrRet = ((DateTime)objValue).ToString((((DateTime)objValue).Kind == DateTimeKind.Local
											? @"yyyy/MM/dd HH:mm:ss" : @"yyyy/MM/ddTHH:mm:sszzz"));
			}
			else
			{
				lstrRet = (string)objValue;
			}
			return lstrRet;
		}
		/// <summary>
		/// TryFormmatted from a nullable int to a string
		/// </summary>
		/// <param name="pintUnformatedValue"></param>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <param name="pstrFormattedValue"></param>
		/// <returns></returns>
		public static bool TryFormatValue(int? pintUnformatedValue, FieldDataType penmFIELD_DATA_TYPE, out string pstrFormattedValue)
		{
			return TryFormatValue(pintUnformatedValue.HasValue == true ? pintUnformatedValue.Value.ToString() : null, penmFIELD_DATA_TYPE, out pstrFormattedValue);
		}
		/// <summary>
		/// TryFormmatted from a nullable datetime to a string
		/// </summary>
		/// <param name="pdatUnformatedValue"></param>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <param name="pstrFormattedValue"></param>
		/// <returns></returns>
		public static bool TryFormatValue(DateTime? pdatUnformatedValue, FieldDataType penmFIELD_DATA_TYPE, out string pstrFormattedValue)
		{
			return TryFormatValue(pdatUnformatedValue.HasValue == true ? FENREBEXRecordXmlNode.FormatFENREBEXDateTime(pdatUnformatedValue.Value) : null, penmFIELD_DATA_TYPE, out pstrFormattedValue);
		}
		/// <summary>
		/// TryFormmatted from a nullable double to a string
		/// </summary>
		/// <param name="pfltUnformatedValue"></param>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <param name="pstrFormattedValue"></param>
		/// <returns></returns>
		public static bool TryFormatValue(double? pfltUnformatedValue, FieldDataType penmFIELD_DATA_TYPE, out string pstrFormattedValue)
		{
			return TryFormatValue(pfltUnformatedValue.HasValue == true ? pfltUnformatedValue.Value.ToString() : null, penmFIELD_DATA_TYPE, out pstrFormattedValue);
		}
		public static bool TryFormatValue(long? plngUnformatedValue, FieldDataType penmFIELD_DATA_TYPE, out string pstrFormattedValue)
		{
			return TryFormatValue(plngUnformatedValue.HasValue == true ? plngUnformatedValue.Value.ToString() : null, penmFIELD_DATA_TYPE, out pstrFormattedValue);
		}
		/// <summary>
		/// TryFormmatted from an object to a string
		/// </summary>
		/// <param name="objValue"></param>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <param name="pstrFormattedValue"></param>
		/// <returns></returns>
		public static bool TryFormatValue(object objValue, FieldDataType penmFIELD_DATA_TYPE, out string pstrFormattedValue)
		{
			bool lblnRet = false;

			if ((objValue == null) || (objValue is string))
				lblnRet = TryFormatValue((string)objValue, penmFIELD_DATA_TYPE, out pstrFormattedValue);
			else if (objValue is int)
				lblnRet = TryFormatValue(new int?((int)objValue), penmFIELD_DATA_TYPE, out pstrFormattedValue);
			else if (objValue is double)
				lblnRet = TryFormatValue(new double?((double)objValue), penmFIELD_DATA_TYPE, out pstrFormattedValue);
			else if (objValue is DateTime)
				lblnRet = TryFormatValue(new DateTime?((DateTime)objValue), penmFIELD_DATA_TYPE, out pstrFormattedValue);
			else
			{
				// Types other than string, int, double and DateTime, including long, are cast to
				// string here, which throws at run time for any non-string.
				pstrFormattedValue = (string)objValue;
				lblnRet = true;
			}

			return lblnRet;
		}
		/// <summary>
		/// Returns the defaulted value based on the field data type
		/// </summary>
		/// <param name="penmFIELD_DATA_TYPE"></param>
		/// <returns></returns>
		public static object DefaultValue(FieldDataType penmFIELD_DATA_TYPE)
		{
			// The default is what an empty entry unformats to: 1900/1/1 for dates, 0 for numbers,
			// timers and booleans, an empty string for phones.
			TryUnformatValue(string.Empty, penmFIELD_DATA_TYPE, out object lobjValue);

			return lobjValue;
		}

		/// <summary>
		/// Converts the given FormattedValue data value into a well formatted unambiguous string using the current user's locale/culture
		/// </summary>
		/// <param name="pstrUnformatedValue">string formatted value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the value...used to format the value</param>
		/// <param name="pstrFormattedValue">formatted version of the unformatted value parameter</param>
		/// <returns>returns true if pstrUnformatedValue is valid for the selected data type</returns>
		public static bool TryFormatValue(string pstrUnformatedValue, FieldDataType penmFIELD_DATA_TYPE, out string pstrFormattedValue)
		{
			bool lblnValidValue = true;
			// A null input is treated as empty, so every data type gets its empty-value result
			// instead of an exception.
			pstrUnformatedValue = pstrUnformatedValue ?? string.Empty;
			pstrFormattedValue = null;

			switch (penmFIELD_DATA_TYPE)
			{
				case FieldDataType.Date:
				case FieldDataType.DateTime:
				case FieldDataType.MonthYear:

					#region Format Date or DateTime

					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = string.Empty;
					else if (DateTime.TryParse(pstrUnformatedValue, out DateTime ldatTest))
					{
						switch (penmFIELD_DATA_TYPE)
						{
							case FieldDataType.Date:
								// A date on or before 1900/1/2 shows as blank, so the stored
								// minimum of 1900/1/1 reads as "no date"; the DateTime case below
								// cuts off at 1900/1/1 instead.
								pstrFormattedValue = ldatTest > new DateTime(1900, 1, 2) == true ? ldatTest.ToShortDateString() : string.Empty;
								break;
							case FieldDataType.DateTime:
								pstrFormattedValue = ldatTest > new DateTime(1900, 1, 1) == true ? ldatTest.ToShortDateString() + ldatTest.ToString(" HH:mm") : string.Empty;
								break;
							// MonthYear shows the month name and year; a date on or before
							// 1900/1/1 shows as blank.
							case FieldDataType.MonthYear:
								pstrFormattedValue = ldatTest > new DateTime(1900, 1, 1) == true ? ldatTest.ToString(SysUtilsV10.CSTR_MONTHYEAR) : string.Empty;
								break;
						}
					}
					else
						lblnValidValue = false;
					break;

				#endregion

				case FieldDataType.Number:
					#region Format Number							
					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = pstrUnformatedValue = string.Empty;
					else if (decimal.TryParse(pstrUnformatedValue, out decimal lintUnformattedInt))
						pstrFormattedValue = lintUnformattedInt.ToString(SysUtilsV10.CSTR_NUMBER);
					else
						lblnValidValue = false;

					break;
				#endregion

				case FieldDataType.Phone:
					#region Format Phone
					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = pstrUnformatedValue = string.Empty;
					else
					{
						pstrUnformatedValue = pstrUnformatedValue.Trim();
						pstrUnformatedValue = pstrUnformatedValue.Replace("(", "");
						pstrUnformatedValue = pstrUnformatedValue.Replace(")", "");
						pstrUnformatedValue = pstrUnformatedValue.Replace("-", "");
						pstrUnformatedValue = pstrUnformatedValue.Replace(" ", "");

						bool blnNumericValue = double.TryParse(pstrUnformatedValue, out double ldblNumericValue);
						if (blnNumericValue == true)
						{
							// Digits are grouped by length only: 7 gives 555-1234, 10 gives (555)
							// 123-4567, 11 gives 1-555-123-4567; any other length or non-numeric
							// text is kept stripped of brackets, dashes and spaces.
							if (pstrUnformatedValue.Length == 7)
								pstrFormattedValue = pstrUnformatedValue.Substring(0, 3) + "-" + pstrUnformatedValue.Substring(3, 4);
							else if (pstrUnformatedValue.Length == 10)
								pstrFormattedValue = "(" + pstrUnformatedValue.Substring(0, 3) + ") " + pstrUnformatedValue.Substring(3, 3) + "-" + pstrUnformatedValue.Substring(6, 4);
							else if (pstrUnformatedValue.Length == 11)
								pstrFormattedValue = pstrUnformatedValue.Substring(0, 1) + "-" + pstrUnformatedValue.Substring(1, 3) + "-" + pstrUnformatedValue.Substring(4, 3) + "-" + pstrUnformatedValue.Substring(7, 4);
							else
								pstrFormattedValue = pstrUnformatedValue.Trim();
						}
						else
							pstrFormattedValue = pstrUnformatedValue.Trim();
					}

					break;

				#endregion
				case FieldDataType.Duration:
				case FieldDataType.Timer:
				case FieldDataType.Time:
					#region Format Time,Time,Duration
					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = pstrUnformatedValue = string.Empty;
					else if (double.TryParse(pstrUnformatedValue, out double ldblNumber) == true && ldblNumber - (int)ldblNumber == 0)
					{
						int lintMinutes = (int)ldblNumber;

						// Sign and magnitude are split so negatives read naturally: -75 gives
						// "-1:15" rather than "-1:-15".
						pstrFormattedValue = string.Format(@"{0}{1:d}:{2:00}"
															, (lintMinutes < 0 ? "-" : string.Empty)
															, Math.Abs(lintMinutes) / 60
															, Math.Abs(lintMinutes) % 60
															);
					}
					else
						lblnValidValue = false;
					break;
				#endregion

				case FieldDataType.Money:
					#region Format Money
					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = pstrUnformatedValue = string.Empty;
					else if (decimal.TryParse(pstrUnformatedValue, out decimal lintUnformattedNumber))
						pstrFormattedValue = lintUnformattedNumber.ToString("#,0.00;(#,0.00);0");
					else
						lblnValidValue = false;
					break;
				#endregion

				case FieldDataType.Integer:
					#region Format Integer
					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = pstrUnformatedValue = string.Empty;
					else if (int.TryParse(pstrUnformatedValue, out int lintUnformattedInteger))
						pstrFormattedValue = lintUnformattedInteger.ToString();
					else
						lblnValidValue = false;
					break;
				#endregion

				case FieldDataType.Boolean:
					#region Format Boolean
					// Empty counts as false; 1 and 0 as well as "true" and "false" are accepted,
					// and any other number is invalid.
					if (string.IsNullOrWhiteSpace(pstrUnformatedValue))
						pstrFormattedValue = bool.FalseString;
					else if (int.TryParse(pstrUnformatedValue, out int lintUnformattedBool)
						&& (lintUnformattedBool == 1 || lintUnformattedBool == 0))
						pstrFormattedValue = (lintUnformattedBool == 1) ? bool.TrueString : bool.FalseString;
					else if (bool.TryParse(pstrUnformatedValue, out bool lblnUnformattedBool))
						pstrFormattedValue = (lblnUnformattedBool) ? bool.TrueString : bool.FalseString;
					else
						lblnValidValue = false;

					break;
				#endregion
				default:
					#region Format String
					pstrFormattedValue = pstrUnformatedValue;
					#endregion
					break;

			}
			return lblnValidValue;
		}
		/// <summary>
		/// Converts the given FormatedValue data value into a Well formatted unambiguous object (containing a string,or integer,or double,or datetime value..depends on data type) using the current user's locale/culture
		/// </summary>
		/// <param name="pstrFormattedValue">string formatted value to be converted for the client system's current culture and the defined data format</param>
		/// <param name="penmFIELD_DATA_TYPE">data type of the value...used to format the value</param>
		/// <param name="pobjUnformattedValue">object with your unformatted  value in if this comes back as true the parameter is valid</param>
		/// <returns>returns true if pstrFormattedValue is valid for the selected data type</returns>
		public static bool TryUnformatValue(string pstrFormattedValue, FieldDataType penmFIELD_DATA_TYPE, out object pobjUnformattedValue)
		{
			int lintUnformattedValue;
			bool lblnValidValue = true;
			// Control characters are stripped before trimming so that pasted tabs or other control
			// codes do not make an otherwise valid entry fail to parse.
			pstrFormattedValue = RemoveNonPrintableCharacters(pstrFormattedValue);
			pobjUnformattedValue = null;

			pstrFormattedValue = !string.IsNullOrEmpty(pstrFormattedValue) ? pstrFormattedValue.Trim() : pstrFormattedValue;

			switch (penmFIELD_DATA_TYPE)
			{
				case FieldDataType.Date:
				case FieldDataType.DateTime:
				case FieldDataType.MonthYear:
					#region UnformatDate or DateTime
					// An empty date unformats to 1900/1/1 00:00, the value the formatter shows as
					// blank, so a blank field round-trips; parsed dates before 1900 are rejected.
					if (string.IsNullOrEmpty(pstrFormattedValue) == true)
					{ pobjUnformattedValue = DateTime.Parse(SysUtilsV10.CSTR_MIN_DATETIME); }
					else if (DateTime.TryParse(pstrFormattedValue, out DateTime ldatFormattedValue)
						&& ldatFormattedValue >= new DateTime(1900, 1, 1))
						pobjUnformattedValue = ldatFormattedValue;
					else
						lblnValidValue = false;
					break;
				#endregion

				case FieldDataType.Number:
				case FieldDataType.Money:
					#region UnformatNumber
					// Parsing uses the device culture with NumberStyles.Any, so grouping
					// separators, currency symbols and parenthesised negatives are accepted;
					// "(1,234.50)" unformats to -1234.5 under en-US. Money is returned as a
					// double, not a decimal.
					NumberFormatInfo lobjClientCultureInfo = new CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name, false).NumberFormat;
					NumberFormatInfo lobjUSCultureInfo = new CultureInfo(SysUtilsV10.CSTR_LANGUAGE_US, false).NumberFormat;

					// An empty number or amount unformats to 0.0, so clearing the field stores
					// zero rather than null.
					if (string.IsNullOrEmpty(pstrFormattedValue))
						pobjUnformattedValue = 0.0;
					else if (Double.TryParse(pstrFormattedValue, NumberStyles.Any, lobjClientCultureInfo, out double lfltUnformattedValue))
						pobjUnformattedValue = lfltUnformattedValue;
					else
						lblnValidValue = false;
					break;
				#endregion

				case FieldDataType.Integer:
					#region UnformatInteger
					lobjClientCultureInfo = new CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name, false).NumberFormat;
					lobjUSCultureInfo = new CultureInfo(SysUtilsV10.CSTR_LANGUAGE_US, false).NumberFormat;

					if (string.IsNullOrEmpty(pstrFormattedValue))
						pobjUnformattedValue = 0;
					else if (Int32.TryParse(pstrFormattedValue, NumberStyles.Any, lobjClientCultureInfo, out lintUnformattedValue))
						pobjUnformattedValue = lintUnformattedValue;
					else
						lblnValidValue = false;
					break;
				#endregion

				case FieldDataType.Phone:
					#region unformatphone
					if (string.IsNullOrEmpty(pstrFormattedValue) == true)
					{ pobjUnformattedValue = string.Empty; }
					else
					{
						pstrFormattedValue = pstrFormattedValue.Replace("(", "");
						pstrFormattedValue = pstrFormattedValue.Replace(")", "");
						pstrFormattedValue = pstrFormattedValue.Replace("-", "");
						pstrFormattedValue = pstrFormattedValue.Replace(" ", "");
						if (double.TryParse(pstrFormattedValue, out double ldblNumber) == true)
							pobjUnformattedValue = pstrFormattedValue;
						else
							pobjUnformattedValue = pstrFormattedValue;
					}
					break;
				#endregion

				case FieldDataType.Time:
				case FieldDataType.Duration:
					#region UnformatTime,Duration
					if (string.IsNullOrEmpty(pstrFormattedValue) == true)
						pobjUnformattedValue = 0;
					else if (Int32.TryParse(pstrFormattedValue, out lintUnformattedValue))
					{
						// A bare integer is read as hours when it has at most two digits and
						// as hours plus two minute digits otherwise: "5" gives 300, "130" gives
						// 90, "-130" gives -90; a last pair of 60 or more is invalid.
						if (pstrFormattedValue.TrimStart('-', '+').Length <= 2)
							pobjUnformattedValue = lintUnformattedValue * 60;
						else if ((int.Parse(pstrFormattedValue.Substring(pstrFormattedValue.Length - 2, 2)) < 60))
							pobjUnformattedValue = int.Parse(pstrFormattedValue.Substring(0, pstrFormattedValue.Length - 2)) * 60
								+ (lintUnformattedValue < 0 ? -1 : 1) * int.Parse(pstrFormattedValue.Substring(pstrFormattedValue.Length - 2, 2));
						else
							lblnValidValue = false;
					}
					else
					{
						// A single leading or trailing colon is padded with a zero, so ":30"
						// becomes "0:30" and "2:" becomes "2:0"; a colon at both ends is left for
						// the check below to reject.
						if (pstrFormattedValue.StartsWith(":") ^ pstrFormattedValue.EndsWith(":") == true)
							pstrFormattedValue = (pstrFormattedValue.StartsWith(":") == true ? "0" : "")
													+ pstrFormattedValue + (pstrFormattedValue.EndsWith(":") == true ? "0" : "");

						string[] lobjParsedNumbers = pstrFormattedValue.Split(':');
						Boolean lblnValidNumbers = lobjParsedNumbers.Where(lstrParsedNumber => Int32.TryParse(lstrParsedNumber, out lintUnformattedValue) == false).Count() == 0;
						int lintNumberOfItemsBeginningWithNegative = lobjParsedNumbers.Where(lstrParsedNumber => lstrParsedNumber.Trim().StartsWith("-") == true).Count();

						// Exactly hours:minutes is required, with a minus sign allowed only on the
						// hours part; the sign then applies to the whole total, so "-1:15" gives
						// -75 minutes.
						if (lobjParsedNumbers.Length == 2 && lblnValidNumbers == true && (lintNumberOfItemsBeginningWithNegative == 0 || (lintNumberOfItemsBeginningWithNegative == 1 && lobjParsedNumbers[0].StartsWith("-") == true)))
						{
							int inlHours = int.Parse(lobjParsedNumbers[lobjParsedNumbers.Length - 2]);
							int inlMinutes = int.Parse(lobjParsedNumbers[lobjParsedNumbers.Length - 1]);
							if (inlMinutes < 60)
								pobjUnformattedValue = (lintNumberOfItemsBeginningWithNegative > 0 ? -1 : 1) * (Math.Abs(inlHours) * 60 + inlMinutes);
							else
								lblnValidValue = false;
						}
						else
							lblnValidValue = false;
					}
					break;
				#endregion

				case FieldDataType.Timer:
					#region UnformatTimer
					if (string.IsNullOrEmpty(pstrFormattedValue) == true)
						pobjUnformattedValue = 0;
					else
					{
						//Normalize the separators to ':' and split
						pstrFormattedValue = pstrFormattedValue.Replace("-", ":").Replace(".", ":");

						string[] lobjParsedNumbers = pstrFormattedValue.Split(':');
						Boolean lblnValidNumbers = lobjParsedNumbers.Where(lstrParsedNumber => Int32.TryParse(lstrParsedNumber, out lintUnformattedValue) == false || lintUnformattedValue < 0).Count() == 0;

						if ((lobjParsedNumbers.Length == 3 || lobjParsedNumbers.Length == 2) && lblnValidNumbers == true)
							pobjUnformattedValue = int.Parse(lobjParsedNumbers[0]) * 60 + int.Parse(lobjParsedNumbers[1]) + ((lobjParsedNumbers.Length == 3 && (int.Parse(lobjParsedNumbers[2])) > 0) ? 1 : 0);
						else
							lblnValidValue = false;
					}

					break;
				#endregion

				case FieldDataType.Boolean:
					#region UnformatBoolean
					// Stored booleans are the integers 0 and 1; empty unformats to 0.
					if (string.IsNullOrEmpty(pstrFormattedValue) == true)
						pobjUnformattedValue = 0;
					else if (pstrFormattedValue.Equals("True", StringComparison.OrdinalIgnoreCase) == true)
						pobjUnformattedValue = 1;
					else if (pstrFormattedValue.Equals("False", StringComparison.OrdinalIgnoreCase) == true)
						pobjUnformattedValue = 0;
					else if (int.TryParse(pstrFormattedValue, out lintUnformattedValue) == true && (lintUnformattedValue == 1 || lintUnformattedValue == 0))
						pobjUnformattedValue = lintUnformattedValue;
					else
						lblnValidValue = false;
					break;
				#endregion

				default:
					#region UnformatString
					pobjUnformattedValue = pstrFormattedValue;
					#endregion
					break;

			}
			return lblnValidValue;
		}
		/// <summary>
		/// Fetches an invalid data message based on the data type with the value returned as part of the message
		/// </summary>
		/// <param name="pstrValue">A string value to include in the message</param>
		/// <param name="penmFIELD_DATA_TYPE">FieldDataType enum type </param>
		/// <returns></returns>
		public static string InvalidValueMessage(string pstrValue, FieldDataType penmFIELD_DATA_TYPE)
		{
			string lstrInvalidDataType;
			switch (penmFIELD_DATA_TYPE)
			{
				case FieldDataType.Undefined: lstrInvalidDataType = "undefined value"; break;
				case FieldDataType.Phone: lstrInvalidDataType = "phone number"; break;
				case FieldDataType.UCaseString: lstrInvalidDataType = "upper case text value"; break;
				case FieldDataType.String: lstrInvalidDataType = "text value"; break;
				case FieldDataType.Text: lstrInvalidDataType = "note value"; break;
				// Types without a special wording use their lower-cased enum name, e.g. Money
				// gives "'abc' is not a valid money value".
				default: lstrInvalidDataType = lstrInvalidDataType = penmFIELD_DATA_TYPE.ToString().ToLower() + " value"; break;
			}
			return string.Format(@"'{0}' is not a valid {1}", pstrValue, lstrInvalidDataType);
		}
		/// <summary>
		/// Returns a string with all of the nonprintable chars removed.
		/// * passed in string is expected to be not null
		/// </summary>
		/// <param name="pstrSourceString">string that may or may not contain nonprintable characters</param>
		/// <returns>string without the nonprintable characters</returns>
		public static string RemoveNonPrintableCharacters(string pstrSourceString)
		{
			string lstrRetSourceString;

			if (string.IsNullOrWhiteSpace(pstrSourceString) == false)
			{
				var lstrSBClean = new System.Text.StringBuilder(pstrSourceString.Length);

				for (int lintCount = 0; lintCount <= pstrSourceString.Length - 1; lintCount++)
				{
					// Every character from space upward is kept, together with line feeds and
					// carriage returns; tabs and other control characters are dropped.
					if (pstrSourceString[lintCount] >= ' ' | pstrSourceString[lintCount] == '\n' | pstrSourceString[lintCount] == '\r')
						lstrSBClean.Append(pstrSourceString[lintCount]);
				}

				lstrRetSourceString = lstrSBClean.ToString();
			}
			else
				lstrRetSourceString = pstrSourceString;
			return lstrRetSourceString;
		}
		#endregion



		/// <summary>
		/// Checks the given permission and requests it when it is not granted
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ppstRequestedPermission"></param>
		/// <returns></returns>
		public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T ppstRequestedPermission)
			where T : Permissions.BasePermission
			{

		    var status = await ppstRequestedPermission.CheckStatusAsync();

			// --- Request the permission unless it is granted, or it was denied on iOS (where it can't be requested again)
			if (status != PermissionStatus.Granted)
			{
				// An iOS denial is final, so a second request would only return Denied again
				// without showing a prompt; on other platforms a denied permission is asked for
				// again.
				if (status != PermissionStatus.Denied || DeviceInfo.Platform != DevicePlatform.iOS)
				{
			        status = await ppstRequestedPermission.RequestAsync();
				}
			}
			return status;
		}

        public static async Task CopyToClipboard(string pstrTextToCopy)
		{
			string lstrMaxExportText = pstrTextToCopy;
			bool lblnExportTextPartial = false;
			//Clipboard can handle a limited amount of text
			if (pstrTextToCopy != null)
			{
				// Only the first 500,000 characters go to the clipboard; the user is then offered
				// the full text as a zip file to share.
				if (pstrTextToCopy.Length > 500000)
				{
					lstrMaxExportText = pstrTextToCopy.Substring(0, 500000);
					lblnExportTextPartial = true;
				}

				await Xamarin.Essentials.Clipboard.SetTextAsync(lstrMaxExportText);

				if (lblnExportTextPartial == true)
				{
					bool lblnWantsToShareAnyway = await MobileProApp.Instance.ConfirmationPage.ShowConfirmation(ErrorSeverity.Info, "Data has been copied partially due to the size. Share the whole data ?", string.Empty);

					if (lblnWantsToShareAnyway == true)
					{
						string lstrZipFile = GetZipFileFromText(pstrTextToCopy);

						// The zip path is built from the export folder, so an empty result means
						// no file was produced and nothing is shared.
						if (!string.IsNullOrEmpty(lstrZipFile))
						{
							ShareFileRequest lobjShare = new ShareFileRequest
							{

								Title = "Mobile Pro Copied Text",
								File = new ShareFile(lstrZipFile)
							};

							await Share.RequestAsync(lobjShare);
						}
					}
				}
			}
		}


		/// <summary>
		/// Creates a zip file of the given text and returns its path
		/// </summary>
		/// <param name="pstrEmailText"></param>
		/// <returns></returns>
		public static string GetZipEmailBody(string pstrEmailText, int? pintMaxLength = 20000000)
		{
			return GetZipFileFromText(pstrEmailText, pintMaxLength);
		}
		/// <summary>
		/// Create a Zip of a txt file
		/// </summary>
		/// <param name="pstrText"></param>
		/// <returns>Path of zip file</returns>
		private static string GetZipFileFromText(string pstrText, int? pintMaxLength = null)
		{

			string lstrExportText = pstrText;
			//Export file name
			string ZipableFileName = "MobilePro_v" + ((int)MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion).ToString() + @"_Exported.txt";
			//Directories definition
			string lstrZipFilePath = Path.Combine(MobileProApp.Instance.mfptClientProfileHelperAPI.GetExportFolderPath(), ZipableFileName) + @".zip";
			string lstrCacheDirectory = FileSystem.CacheDirectory;
			string lstrFilePathCacheIO = Path.Combine(lstrCacheDirectory, ZipableFileName);

			try
			{
				//copy of the text into a new text file in the cacheDirectory
				if (pintMaxLength.HasValue == true && pstrText.Length > pintMaxLength.Value)
					lstrExportText = pstrText.Substring(0, pintMaxLength.Value);

				// The text is first written to the cache directory because FastZip zips files from
				// a folder; the name filter limits the zip to just this one file.
				File.WriteAllText(lstrFilePathCacheIO, lstrExportText);
				//Zip the file

				FastZip lobjFastZip = new FastZip();
				lobjFastZip.CreateZip(lstrZipFilePath, lstrCacheDirectory, false, ZipableFileName);

				//Delete the txt file
				File.Delete(lstrFilePathCacheIO);
			}
			catch (Exception e)
			{
				throw new MobileProException("Error zipping text", e, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}

			return lstrZipFilePath;
		}
	}
}
