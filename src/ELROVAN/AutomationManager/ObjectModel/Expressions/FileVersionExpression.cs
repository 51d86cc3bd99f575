/*
 * Evaluates a condition on the file version of the file named in the operand, compared against the
 * expression's value with the configured operator. IsValid expands environment variables in the
 * operand, reads the version through GetAgentValue, then trims and upper-cases both sides. If
 * VersionParsingSucceded accepts both strings, the relational operators compare System.Version
 * objects; otherwise they compare the strings. LIKE and NOTLIKE always match the normalized
 * strings, and an unlisted operator yields false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    public class FileVersionExpression : Expression
    {
        public FileVersionExpression(object owner, XmlNode expressionNode)
            : base(owner, expressionNode)
        {
        }
        
        public override bool IsValid(object subject)
        {
            bool isTrue = false;

            // The expanded path is written back into Operand, so the property holds the expanded
            // form after this call.
            Operand = Environment.ExpandEnvironmentVariables(Operand);

            string agentValue = GetAgentValue();

            // A missing file, or a file with no version resource, makes the expression false for
            // every operator, including "<>" and NOTLIKE.
            if (string.IsNullOrEmpty(agentValue))
            {
                return false;
            }

            agentValue = agentValue.Trim().ToUpper();

            string evalValue = Value;

            if (evalValue == null)
            {
                return false;
            }

            evalValue = evalValue.Trim().ToUpper();
            
            IComparable host;
            IComparable check;
            
            Version agentVersion;
            Version checkVersion;

            // TryParse leaves null on failure; both results are checked together in
            // VersionParsingSucceded.
            Version.TryParse(evalValue, out checkVersion);
            Version.TryParse(agentValue, out agentVersion);

            // Example: agent "10.0.19041.1" against value "9.5" compares as versions, so 10.0 >
            // 9.5; compared as strings, "10..." would sort before "9...".
            if (VersionParsingSucceded(agentVersion, checkVersion))
            {
                host = agentVersion;
                check = checkVersion;
            }
            else
            {
                host = agentValue;
                check = evalValue;
            }
            
            // An operator not listed here leaves isTrue false.
            switch (Operator)
            {
                case "<":
                    isTrue = host.CompareTo(check) < 0;
                    break;
                case ">":
                    isTrue = host.CompareTo(check) > 0;
                    break;
                case "<=":
                    isTrue = host.CompareTo(check) <= 0;
                    break;
                case ">=":
                    isTrue = host.CompareTo(check) >= 0;
                    break;
                case "<>":
                    isTrue = !host.Equals(check);
                    break;
                case "=":
                    isTrue = host.Equals(check);
                    break;
                // Wildcard matching always uses the normalized strings, even when both values
                // parsed as versions.
                case "LIKE":
                    isTrue = StringLike.Like(agentValue, evalValue, StringLike.CompareMethod.Text);
                    break;
                case "NOTLIKE":
                    isTrue = !StringLike.Like(agentValue, evalValue, StringLike.CompareMethod.Text);
                    break;
            }
            
            return isTrue;
        }

        private bool VersionParsingSucceded(Version agentVersion, Version compareVersion)
        {
            if (agentVersion == null || compareVersion == null)
            {
                return false;
            }
            
            // A version whose major and minor parts are both zero is not treated as a usable
            // version, which forces string comparison.
            if (agentVersion.Major == 0 &&
                agentVersion.Minor == 0)
            {
                return false;
            }

            if (compareVersion.Major == 0 &&
                compareVersion.Minor == 0)
            {
                return false;
            }

            return true;
        }

        private string GetAgentValue()
        {
            if (File.Exists(Operand))
            {
                return FileVersionInfo.GetVersionInfo(Operand).FileVersion;
            }

            return string.Empty;
        }
    }
}
