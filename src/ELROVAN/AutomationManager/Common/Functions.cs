/*
 * Expands function calls embedded in text, such as a GUID, a formatted date, string edits,
 * arithmetic, file and registry lookups and facts about the local machine, into their results.
 * ParseFunctions walks the text from its last begin tag back toward the start and cuts out each
 * call's name and comma-split parameter list. It looks the name up in one of two static tables of
 * parser delegates, and it splices the parser's string back in place of the call. The full table
 * is seeded from the special table, which holds only GUID and RANDOM. A parser returns null to
 * leave the call's text untouched. Each parser catches its own exceptions and passes them to
 * ExceptionHandler, so a failing call normally also stays as written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Data;
using System.Text;
using System.Globalization;
using GalvoMex;
using ELROVAN.OperatingSystem.Networking;
using ELROVAN.AutomationManager.SystemInterop;

namespace ELROVAN.AutomationManager.Common
{
    public static class Functions
    {
        #region Fields
        /// <summary>
        /// A parser receives the call's parameters already split on commas and returns the
        /// replacement text. Null leaves the call unchanged, while an empty string removes the call
        /// from the text.
        /// </summary>
        private delegate string FunctionParser(List<string> parameters);
        /// <summary>
        /// The full table. Keys are upper case, and the lookup upper-cases the name first, so
        /// #upper(x)# and #UPPER(x)# both match.
        /// </summary>
        private static readonly Dictionary<string, FunctionParser> _FunctionParsers;
        /// <summary>
        /// The subset used by ParseSpecialFunctions, so that call resolves only GUID and RANDOM and
        /// leaves every other call as written.
        /// </summary>
        private static readonly Dictionary<string, FunctionParser> _SpecialfunctionParsers;
        // Functions of a text: empty parentheses still hand them an empty text.
        private static readonly string[] _TextFunctions = { "DATETIME", "UPPER", "LOWER" };
        #endregion

        #region Constructor
        /// <summary>
        /// Both tables are filled once. The full table is built by copying the special table and
        /// then adding the rest, so GUID and RANDOM resolve in both.
        /// </summary>
        static Functions()
        {
            _SpecialfunctionParsers = new Dictionary<string, FunctionParser>()
            {
                { "GUID", GuidParser }, // #Guid()#
                { "RANDOM", RandomParser } // #Random()#

            };
            // Each key must be unique and upper case, because the collection initializer throws on
            // a duplicate key and ParseFunctions only looks up upper-cased names.
            _FunctionParsers = new Dictionary<string, FunctionParser>(_SpecialfunctionParsers)
            {
                { "DATETIME", DateTimeParser }, // #DateTime()#
                { "SUBSTRING", SubStringParser }, // #SubString()#
                { "REPLACE", ReplaceParser }, // #Replace()#
                { "UPPER", UpperParser }, // #Upper()#
                { "LOWER", LowerParser }, // #Lower()#
                { "REPLACEDIACRITICS", ReplaceDiacriticsParser }, // #ReplaceDiacritics()#
                { "MIN", MinParser }, // #Min()#
                { "MAX", MaxParser }, // #Max()#
                { "CALC", CalcParser }, // #Calc()#
                { "FINDINFILE", FindInFileParser }, // #FindInFile()#
                { "FILEVERSION", FileVersionParser }, // #FileVersion()#
                { "REGISTRY", RegistryParser }, // #Registry()#
                { "GETIPV4", GetIpv4Parser }, // #GetIpv4()#
                { "GETIPV4ALL", GetIpv4AllParser }, // #GetIpv4All()#
                { "GETMEMORY", GetMemoryParser }, // #GetMemory()#
                { "GETASSETTAG", GetAssetTagParser }, // #GetAssetTag()#
                { "GETOSSUITES", GetOsSuitesParser }, // #GetOsSuites()#
                { "GETOSVERSION", GetOsVersionParser }, // #GetOsVersion()#
                { "GETOSBIT", GetOsBitParser }, // #GetOsBit()#
                { "GETOSTYPE", GetOsTypeParser }, // #GetOsType()#
                { "GETCOMPUTERNAME", GetComputerNameParser }, // #GetComputerName()#
                { "GETFQDN", GetFQDNParser }, // #GetFQDN()#
                { "GETCOMPUTERFUNCTION", GetComputerFunctionParser }, // #GetComputerFunction()#
                { "MASTERJOBGUID", MasterJobGuidParser } // #MasterJobGuid()#
            };
        }
        #endregion

        /// <summary>
        /// Only #GetIpv4()# with empty parentheses is accepted. Any text inside them gives a
        /// non-empty list and returns null, so the call stays in the text.
        /// </summary>
        private static string GetIpv4Parser(List<string> parameters)
        {
            string result = null;
            if (parameters.Count > 0)
            {
                return result;
            }

            try
            {
                // Takes only the first address of the first adapter. If that adapter has no
                // address, result stays null and the call is kept.
                var ip = NetworkInterfaceDetector.GetFirstAdapter().IPAddresses.FirstOrDefault();

                if (ip != null)
                {
                    result = ip.IPAddress.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static string GetIpv4AllParser(List<string> parameters)
        {
            string result = null;
            if (parameters.Count > 0)
            {
                return result;
            }

            try
            {
                // Addresses are joined with a single space. If no adapter has an address, the
                // result is an empty string, and the call is removed rather than kept.
                string delimiter = " ";

                result = string.Join(
                    delimiter,
                    NetworkInterfaceDetector.GetAllAdapters()
                        .Where(a => a != null)
                        .Select(a => a.IPAddresses.FirstOrDefault())
                        .Where(a => a != null)
                        .Select(a => a.IPAddress.ToString()));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static string GetMemoryParser(List<string> parameters)
        {
            string result = null;
            if (parameters.Count > 0)
            {
                return result;
            }

            try
            {
                var memory = new Kernel32.MEMORYSTATUSEX();
                
                // The structure's size is written into dwLength before the native call, because
                // GlobalMemoryStatusEx reads that field to recognise the structure.
                memory.dwLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(memory);

                if (Kernel32.GlobalMemoryStatusEx(out memory))
                {
                    // Total physical memory in bytes, formatted with the invariant culture so no
                    // group separators appear.
                    result = memory.ullTotalPhys.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static string GetAssetTagParser(List<string> parameters)
        {
            string result = null;
            if (parameters.Count > 0)
            {
                return result;
            }

            try
            {

                // Queries every Win32_SystemEnclosure instance through WMI. Both the searcher and
                // the collection are disposed when the block ends.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Win32_SystemEnclosure")))
                using (ManagementObjectCollection enclosures = searcher.Get())
                {
                    // Each enclosure overwrites result, so with several enclosures the asset tag
                    // of the last one returned is used.
                    foreach (var enclosure in enclosures)
                    {
                        var assetTag = enclosure["SMBIOSAssetTag"].ToString();
                        result = assetTag;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// The caller's text supplies no real parameter here. ParseFunctions appends the master job
        /// GUID to the list, so #MasterJobGuid()# arrives with exactly one entry. If that GUID is
        /// null, the entry is null, null is returned and the call is kept. Text inside the
        /// parentheses makes the count two, which also keeps the call.
        /// </summary>
        private static string MasterJobGuidParser(List<string> parameters)
        {
            string result = null;
            try
            {
                if (parameters.Count == 1)
                {
                    result = parameters[0];
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }


        /// <summary>
        /// Resolves only #Guid()# and #Random(...)# calls and leaves all others as written.
        /// </summary>
        public static string ParseSpecialFunctions(this string text)
        {
            return text.ParseFunctions(_SpecialfunctionParsers);
        }

        /// <summary>
        /// Resolves every registered function. MasterJobGuid has no GUID to insert, so its calls
        /// stay in the text.
        /// </summary>
        public static string ParseFunctions(this string text)
        {
            return text.ParseFunctions(_FunctionParsers);
        }

        /// <summary>
        /// Same as the one-argument overload, except that #MasterJobGuid()# is replaced by
        /// masterJobGuid.
        /// </summary>
        public static string ParseFunctions(this string text, string masterJobGuid)
        {
            return text.ParseFunctions(_FunctionParsers, masterJobGuid);
        }

        /// <summary>
        /// Scanning starts from the last begin tag and moves toward the start of the text. In a
        /// nested call such as #Upper(#Guid()#)#, the inner Guid call is found first and replaced,
        /// and the outer Upper then receives its output as parameter text.
        /// </summary>
        private static string ParseFunctions(
            this string text,
            Dictionary<string, FunctionParser> functionsToParse,
            string masterJobGuid = null)
        {
            // This is the parser for generic text.
            // - NO recursive call
            if (string.IsNullOrEmpty(text))
            {
                // Null and empty text are returned unchanged.
                return text;
            }

            int startIndex = text.LastIndexOf(Constants.BeginIdentifierTag, StringComparison.Ordinal);

            // The loop ends when no begin tag remains at or before the current position. A tag
            // with no '(' or ']' after it is skipped without changing the text.
            while (startIndex > -1)
            {
                // Whichever of '(' or ']' comes first after the tag ends the function name. ']'
                // marks a call without parameters, and '(' starts a parameter list.
                int openParenthesis = text.IndexOfAny(new[] {'(', ']'}, startIndex);

                if (openParenthesis > -1)
                {
                    // The name runs from two characters past the start of the begin tag up to the
                    // bracket. If unrelated text lies between them, that text becomes part of the
                    // name, the lookup fails and the text is kept.
                    var functionName = text.Substring(
                        startIndex + 2,
                        openParenthesis - startIndex - 2);

                    var parameters = new List<string>();

                    int endIndexOfFunction = -1;

                    // In the ']' form there is no parameter list, and the ']' itself is the last
                    // character replaced.
                    if (text[openParenthesis] == ']')
                    {
                        endIndexOfFunction = openParenthesis;
                    }
                    else
                    {
                        // The parameter list ends at the first end tag after '(', so parameters
                        // cannot contain that tag. If no end tag exists, endIndexOfFunction stays
                        // -1 and nothing is replaced.
                        int closeParenthesis =
                            text.IndexOf(Constants.EndIdentifierTag, openParenthesis, StringComparison.Ordinal);

                        if (closeParenthesis > -1)
                        {
                            // endIndexOfFunction is the last character replaced, which is the
                            // second character of the end tag. Text after it is kept.
                            endIndexOfFunction = closeParenthesis + 1;

                            string parameterText = text.Substring(
                                openParenthesis + 1,
                                closeParenthesis - openParenthesis - 1);

                            // Empty parentheses give no parameters, except for the functions in
                            // _TextFunctions. For those, splitting the empty string yields one
                            // empty parameter, so #Upper()# becomes an empty string instead of
                            // staying in the text.
                            if (parameterText.Length > 0 || _TextFunctions.Contains(functionName.ToUpper()))
                            {
                                // StringSplitOptions.None keeps empty entries and surrounding
                                // spaces, so "a,,b" gives three parameters: "a", "" and "b".
                                parameters.AddRange(parameterText.Split(new[] {','}, StringSplitOptions.None));
                            }
                        }
                    }

                    // The call is rewritten only when its end was found.
                    if (endIndexOfFunction > -1)
                    {
                        string output = null;
                        FunctionParser parserFunction;

                        // Parsers receive a freshly built list, so they can remove entries from it
                        // freely.
                        if (functionsToParse.TryGetValue(functionName.ToUpper(), out parserFunction))
                        {
                            // The master job GUID is appended after any parsed parameters. This is
                            // how MasterJobGuidParser receives its single value.
                            if (functionName.ToUpper() == "MASTERJOBGUID")
                            {
                                parameters.Add(masterJobGuid);
                            }

                            output = parserFunction(parameters);
                        }
                        else
                        {
                            // This function is not recognized. Keep its original text.
                            output = text.Substring(startIndex, endIndexOfFunction - startIndex + 1);
                        }

                        // Null means the parser rejected the call, so the original characters stay
                        // where they are.
                        if (output != null)
                        {
                            // Replaces the characters from the begin tag through
                            // endIndexOfFunction with the output. The rest of the text is copied
                            // around them.
                            text =
                                $"{text.Substring(0, startIndex)}{output}{text.Substring(endIndexOfFunction + 1)}";
                        }
                    }
                }

                // The search continues backward from the position just handled. Output spliced in
                // at startIndex or later is therefore not parsed again.
                startIndex = text.LastIndexOf(Constants.BeginIdentifierTag, startIndex, StringComparison.Ordinal);
            }

            return text;
        }
        
        /// <summary>
        /// Create a guid.
        /// Syntax: #Guid()#
        /// </summary>
        private static string GuidParser(List<string> parameters)
        {
            // Any text inside the parentheses makes the call invalid, and it is left in the text.
            string result = null;
            if (parameters.Count > 0)
            {
                return result;
            }

            try
            {
                if (parameters.Count == 0)
                {
                    result = Guid.NewGuid().ToELROVANString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Get the time and date based on given format.
        /// Syntax: #DateTime("Get the time and date based on given format")#
        /// Official Syntax: #DateTime( FormatString | DateEntity | other )#
        /// Parameters: FormatString, DateEntity or other => string
        /// </summary>
        private static string DateTimeParser(List<string> parameters)
        {
            // Without parameters the result stays null and the call is kept. #DateTime()# still
            // reaches the formatting step, because it is listed in _TextFunctions and gets one
            // empty parameter.
            string result = null;

            try
            {
                if (parameters.Count > 0)
                {
                    // Commas inside the format were split off as separate parameters. Joining with
                    // ", " restores them, but with a space added after each comma.
                    result = string.Join(", ", parameters);

                    // DateEntity - Replace every DateEntity in the format string
                    result = result.Replace("::DAY_OF_WEEK::", "ddd");
                    // Computed values are wrapped in single quotes, so the final ToString copies
                    // them as literal text instead of reading their characters as format
                    // specifiers. Names such as ::DAY_OF_MONTH:: become specifiers like dd, which
                    // ToString fills in.
                    result = result.Replace("::DAY_OF_WEEK_NUMBER::", "'" + ((int)DateTime.Now.DayOfWeek).ToString(CultureInfo.InvariantCulture) + "'");
                    result = result.Replace("::DAY_OF_MONTH::", "dd");
                    result = result.Replace("::MONTH::", "MM");
                    result = result.Replace("::DATE_LONG::", "'" + DateTime.Now.ToLongDateString() + "'");
                    result = result.Replace("::DATE_SHORT::", "'" + DateTime.Now.ToShortDateString() + "'");
                    result = result.Replace("::TIME_LONG::", "'" + DateTime.Now.ToLongTimeString() + "'");
                    result = result.Replace("::TIME_SHORT::", "'" + DateTime.Now.ToShortTimeString() + "'");
                    // The week number is inserted without quotes, so its digits go into the format
                    // string as they are.
                    result = result.Replace("::WEEK_OF_MONTH::", DateTime.Now.ToWeekNumber().ToString());
                    result = result.Replace("::DAY_OF_WEEK_FULL::", "'" + DateTime.Now.DayOfWeek.ToString() + "'");
                    // The two optional-seconds names must be rewritten before the ::TIME_24::
                    // line, which then turns all three into HH:mm:ss.
                    result = result.Replace("::TIME_24_OPTIONAL_SECONDS::", "::TIME_24::");
                    result = result.Replace("::TIME_12_OPTIONAL_SECONDS::", "::TIME_24::");
                    result = result.Replace("::TIME_24::", "HH:mm:ss");

                    var time = DateTime.Now;
                    // The rewritten string is used as a DateTime format in the current culture.
                    // For example, "yyyy-::MONTH::-::DAY_OF_MONTH::" becomes "yyyy-MM-dd" and then
                    // the current date. An empty format gives the general date and time pattern.
                    result =
                        time.ToString(result, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Replaces all text match with its match result.
        /// Syntax: #Replace("String to replace in","Text to search for", "Replace with")#
        /// Parameters: ("SourceString" => string, "StringToFind" => string, "ReplacementString" => string
        /// </summary>
        private static string ReplaceParser(List<string> parameters)
        {
            // Fewer than three parameters leave the call as written.
            string result = null;
            try
            {
                if (parameters.Count >= 3)
                {
                    // The last parameter is the replacement string
                    string replaceWith = parameters[parameters.Count - 1];

                    // The parameter before it is the string to find
                    string lookFor = parameters[parameters.Count - 2];
                    // Removing the last two entries leaves only the source text's pieces. A source
                    // containing commas is rejoined with ", ", so #Replace(a,b,x,y)# searches for
                    // "x" in "a, b".
                    parameters.RemoveRange(parameters.Count - 2, 2);

                    // The remaining parameters form the string to replace in
                    string replaceIn = string.Join(", ", parameters);

                    parameters.Clear();

                    // The third argument passed to Replace is true.
                    result = replaceIn.Replace(lookFor, replaceWith, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Remove any diacritic sign and return only the base character.
        /// Substitutes any special character with a plain, standard character.
        /// Syntax: #ReplaceDiacritics("String to remove diacritics from")#
        /// Parameters: "SourceString" => string
        /// </summary>
        private static string ReplaceDiacriticsParser(List<string> parameters)
        {
            string result = null;
            try
            {
                // Parameters are rejoined with ", ". The text passes through DiacriticsNormalizer
                // first and is then decomposed into FormD, which splits a letter such as "é" into
                // "e" plus a combining accent.
                string stFormD = DiacriticsNormalizer.ReplaceDiacritics(string.Join(", ", parameters)).Normalize(NormalizationForm.FormD);
                // Dropping every NonSpacingMark character removes the accents split off by FormD
                // and keeps the base letters. With no parameters, the joined text is empty, so an
                // empty string replaces the call.
                return new string(stFormD.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Start & (Length + Start of String) Function.
        /// Syntax: #SubString("String,Length","Start")#
        /// Syntax2: #SubString("String","Start")#
        /// Syntax3: #SubString("Test String","5")#
        /// Syntax Full: #SubString("Test String","0", "5")#
        /// Parameters: ("SourceString" => string, "StartPosition" => int, "Length" => int)
        /// </summary>
        private static string SubStringParser(List<string> parameters)
        {
            // At least two parameters are required, and the last one must parse as an integer of
            // zero or more. Otherwise null is returned and the call is kept.
            string result = null;
            try
            {
                //Expected syntax: Text, StartPoint, [Length]
                if (parameters.Count >= 2)
                {
                    //If the start isn't valid, exit
                    if (int.TryParse(parameters[parameters.Count - 1], out int start) && start > -1)
                    {
                        // The last number is taken off the list first. Then the entry before it is
                        // checked to see whether it is a number too.
                        parameters.RemoveAt(parameters.Count - 1);
                        int length;
                        if (parameters.Count > 1)
                        {
                            if (int.TryParse(parameters[parameters.Count - 1], out length))
                            {
                                parameters.RemoveAt(parameters.Count - 1);
                            }
                            else
                            {
                                length = start;
                                start = -1;
                            }
                        }
                        else
                        {
                            length = start;
                            start = -1;
                        }

                        //If the length isn't valid, exit
                        if (length > 0)
                        {
                            //Get the text the function is acting upon and store it
                            string text = string.Join(", ", parameters);

                            //If no valid size is given or it exceeds the string, return the rest of the string.
                            if (start <= -1)
                            {
                                result = text.Substring(length - 1);
                            }
                            else if (start > text.Length)
                            {
                                result = text.Substring(length - 1);
                            }
                            else if (start > text.Substring(length - 1).Length)
                            {
                                result = text.Substring(length - 1);
                            }
                            else
                            {
                                result = text.Substring(length - 1, start);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Change all text in a string to Uppercase.
        /// Syntax: #Upper("String to convert to upper case")#
        /// Parameters: "SourceString" => string
        /// </summary>
        private static string UpperParser(List<string> parameters)
        {
            // #Upper()# arrives with one empty parameter and returns an empty string.
            // Invariant-culture casing gives the same result on every machine, and comma-separated
            // pieces come back joined with ", ".
            string result = null;
            try
            {
                if (parameters.Count > 0)
                {
                    result = string.Join(", ", parameters).ToUpperInvariant();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Change all text in a string to Lowercase.
        /// Syntax: #Lower("String to convert to lower case")#
        /// Parameters: "SourceString" => string
        /// </summary>
        private static string LowerParser(List<string> parameters)
        {
            // Works like UpperParser, with invariant lowercase.
            string result = null;
            try
            {
                if (parameters.Count > 0)
                {
                    result = string.Join(", ", parameters).ToLowerInvariant();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Create a random number. 
        /// Syntax: #Random(MinimumValue,MaximumValue)#
        /// Syntax: #Random(MinimumValue,MaximumValue, RandomNumberStyle)#
        /// Parameters: (MinimumValue => int, MaximumValue => int, RandomNumberStyle => bool)
        /// </summary>
        private static string RandomParser(List<string> parameters)
        {
            // Exactly two or three parameters are required. The first two must be integers with
            // the maximum not below the minimum. Otherwise null is returned and the call is kept.
            int result = default(int);
            string returnValue = null;
            try
            {
                if (parameters.Count == 2 || parameters.Count == 3)
                {
                    if (int.TryParse(parameters[0], out int valueMin))
                    {
                        if (int.TryParse(parameters[1], out int valueMax) && valueMax >= valueMin)
                        {
                            // Both bounds are passed as given to ELROVANRandom.Instance.Next.
                            result = ELROVANRandom.Instance.Next(valueMin, valueMax);

                            if (parameters.Count == 3 && parameters[2].ToBool(false))
                            {
                                // When the third parameter is read as true, "N0" formats the
                                // number with current-culture group separators and no decimals.
                                // Otherwise the number is written with plain invariant digits.
                                returnValue = result.ToString("N0");
                            }
                            else
                            {
                                returnValue = result.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Get minimum value between two double.
        /// Syntax: #Min(FirstValue,SecondValue)#
        /// Return: Double value => string
        /// </summary>
        private static string MinParser(List<string> parameters)
        {
            // Only the first two parameters are compared, and any further ones are ignored. If
            // either value does not parse, null is returned.
            string result = null;
            try
            {
                if (parameters.Count >= 2)
                {
                    // The number styles allow only a leading sign and a decimal point, and the
                    // point is '.' because the invariant culture is used. Thousands separators and
                    // exponents fail to parse, and Trim removes the space left after a comma. For
                    // example, "-1.5" and " 2" give "-1.5".
                    if (double.TryParse(parameters[0].Trim(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                        CultureInfo.InvariantCulture, out double valueMin))
                    {
                        if (double.TryParse(parameters[1].Trim(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                            CultureInfo.InvariantCulture, out double valueMax))
                        {
                            result = Math.Min(valueMin, valueMax).ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }


        /// <summary>
        /// Get maximum value between two double.
        /// Syntax: #Max(FirstValue,SecondValue)#
        /// Return: Double value => string
        /// </summary>
        private static string MaxParser(List<string> parameters)
        {
            // Parses the same way as MinParser and returns the larger of the first two values.
            string result = null;
            try
            {
                if (parameters.Count >= 2)
                {
                    if (double.TryParse(parameters[0].Trim(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                        CultureInfo.InvariantCulture, out double value))
                    {
                        if (double.TryParse(parameters[1].Trim(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                            CultureInfo.InvariantCulture, out double valueMax))
                        {
                            result = Math.Max(value, valueMax).ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static string CalcParser(List<string> parameters)
        {
            // DataTable.Compute evaluates the joined text as an expression.
            string result = null;
            try
            {
                // At least three pieces are required, so the text needs at least two commas.
                if (parameters.Count >= 3)
                {
                    // Pieces are joined with no separator, so the commas only split the tokens.
                    // For example, #Calc(1,+,2)# becomes "1+2", which evaluates to "3".
                    result = new DataTable().Compute(string.Join("", parameters), null).ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Get the text of the specified file in specified area.
        /// Syntax: #FindInFile("C:/MyFile.txt", "FindText" , "SelectionStart", "SelectedTextLenht")#
        /// Syntax: #FindInFile("C:/Folder/MyFile.txt", "<match pattern="*.msi">(.*?)</match>" , "<match pattern="*.msi">".length, "</match>".length - 2)#
        /// Parameters: (FilePath => string, Text => string, Position => int, Length => int)
        /// Return: File text => string
        /// </summary>
        private static string FindInFileParser(List<string> parameters)
        {
            // The call needs a path to an existing file, the search text, an offset and a length.
            // The offset and length must both be integers, or null is returned.
            string result = null;
            try
            {
                if (parameters.Count >= 4)
                {
                    if (File.Exists(parameters[0]))
                    {
                        string findValue = parameters[1];
                        if (int.TryParse(parameters[2], out int position))
                        {
                            if (int.TryParse(parameters[3], out int length))
                            {
                                // The reader uses the encoding chosen by GetFileEncoding from the
                                // file's leading bytes.
                                using (StreamReader sr = new StreamReader(parameters[0], GetFileEncoding(parameters[0])))
                                {
                                    int readBytes;
                                    // Reads the file in blocks of 16384 characters instead of
                                    // loading it whole.
                                    char[] buffer = new char[2 << 13];
                                    char[] tape = null;
                                    StringBuilder sb;
                                    int index;
                                    // Each pass searches the carried-over tape followed by the new
                                    // block, ignoring case. The tape comes from the end of the
                                    // previous block, so text that spans two blocks is included.
                                    while ((readBytes = sr.ReadBlock(buffer, 0, buffer.Length)) > 0)
                                    {
                                        sb = new StringBuilder(readBytes + ((tape != null) ? tape.Length : 0));

                                        if (tape != null)
                                        {
                                            sb.Append(tape, 0, tape.Length);
                                        }

                                        sb.Append(buffer, 0, readBytes);
                                        // The offset counts from the start of the match, not from
                                        // its end. For example, with the match at index 10, offset
                                        // 3 and length 4, characters 13 to 16 are returned.
                                        if ((index = sb.ToString().IndexOf(findValue, StringComparison.InvariantCultureIgnoreCase)) != -1)
                                        {
                                            // If the requested range runs past the characters held
                                            // in memory, one more read is appended. If it is still
                                            // too short, Substring throws, the exception is
                                            // handled and null is returned.
                                            if (index + position + length > (sb.ToString().Length - 1))
                                            {
                                                readBytes = sr.ReadBlock(buffer, 0, Math.Min(buffer.Length, index + position + length - sb.Length));
                                                sb.Append(buffer, 0, readBytes);
                                            }
                                            result = sb.ToString().Substring(index + position, length);
                                            break;
                                        }
                                        // The tape holds as many characters as the search text and
                                        // is filled from the end of the buffer before the next
                                        // read.
                                        if (tape == null)
                                            tape = new char[findValue.Length];
                                        Array.Copy(buffer, buffer.Length - tape.Length, tape, 0, tape.Length);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }



        /// <summary>
        /// Get the file version of the specified file.
        /// Syntax: #FileVersion("C:/MyFile.txt")#
        /// Parameters: (FilePath => string)
        /// Return: File version => string
        /// </summary>
        private static string FileVersionParser(List<string> parameters)
        {
            // A missing parameter or a missing file gives an empty string, so the call is removed
            // from the text. Null is returned only after an exception.
            string result = null;
            try
            {
                if (parameters != null && parameters.Count > 0 && parameters[0] != null)
                {
                    if (File.Exists(parameters[0]))
                    {
                        // Returns the version-resource file version string of the file.
                        result = System.Diagnostics.FileVersionInfo.GetVersionInfo(parameters[0]).FileVersion;
                        return result;
                    }
                }

                result = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }



        /// <summary>
        /// Get the the value of the specified registry string.
        /// Syntax: #Registry("C:/Folder/RegistryString")#
        /// Syntax: #Registry("HKEY_LOCAL_MACHINE/SOFTWARE/TestCompany/TestSoftware/Version")#
        /// Parameters: (Path => string)
        /// Return: Registry value => string
        /// </summary>
        private static string RegistryParser(List<string> parameters)
        {
            // Like FileVersionParser, this gives an empty string when there is no path, and null
            // only after an exception.
            string result = null;
            try
            {
                if (parameters != null && parameters.Count > 0 && parameters[0] != null)
                {
                    // The last path segment is the value name and the rest is the key path. For
                    // example, "HKEY_LOCAL_MACHINE/SOFTWARE/App/Version" reads the value "Version"
                    // under the App key.
                    string pathOnly = Path.GetDirectoryName(parameters[0]);
                    string registryKey = Path.GetFileName(parameters[0]);

                    object versionOnly = RegistryOperations.GetObject(new RegistryLocation(pathOnly), registryKey, null);

                    // Binary values are turned into text by DataFunctions.ByteArrayToString with
                    // ", " between entries.
                    if (versionOnly is byte[])
                    {
                        versionOnly = DataFunctions.ByteArrayToString(versionOnly as byte[], ", ");
                    }

                    // Multi-string values are joined with a bare comma.
                    if (versionOnly is string[])
                    {
                        versionOnly = string.Join(",", versionOnly as string[]);
                    }

                    // A value that does not exist gives an empty string. Null characters in the
                    // value are turned into spaces.
                    result = versionOnly != null ? versionOnly.ToString() : string.Empty;
                    result = result.Replace('\0', ' ');
                    return result;
                }

                result = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the suite of the Windows OS.
        /// Syntax: #GetOsSuites()#
        /// </summary>
        private static string GetOsSuitesParser(List<string> parameters)
        {
            string os = null;
            if (parameters.Count > 0)
            {
                return os;
            }

            try
            {
                // The suite number is shown by its OSSuite name, with underscores turned into
                // spaces.
                int osSuite = OperatingSystem.OSManager.GetOSSuite();
                os = ((OSSuite)osSuite).ToString().Replace("_", " ");
                // When the number has no matching OSSuite name, ToString gives only digits.
                // Parsing those digits succeeds, and an empty string is returned in place of the
                // bare number.
                if (int.TryParse(os, out int nameInt))
                {
                    os = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return os;
        }

        /// <summary>
        /// Returns the value of the Major and Minor properties of OS version.
        /// Syntax: #GetOsVersion()#
        /// </summary>
        private static string GetOsVersionParser(List<string> parameters)
        {
            // As with the other machine-information calls, any text inside the parentheses returns
            // null and keeps the call.
            if (parameters.Count > 0)
            {
                return null;
            }

            try
            {
                return OperatingSystem.OSManager.GetOSVersion().ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the 'Bit' type.
        /// Syntax: #GetOsBit()#
        /// </summary>
        private static string GetOsBitParser(List<string> parameters)
        {
            if (parameters.Count > 0)
            {
                return null;
            }

            try
            {
                var bitType = OperatingSystem.OSManager.GetOSBitVersion();
                return bitType.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }


        /// <summary>
        /// Returns OS Type
        /// Syntax: #GetOsType()#
        /// </summary>
        private static string GetOsTypeParser(List<string> parameters)
        {
            if (parameters.Count > 0)
            {
                return null;
            }

            try
            {
                return OperatingSystem.OSManager.GetOsType();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns Computer Name
        /// Syntax: #GetComputerName()#
        /// </summary>
        private static string GetComputerNameParser(List<string> parameters)
        {
            if (parameters.Count > 0)
            {
                return null;
            }

            try
            {
                return OperatingSystem.OSManager.GetComputerName();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns Details for FQDN
        /// Syntax: #GetFQDN()#
        /// </summary>
        private static string GetFQDNParser(List<string> parameters)
        {
            if (parameters.Count > 0)
            {
                return null;
            }

            try
            {
                return OperatingSystem.OSManager.GetFullQualifiedDomainName();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns Computer Type.
        /// Syntax: #GetComputerFunction()#
        /// </summary>
        private static string GetComputerFunctionParser(List<string> parameters)
        {
            if (parameters.Count > 0)
            {
                return null;
            }

            try
            {
                // The machine value is cast to SVType and shown by its name, with underscores
                // turned into spaces.
                var machineType = (SVType)OperatingSystem.OSManager.GetMachineInfo();
                return machineType.ToString().Replace("_", " ");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }



        /// <summary>
        /// Chooses a reader encoding from the file's byte-order mark. Files without a recognised
        /// mark fall back to UTF-8. The file must exist, because FileMode.Open throws otherwise.
        /// </summary>
        public static Encoding GetFileEncoding(string filename)
        {
            // A file shorter than four bytes leaves the remaining buffer bytes at zero.
            byte[] buffer = new byte[4];
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                fileStream.Read(buffer, 0, 4);
            }
            // Analyze the BOM
            if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76) return Encoding.UTF7;
            // The checks run in order and the first match wins.
            if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf) return Encoding.UTF8;
            if (buffer[0] == 0xff && buffer[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (buffer[0] == 0xfe && buffer[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            // This test runs after the two-byte UTF-16 tests and needs both leading bytes to be
            // zero.
            if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff) return new UTF32Encoding(true, true);
            return Encoding.UTF8;
        }
    }
}
