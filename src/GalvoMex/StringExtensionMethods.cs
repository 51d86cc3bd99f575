using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;

using GalvoMex;

namespace GalvoMex {

    /// <summary>Methods that extend String</summary>
	public static partial class StringExtensionMethods {

		#region "Padding and Appending"

        /// <summary>Performs PadLeft on each split of a string.</summary>
        /// <param name="original">The string that is to be split</param>
        /// <param name="splitChar">The char used to split the string</param>
        /// <param name="splitOptions">Specifies if empty strings should be omitted from the resulting array</param>
        /// <param name="partDesiredWidth">The total width that each split-part should have after padding</param>
        /// <param name="partPaddingChar">The character to pad the split-parts with</param>
        /// <returns>A string</returns>
        public static string PadLeftParts(this string original, char splitChar, StringSplitOptions splitOptions, int partDesiredWidth, char partPaddingChar) {
            string[] splitString = original.Split(new char[] { splitChar }, splitOptions);
            for (int i = 0; i < splitString.Length; i++) {
                splitString[i] = splitString[i].PadLeft(partDesiredWidth, partPaddingChar);
            }
            
            return String.Join(
                splitChar.ToString(CultureInfo.InvariantCulture), 
                splitString);
        }

        /// <summary>Performs PadRight on each split of a string.</summary>
        /// <param name="original">The string that is to be split</param>
        /// <param name="splitChar">The char used to split the string</param>
        /// <param name="splitOptions">Specifies if empty strings should be omitted from the resulting array</param>
        /// <param name="partDesiredWidth">The total width that each split-part should have after padding</param>
        /// <param name="partPaddingChar">The character to pad the split-parts with</param>
        /// <returns>A string</returns>
        public static string PadRightParts(this string original, char splitChar, StringSplitOptions splitOptions, int partDesiredWidth, char partPaddingChar) {
            string[] splitString = original.Split(new char[] { splitChar }, splitOptions);
            for (int i = 0; i < splitString.Length; i++) {
                splitString[i] = splitString[i].PadRight(partDesiredWidth, partPaddingChar);
            }

            return String.Join(
                splitChar.ToString(CultureInfo.InvariantCulture),
                splitString);
        }
        #endregion

        #region "String Operations and Comparison: Greater Than (>) / Less Than (<) / Equals (==)"

        /// <summary>Determines whether given string is greater than the compare value.</summary>
        /// <param name="original">The string that is desired to be checked for greater than in the comparison</param>
        /// <param name="compareValue">The string that is desired to be checked for less than the original in the comparison</param>
        /// <param name="ignoreCase">Optional. Indicates whether or not the comparison should be case sensitive. True = ignores case. False = case sensitive</param>
        /// <param name="culture">Optional. The predefined region settings for the comparison. If not defined, it uses System.Glabalization.CultureInfo.InvariantCulture</param>
        /// <returns>Returns Boolean: True if original is greater than compare value.</returns>
        public static bool GreaterThan(this string original, string compareValue, bool ignoreCase = false, CultureInfo culture = null) {
            return CompareString(original, compareValue, ignoreCase, culture ?? CultureInfo.InvariantCulture) > 0;
        }

        /// <summary>Determines whether the given string is less than the compare value.</summary>
        /// <param name="original">The string that is desired to be checked for less than the compare value in the comparison</param>
        /// <param name="compareValue">The string that is desired to be checked for greater than the original in the comparison</param>
        /// <param name="ignoreCase">Optional. Indicates whether or not the comparison should be case sensitive. True = ignores case. False = case sensitive</param>
        /// <param name="culture">Optional. The predefined region settings for the comparison. If not defined, it uses System.Glabalization.CultureInfo.InvariantCulture </param>
        /// <returns>Returns Boolean: True if original is less than compare value.</returns>
        public static bool LessThan(this string original, string compareValue, bool ignoreCase = false, CultureInfo culture = null) {
            return CompareString(original, compareValue, ignoreCase, culture ?? CultureInfo.InvariantCulture) < 0;
        }

        /// <summary>Determines whether the given string equals the compare value.</summary>
        /// <param name="original">The desired string to check the equality of compared to next parameter</param>
        /// <param name="compareValue">The string that is desired to be checked the equality of compared to the original</param>
        /// <param name="ignoreCase">Optional. Indicates whether or not the comparison should be case sensitive. True = ignores case. False = case sensitive</param>
        /// <param name="culture">Optional. The predefined region settings for the comparison. If not defined, it uses System.Glabalization.CultureInfo.InvariantCulture </param>
        /// <returns>Returns Boolean: True if original equals the compare value.</returns>
        public static bool EqualTo(this string original, string compareValue, bool ignoreCase = false, CultureInfo culture = null) {
            return CompareString(original, compareValue, ignoreCase, culture ?? CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>Determines whether the given string is greater than to equal to the compare value</summary>
        /// <param name="original">The desired string to check the equality of compared to next parameter</param>
        /// <param name="compareValue">The string that is desired to be checked the equality of compared to the original</param>
        /// <param name="ignoreCase">Optional. Indicates whether or not the comparison should be case sensitive. True = ignores case. False = case sensitive</param>
        /// <param name="culture">Optional. The predefined region settings for the comparison. If not defined, it uses System.Glabalization.CultureInfo.InvariantCulture </param>
        /// <returns>Returns Boolean: True if original is greater than or equal to the compare value.</returns>
        public static bool GreaterThanOrEqualTo(this string original, string compareValue, bool ignoreCase = false, CultureInfo culture = null) {
            return CompareString(original, compareValue, ignoreCase, culture ?? CultureInfo.InvariantCulture) >= 0;
        }

        /// <summary>Determines whether the given string is less than to equal to the compare value</summary>
        /// <param name="original">The desired string to check the equality of compared to next parameter</param>
        /// <param name="compareValue">The string that is desired to be checked the equality of compared to the original</param>
        /// <param name="ignoreCase">Optional. Indicates whether or not the comparison should be case sensitive. True = ignores case. False = case sensitive</param>
        /// <param name="culture">Optional. The predefined region settings for the comparison. If not defined, it uses System.Glabalization.CultureInfo.InvariantCulture </param>
        /// <returns>Returns Boolean: True if original is less than or equal to the compare value.</returns>
        public static bool LessThanOrEqualTo(this string original, string compareValue, bool ignoreCase = false, CultureInfo culture = null) {
            return CompareString(original, compareValue, ignoreCase, culture ?? CultureInfo.InvariantCulture) <= 0;
        }

        /// <summary>Returns the static comparison value of system's string.Compare</summary>
        /// <param name="original">The desired string to check, must follow system.string's API rules</param>
        /// <param name="compareValue">The string that is desired to be checked, must follow system.string's API rules</param>
        /// <param name="ignoreCase">Indicates whether or not the comparison should be case sensitive. True = ignores case. False = case sensitive</param>
        /// <param name="culture">The culture to be used for comparison, must follow system.string's API rules</param>
        /// <returns>The system's result code: less than 0: first smaller, 0: both equal, greater than 0: first bigger</returns>
        private static int CompareString(string original, string compareValue, bool ignoreCase, CultureInfo culture) {
            return String.Compare(original, compareValue, ignoreCase, culture);
        }

        /// <summary>Replaces a value in a string with the option to respect string casing when searching.</summary>
        /// <param name="original">The string on which to perform the replace operation</param>
        /// <param name="oldValue">The value to search for and replace</param>
        /// <param name="newValue">The value to use as a replacement for any found oldValues</param>
        /// <param name="ignoreCase">Specifies if character casing should be ignored during comparisons</param>
        /// <returns>A new string.</returns>
        public static string Replace(this string original, string oldValue, string newValue, bool ignoreCase) {
            return original.Replace(oldValue, newValue, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.CurrentCulture);
        }

        /// <summary>Replaces a value in a string with the option to respect string casing when searching.</summary>
        /// <param name="original">The string on which to perform the replace operation</param>
        /// <param name="oldValue">The value to search for and replace</param>
        /// <param name="newValue">The value to use as a replacement for any found oldValues</param>
        /// <param name="comparisonType">The type of comparison to use when determining if a value exists and should be replaced</param>
        /// <returns>A new string.</returns>
		public static string Replace(this string original, string oldValue, string newValue, StringComparison comparisonType) {
			return original.Replace(oldValue, newValue, comparisonType, -1);
		}

		/// <summary>Shortens the string to a given length.</summary>
		/// <param name="original">The string to trim</param>
		/// <param name="length">The length to trim to</param>
		/// <returns>The trimmed string</returns>
		public static string Shorten(this string original, int length) {
			string shortened = original;

			try {
				if (original.Length > length) {
					shortened = original.Substring(0, length);
				}
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
			}

			return shortened;
		}
		#endregion

		#region "Boolean Conversion"
		/// <summary>Converts a string representation of a representing boolean value to a boolean value.</summary>
		/// <param name="original">The string to convert to a boolean.</param>
		/// <param name="defaultValue">The default value to return if the original string cannot be interpreted as an actual boolean value.</param>
		/// <returns><c>True</c> if the string value is interpretable as true based on the internal rules used by this extension, otherwise <c>False</c>.</returns>
		/// <remarks>The rules for evaluating a string to boolean are the same as those in <see cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/></remarks>
		/// <seealso cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/>
		public static bool ToBool(this string original, bool defaultValue) {
			ExtensionMethods.BooleanStringRepresentation ignored;
			return original.ToBool(defaultValue, out ignored);
		}
		
		/// <summary>Converts a string representation of a representing boolean value to a boolean value.</summary>
		/// <param name="original">The string to convert to a boolean.</param>
		/// <returns>If the string cannot be interpreted as a boolean value, <c>null</c>. If the string value is interpretable as true, <c>True</c>, otherwise <c>False</c>.</returns>
		/// <remarks>The rules for evaluating a string to boolean are the same as those in <see cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/></remarks>
		/// <seealso cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/>
		public static bool? ToBoolOrNull(this string original) {
			bool value;
			ExtensionMethods.BooleanStringRepresentation ignored;
			if ((bool)original.TryParse(out value, out ignored)) {
				return value;
			}
			return null;
		}

		/// <summary>Converts a string representation of a representing boolean value to a boolean value.</summary>
		/// <param name="original">The string to convert to a boolean.</param>
		/// <param name="defaultValue">The default value to return if the original string cannot be interpreted as an actual boolean value.</param>
		/// <param name="booleanStringRepresentation">The representation that was determined for the boolean when converting string -> bool.</param>
		/// <returns>If the string cannot be interpreted as a boolean value, the <paramref name="defaultValue">default value</paramref>. If the string value is interpretable as true, <c>True</c>, otherwise <c>False</c>.</returns>
		/// <remarks>The rules for evaluating a string to boolean are the same as those in <see cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/></remarks>
		/// <seealso cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/>
		public static bool ToBool(this string original, bool defaultValue, out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation) {
			bool value;
			if (!(bool)original.TryParse(out value, out booleanStringRepresentation)) {
				value = defaultValue;
			}
			return value;
		}

		/// <summary>Converts a string representation of a representing boolean value to a boolean value.</summary>
		/// <param name="original">The string to convert to a boolean.</param>
		/// <param name="value">The output value of the parse operation.</param>
		/// <returns><c>True</c> if the string could be interpreted as a boolean value, otherwise <c>False</c>.</returns>
		/// <remarks>The rules for evaluating a string to boolean are the same as those in <see cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/></remarks>
		/// <seealso cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/>
		public static bool TryParse(this string original, out bool value) {
			ExtensionMethods.BooleanStringRepresentation ignored;
			return (bool)original.TryParse(out value, out ignored);
		}
		
		/// <summary>Converts a string representation of a representing boolean value to a boolean value.</summary>
		/// <param name="original">The string to convert to a boolean.</param>
		/// <param name="value">The output value of the parse operation.</param>
		/// <param name="booleanStringRepresentation">The representation that was determined for the boolean when converting string -> bool.</param>
		/// <returns>A result object describing the success or failure of the parse operation.</returns>
		/// <seealso cref="ExtensionMethods.ToBool(string,out BooleanStringRepresentation"/>
		public static Result TryParse(this string original, out bool value, out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation) {
			Result result;
			booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;
			try {
				if (original != null) {
					string strVal = original.Trim().ToLowerInvariant();

					switch (strVal) {
						case "yes":
							value = true;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;
							result = Result.OKResult;
							break;
						case "no":
							value = false;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;
							result = Result.OKResult;
							break;
						case "1":
							value = true;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.OneZero;
							result = Result.OKResult;
							break;
						case "0":
							value = false;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.OneZero;
							result = Result.OKResult;
							break;
						case "true":
							value = true;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.TrueFalse;
							result = Result.OKResult;
							break;
						case "false":
							value = false;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.TrueFalse;
							result = Result.OKResult;
							break;
						case "y":
							value = true;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YN;
							result = Result.OKResult;
							break;
						case "n":
							value = false;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YN;
							result = Result.OKResult;
							break;
						case "on":
							value = true;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.OnOff;
							result = Result.OKResult;
							break;
						case "off":
							value = false;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.OnOff;
							result = Result.OKResult;
							break;
						case "enabled":
							value = true;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.EnabledDisabled;
							result = Result.OKResult;
							break;
						case "disabled":
							value = false;
							booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.EnabledDisabled;
							result = Result.OKResult;
							break;
					
						default:
							value = false;
							result = new FailedResult(string.Format("The given string '{0}' is not a known string representation of a boolean value.", original));
							break;
					}
				}
				else {
						// null
					value = false;
					result = new FailedResult("Cannot convert a null string to a boolean value.");
				}
				}
			catch (Exception ex) {
				value = false;
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		/// <summary>Converts a boolean value to a string representation of it.</summary>
		/// <param name="original">The boolean to convert to a string.</param>
		/// <returns>The string representation of the boolean value passed in.</returns>
		/// <remarks>The default representation used is <see cref="BooleanStringRepresentation.YesNo"/>.</remarks>
		/// <seealso cref="ToBool(bool,BooleanStringRepresentation)"/>
		public static string ToBoolString(this bool original) {
			return original.ToBoolString(GalvoMex.ExtensionMethods.BooleanStringRepresentation.YesNo);
		}

		/// <summary>Converts a boolean value to a string representation of it.</summary>
		/// <param name="original">The boolean to convert to a string.</param>
		/// <param name="booleanStringRepresentation">The format in which to return the boolean.</param>
		/// <returns>The string representation of the boolean value passed in.</returns>
		public static string ToBoolString(this bool original, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation) {
			string retval = string.Empty;
			
			switch (booleanStringRepresentation) {
				case ExtensionMethods.BooleanStringRepresentation.YesNo:
					retval = original ? "Yes" : "No";
					break;
				case ExtensionMethods.BooleanStringRepresentation.OneZero:
					retval = original ? "1" : "0";
					break;
				case ExtensionMethods.BooleanStringRepresentation.TrueFalse:
					retval = original ? "True" : "False";
					break;
				case ExtensionMethods.BooleanStringRepresentation.YN:
					retval = original ? "Y" : "N";
					break;
				case ExtensionMethods.BooleanStringRepresentation.OnOff:
					retval = original ? "On" : "Off";
					break;
				case ExtensionMethods.BooleanStringRepresentation.EnabledDisabled:
					retval = original ? "Enabled" : "Disabled";
					break;

				default:
					break;
			}
			
			return retval;
		}
		#endregion

		#region "Guid Conversion"
		/// <summary>Converts a string representation of a Guidinto a Guid object.</summary>
		/// <param name="original">The string to convert to a Guid.</param>
		/// <returns>Guid.Empty if the string does not represent a valid Guid, otherwise the parsed Guid.</returns>
		/// <remarks>The Guid must be in one of the following formats in order to be parsed:
		/// 
		/// "N" (or no format specified) -> 32 digits:
		/// 00000000000000000000000000000000
		/// 
		/// "D" -> 32 digits separated by hyphens:
		/// 00000000-0000-0000-0000-000000000000
		/// 
		/// "B" -> 32 digits separated by hyphens, enclosed in braces:
		/// {00000000-0000-0000-0000-000000000000}
		/// 
		/// "P" -> 32 digits separated by hyphens, enclosed in parentheses:
		/// (00000000-0000-0000-0000-000000000000)</remarks>
		public static Guid ToGuid(this string original) {
			return original.ToGuid(Guid.Empty);
		}

		/// <summary>Converts a string representation of a Guidinto a Guid object.</summary>
		/// <param name="original">The string to convert to a Guid.</param>
		/// <param name="defaultValue">The value to return if the original string is not a valid Guid.</param>
		/// <returns><paramref name="defaultValue">The defaultValue</paramref> if the string does not represent a valid Guid, otherwise the parsed Guid.</returns>
		/// <remarks>The Guid must be in one of the following formats in order to be parsed:
		/// 
		/// "N" (or no format specified) -> 32 digits:
		/// 00000000000000000000000000000000
		/// 
		/// "D" -> 32 digits separated by hyphens:
		/// 00000000-0000-0000-0000-000000000000
		/// 
		/// "B" -> 32 digits separated by hyphens, enclosed in braces:
		/// {00000000-0000-0000-0000-000000000000}
		/// 
		/// "P" -> 32 digits separated by hyphens, enclosed in parentheses:
		/// (00000000-0000-0000-0000-000000000000)</remarks>
		public static Guid ToGuid(this string original, Guid defaultValue) {
			Guid retval = defaultValue;

			if(!string.IsNullOrWhiteSpace(original)) {
				Guid guid;
				if(Guid.TryParse(original, out guid)) {
					retval = guid;
				}
			}

			return retval;
		}

		/// <summary>Converts a string representation of a Guidinto a Guid? object.</summary>
		/// <param name="original">The string to convert to a Guid.</param>
		/// <returns><c>Null</c> if the string does not represent a valid Guid, otherwise the parsed Guid.</returns>
		/// <remarks>The Guid must be in one of the following formats in order to be parsed:
		/// 
		/// "N" (or no format specified) -> 32 digits:
		/// 00000000000000000000000000000000
		/// 
		/// "D" -> 32 digits separated by hyphens:
		/// 00000000-0000-0000-0000-000000000000
		/// 
		/// "B" -> 32 digits separated by hyphens, enclosed in braces:
		/// {00000000-0000-0000-0000-000000000000}
		/// 
		/// "P" -> 32 digits separated by hyphens, enclosed in parentheses:
		/// (00000000-0000-0000-0000-000000000000)</remarks>
		public static Guid? ToGuidOrNull(this string original) {
			Guid? retval = null;

			if (!string.IsNullOrWhiteSpace(original)) {
				Guid guid;
				if (Guid.TryParse(original, out guid)) {
					retval = guid;
				}
			}

			return retval;
		}
		#endregion

		#region "Version Conversion"
		/// <summary>Converts a string representation of a Version into a Version object.</summary>
		/// <param name="original">The string to convert to a Version object.</param>
		/// <returns>v0.0 if the string does not represent a valid Version, otherwise the parsed Version.</returns>
		public static Version ToVersion(this string original) {
			return original.ToVersion(_DefaultVersion);
		}

		/// <summary>Converts a string representation of a Version into a Version object.</summary>
		/// <param name="original">The string to convert to a Version object.</param>
		/// <param name="defaultValue">The value to return if the string cannot be parsed to a Version.</param>
		/// <returns><paramref name="defaultValue">The defaultValue</paramref> if the string does not represent a valid Version, otherwise the parsed Version.</returns>
		public static Version ToVersion(this string original, Version defaultValue) {
			Version version;
			if (!Version.TryParse(original, out version)) {
				version = defaultValue;
			}
			return version;
		}
		#endregion

		#region "Date Conversion"
		/// <summary>Converts a string to a date value.</summary>
		/// <param name="original">The string representation of a date value.</param>
		/// <returns>The converted DateTime value, or, if unable to parse, then <see cref="DateTime.MinValue"/>.</returns>
		public static DateTime ToDate(this string original) {
			return original.ToDate(DateTime.MinValue);
		}

		/// <summary>Converts a string to a date value, with the ability to specify the format of the string.</summary>
		/// <param name="original">The string representation of a date value.</param>
		/// <param name="format">The format to use to convert.</param>
		/// <returns>The converted DateTime value, or, if unable to parse, then <see cref="DateTime.MinValue"/>.</returns>
		public static DateTime ToDate(this string original, string format) {
			return original.ToDate(format, DateTime.MinValue);
		}

		/// <summary>Converts a string to a date value.</summary>
		/// <param name="original">The string representation of a date value.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a date.</param>
		/// <returns>If able to parse, the converted DateTime value, otherwise the specified default value.</returns>
		public static DateTime ToDate(this string original, DateTime defaultValue) {
			if (!string.IsNullOrWhiteSpace(original)) {
				string dateFormat;
				switch (original.Length) {
					case 4:
						dateFormat = "yyyy";
						break;
					case 8:
						dateFormat = "yyyyMMdd";
						break;
					case 14:
						dateFormat = "yyyyMMddHHmmss";
						break;
					case 17:
						dateFormat = "yyyyMMddHHmmss.FFFFFF";
						break;

					default:
						return defaultValue;
				}
			return original.ToDate(dateFormat, defaultValue);
			}
            else
            {
				return defaultValue;
			}
			}

		/// <summary>Converts a string to a date value, with the ability to specify the format of the string.</summary>
		/// <param name="original">The string representation of a date value.</param>
		/// <param name="format">The format to use to convert.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a date.</param>
		/// <returns>If able to parse, the converted DateTime value, otherwise the specified default value.</returns>
		public static DateTime ToDate(this string original, string format, DateTime defaultValue) {
			var retval = defaultValue;
			
			try {
				decimal intFormat;
				bool isInt = decimal.TryParse(original, out intFormat);

				if (isInt || original != null) {
					if (DateTime.TryParseExact(original, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out retval)) {

                        if (retval.Ticks == 3155378975999990000L)
                        {
                            retval = DateTime.MaxValue;
                        }
                    }
					else {
						retval = defaultValue;
					}
				}
			}
			catch {
				// Don't nuisence error handling
			}

			return retval;
		}
		#endregion

		#region "Number Conversion"
		#region "Int32 Conversion"
		/// <summary>Converts a string to an Int32.</summary>
		/// <param name="original">The string representation of an Int32.</param>
		/// <returns>The converted Int32 value, or, if unable to parse, then 0.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static int ToInt(this string original) {
			return original.ToInt(0);
		}

		/// <summary>Converts a string to an Int32.</summary>
		/// <param name="original">The string representation of an Int32.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a Int32.</param>
		/// <returns>If able to parse, the converted Int32 value, otherwise the specified default value.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static int ToInt(this string original, int defaultValue) {
			return original.ToInt(defaultValue, NumberStyles.Integer);
		}

		/// <summary>Converts a string to an Int32.</summary>
		/// <param name="original">The string representation of an Int32.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a Int32.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the Int32.</param>
		/// <returns>If able to parse, the converted Int32 value, otherwise the specified default value.</returns>
		public static int ToInt(this string original, int defaultValue, NumberStyles style) {
			return original.ToInt(defaultValue, style, NumberFormatInfo.CurrentInfo);
		}

		/// <summary>Converts a string to an Int32.</summary>
		/// <param name="original">The string representation of an Int32.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a Int32.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the Int32.</param>
		/// <param name="formatProvider">Implements IFormatProvider to supply culture-specific formatting information.</param>
		/// <returns>If able to parse, the converted Int32 value, otherwise the specified default value.</returns>
		public static int ToInt(this string original, int defaultValue, NumberStyles style, IFormatProvider formatProvider) {
			var retval = defaultValue;

			try {
				int value;
				if (int.TryParse(original, style, formatProvider, out value)) {
					retval = value;
				}
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
			}

			return retval;
		}

		/// <summary>Converts a string to an Int32?.</summary>
		/// <param name="original">The string representation of an Int32.</param>
		/// <returns>If able to parse, the converted Int32 value, otherwise the null value.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static int? ToIntOrNull(this string original) {
			int? retval = null;

			try {
				int value;
				if (int.TryParse(original, out value)) {
					retval = value;
				}
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
			}

			return retval;
		}
		#endregion

		#region "UInt32 Conversion"
		/// <summary>Converts a string to an UInt32.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <returns>The converted UInt32 value, or, if unable to parse, then 0.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static uint ToUInt(this string original) {
			return original.ToUInt(0);
		}

		/// <summary>Converts a string to an UInt32.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a UInt32.</param>
		/// <returns>If able to parse, the converted UInt32 value, otherwise the specified default value.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static uint ToUInt(this string original, uint defaultValue) {
			return original.ToUInt(defaultValue, NumberStyles.Integer);
		}

		/// <summary>Converts a string to an UInt32.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a UInt32.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the UInt32.</param>
		/// <returns>If able to parse, the converted UInt32 value, otherwise the specified default value.</returns>
		public static uint ToUInt(this string original, uint defaultValue, NumberStyles style) {
			return original.ToUInt(defaultValue, style, NumberFormatInfo.CurrentInfo);
		}

		/// <summary>Converts a string to an UInt32.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a UInt32.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the UInt32.</param>
		/// <param name="formatProvider">Implements IFormatProvider to supply culture-specific formatting information.</param>
		/// <returns>If able to parse, the converted UInt32 value, otherwise the specified default value.</returns>
		public static uint ToUInt(this string original, uint defaultValue, NumberStyles style, IFormatProvider formatProvider) {
			var retval = defaultValue;

			try {
				uint value;
				if (uint.TryParse(original, style, formatProvider, out value)) {
					retval = value;
				}
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
			}

			return retval;
		}

		/// <summary>Converts a string to an UInt32?.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <returns>If able to parse, the converted UInt32 value, otherwise the null value.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static uint? ToUIntOrNull(this string original) {
			return original.ToUIntOrNull(NumberStyles.Integer);
		}

		/// <summary>Converts a string to an UInt32?.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the UInt32.</param>
		/// <returns>If able to parse, the converted UInt32 value, otherwise the null value.</returns>
		public static uint? ToUIntOrNull(this string original, NumberStyles style) {
			return original.ToUIntOrNull(style, NumberFormatInfo.CurrentInfo);
		}

		/// <summary>Converts a string to an UInt32?.</summary>
		/// <param name="original">The string representation of an UInt32.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the UInt32.</param>
		/// <param name="formatProvider">Implements IFormatProvider to supply culture-specific formatting information.</param>
		/// <returns>If able to parse, the converted UInt32 value, otherwise the null value.</returns>
		public static uint? ToUIntOrNull(this string original, NumberStyles style, IFormatProvider formatProvider) {
			uint? retval = null;

			try {
				uint value;
				if (uint.TryParse(original, style, formatProvider, out value)) {
					retval = value;
				}
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
			}

			return retval;
		}
		#endregion

		#region "Long"
		/// <summary>Converts a string to a long.</summary>
		/// <param name="original">The string representation of a long.</param>
		/// <returns>The converted long value, or, if unable to parse, then 0.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static long ToLong(this string original) {
			return original.ToLong(0);
		}

		/// <summary>Converts a string to a long.</summary>
		/// <param name="original">The string representation of a long.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a Int64.</param>
		/// <returns>If able to parse, the converted long value, otherwise the specified default value.</returns>
		/// <remarks>The default <see cref="NumberStyles">NumberStyles</see> used are to support an optional arithmetic sign.</remarks>
		public static long ToLong(this string original, long defaultValue) {
			return original.ToLong(defaultValue, NumberStyles.Integer);
		}

		/// <summary>Converts a string to a long.</summary>
		/// <param name="original">The string representation of a long.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a long.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the long.</param>
		/// <returns>If able to parse, the converted long value, otherwise the specified default value.</returns>
		public static long ToLong(this string original, long defaultValue, NumberStyles style) {
			return original.ToLong(defaultValue, style, NumberFormatInfo.CurrentInfo);
		}

		/// <summary>Converts a string to a long.</summary>
		/// <param name="original">The string representation of a long.</param>
		/// <param name="defaultValue">The value to return if the string cannot be successfully parsed into a long.</param>
		/// <param name="style">Specifies what numeric styles to require when parsing the string representation of the long.</param>
		/// <param name="formatProvider">Implements IFormatProvider to supply culture-specific formatting information.</param>
		/// <returns>If able to parse, the converted long value, otherwise the specified default value.</returns>
		public static long ToLong(this string original, long defaultValue, NumberStyles style, IFormatProvider formatProvider) {
			var retval = defaultValue;
			
			try {
				long value;
				if (long.TryParse(original, style, formatProvider, out value)) {
					retval = value;
				}
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
			}

			return retval;
		}
		#endregion
		#endregion

		#region "ToEnum"
		/// <summary>Converts a string to an an enum value.</summary>
		/// <typeparam name="T">The enum type to output.</typeparam>
		/// <param name="original">The string to convert to an enum value</param>
		/// <param name="ignoreCase"><c>True</c> to ignore case. <c>False</c> to do a case-sensitive comparison.</param>
		/// <param name="enumDefault">The default value to use if the parse operation was not successful.</param>
		/// <param name="strict">Set to <c>True</c> in order to validate that the evaluated result is actually a defined member of the enum.</param>
		/// <returns>The evaluated enum value if <paramref name="enumDefault">default was not necessary</paramref>, otherwise <paramref name="enumDefault">the default value</paramref>.</returns>
		/// <seealso cref="ToEnum{T}(string,bool,T,bool)">Convert a string to an enum value.</seealso>
		public static T ToEnum<T>(this string original, bool ignoreCase, T enumDefault, bool strict = false) where T : struct {
			if (!typeof(T).IsEnum) {
				throw new NotSupportedException("This extension method can only be used with enum types.");
			}

			T t;
			if (Enum.TryParse(original, ignoreCase, out t)) {
				if (strict && !Enum.IsDefined(typeof(T), t)) {
					t = enumDefault;
				}
			}
			else {
				t = enumDefault;
			}

			return t;
		}

		/// <summary>Converts a string to an an enum value or null if not possible.</summary>
		/// <typeparam name="T">The enum type to output.</typeparam>
		/// <param name="original">The string to convert to an enum value.</param>
		/// <param name="ignoreCase"><c>True</c> to ignore case. <c>False</c> to do a case-sensitive comparison.</param>
		/// <returns>If the string represents a valid enum value for <typeparamref name="T">the enum's type</typeparamref>, the converted enum value, otherwise <c>null</c>.</returns>
		/// <seealso cref="ToEnum{T}(string,bool,T,bool)">Convert a string to an enum value.</seealso>
		/// <seealso cref="Nullable{T}"/>
		public static T? ToEnumOrNull<T>(this string original, bool ignoreCase = true) where T : struct {
			if(!typeof(T).IsEnum) {
				throw new NotSupportedException("This extension method can only be used with enum types.");
			}

			T value;
			return Enum.TryParse(original, ignoreCase, out value) ? value : (T?)null;
		}
		#endregion

		#region "ELROVAN-Specific Conversion"
		/// <summary>Convert a ELROVAN license string into a valid Guid value.</summary>
		/// <param name="license">The string which represents a valid ELROVAN license key.</param>
		/// <returns>A valid Guid.</returns>
		public static Guid ELROVANLicenseCodeToGuid(this string license) {
			string stripMarkup = license.Replace(" ", string.Empty).Replace("-", string.Empty);
			return string.Format(
				"{0}-{1}-{2}-{3}-{4}", 
				stripMarkup.Substring(0, 8), 
				stripMarkup.Substring(8, 4),
				stripMarkup.Substring(12, 4),
				stripMarkup.Substring(16, 4),
				stripMarkup.Substring(20, 12)).ToGuid();
		}
		#endregion
		
		#region "Encryption"
        /// <summary>Encrypts the string using AES and returns the encrypted bytes.</summary>
		/// <param name="original">The string to encrypt.</param>
		/// <returns>The encrypted bytes.</returns>
		public static byte[] EncryptAes(this string original) {
			return original.EncryptAes(System.Text.Encoding.Unicode);
		}
		
        /// <summary>Encrypts the string using AES and returns the encrypted bytes.</summary>
		/// <param name="original">The string to encrypt.</param>
		/// <param name="encoding">The encoding to use to pre-convert the string into bytes.</param>
		/// <returns>The encrypted bytes.</returns>
		public static byte[] EncryptAes(this string original, System.Text.Encoding encoding) {
			return ExtensionMethods.ByteExtensionMethods.EncryptAes(encoding.GetBytes(original));
		}
		
        /// <summary>Encrypts the string using DES and returns the result as a base64 encoded string.</summary>
		/// <param name="original">The string to encrypt.</param>
		/// <param name="password">The password to use during the DES encryption process.</param>
		/// <returns>The encrypted string as a base64 encoded string.</returns>
		/// <seealso cref="Decrypt(string)">Decrypt a DES-encrypted string.</seealso>
		public static string Encrypt(this string original, string password) {
			return original.Encrypt_Private(password);
		}
		private static string Encrypt_Private(this string original, string password) {
            string retval = original;
			byte[] iv = { 18, 52, 86, 120, 0x88, 0xab, 0xcd, 0xef };
			try {
				if (!string.IsNullOrEmpty(original)) {
					using (var ms = new System.IO.MemoryStream()) {
					    using (var      dec = new System.Security.Cryptography.DESCryptoServiceProvider()) {
						    byte[]  inputStringBuffer = System.Text.Encoding.UTF8.GetBytes(original);
					        byte[]  keyBuffer = System.Text.Encoding.UTF8.GetBytes(password.Shorten(8));
				            using (var    inputStream = new System.Security.Cryptography.CryptoStream(ms, dec.CreateEncryptor(keyBuffer, iv), System.Security.Cryptography.CryptoStreamMode.Write)) {
						        inputStream.Write(inputStringBuffer, 0, inputStringBuffer.Length);
						        inputStream.FlushFinalBlock();
						    }
					    }
						retval = System.Convert.ToBase64String(ms.ToArray());
				    }

				}
			}
			catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
                throw;
			}

			return retval;
		}
		
        /// <summary>Decrypts a string from base64 encoding using DES.</summary>
		/// <param name="original">The DES encrypted string.</param>
		/// <param name="password">The password to use during the decryption process.</param>
		/// <returns>The decrypted string.</returns>
		/// <seealso cref="Encrypt(string)">Encrypt a string with DES.</seealso>
		public static string Decrypt(this string original, string password) {
			return original.Decrypt_Private(password);
		}
		private static string Decrypt_Private(this string original, string password) {
		    string retval = original;
		    byte[] iv = { 18, 52, 86, 120, 0x88, 0xab, 0xcd, 0xef };
			try {
				if (!string.IsNullOrEmpty(original)) {
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
					    using (System.Security.Cryptography.DESCryptoServiceProvider dec = new System.Security.Cryptography.DESCryptoServiceProvider()) {
						    byte[] inputString = System.Convert.FromBase64String(original);
						    byte[] keyBuffer = System.Text.Encoding.UTF8.GetBytes(password.Shorten(8));
						    using (System.Security.Cryptography.CryptoStream inputStream = new System.Security.Cryptography.CryptoStream(ms, dec.CreateDecryptor(keyBuffer, iv), System.Security.Cryptography.CryptoStreamMode.Write)) {
							    inputStream.Write(inputString, 0, inputString.Length);
							    inputStream.FlushFinalBlock();
						    }

					    }
						retval = System.Text.Encoding.UTF8.GetString(ms.ToArray());
				    }

				}
			}
			catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
                throw;
			}
			return retval;
		}
		#endregion
		
		#region "Rudimentary String Operations"
		/// <summary>Replace characters in a string in a case-insensitive manner.</summary>
		/// <param name="expression">String expression to be searched (Text)</param>
		/// <param name="find">Substring to search for (Text)</param>
		/// <param name="replacement">The replacement substring (Text)</param>
		/// <returns>A string with the replaced substring</returns>
		public static string ReplaceCaseInsensitive(this string expression, string find, string replacement) {
			string retval;
			try {
				if ((object)expression == null) {
					return null;
				}
				if (string.IsNullOrEmpty(find)) {
					return expression;
				}
				retval = ReplaceInternal(expression, find, replacement, StringLike.CompareMethod.Text);
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
				throw;
			}

			return retval;
		}

		/// <summary>Replace characters in a string in a case-insensitive manner.</summary>
		/// <param name="expression">String expression to be searched (Text)</param>
		/// <param name="find">Substring to search for (Text)</param>
		/// <param name="replacement">The replacement substring (Text)</param>
		/// <param name="compare">Determines comparison algorithm to use</param>
		/// <returns>A string with the replaced substring</returns>
		private static string ReplaceInternal(string expression, string find, string replacement, StringLike.CompareMethod compare) {
			CompareOptions options;
			CompareInfo compareInfo;
			int startIndex = 0;
			int length = expression.Length;
			StringBuilder returnValue = new StringBuilder(length);
			switch (compare) {
				case StringLike.CompareMethod.Text:
					options = CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;
					compareInfo = Thread.CurrentThread.CurrentCulture.CompareInfo;
					break;
				
				default:
					options = CompareOptions.Ordinal;
					compareInfo = _InvariantCompareInfo;
					break;
			}
			int foundPos = compareInfo.IndexOf(expression, find, startIndex, options);
			while (startIndex < length) {
				if (foundPos >= 0) {
					returnValue.Append(expression.Substring(startIndex, foundPos - startIndex));
					returnValue.Append(replacement);
					int findLength = find.Length;
					startIndex = foundPos + findLength;
					if (startIndex < length) {
						foundPos = compareInfo.IndexOf(expression, find, startIndex, options);
					}
					else {
						break;
					}
				}
				else {
					break;
				}
			}
			if (startIndex < length) {
				returnValue.Append(expression.Substring(startIndex));
			}

			return returnValue.ToString();
		}

		/// <summary>Determines whether a specified substring occurs within a specific comparison type.</summary>
		/// <param name="value">The string to search within</param>
		/// <param name="toSeek">The string to seek</param>
		/// <param name="comparisonType">The comparison type to use when determining if the <paramref name="toSeek">toSeek string</paramref> exists.</param>
		/// <returns>True if <paramref name="toSeek">toSeek</paramref> exists within the <paramref name="value">string</paramref> with the specified comparison rules; otherwise false.</returns>
		public static bool Contains(this string value, string toSeek, StringComparison comparisonType) {
			return value.IndexOf(toSeek, comparisonType) >= 0;
		}
		#endregion

		#region "SecureString"
        /// <summary>Convert a string into a secure string (char[] under the hood without swapping to disk).</summary>
		/// <param name="input">The string to convert.</param>
		/// <returns>The secured string.</returns>
		public static SecureString ToSecureString(this string input) {
			if (input == null) {
				return null;
			}
			
            SecureString ss = new SecureString();
			string length = input;
			for (int i = 0; i < length.Length; i++) {
				char c = length[i];
				ss.AppendChar(c);
            }
			ss.MakeReadOnly();
			return ss;
		}

		/// <summary>Convert a secure string to normal string.</summary>
		/// <param name="input">The string to convert.</param>
		/// <returns>The unsecured string.</returns>
		public static string ToNormalString(this SecureString input) {
			if (input == null) {
				return null;
			}

			IntPtr unmanagedString = SecureStringToBSTR(input);
			return PtrToStringBSTR(unmanagedString);
		}

		private static IntPtr SecureStringToBSTR(SecureString ss) {
			return Marshal.SecureStringToBSTR(ss);
		}

		private static string PtrToStringBSTR(IntPtr ptr) {
            string val = Marshal.PtrToStringBSTR(ptr);
			Marshal.ZeroFreeBSTR(ptr);
			return val;
		}
		#endregion

		#region "Left & Right"
		/// <summary>Returns the trailing part of the string.</summary>
		/// <param name="s">String to get the trailing part of.</param>
		/// <param name="length">Amount of characters to return.</param>
		/// <returns>The trailing part of the string.</returns>
		public static string Right(this string s, int length) {
			if (!string.IsNullOrEmpty(s)) {
				int i = s.Length;
				return i >= length ? s.Substring(i - length, length) : s;
			}
			else {
				return string.Empty;
			}
		}

		/// <summary>Returns the leading part of the string.</summary>
		/// <param name="s">String to get the leading part of.</param>
		/// <param name="length">Amount of characters to return, starting at position 0.</param>
		/// <returns>The leading part of the string.</returns>
		public static string Left(this string s, int length) {
			if (!string.IsNullOrEmpty(s)) {
                int i = s.Length;
				return (i >= length) ? s.Substring(0, length) : s;
			}
			else {
				return string.Empty;
			}
		}
		#endregion

		#region "Hashing"
		/// <summary>Uses SHA-1 to compute a hash value of a string input.</summary>
		/// <param name="original">The string input to compute the hash value of.</param>
		/// <returns>The SHA-1 hashed expression represented in hexadecimal.</returns>
		public static string GetSHA1HashValue(this string original) {
			string result = null;

			if(original != null) {
				try {
					result = ExtensionMethods.ByteExtensionMethods.GetSHA1HashValue(Encoding.Unicode.GetBytes(original));
				}
				catch (Exception ex) {
					ExceptionHandler.HandleException(ex);
				}
			}
			else {
				return null;
			}

			return result;
		}

		/// <summary>Uses SHA-256 to compute a hash value of a string input.</summary>
		/// <param name="original">The string input to compute the hash value of.</param>
		/// <returns>The SHA-256 hashed expression represented in hexadecimal.</returns>
        public static string GetSHA256HashValue(this string original) {
			string result = null;

			if(original != null) {
				try {
					result = ExtensionMethods.ByteExtensionMethods.GetSHA256HashValue(Encoding.Unicode.GetBytes(original));
				}
				catch (Exception ex) {
					ExceptionHandler.HandleException(ex);
				}
			}
			else {
				return null;
			}

			return result;
		}

        /// <summary>Uses MD5 to compute a hash value of a string input.</summary>
        /// <param name="original">The string input to compute the hash value of.</param>
        /// <returns>The MD5 hashed expression represented in hexadecimal.</returns>
        public static string GetMD5HashValue(this string original) {
            string result = null;

            if (original != null) {
                try {
                    result = ExtensionMethods.ByteExtensionMethods.GetMD5HashValue(Encoding.Unicode.GetBytes(original));
                }
                catch (Exception ex) {
                    ExceptionHandler.HandleException(ex);
                }
            }
            else {
                return null;
            }

            return result;
        }
        #endregion

		private static readonly Version _DefaultVersion = new Version();
		private static readonly CompareInfo _InvariantCompareInfo = CultureInfo.InvariantCulture.CompareInfo;
    }
}
