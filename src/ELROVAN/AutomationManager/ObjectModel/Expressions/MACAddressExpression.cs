/*
 * Tests a MAC address string against a semicolon-separated list of addresses held in Value, using
 * the operator read by the base class. Both sides are upper-cased, so letter case is ignored; the
 * ordering operators use string CompareTo, not numeric address order. The first list entry that
 * passes the test ends the loop. The negated operators run their positive test inside the loop and
 * flip the outcome at the end, so they hold only when no entry matches.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// MACAddressExpression class.
    /// </summary>
    public class MACAddressExpression: Expression
    {
        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="expressionNode">Xml node representing this condition.</param>
        public MACAddressExpression(object owner, XmlNode expressionNode) : 
            base(owner, expressionNode)
        {
        }

        /// <summary>
        /// Validate this condition.
        /// </summary>
        /// <param name="subject">Subject under test (MAC address string)</param>
        /// <returns>True if condition validated</returns>
        public override bool IsValid(object subject)
        {
            // Counts the list entries actually compared under a recognised operator; zero means
            // nothing was tested and blocks the final negation.
            int matchedValue = 0;
            string searchValue = null;

            bool result = false;

            // A null or non-string subject fails the condition outright.
            string actualValue = subject as string;
            if (actualValue == null)
            {
                return result;
            }

            // Make sure the values are compared as upper case...
            actualValue = actualValue.ToUpper();

            // An empty address matches nothing, so it also returns false.
            if (string.IsNullOrEmpty(actualValue))
            {
                return result;
            }

            // Look up all the specific Mac Addresses
            string[] searchValues = Value.Split(new char[] { ';' });

            // Empty entries, such as those left by a trailing or doubled ';', are skipped and not
            // counted.
            foreach (string macAddressInList in searchValues)
            {
                if (!string.IsNullOrEmpty(macAddressInList))
                {
                    searchValue = macAddressInList.ToUpper();

                    // An unrecognised operator leaves result false and matchedValue unchanged for
                    // this entry.
                    switch (Operator)
                    {
                        case "<":
                            result = (actualValue.CompareTo(searchValue) < 0);
                            matchedValue++;
                            break;

                        case ">":
                            result = (actualValue.CompareTo(searchValue) > 0);
                            matchedValue++;
                            break;

                        case "<=":
                            result = (actualValue.CompareTo(searchValue) <= 0);
                            matchedValue++;
                            break;

                        case ">=":
                            result = (actualValue.CompareTo(searchValue) >= 0);
                            matchedValue++;
                            break;

                        case "==":
                            result = (actualValue.Equals(searchValue));
                            matchedValue++;
                            break;

                        // Tests equality here; the result is inverted after the loop, so != holds
                        // only when no entry equals the subject.
                        case "!=":
                            result = (actualValue.Equals(searchValue));
                            matchedValue++;
                            break;

                        case "LIKE":
                            result = (actualValue.Like(searchValue));
                            matchedValue++;
                            break;

                        // Runs the positive LIKE test; inversion after the loop makes NOTLIKE true
                        // only when no entry is like the subject.
                        case "NOTLIKE":
                            result = (actualValue.Like(searchValue));
                            matchedValue++;
                            break;
                    }

                    // Breaking on the first match keeps a true result, which a later entry could
                    // otherwise overwrite. For ordering operators with no match, result reflects
                    // the last entry compared.
                    if (result)
                    {
                        break;
                    }
                }
            }

            // With no entry compared, false is returned as is, so a negated operator over an empty
            // list or an unknown operator never becomes true.
            if (matchedValue == 0)
            {
                return result;
            }

            // Example: Value "00-1A;00-1B", operator "!=", subject "00-1b". The second entry
            // equals "00-1B", so the loop breaks with true and matchedValue is 2. Inversion then
            // gives false.
            if ((this.Operator == "NOTLIKE") || (this.Operator == "!="))
            {
                result = !result;
            }

            return result;
        }
    }
}
