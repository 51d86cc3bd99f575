/*
 * Decides whether a registry value meets a condition read from XML. The constructor reads an
 * optional value name, and IsValid has GetAgentValue split Operand into a key and a value name and
 * read the value as text along with its registry kind. IsValid then compares that text with Value
 * using Operator. Ordering operators go through MakeComparable so that numeric kinds compare as
 * numbers, while IN asks KeyOrValueExists about presence and compares "True" or "False" with
 * Value.
 */
#region

using System;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    ///     A RegistryExpression is an <see cref="Expression" /> that performs a check against a value in the location specified
    /// </summary>
    public class RegistryExpression : Expression
    {
        #region  Fields 

        /// <summary>
        ///     The registry value
        /// </summary>
        private string _registervalue;

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="expressionNode"></param>
        public RegistryExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode)
        {
            var node = expressionNode.SelectSingleNode("RegistryLocation");
            // A set name is found by its last occurrence in Operand, so it may itself contain
            // backslashes; an empty name makes lookups split Operand at its last path separator
            // instead.
            _registervalue = XmlOperations.GetAttributeValue(node, "valueName", string.Empty);
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Checks the operand against the run-time value
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public override bool IsValid(object subject)
        {
            /*
             * A Registry Expression compares the Value gathered from a preset Operand location
             * to the Value of the expression.
             */

            GetAgentValue(out var currentValue, out var registryValueKind);
            // Outside IN, a missing key or value arrives as empty text, so it is compared as ""
            // and NEQ against a non-empty Value succeeds.
            if (currentValue == null) return false;
            if (Value == null) return false;
            // Both sides are trimmed and upper-cased so string operators ignore case and
            // surrounding spaces, e.g. " abc" equals "ABC".
            var stringValue = Value.Trim().ToUpper();
            var current = currentValue.Trim().ToUpper();

            switch (Operator)
            {
                case "EQ":
                    return current.Equals(stringValue);
                case "LT":
                    // Both sides convert with the same kind so CompareTo sees matching types; for
                    // a DWord "9" LT "10" is 9 < 10, true, while as strings "9" sorts after "10".
                    return MakeComparable(current, registryValueKind)
                        .CompareTo(MakeComparable(stringValue, registryValueKind)) < 0;
                case "GT":
                    return MakeComparable(current, registryValueKind)
                        .CompareTo(MakeComparable(stringValue, registryValueKind)) > 0;
                case "LE":
                    return MakeComparable(current, registryValueKind)
                        .CompareTo(MakeComparable(stringValue, registryValueKind)) <= 0;
                case "GE":
                    return MakeComparable(current, registryValueKind)
                        .CompareTo(MakeComparable(stringValue, registryValueKind)) >= 0;
                case "NEQ":
                    return !current.Equals(stringValue);
                case "LIKE":
                    return StringLike.Like(current, stringValue, StringLike.CompareMethod.Text);
                case "NOTLIKE":
                    return !StringLike.Like(current, stringValue, StringLike.CompareMethod.Text);
                case "IN":
                    // Presence is recomputed here and its "True" or "False" compared, ignoring
                    // case, with Value, so a Value of TRUE matches when the key or value exists.
                    var stringVal = KeyOrValueExists();
                    return stringVal.ToString().Equals(stringValue, StringComparison.OrdinalIgnoreCase);
            }

            // Operator is matched case-sensitively, so any other spelling yields false.
            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Converts the value to either an int, a long or itself for eventual comparison
        /// </summary>
        /// <param name="value"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        private IComparable MakeComparable(string value, RegistryValueKind kind)
        {
            if (kind == RegistryValueKind.DWord) return value.ToInt(0);
            // QWord text that fails to parse becomes 0; other kinds, including Unknown for a
            // missing value, fall back to culture-sensitive string comparison.
            if (kind == RegistryValueKind.QWord) return long.TryParse(value, out var number) ? number : 0L;
            return value;
        }

        /// <summary>
        ///     Checks whether the key or the value named by the operand exists.
        /// </summary>
        /// <returns></returns>
        private bool KeyOrValueExists()
        {
            bool value;
            string valueName;
            RegistryLocation registrylocation;

            // Without a configured name Operand is split like a path, e.g.
            // HKLM\Software\App\Version gives key HKLM\Software\App and value Version.
            if (!_registervalue.Equals(string.Empty))
            {
                var nResults = Operand.LastIndexOf(_registervalue);
                registrylocation = new RegistryLocation(Operand.Left(nResults));
                valueName = _registervalue;
            }
            else
            {
                registrylocation = new RegistryLocation(System.IO.Path.GetDirectoryName(Operand));
                valueName = System.IO.Path.GetFileName(Operand);
            }

            // Succeeds when the whole Operand names an existing key, so IN also holds for a key
            // path with no value part.
            if (RegistryOperations.KeyExists(new RegistryLocation(Operand)) ||
                RegistryOperations.ValueExists(registrylocation, valueName))
                return true;

            if (RegistryOperations.ValueExists(registrylocation, valueName))
                value = true;
            else
                value = false;
            return value;
        }

        /// <summary>
        ///     Gets the value of the registry
        /// </summary>
        /// <returns></returns>
        private void GetAgentValue(out string value, out RegistryValueKind kind)
        {
            string keyName;
            RegistryLocation key;

            if (!_registervalue.Equals(string.Empty))
            {
                var nResults = Operand.LastIndexOf(_registervalue);
                key = new RegistryLocation(Operand.Left(nResults));
                keyName = _registervalue;
            }
            else
            {
                key = new RegistryLocation(System.IO.Path.GetDirectoryName(Operand));
                keyName = System.IO.Path.GetFileName(Operand);
            }

            // Missing key or value gives kind Unknown and empty text.
            if (!RegistryOperations.KeyExists(key) || !RegistryOperations.ValueExists(key, keyName))
            {
                kind = RegistryValueKind.Unknown;
                value = string.Empty;
            }
            else
            {
                kind = RegistryOperations.GetValueKind(key, keyName);
                var options = RegistryValueOptions.None;
                // Expandable strings are requested with DoNotExpandEnvironmentNames so the stored
                // %NAME% text is compared, not the current environment's value.
                if (kind == RegistryValueKind.ExpandString)
                    options = RegistryValueOptions.DoNotExpandEnvironmentNames;

                switch (kind)
                {
                    case RegistryValueKind.Binary:
                        // Bytes 01 AB give "0x01, 0xab", which IsValid upper-cases to "0X01, 0XAB"
                        // before comparing.
                        value = BytesToCommaSeparatedList(RegistryOperations.GetBinary(key, keyName, new byte[0]));
                        break;
                    case RegistryValueKind.MultiString:
                        // Joined with line breaks, so EQ needs Value to contain the same breaks;
                        // Trim in IsValid only removes those at the ends.
                        value = string.Join(Environment.NewLine,
                            RegistryOperations.GetMultiString(key, keyName, new string[0]));
                        break;
                    default:
                        value = RegistryOperations.GetObject(key.Hive, key.View, key.Key, keyName, string.Empty,
                                options)
                            .ToString();
                        break;
                }
            }

            // For IN the text becomes "True" when the key exists and either the value exists or no
            // value name was split off, else "False".
            if (Operator.Equals("IN", StringComparison.InvariantCultureIgnoreCase))
                if (RegistryOperations.KeyExists(key) &&
                    (RegistryOperations.ValueExists(key, keyName) || string.IsNullOrEmpty(keyName)))
                    value = true.ToString();
                else
                    value = false.ToString();
        }

        /// <summary>
        ///     Convert bytes into a string of comma separated hex bytes
        /// </summary>
        private static string BytesToCommaSeparatedList(byte[] source)
        {
            var builder = new StringBuilder();
            // The first byte gets no separator; an empty array gives an empty string.
            for (var i = 0; i < source.Length; i++)
                builder.AppendFormat("{0}0x{1:x2}", i == 0 ? "" : ", ", source[i]);

            return builder.ToString();
        }

        #endregion
    }
}
