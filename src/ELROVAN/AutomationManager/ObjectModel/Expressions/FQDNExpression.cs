/*
 * Decides whether a machine's fully qualified domain name satisfies the configured operator and
 * value. The name comes from the FullAgent passed as the subject, or from the local machine when
 * the subject is anything else. Both the name and Value are trimmed and upper-cased, so every
 * comparison ignores case and surrounding spaces.
 */
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Manager;
using ELROVAN.AutomationManager.Common.OperatingSystem;
using GalvoMex;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// Fully qualified domain name check
    /// </summary>
    public class FDQNExpression : Expression
    {
        public FDQNExpression(object owner, XmlNode expressionNode)
            : base(owner, expressionNode)
        {
        }

        /// <summary>
        /// Returns false when the machine name or Value is null, and also when Operator matches
        /// none of the cases below.
        /// </summary>
        public override bool IsValid(object subject)
        {
            bool result = false;

            // The loop body runs once; the trailing break only gives a single exit point after the
            // switch.
            while (true)
            {
                FullAgent _FullAgent = subject as FullAgent;
                string agentFQDN;
                if (_FullAgent != null)
                {
                    // For an agent subject, the name is read from its extended info rather than
                    // from the local operating system.
                    agentFQDN = _FullAgent.FullEntity.ExtendedInfo.FullyQualifiedDomainName;

                    if (agentFQDN == null)
                        return false;

                    // Upper-casing both sides keeps ordering and equality case-insensitive, e.g.
                    // "host.corp" equals "HOST.CORP ".
                    agentFQDN = agentFQDN.Trim().ToUpper();
                }
                else
                {
                    // fallback to the local, in the agent we don't need to use the AuditManager
                    agentFQDN = OSManager.GetFullQualifiedDomainName();

                    if (agentFQDN == null)
                        return false;

                    agentFQDN = agentFQDN.Trim().ToUpper();
                }

                if (Value == null)
                    return false;

                string expectedName = Value.Trim().ToUpper();

                // Ordering operators use string.CompareTo on the normalized names, so "ALPHA.X"
                // counts as smaller than "BETA.X".
                switch (Operator)
                {
                    case compareexactmatchstring:
                        result = agentFQDN.Equals(expectedName);
                        break;

                    case smallerthanstring:
                        result = agentFQDN.CompareTo(expectedName) < 0;
                        break;

                    case biggerthanstring:
                        result = agentFQDN.CompareTo(expectedName) > 0;
                        break;

                    case smallereqstring:
                        result = agentFQDN.CompareTo(expectedName) <= 0;
                        break;

                    case biggereqstring:
                        result = agentFQDN.CompareTo(expectedName) >= 0;
                        break;

                    case notequalstring:
                        result = !agentFQDN.Equals(expectedName);
                        break;

                    case likestring:
                        // The like operators hand the normalized name and pattern to
                        // StringLike.Like with text comparison.
                        result = StringLike.Like(agentFQDN, expectedName, StringLike.CompareMethod.Text);
                        break;

                    case notlikestring:
                        result = !StringLike.Like(agentFQDN, expectedName, StringLike.CompareMethod.Text);
                        break;
                }
                break;
            }

            return result;
        }
    }
}
