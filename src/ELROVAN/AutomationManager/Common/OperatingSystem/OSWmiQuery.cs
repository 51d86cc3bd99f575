/*
 * Reads the machine's domain over WMI and returns its first dot-separated label in upper case.
 * GetDomainName makes an instance only to call the private WmiExecQuery, which runs a WQL query
 * against the local root\cimv2 namespace unless a scope is passed. GetDomainName then disposes the
 * returned collection and each object in it.
 */
using System;
using System.Linq;
using System.Management;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    public class OSWmiQuery
    {
        public static string GetDomainName()
        {
            string[] strHostDomainNameArr = null;
            string strDomain = "";
            try
            {

                OSWmiQuery osMgmtService = new OSWmiQuery();
                using (ManagementObjectCollection objSet = osMgmtService.WmiExecQuery("select * from Win32_ComputerSystem"))
                {
                // No Win32_ComputerSystem instance gives an empty string.
                if (objSet.Count.Equals(0)) { return ""; }

                foreach (ManagementBaseObject mbo in objSet)
                using (mbo)
                {
                    strHostDomainNameArr = mbo["Domain"].ToString().Split('.');

                    // Example: a Domain of abc.def gives ABC; if several objects come back, the
                    // last one read decides the result.
                    strDomain = strHostDomainNameArr.Length.Equals(0) ? mbo["Domain"].ToString().ToUpper().Trim() : strHostDomainNameArr[0].ToUpper().Trim();

                }
                }

            }
            catch (Exception ex)
            {
                // A WMI failure, or a null Domain that makes ToString throw, is only logged, and
                // the method returns strDomain as it stood, empty if no object was read.
                ELROVANDiagnostics.TraceError("An error occured while running the WMI Query:  {0}", ex.Message);
            }
            return strDomain;
        }

        private ManagementObjectCollection WmiExecQuery(string pstrQuery, ManagementScope scope = null)
        {
            if (scope == null)
            {
                scope = new ManagementScope(@"\\localhost\root\cimv2");
            }

            var oQuery = new SelectQuery(pstrQuery);

            // Use the ManagementObjectSearcher class to execuete the given WQL query.
            using (var oMOSearcher = new ManagementObjectSearcher(scope, oQuery))
            {
                return oMOSearcher.Get();
            }
        }
    }
}
