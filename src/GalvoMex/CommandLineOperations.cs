/*
 * Reads options from a list of command-line arguments, by default the process's own, in two
 * styles. The lookup helpers match arguments written as "--name" and return a bool or the text
 * after that prefix; they catch any exception, hand it to ExceptionHandler and return the default.
 * FillFromCmdLine instead uses reflection to find properties marked with CmdLineArgAttribute and
 * sets each from a plain "key" or "key=value" argument. The separators used to split key from
 * value are shared static state, so changing SeparatorChars affects every later key-value read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalvoMex.CommandLine;

namespace GalvoMex
{
    public static partial class CommandLineOperations
    {
        #region Data members, constants

        /// <summary>
        /// Set only by the SeparatorChars setter; true when a space is among the separators, which
        /// lets ReadKeyValueArg try the space-delimited reader first.
        /// </summary>
        private static bool _ConsiderSpaceSeparator;

        private static char[] _SeparatorChars = new[] { ':', '=' };

        #endregion

        #region Properties

        public static char[] SeparatorChars
        {
            get
            {
                return _SeparatorChars;
            }

            set
            {
                // A null or empty array is rejected, so the regular reader always has at least one
                // character to split on.
                if (value != null && value.Length != 0)
                {
                    _SeparatorChars = value;

                    _ConsiderSpaceSeparator = _SeparatorChars.Any(c => c == ' ');
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "SeparatorChars won't be empty");
                }
            }
        }

        #endregion

        #region Public methods

        public static bool ArgumentSwitchAvailable(string argumentName, IEnumerable<string> args)
        {
            bool retVal = false;

            try
            {
                // Both sides are lowercased, so the match is exact apart from case: "--Verbose"
                // matches "--verbose" but not "--verbose=1". A null name or args throws here and
                // ends in the catch, which returns false.
                argumentName = string.Format(@"--{0}", argumentName.ToLowerInvariant());

                retVal = args.Any(argument => argument.ToLowerInvariant() == argumentName);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return retVal;
        }

        public static bool ArgumentSwitchAvailable(string argumentName)
        {
            return ArgumentSwitchAvailable(argumentName, Environment.GetCommandLineArgs());
        }

        public static bool ArgumentAvailable(string argumentName, IEnumerable<string> args)
        {
            bool retVal = false;

            if (args != null)
            {
                try
                {
                    argumentName = string.Format(@"--{0}", argumentName.ToLowerInvariant());

                    // This is a prefix test, so for name "log", "--log", "--log=x" and "--logfile"
                    // all count as present.
                    retVal = args.Any(argument => argument.StartsWith(argumentName, StringComparison.OrdinalIgnoreCase));
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            }

            return retVal;
        }

        public static bool ArgumentAvailable(string argumentName)
        {
            return ArgumentAvailable(argumentName, Environment.GetCommandLineArgs());
        }

        public static string GetArgumentValue(string argumentName)
        {
            return GetArgumentValue(argumentName, string.Empty, Environment.GetCommandLineArgs());
        }

        public static string GetArgumentValue(string argumentName, IEnumerable<string> args)
        {
            return GetArgumentValue(argumentName, string.Empty, args);
        }

        public static string GetArgumentValue(string argumentName, string defaultValue)
        {
            return GetArgumentValue(argumentName, defaultValue, Environment.GetCommandLineArgs());
        }

        public static string GetArgumentValue(string argumentName, string defaultValue, IEnumerable<string> args)
        {
            string retVal = defaultValue;

            if (args != null)
            {
                try
                {
                    // The first argument starting with "--name" wins, and the result keeps
                    // everything after that prefix, including any separator: for name "port",
                    // "--port=80" yields "=80".
                    argumentName = string.Format(@"--{0}", argumentName.ToLower());

                    foreach (string argument in args)
                    {
                        if (argument.StartsWith(argumentName, StringComparison.OrdinalIgnoreCase))
                        {
                            retVal = argument.Substring(argumentName.Length);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            }

            return retVal;
        }

        public static void FillFromCmdLine(object objectToFill)
        {
            FillFromCmdLine(objectToFill, Environment.GetCommandLineArgs());
        }

        public static void FillFromCmdLine(object objectToFill, IEnumerable<string> args)
        {
            if (objectToFill == null)
                throw new ArgumentNullException("objectToFill");

            if (args == null)
                throw new ArgumentNullException("args");

            // Copied once so every property reads the same list, without enumerating args again.
            IList<string> argsList = args.ToList();

            // The query is lazy and runs in the loop below. It keeps only writable properties
            // carrying the attribute whose type suits the kind: bool for Flag, string for
            // KeyValue. Anything else is skipped silently.
            var propertiesWithTheirAttribs = objectToFill.GetType()
                .GetProperties(BindingFlags.Public
                    | BindingFlags.NonPublic
                    | BindingFlags.Instance
                    | BindingFlags.FlattenHierarchy)
                .Select(p => new
                {
                    p,
                    attrib = p.GetFirstCustomAttribute<CmdLineArgAttribute>()
                })
                .Where(a =>
                {
                    if (a.attrib == null)
                        return false;

                    if (!a.p.CanWrite)
                        return false;

                    switch (a.attrib.ArgumentType)
                    {
                        case ArgType.Flag:
                            if (a.p.PropertyType != typeof(bool))
                                return false;
                            break;
                        case ArgType.KeyValue:
                            if (a.p.PropertyType != typeof(string))
                                return false;
                            break;
                        default:
                            return false;
                    }

                    return true;
                })
                .Select(a => new
                {
                    attrib = a.attrib,
                    prop = a.p
                });

            foreach (var propInfo in propertiesWithTheirAttribs)
            {
                ArgType argType = propInfo.attrib.ArgumentType;

                switch (argType)
                {
                    case ArgType.Flag:
                        // A flag is always written, so a bool property becomes false when its key
                        // is absent, even if it held true before.
                        propInfo.prop.SetValue(objectToFill, ReadArgExists(argsList, propInfo.attrib.KeyName), null);
                        break;
                    case ArgType.KeyValue:
                        {
                            string propValue = ReadKeyValueArg(argsList, propInfo.attrib.KeyName);

                            // A missing or empty value leaves the property as it was, so values
                            // set before this call act as defaults.
                            if (string.IsNullOrEmpty(propValue))
                                continue;

                            propInfo.prop.SetValue(objectToFill, propValue, null);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns null or empty when the key is not found, and FillFromCmdLine treats both as
        /// absent.
        /// </summary>
        private static string ReadKeyValueArg(IList<string> args, string keyName)
        {
            string elrovan = null;

            if (_ConsiderSpaceSeparator)
            {
                // The space-delimited reader is tried only when space is a separator and there are
                // at least two arguments. The regular reader is the fallback whenever it finds
                // nothing.
                if (args.Count >= 2)
                    elrovan = ReadKeyValueArgSpaceDelimited(args, keyName);
            }

            if (string.IsNullOrEmpty(elrovan))
                elrovan = ReadKeyValueArgRegular(args, keyName);

            return elrovan;
        }

        private static string ReadKeyValueArgRegular(IEnumerable<string> args, string keyName)
        {
            // Splitting only identifies the key; the value is cut from the original argument after
            // the key and one separator, so later separators stay in it. With key "name", arg
            // name="a:b" gives "a:b" once the quotes are trimmed.
            var result = args.Select(arg => new
            {
                arg = arg,
                parts = arg.Split(_SeparatorChars),
            })
                .Where(a => (a.parts.Length) > 1 && string.Equals(a.parts[0], keyName, StringComparison.InvariantCultureIgnoreCase))
                .Select(a => new
                {
                    Result = a.arg.Substring(keyName.Length + 1).Trim('\"'),
                }).FirstOrDefault();

            // No matching argument gives an empty string; "name=" also yields empty, because its
            // split still has two parts.
            if (result == null)
                return string.Empty;

            return result.Result;
        }

        private static bool ReadArgExists(IEnumerable<string> args, string keyName)
        {
            // Keys match the whole argument ignoring case, with no "--" prefix added, unlike
            // ArgumentSwitchAvailable.
            return args
                .Where(arg => string.Equals(arg, keyName, StringComparison.InvariantCultureIgnoreCase))
                .Any();
        }

        #endregion
    }
}
