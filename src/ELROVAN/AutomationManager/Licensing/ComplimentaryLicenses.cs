using System;
using System.Collections.Generic;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.Licensing;

namespace ELROVAN.AutomationManager.Licensing
{
    /// <summary>
    /// Loads the complimentary licenses stored in the Setting table and checks their activation.
    /// </summary>
    internal static class ComplimentaryLicenses
    {
        /// <summary>
        /// Loads the settings (with data) of every complimentary license type.
        /// </summary>
        public static Result TryLoadComplimentaryLicenses(IDbClient dbClient, out List<Setting> entities)
        {
            entities = new List<Setting>();
            Result result = Result.OKResult;

            foreach (SettingType settingType in Constants.COMPLIMENTARY_LICENSE_TYPES)
            {
                List<Setting> settings;
                result = SettingDataAccess.TryGetSettingsByType(dbClient, settingType, true, out settings);
                if (!result)
                    return result;

                entities.AddRange(settings);
            }

            return new DataOKResult(entities.Count);
        }

        /// <summary>
        /// Checks that the activation stored with a complimentary license binds that license row to this site:
        /// it must be the hash of the site, license and row identifiers.
        /// </summary>
        public static Result ValidateComplimentaryLicenseActivation(string activationData, ISite site, Guid licenseId, Guid rowId)
        {
            if (site == null || string.IsNullOrWhiteSpace(activationData))
                return new FailedResult("The complimentary license {0} is not activated.", licenseId.ToELROVANString());

            if (ELROVANHash.CheckHash(GetActivationKey(site.SiteId, licenseId, rowId), activationData.Trim()))
                return Result.OKResult;

            return new FailedResult("The activation of complimentary license {0} does not belong to this site.", licenseId.ToELROVANString());
        }

        private static string GetActivationKey(Guid siteId, Guid licenseId, Guid rowId)
        {
            return siteId.ToELROVANString() + licenseId.ToELROVANString() + rowId.ToELROVANString();
        }
    }
}
