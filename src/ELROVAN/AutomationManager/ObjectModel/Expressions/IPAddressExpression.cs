/*
 * Decides whether an IP address string satisfies the configured operator and a Value holding
 * addresses, an IP version and an optional subnet mask. IsValid splits Value into an IPValue, then
 * skips the check unless the subject's IP version matches. Equality and ordering go through
 * GetComparableIpStr, which zero-pads each part of the address. The like operators build an
 * anchored regex per semicolon-separated entry in GetRegexp. The subnet operator compares network
 * addresses through IsInSameSubnet. Each comparison is written to the diagnostics trace.
 */
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Manager;
using GalvoMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using WCFEntity = ELROVAN.AutomationManager.Communication.WCF.Entity;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// One parsed setting from Value: IPAddress may hold several semicolon-separated entries,
    /// Version defaults to IPv4, and Subnet stays null unless a third field is present.
    /// </summary>
    class IPValue
    {
        public string IPAddress { get; set; }
        public ELROVAN.AutomationManager.Enums.IPVersionType Version { get; set; }
        public string Subnet { get; set; }
    }

    /// <summary>
    /// IP address related checks
    /// </summary>
    public partial class IPAddressExpression : Expression
    {
        public IPAddressExpression(object owner, XmlNode expressionNode)
            : base(owner, expressionNode)
        { }

        /// <summary>
        /// The subject must be a non-blank string address; any other subject, including null,
        /// yields false. The loop runs once and exists so that break can leave early with result
        /// still false.
        /// </summary>
        public override bool IsValid(object subject)
        {
            bool result = false;

            while (true)
            {
                string ipFQDN;

                string _FullAgent = subject as string;
                if (_FullAgent == null)
                    break;

                ipFQDN = _FullAgent;

                #region assinged variables
                if (string.IsNullOrEmpty(ipFQDN.Trim()))
                    break;

                List<IPValue> valueCollection = new List<IPValue>();
                if (Value.Contains("\t"))
                {
                    string[] rootValues = Value.Split('\t');
                    IPValue setValue = new IPValue { IPAddress = rootValues[0], Version = ELROVAN.AutomationManager.Enums.IPVersionType.IPv4 };

                    if (rootValues.Length >= 2)
                    {
                        // An empty version field falls back to IPv4, and ToEnum is given IPv4 as
                        // its default as well.
                        setValue.Version = string.IsNullOrEmpty(rootValues[1]) ? ELROVAN.AutomationManager.Enums.IPVersionType.IPv4 : rootValues[1].ToEnum<ELROVAN.AutomationManager.Enums.IPVersionType>(true, ELROVAN.AutomationManager.Enums.IPVersionType.IPv4, false);
                        
                        if (rootValues.Length > 2)
                            setValue.Subnet = rootValues[2];
                    }

                    valueCollection.Add(setValue);
                }
                else
                {
                    string[] rootValue = Value.Split('#');
                    IPValue setValue = new IPValue { IPAddress = rootValue[0], Version = ELROVAN.AutomationManager.Enums.IPVersionType.IPv4 };

                    if (rootValue.Length >= 2)
                    {
                        setValue.Version = string.IsNullOrEmpty(rootValue[1]) ? ELROVAN.AutomationManager.Enums.IPVersionType.IPv4 : rootValue[1].ToEnum<ELROVAN.AutomationManager.Enums.IPVersionType>(true, ELROVAN.AutomationManager.Enums.IPVersionType.IPv4, false);

                        if (rootValue.Length > 2)
                            setValue.Subnet = rootValue[2];
                    }

                    valueCollection.Add(setValue);
                }
                #endregion

                // The loop stops at the first setting that yields true; with one setting it just
                // evaluates that setting.
                foreach (IPValue setValue in valueCollection)
                {
                    // ignore empty values
                    if (string.IsNullOrEmpty(setValue.IPAddress.Trim()))
                        continue;

                    // Settings whose version differs from the subject's detected version are
                    // skipped, leaving result false.
                    if (setValue.Version.Equals(GetIPVersion(ipFQDN.Trim())))
                    {
                        if (!ipFQDN.Trim().Equals("0.0.0.0") || setValue.IPAddress.Equals("0.0.0.0"))
                        {
                            string logicalFilter = Operator;

                            switch (logicalFilter)
                            {
                                case compareexactmatchstring:
                                    {
                                        string[] rootValue = setValue.IPAddress.Split(';');
                                        // Each semicolon-separated entry is tried in turn, and the
                                        // loop stops at the first one that compares true.
                                        for (int i = 0; i < rootValue.Length; i++)
                                        {
                                            result = (GetComparableIpStr(ipFQDN).Equals(GetComparableIpStr(rootValue[i])));
                                            ELROVANDiagnostics.TraceInfo(ipFQDN + compareexactmatchstring + rootValue[i] + " -> " + result.ToString());
                                            if (result)
                                                break;
                                        }
                                    }
                                    break;

                                case smallerthanstring:
                                    {
                                        string[] rootValue = setValue.IPAddress.Split(';');
                                        for (int i = 0; i < rootValue.Length; i++)
                                        {
                                            result = (GetComparableIpStr(ipFQDN).CompareTo(GetComparableIpStr(rootValue[i])) < 0);
                                            ELROVANDiagnostics.TraceInfo(ipFQDN + smallerthanstring + rootValue[i] + " -> " + result.ToString());
                                            if (result)
                                                break;
                                        }
                                    }
                                    break;

                                case biggerthanstring:
                                    {
                                        string[] rootValue = setValue.IPAddress.Split(';');
                                        for (int i = 0; i < rootValue.Length; i++)
                                        {
                                            result = (GetComparableIpStr(ipFQDN).CompareTo(GetComparableIpStr(rootValue[i])) > 0);
                                            ELROVANDiagnostics.TraceInfo(ipFQDN + biggerthanstring + rootValue[i] + " -> " + result.ToString());
                                            if (result)
                                                break;
                                        }
                                    }
                                    break;

                                case smallereqstring:
                                    {
                                        string[] rootValue = setValue.IPAddress.Split(';');
                                        for (int i = 0; i < rootValue.Length; i++)
                                        {
                                            result = (GetComparableIpStr(ipFQDN).CompareTo(GetComparableIpStr(rootValue[i])) <= 0);
                                            ELROVANDiagnostics.TraceInfo(ipFQDN + smallereqstring + rootValue[i] + " -> " + result.ToString());
                                            if (result)
                                                break;
                                        }
                                    }
                                    break;

                                case biggereqstring:
                                    {
                                        string[] rootValue = setValue.IPAddress.Split(';');
                                        for (int i = 0; i < rootValue.Length; i++)
                                        {
                                            result = (GetComparableIpStr(ipFQDN).CompareTo(GetComparableIpStr(rootValue[i])) >= 0);
                                            ELROVANDiagnostics.TraceInfo(ipFQDN + biggereqstring + rootValue[i] + " -> " + result.ToString());
                                            if (result)
                                                break;
                                        }
                                    }
                                    break;

                                case notequalstring:
                                    {
                                        // The loop searches for any equal entry, and the result is
                                        // then inverted, so not-equal holds only when no entry
                                        // equals the subject.
                                        string[] rootValue = setValue.IPAddress.Split(';');
                                        for (int i = 0; i < rootValue.Length; i++)
                                        {
                                            result = (GetComparableIpStr(ipFQDN).Equals(GetComparableIpStr(rootValue[i])));
                                            ELROVANDiagnostics.TraceInfo(ipFQDN + notequalstring + rootValue[i] + " -> " + result.ToString());
                                            if (result)
                                                break;
                                        }
                                        result = !result;
                                    }
                                    break;

                                case likestring:
                                    // The like operators pass the whole semicolon list to
                                    // MatchFoundInPattern, which succeeds if any entry's pattern
                                    // matches.
                                    result = MatchFoundInPattern(setValue.IPAddress, ipFQDN);
                                    ELROVANDiagnostics.TraceInfo(ipFQDN + likestring + setValue.IPAddress + " -> " + result.ToString());
                                    break;

                                case notlikestring:
                                    result = !MatchFoundInPattern(setValue.IPAddress, ipFQDN);
                                    ELROVANDiagnostics.TraceInfo(ipFQDN + notlikestring + setValue.IPAddress + " -> " + result.ToString());
                                    break;

                                case exactmatchspaceerstring:
                                    IPAddress agentAddress;
                                    // TryParse leaves the out variable null when parsing fails, so
                                    // a missing or malformed subnet field reaches IsInSameSubnet
                                    // as null.
                                    IPAddress.TryParse(setValue.IPAddress, out agentAddress);
                                    IPAddress containerAddress;
                                    IPAddress.TryParse(ipFQDN, out containerAddress);
                                    IPAddress subnetAddress;
                                    IPAddress.TryParse(setValue.Subnet, out subnetAddress);

                                    result = IsInSameSubnet(agentAddress, containerAddress, subnetAddress);
                                    ELROVANDiagnostics.TraceInfo(ipFQDN + exactmatchspaceerstring + setValue.IPAddress + " -> " + result.ToString());

                                    break;
                            }
                        }
                        if (result)
                            break;
                    }
                }
                break;
            }

            return result;
        }

        /// <summary>
        /// Two addresses are in the same subnet when GetNetworkAddress, given the same mask,
        /// returns equal network addresses for both.
        /// </summary>
        private static bool IsInSameSubnet(IPAddress ipSource, IPAddress ipTarget, IPAddress ipSubnet)
        {
            IPAddress resultIPAddressTarget = GetNetworkAddress(ipTarget, ipSubnet);
            IPAddress resultIPAddressSource = GetNetworkAddress(ipSource, ipSubnet);
            return resultIPAddressTarget.Equals(resultIPAddressSource); //agentSubnet==containerSubnet
        }

        private string GetComparableIpStr(string ipAddress)
        {
            string[] pieces = ipAddress.Trim().Split('.');

            StringBuilder comparableParts = new StringBuilder();

            for (int i = 0; i < pieces.Length; i++)
            {
                comparableParts.Append(GetPaddedString(pieces[i]));

                if (i < pieces.Length - 1)
                    comparableParts.Append(".");
            }

            return comparableParts.ToString();
        }

        /// <summary>
        /// Turns one address pattern into a regex by rewriting each dot-separated part with the
        /// class's pattern tokens and joining the parts with an escaped dot.
        /// </summary>
        private Regex GetRegexp(string ipAddress)
        {
            string[] pieces = ipAddress.Trim().Split('.');

            StringBuilder strPattern = new StringBuilder();

            for (int i = 0; i < pieces.Length; i++)
            {
                string mask = pieces[i];

                // The replacements run in a fixed order; later ones see text that earlier ones
                // produced, so reordering them changes the resulting pattern.
                if (mask.Contains(anyreplacement))
                {
                    mask = mask.Replace(anyreplacement, ".");
                }

                if (mask.Contains(anyreplacement1))
                {
                    mask = mask.Replace(anyreplacement1, symbolAsterisk);
                }

                // A part containing rangeSeparator is wrapped in a non-capturing group after the
                // separator is replaced by rangeSeparatorBetween.
                if (mask.Contains(rangeSeparator))
                {
                    mask = "(?:" + mask.Replace(rangeSeparator, rangeSeparatorBetween) + ")";
                }

                if (mask.Contains(nonNumberString))
                {
                    mask = mask.Replace(nonNumberString, somenumberswithpattern);
                }

                strPattern.Append(mask);

                if (i < pieces.Length - 1)
                    strPattern.Append(@"\.");
            }

            // The outer anchors force the whole address to match, not just a prefix or substring.
            return new Regex("^(?:" + strPattern.ToString() + ")$");
        }

        private string GetPaddedString(string original)
        {
            return original.PadLeft(3, '0');
        }

        /// <summary>
        /// Returns true as soon as one semicolon-separated pattern matches the trimmed subject; an
        /// empty list entry produces a regex that only matches an empty subject.
        /// </summary>
        private bool MatchFoundInPattern(string ipAddress, string agentValue)
        {
            string[] values = ipAddress.Split(';');
            bool match = false;

            for (int i = 0; i < values.Length; i++)
            {
                match = GetRegexp(values[i]).IsMatch(agentValue.Trim());

                if (match)
                    break;
            }

            return match;
        }
    }
}
