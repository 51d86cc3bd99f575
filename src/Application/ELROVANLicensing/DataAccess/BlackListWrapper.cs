using System;
using System.Collections.Generic;
using System.Xml;
using GalvoMex;
using it = ELROVANLicensing.Resources._5;

namespace ELROVAN.Licensing.Helper
{
    public static class BlackListWrapper
    {
        private static readonly object _Lock = new object();

        static BlackListWrapper()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof (BlackListWrapper), it.aoj(112347));
        }

        private static List<string> _Blacklist;

        public static void Load(XmlDocument embeddedBlackList)
        {
            Load(embeddedBlackList, null);
        }

        public static void Load(XmlDocument embeddedBlackList, XmlDocument dynamicBlackList)
        {
            if (embeddedBlackList == null)
            {
                throw new ArgumentNullException(it.aoj(112329));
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
                                    ELROVANDiagnostics.TraceDebug(it.aoj(112359), key);
                                }
                            }
                    }
                    else
                    {
                        _Blacklist = null;
                    }
                }
                else
                {
                    ELROVANDiagnostics.TraceWarning(it.aoj(110861));
                }
            }
        }

        public static bool IsLicenseInvalid(string licenseKey)
        {
            lock (_Lock)
            {
                if (_Blacklist != null)
                {
                    string key = licenseKey.ToUpperInvariant();
                    return _Blacklist.Exists(s => s.Equals(key));
                }

                return true;
            }
        }
    }
}
