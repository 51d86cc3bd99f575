/*
 * License states from Unknown at zero through OK at five.
 */
using System.Security.Cryptography.X509Certificates;

namespace ELROVAN.AutomationManager.Enums
{
    public enum LicenseStatusType
    {
        Unknown,
        Evaluation,
        NotActivatedNFR,
        NotActivated,
        NFR,
        OK
    }
}
