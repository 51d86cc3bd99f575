/*
 * License kinds. Unknown is 0, so a default LicenseType reads as Unknown; the rest count up from 1
 * in declaration order, so reordering changes their numbers.
 */
namespace ELROVAN.Licensing
{
    /// <summary>
    /// The type of a license.
    /// </summary>
    public enum LicenseType
    {
        Unknown = 0,
        NotForResale,
        OEM,
        MSP,
        Production,
        Pilot,
        Evaluation,
        Corporate,
        Desktop,
        Desktop_NotForResale,
        Desktop_AE,
        Desktop_CitrixWYSEPXM,
        DataCenterServer,
        DataCenterServer_NotForResale,
        CitrixExpress,
        DesktopServer,
        Server,
        SubscriptionServer,
        SubscriptionDesktop,
        Full,
        MSPMonthlyFull,
        MSPAnnuallyFull
    }
}
