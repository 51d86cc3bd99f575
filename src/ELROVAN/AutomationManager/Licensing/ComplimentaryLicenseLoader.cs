/*
 * Loads a complimentary license XML document embedded in the executing assembly as a manifest
 * resource. Only one setting type maps to a resource. Any other type, a missing resource or a null
 * parse result yields a FailedResult traced as critical. The out document is null on every
 * failure.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;

using GalvoMex;
using ELROVAN.Licensing;
using ELROVAN.Licensing.Data;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Licensing
{
    class ComplimentaryLicenseLoader
    {
        public static Result Load(SettingType licenseType, out XmlDocument xmlComplimentaryLicense)
        {
            xmlComplimentaryLicense = null;
            try
            {
                string licenseTypeString = string.Empty;
                // Only this type gets a resource suffix; all others keep an empty string and fail
                // below.
                if (licenseType == SettingType.RESLICENSE_ROSS)
                {
                    licenseTypeString = "ROS";
                }
                if (licenseTypeString != string.Empty)
                {
                    // The resource name is the assembly name plus a fixed path. For example, an
                    // assembly named X gives X.Licensing.ComplimentaryLicense.ROS.xml.
                    string entryName = $"{Assembly.GetExecutingAssembly().GetName().Name}.Licensing.ComplimentaryLicense.{licenseTypeString}.xml";
                    Stream licenseStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(entryName);
                    if (licenseStream != null)
                    {
                        // Load up Complimentary License file
                        xmlComplimentaryLicense = XmlOperations.CreateDocumentFromStream(licenseStream, true);
                    }
                }
                // Covers unknown types, a missing resource or a null parse result.
                if (xmlComplimentaryLicense == null)
                {
                    FailedResult result = new FailedResult(TextMapKey.Server_ComplimentaryLicenseNotLoaded);
                    ELROVANDiagnostics.TraceCritical(TextMapKey.Server_ComplimentaryLicenseNotLoaded);
                    return result;
                }
            }
            catch (Exception e)
            {
                // Ensures the out value is null when an exception is handled and reported.
                xmlComplimentaryLicense = null;
                ExceptionHandler.HandleException(e);
                return new FailedResult(e);
            }
            return Result.OKResult;
        }
    }
}
