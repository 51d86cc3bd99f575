/*
 * Finds the product code of an installed Windows Installer package from its upgrade code, and
 * reads product properties such as the install folder through msi.dll. GetProductCodeByUpgradeCode
 * converts the upgrade code to the installer's packed registry form. It then lists the value names
 * under the matching UpgradeCodes key in the 64-bit machine hive and unpacks the first
 * 32-character name back into a Guid. TryGetInstallationPath hands the product code to
 * TryGetProductInfo, which wraps MsiGetProductInfo and turns its error codes into a failed Result.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace GalvoMex.Msi
{
    public static class MsiHelper
    {
        [DllImport("msi.dll",CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(
            string product,
            string property,
            [Out]StringBuilder valueBuf,
            ref int len);

        public static Guid GetProductCodeByUpgradeCode(Guid upgradeCode)
        {
            Guid retVal = Guid.Empty;

            //Take the upgrade code and turn it into the packed form the installer uses in the registry
            string upgradeCodeStr = upgradeCode.ToString("N");
            // The first three groups are reversed whole, and each of the last eight bytes has its
            // two hex digits swapped. For 01234567-89ab-cdef-0123-456789abcdef, the N text
            // 0123456789abcdef0123456789abcdef becomes 76543210ba98fedc1032547698badcfe.
            string productCode32 =
                upgradeCodeStr.Substring(0, 8).StringReverse() +
                upgradeCodeStr.Substring(8, 4).StringReverse() +
                upgradeCodeStr.Substring(12, 4).StringReverse() +
                upgradeCodeStr.Substring(16, 2).StringReverse() +
                upgradeCodeStr.Substring(18, 2).StringReverse() +
                upgradeCodeStr.Substring(20, 2).StringReverse() +
                upgradeCodeStr.Substring(22, 2).StringReverse() +
                upgradeCodeStr.Substring(24, 2).StringReverse() +
                upgradeCodeStr.Substring(26, 2).StringReverse() +
                upgradeCodeStr.Substring(28, 2).StringReverse() +
                upgradeCodeStr.Substring(30, 2).StringReverse();

            string locationInRegistry = string.Format(@"SOFTWARE\Classes\Installer\UpgradeCodes\{0}", productCode32.ToUpper());

            string valueName;

            //HKEY_LOCAL_MACHINE\Software\Classes\Installer\UpgradeCodes\D7EAB7D62D2363E42BA727F424F3FF14
            foreach (String valueName_loopVariable in RegistryOperations.GetValueNames(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64, locationInRegistry))
            {
                valueName = valueName_loopVariable;
                // Only names of packed-GUID length are considered, and the first one ends the
                // search; if none is returned the method yields Guid.Empty.
                if (valueName.Length == 32)
                {
                    //Take the value named in the registry that matches our wild card rule...
                    String productCode = valueName.Substring(0, 8).StringReverse();
                    // Applying the same swaps again restores the original order, because reversing
                    // a group twice gives it back, so the packed name becomes plain 32-digit hex
                    // that new Guid parses.
                    productCode +=
                        valueName.Substring(8, 4).StringReverse() +
                        valueName.Substring(12, 4).StringReverse() +
                        valueName.Substring(16, 2).StringReverse() +
                        valueName.Substring(18, 2).StringReverse() +
                        valueName.Substring(20, 2).StringReverse() +
                        valueName.Substring(22, 2).StringReverse() +
                        valueName.Substring(24, 2).StringReverse() +
                        valueName.Substring(26, 2).StringReverse() +
                        valueName.Substring(28, 2).StringReverse() +
                        valueName.Substring(30, 2).StringReverse();
                    //and turn it back into a standard Guid
                    retVal = new Guid(productCode);
                    break;
                }
            }

            return retVal;
        }

        public static Result TryGetInstallationPath(Guid productCode, out string installationPath)
        {
            return TryGetProductInfo(productCode, "InstallLocation", out installationPath);
        }

        private static Result TryGetProductInfo(Guid productCode, string propertyName, out string value)
        {
            value = null;
            Result retVal;

            try
            {
                // The size is counted in characters and passed by reference; on return it holds
                // the value's length without the terminating null.
                int cchValueBuf = 260;
                StringBuilder valueBuf = null;
                int result;

                valueBuf = new StringBuilder(cchValueBuf);
                result = MsiGetProductInfo(productCode.ToELROVANString(), propertyName, valueBuf, ref cchValueBuf);
                // A value longer than the buffer makes the first call report its length, so the
                // retry adds one character for the terminator. A 300-character location gives 300,
                // then a 301-character buffer, and only one retry is made.
                if (result == 234) //ERROR_MORE_DATA
                {
                    cchValueBuf++;
                    valueBuf = new StringBuilder(cchValueBuf);
                    result = MsiGetProductInfo(productCode.ToELROVANString(), propertyName, valueBuf, ref cchValueBuf);
                }

                // Zero means success; any other code becomes a Win32Exception for that system
                // error, and value stays null.
                if (result == 0)
                {
                    value = valueBuf.ToString();
                    retVal = Result.OKResult;
                }
                else
                {
                    retVal = new FailedResult(new Win32Exception(result));
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as msi.dll failing to load, come back as a failed result
                // instead of being thrown.
                retVal = new FailedResult(ex);
            }

            return retVal;
        }
        /// <summary>
        /// Reverses the characters of a string; used as an extension on slices of the 32-character
        /// GUID text above.
        /// </summary>
        private static string StringReverse(this string toReverse)
        {
            char[] arr = toReverse.ToCharArray();
            Array.Reverse(arr);
            char[] arr2 = arr;
            byte[] bytes = Encoding.Default.GetBytes(arr2);
            return Encoding.Default.GetString(bytes);
        }
    }

}
