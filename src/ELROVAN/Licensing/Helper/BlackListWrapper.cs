/*
 * Holds a process-wide set of blacklisted license keys built from XML documents, guarded by one
 * lock. Load fills the set from the names of the root's child elements, first from the embedded
 * document and then from an optional dynamic one. Keys are upper-cased and stored without
 * duplicates. IsLicenseInvalid checks a key against that set and treats every key as invalid until
 * a list has been loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalvoMex;

namespace ELROVAN.Licensing.Helper
{
    public static class BlackListWrapper
    {
        private static readonly object _Lock = new object();

        static BlackListWrapper()
        {
            // Registers this type under the "License" diagnostics category before any member runs.
            ELROVANDiagnostics.AddCategoryAssociation(typeof (BlackListWrapper), "License");
        }

        /// <summary>
        /// Null means not loaded; Load fills it and IsLicenseInvalid reads it, both under _Lock.
        /// </summary>
        private static List<string> _Blacklist;

        public static void Load(XmlDocument embeddedBlackList)
        {
            Load(embeddedBlackList, null);
        }

        /// <summary>
        /// The list is rebuilt only on the first load or when a dynamic list is given; a repeat
        /// call with just the embedded list keeps the current list and logs a warning.
        /// </summary>
        public static void Load(XmlDocument embeddedBlackList, XmlDocument dynamicBlackList)
        {
            if (embeddedBlackList == null)
            {
                throw new ArgumentNullException("embeddedBlackList");
            }

            lock (_Lock)
            {
                if (_Blacklist == null || dynamicBlackList != null)
                {
                    if (embeddedBlackList != null && embeddedBlackList.DocumentElement != null)
                    {
                        _Blacklist = new List<string>();
                        foreach (XmlNode vendorNode in embeddedBlackList.DocumentElement.ChildNodes)
                        {
                            // Only the element name counts, upper-cased, so a child <ab12/> is
                            // stored as "AB12".
                            string key = vendorNode.Name.ToUpperInvariant();
                            if (!_Blacklist.Exists(s => s.Equals(key)))
                                _Blacklist.Add(key);
                        }
                        if (dynamicBlackList != null && dynamicBlackList.DocumentElement != null)
                            foreach (XmlNode vendorNode in dynamicBlackList.DocumentElement.ChildNodes)
                            {
                                string key = vendorNode.Name.ToUpperInvariant();
                                if (!_Blacklist.Exists(s => s.Equals(key)))
                                {
                                    _Blacklist.Add(key);
                                    ELROVANDiagnostics.TraceDebug("License key {0} added to the blacklist from the dynamic blacklist.", key);
                                }
                            }
                    }
                    else
                    {
                        // An embedded document without a root element resets the list to unloaded,
                        // which makes every key report as invalid.
                        _Blacklist = null;
                    }
                }
                else
                {
                    ELROVANDiagnostics.TraceWarning("The blacklist is already loaded; it is kept as it is.");
                }
            }
        }

        /// <summary>
        /// Upper-cases the key first so matching ignores case: "ab12" matches a stored "AB12".
        /// </summary>
        public static bool IsLicenseInvalid(string licenseKey)
        {
            lock (_Lock)
            {
                if (_Blacklist != null)
                {
                    string key = licenseKey.ToUpperInvariant();
                    return _Blacklist.Exists(s => s.Equals(key));
                }

                // With no list loaded, every license is reported invalid.
                return true;
            }
        }
    }
}
