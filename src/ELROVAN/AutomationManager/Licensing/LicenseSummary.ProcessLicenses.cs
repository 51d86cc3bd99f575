/*
 * Makes a single pass over the license list. Each valid license adds its total to one counter and
 * updates the flags shared across the result. Afterwards the provider attaches consumers to every
 * counter, using the MSP, orchestration and evaluation state.
 */
namespace ELROVAN.AutomationManager.Licensing
{
    using System;
    using ELROVAN.AutomationManager.Licensing.Count;
    using ELROVAN.Licensing;

    public partial class LicenseSummary
    {
        /// <summary>
        /// Adds up the counts of the valid licenses and works out the license state they give.
        /// Invalid and expired licenses count nothing; complimentary licenses do not end the evaluation;
        /// full licenses (reported by usage, not metered) go to the Total count.
        /// </summary>
        private static LicenseCountResult ProcessLicenses(IAutomationManagerLicenseProvider licenseProvider, LicenseList<AutomationManagerLicense> licenses, bool use2014LicCountCalc, bool orchestrationFound)
        {
            var countResult = new LicenseCountResult(licenseProvider) { use2014LicCountCalc = use2014LicCountCalc };

            // every counter exists, even without licenses
            foreach (LicenseCountType type in new[] { LicenseCountType.Regular, LicenseCountType.OEMCSC, LicenseCountType.Complimentary, LicenseCountType.Total })
            {
                // Counts is indexed by the enum's integer value, so these four values must be
                // valid indexes into it.
                countResult.Counts[(int)type].Reset();
            }

            bool isMSP = false;
            bool isActivated = true;
            bool hasLicenses = false;
            // int.MaxValue means that no unactivated license has reported a deadline yet.
            int daysLeft = int.MaxValue;

            if (licenses != null)
            {
                foreach (AutomationManagerLicense license in licenses)
                {
                    var licenseCount = license.Count as AutomationManagerLicenseCount;
                    // Licenses whose Count is not an AutomationManagerLicenseCount are skipped,
                    // just like invalid and expired ones.
                    if (licenseCount == null || license.Invalid || license.Expired)
                        continue;

                    LicenseCountType countType = licenseCount.Type;
                    // A Regular count from a Full, MSPMonthlyFull or MSPAnnuallyFull license is
                    // moved to Total. Any other license adds to the counter its own count names.
                    if (countType == LicenseCountType.Regular
                        && (license.LicenseType == LicenseType.Full || license.LicenseType == LicenseType.MSPMonthlyFull || license.LicenseType == LicenseType.MSPAnnuallyFull))
                    {
                        countType = LicenseCountType.Total;
                    }
                    countResult.Counts[(int)countType].Add(licenseCount.Total);

                    // Complimentary licenses add their count but skip everything below, so they
                    // leave evaluation, activation, NFR and MSP state untouched.
                    if (license.IsComplimentaryLicense)
                    {
                        countResult.IsComplimentaryROSSInDB = true;
                        continue;
                    }

                    hasLicenses = true;
                    countResult.IsEvaluation = false;

                    // Each license sets either IsNFR or IsNonNFR, so a mix of licenses makes both
                    // true.
                    if (license.IsNotForResaleLicense || license.LicenseType == LicenseType.NotForResale)
                        countResult.IsNFR = true;
                    else
                        countResult.IsNonNFR = true;

                    if (license.IsMSPLicense)
                        isMSP = true;

                    // One unactivated license makes the whole result unactivated, and the smallest
                    // DaysLeft among such licenses is kept; for example, 30 and 12 give 12.
                    if (!license.Activated)
                    {
                        isActivated = false;
                        if (license.DaysLeft.HasValue)
                            daysLeft = Math.Min(daysLeft, license.DaysLeft.Value);
                    }
                }
            }

            // With no counted non-complimentary license, IsActivated is false even though no
            // license was found unactivated.
            countResult.IsActivated = hasLicenses && isActivated;
            // -1 means no unactivated license reported any days left.
            countResult.DaysLeft = daysLeft == int.MaxValue ? -1 : daysLeft;

            // This runs after the loop, so the IsEvaluation value passed to the provider is final.
            foreach (AutomationManagerLicenseCount count in countResult.Counts)
            {
                licenseProvider.AddLicenseConsumers(count, isMSP, orchestrationFound, countResult.IsEvaluation);
            }

            return countResult;
        }
    }
}
