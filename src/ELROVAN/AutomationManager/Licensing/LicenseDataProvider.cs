/*
 * Reads and writes the Automation Manager's licensing state in its Setting table, using database
 * clients borrowed from a shared pool. The site record is the NETGUID setting with an empty
 * target. Its Value holds the site id, BinaryData the UTF-16 evaluation start stamp, Data1 the
 * last activation request and Data2 the site's activation document. Each license is a RESLICENSE
 * setting keyed by Target: Data1 holds the license XML, Data2 its activation document, and
 * BinaryData an integrity value that TrySaveLicenseSetting writes and RowIDValidated checks when
 * licenses load. Methods that open a client return it in a finally block and turn exceptions into
 * a FailedResult.
 */
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Narrative;
using ELROVAN.AutomationManager.PowerShell.ELROVANLicensing;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.DataAccess.CommandExtensions;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Data;
using System.Collections.Generic;
using GalvoMex.ExtensionMethods;
using ELROVAN.AutomationManager.DataAccess;
using GalvoMex.Patterns;
using ELROVAN.AutomationManager.Common;
using GalvoMex.Structures;
using System.Linq;
using GalvoMex.Logging;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using System.Security;
using ELROVAN.AutomationManager.Interfaces.Licensing;
using ELROVAN.AutomationManager.Licensing.Count;
using GalvoMex.Diagnostics;
using ELROVAN.Licensing.Documents;
using ELROVAN.ActiveDirectory.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.ActiveDirectory.Interfaces;

namespace ELROVAN.AutomationManager.Licensing
{
    /// <summary>
    /// This is a version of the license data provider that was downlevelled and integrated
    /// into the Automation Manager.
    /// </summary>
    internal class LicenseDataProvider : ELROVAN.Licensing.LicenseDataProvider<AutomationManagerLicense>, IAutomationManagerLicenseProvider
    {
        /// <summary>
        /// TryGetEvalModeDBFlag maps this value of the RESLICENSE_EVALMODE global setting to
        /// ProductMode.Full. The comparison is an exact, case-sensitive string match, so the same
        /// GUID written in another text form is not recognized.
        /// </summary>
        private const String EVAL_MODE_FULL = "{00000000-0000-0000-0000-000000000000}";
        /// <summary>
        /// TryGetEvalModeDBFlag maps this value to ProductMode.PoSh; a value matching neither
        /// constant leaves the mode Unknown.
        /// </summary>
        private const String EVAL_MODE_POSH = "{8FE5312A-5E70-4EE7-8612-6675ED426280}";

        /// <summary>
        /// Builds the site from the NETGUID setting stored with an empty target. When that setting
        /// is absent, site stays null while the returned result may still be OK, so callers need to
        /// check site as well as the result. The site creation time comes from the Setting table's
        /// creation date, not from any stored value.
        /// </summary>
        public override Result TryLoadSite(ELROVAN.Licensing.LicensedProduct<AutomationManagerLicense> product, out ELROVAN.Licensing.ISite site)
        {
            ELROVAN.Licensing.Activation activation = null;
            site = null;
            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;

            Result result;

            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    Setting entity;
                    // HasRecordsAffected is tested rather than IsOk, so an OK lookup that finds no
                    // row leaves site null.
                    result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSetting(dbClient, ELROVAN.AutomationManager.Enums.SettingType.NETGUID, Guid.Empty, true, out entity);
                    if (result.HasRecordsAffected)
                    {

                        DateTime siteCreation;
                        // This result replaces the setting lookup's result, so a failure here is
                        // what gets returned and no site is built.
                        result = dbClient.TryGetTableCreationDate("Setting", out siteCreation);
                        if (result.IsOk)
                        {
                            // Value must hold GUID text for ToGuid; the resulting site id is used
                            // below to open the activation document in Data2.
                            site = new ELROVAN.Licensing.Site(entity.Value.ToGuid(), siteCreation);
                            if (entity.BinaryData != null)
                            {
                                // BinaryData carries the evaluation start as UTF-16 text, the same
                                // encoding TryActivateEvaluation writes. Blank text leaves
                                // EvaluationStartDate unset, which makes TryGetDaysInUse fall back
                                // to the table age.
                                string dateString = System.Text.UnicodeEncoding.Unicode.GetString(entity.BinaryData);
                                if (!string.IsNullOrWhiteSpace(dateString))
                                    site.EvaluationStartDate = dateString.ToDate();
                            }
                            if (!string.IsNullOrEmpty(entity.Data1))
                            {
                                // Data1 holds the request XML saved by TrySaveActivationRequest.
                                site.LastActivationRequest = XmlOperations.CreateDocument(entity.Data1);
                            }
                            // Data2 holds the activation XML written by TryActivateLicenses; if
                            // GetActivation yields null for this site, no activation is attached.
                            if (!string.IsNullOrEmpty(entity.Data2))
                            {
                                // we need an activation payload
                                activation = ELROVAN.Licensing.Documents.ActivationDocument.Open(site.SiteId, entity.Data2).GetActivation(site);
                            }

                            // add the saved activation to the site
                            if (activation != null)
                                site.Activation = activation;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failure to parse a stored value, becomes the returned
                // failure. Because site is assigned before the stored values are parsed, a partly
                // built site can remain in the out parameter.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        /// <summary>
        /// Reports that licenses exist without querying the store.
        /// </summary>
        public override bool HasLicenses()
        {
            return true;
        }

        /// <summary>
        /// Collects regular RESLICENSE licenses first and complimentary licenses second into a new
        /// list, keeping the first license per target. licenses stays null when no client is
        /// available or the settings query fails; otherwise it is at least an empty list. Settings
        /// that fail to load or validate are skipped without affecting the result.
        /// </summary>
        public override Result TryLoadLicenses(ELROVAN.Licensing.ISite site, ELROVAN.Licensing.LicensedProduct<AutomationManagerLicense> product, out ELROVAN.Licensing.LicenseList<AutomationManagerLicense> licenses)
        {
            if (site == null)
                throw new ArgumentNullException("site");
            licenses = null;

            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;

            Result result;

            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    // get all the licenses we can
                    List<Setting> entities;
                    result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSettingsByType(dbClient, ELROVAN.AutomationManager.Enums.SettingType.RESLICENSE, true, out entities);
                    if (result.IsOk)
                    {
                        licenses = new ELROVAN.Licensing.LicenseList<AutomationManagerLicense>();

                        // An OK query with no rows still leaves an empty list for the caller.
                        if (result.HasRecordsAffected)
                        {
                            // load the current licenses into the list
                            foreach (Setting licenseEntity in entities)
                            {
                                AppendLicenseEntityToList(site, product, licenseEntity, licenses);
                            }
                        }

                        // now clear out the list and do the same thing for complimentary licenses
                        entities.Clear();
                        // This call reassigns entities through the out parameter, and its result
                        // becomes the method's result. A failed complimentary lookup therefore
                        // returns failure even though regular licenses are already in the list.
                        result = ComplimentaryLicenses.TryLoadComplimentaryLicenses(dbClient, out entities);
                        if (result.IsOk)
                        {
                            // Regular licenses were added first, so a complimentary license whose
                            // target is already present is not loaded.
                            foreach (Setting licenseEntity in entities)
                            {
                                AppendLicenseEntityToList(site, product, licenseEntity, licenses);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        /// <summary>
        /// Measures the days since the evaluation started, or the Setting table's age when no start
        /// is recorded.
        /// </summary>
        public override Result TryGetDaysInUse(ELROVAN.Licensing.ISite site, out double days)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            days = 0;
            Result result;

            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;
            try
            {
                // A client is borrowed even when an evaluation date makes it unnecessary; if the
                // pool fails, days stays 0 and the pool's failure is returned.
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    if (site.EvaluationStartDate.HasValue)
                    {
                        // UTC now matches the UTC stamp that TryActivateEvaluation stores.
                        var utcTime = DateTime.UtcNow;
                        var time = utcTime.Subtract(site.EvaluationStartDate.Value);
                        // Convert.ToInt32 rounds to the nearest whole number, with halves going to
                        // the even one. For example, 2.4 elapsed days give 2 and 2.6 give 3, so
                        // days holds a whole value even though it is a double.
                        days = Convert.ToInt32(time.TotalDays);
                        result = new DataOKResult(1);
                    }
                    else // if no eval date, use the table age...
                    {
                        // The table age is used as returned, without the rounding applied above.
                        days = dbClient.GetTableAgeInDays("Setting");
                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        #region IAutomationManagerLicenseProvider
        /// <summary>
        /// Sets found only for the older schema: a Setting table without a SettingType column,
        /// together with WmdbVersion and OrchestrationTable tables. When a check shows the newer
        /// schema or a missing table, the last OK result is returned with found false; a failed
        /// check returns its failure.
        /// </summary>
        public Result TryFindAttachedOrchestration(out bool found)
        {
            found = false;

            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;

            Result result;

            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    bool exists;
                    result = dbClient.TryTableExists(@"[Setting]", out exists);
                    // are we in v1 mode?
                    if (result.IsOk && exists)
                    {
                        // The presence of a SettingType column marks the current schema, and the
                        // search stops there.
                        result = dbClient.TryColumnExists(@"[Setting]", @"[SettingType]", out exists);
                        if (result.IsOk && !exists)
                        {
                            // we must be in life in eval v1 mode
                            result = dbClient.TryTableExists(@"WmdbVersion", out exists);
                            if (result.IsOk && exists)
                            {
                                result = dbClient.TryTableExists(@"OrchestrationTable", out exists);
                                if (result.IsOk && exists)
                                    found = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;

        }

        /// <summary>
        /// Turns one setting row into a license. It checks the row integrity value, chooses
        /// complimentary or regular loading by SettingType, and for complimentary licenses also
        /// checks the type and the activation. Exceptions, such as a null BinaryData reaching the
        /// ASCII decoder, become a FailedResult without a call to ExceptionHandler.
        /// </summary>
        public Result TryLoadLicense(ELROVAN.Licensing.ISite site,
                                     ELROVAN.Licensing.LicensedProduct<AutomationManagerLicense> product,
                                     Setting licenseEntity,
                                     out AutomationManagerLicense license)
        {
            Result result = null;
            license = null;

            try
            {
                Guid recordID = licenseEntity.RowGuid;
                // The integrity value in BinaryData must match this row's own RowGuid, so a value
                // taken from another row fails here.
                if (RowIDValidated(licenseEntity.BinaryData, recordID))
                {
                    // Target becomes the record's binary data row id; AppendLicenseEntityToList
                    // uses the same key to skip duplicates.
                    Guid binaryDataRowID = licenseEntity.Target;
                    string data1, data2 = string.Empty;
                    bool isComplimentaryLicense = false;

                    data1 = licenseEntity.Data1;
                    // load complimentary license info if we need to...
                    if (Array.IndexOf(Constants.COMPLIMENTARY_LICENSE_TYPES, licenseEntity.SettingType) >= 0)
                    {
                        isComplimentaryLicense = true;
                        data1 = data1 + Environment.NewLine;
                        data2 = string.Empty;
                    }
                    else
                        data2 = licenseEntity.Data2;

                    ELROVAN.Licensing.LicenseRecordData recordData = new ELROVAN.Licensing.LicenseRecordData(site.SiteId, recordID, binaryDataRowID, data1, data2);
                    if (isComplimentaryLicense)
                    {
                        // load the doc...
                        using (var compLicense = new ComplimentaryLicense())
                        {
                            // If this load fails, license is cleared and a generic failure is set,
                            // and the regular XML loader is then tried as a fallback. If the
                            // fallback succeeds, validation still runs because
                            // isComplimentaryLicense stays set.
                            result = compLicense.TryLoadComplimentaryLicenseDocument(product, recordData, out license);
                            if (!result.IsOk)
                            {
                                // clear the license so we don't validate it...
                                license = null;
                                result = new FailedResult("Unable to load license file");
                            }
                        }
                    }

                    // if we didn't load a complimentary license, load the data as an xml document
                    if (license == null)
                        license = LicenseDocument<AutomationManagerLicense>.GetLicense(product, recordData);

                    if (license == null)
                    {
                        result = new FailedResult("Unable to load license from setting");
                    }
                    else if (isComplimentaryLicense)
                    {
                        // Validate the license. If not valid, remove it...
                        bool validated = false;

                        // The loaded license must declare itself complimentary, and its
                        // ComplimentaryType must equal the SettingType rendered by string.Concat,
                        // as judged by CompareTo.
                        if (license.IsComplimentaryLicense)
                        {
                            if (0 == license.ComplimentaryType.CompareTo(string.Concat(licenseEntity.SettingType)))
                            {
                                // The activation is checked using the row's Data2 together with
                                // the site, the target and the row id.
                                result = ComplimentaryLicenses.ValidateComplimentaryLicenseActivation(licenseEntity.Data2,
                                                                                                                site,
                                                                                                                binaryDataRowID,
                                                                                                                licenseEntity.RowGuid);
                                validated = result.IsOk;
                            }
                        }

                        // A license that fails either check is dropped, so only complimentary
                        // licenses that pass validation are returned.
                        if (validated)
                            result = Result.OKResult;
                        else
                        {
                            license = null;
                            result = new FailedResult("License integrity/checksum failed");
                        }
                    }

                }
                else
                {
                    result = new FailedResult("License Integrity Validation failed");
                }

                // did our license creation mechanism meet an exception?
                if (license != null)
                    result = Result.OKResult;
                else if (result == null)
                    result = new FailedResult("Unable to create license object.");
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }

        /// <summary>
        /// Checks the integrity value read from BinaryData against the row id text. In legacy
        /// crypto mode, the text is decrypted with the old key info plus the provider's binary AES
        /// key and then compared to the id; otherwise ELROVANHash.CheckHash compares it as a hash.
        /// TrySaveLicenseSetting produces the value this method expects.
        /// </summary>
        private static bool RowIDValidated(byte[] binData, Guid rowID)
        {
            bool validated = false;

            // ASCII decoding matches the ASCII bytes that TrySaveLicenseSetting stores.
            string raw = System.Text.ASCIIEncoding.ASCII.GetString(binData);
            string id = rowID.ToELROVANString();
            // The branch follows the crypto type of the shared EncryptionKeyProvider singleton at
            // the moment of the check.
            if (Singleton<EncryptionKeyProvider>.Instance.CryptoType == CryptoType.Legacy)
            {
                ELROVAN.AutomationManager.Common.Security.Encrypto.OldCryptoKeys keyInfo = new OldCryptoKeys("lDqL0vpxU8yBIHcc", true);
                string s = raw;
                Aes256Key key = null;
                SecureString output = null;
                key = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey);
                CryptoManager cryptoManager = new CryptoManager();
                cryptoManager.Decrypt(s, new object[] { keyInfo, key }, out output);
                // The comparison is exact and case-sensitive against ToELROVANString of the row
                // id.
                if (id.Equals(output.ToNormalString()))
                    validated = true;
            }
            else
                validated = ELROVAN.AutomationManager.Common.Security.ELROVANHash.CheckHash(id, raw);

            return validated;
        }

        /// <summary>
        /// Skips a setting whose Target is already in the list, so the first row per target wins; a
        /// row for which TryLoadLicense fails is dropped silently.
        /// </summary>
        private void AppendLicenseEntityToList(ELROVAN.Licensing.ISite site, ELROVAN.Licensing.LicensedProduct<AutomationManagerLicense> product, Setting licenseEntity, ELROVAN.Licensing.LicenseList<AutomationManagerLicense> licenses)
        {
            Guid targetId = licenseEntity.Target;
            if (!licenses.ContainsLicense(targetId))
            {
                AutomationManagerLicense license;
                if (TryLoadLicense(site, product, licenseEntity, out license).IsOk)
                {
                    licenses.Add(license);
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads the RESLICENSE_EVALMODE global setting into a ProductMode. A missing row, an empty
        /// value or an unmatched value leaves Unknown, and the lookup's result, possibly OK, is
        /// still returned.
        /// </summary>
        public Result TryGetEvalModeDBFlag(out ProductMode evalModeDBFlag)
        {
            evalModeDBFlag = ProductMode.Unknown;
            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;

            Result result;

            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    string evalModeSetting;
                    Setting entity;
                    result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetGlobalSetting(dbClient, ELROVAN.AutomationManager.Enums.SettingType.RESLICENSE_EVALMODE, out entity);
                    if (result.HasRecordsAffected)
                    {
                        evalModeSetting = entity.Value;
                        if (!string.IsNullOrEmpty(evalModeSetting))
                        {
                            if (evalModeSetting == EVAL_MODE_FULL)
                            {
                                evalModeDBFlag = ProductMode.Full;
                            }
                            else if (evalModeSetting == EVAL_MODE_POSH)
                            {
                                evalModeDBFlag = ProductMode.PoSh;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        /// <summary>
        /// Borrows a client so the counter can run its own used-count query; usedCount stays 0 when
        /// no client is available.
        /// </summary>
        public Result TryGetCounterUsedCount(AutomationManagerLicenseCount counter, out float usedCount)
        {
            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;

            usedCount = 0;
            Result result;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    result = counter.TryGetUsedCount(dbClient, out usedCount);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        /// <summary>
        /// Lets the counter refresh itself against the database with a borrowed client; the
        /// counter's result is returned unchanged.
        /// </summary>
        public Result TryRefreshCounter(AutomationManagerLicenseCount counter)
        {
            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;

            Result result;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                {
                    result = counter.TryRefresh(dbClient);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        #region License store

        /// <summary>
        /// Stores an imported license as a RESLICENSE setting keyed by LicenseId, with the key in
        /// Value and the full XML in Data1. Data2 stays empty until TryActivateLicenses stores an
        /// activation. Saving goes through TrySaveLicenseSetting, so the row gets the integrity
        /// value that TryLoadLicense requires.
        /// </summary>
        public override Result TryImportLicense(ELROVAN.Licensing.Documents.LicenseDocument<AutomationManagerLicense> license)
        {
            if (license == null || license.License == null)
                return new FailedResult("XML does not contain a valid license");

            var setting = new Setting
            {
                SettingType = SettingType.RESLICENSE,
                Target = license.LicenseId,
                Value = license.License.LicenseKey,
                Data1 = license.Xml
            };

            return TryWithClient(dbClient => TrySaveLicenseSetting(dbClient, setting));
        }

        /// <summary>
        /// Keeps the activation request XML in the site setting's Data1, where TryLoadSite reads it
        /// back as LastActivationRequest. A document without a root element is rejected in the same
        /// way as a null one.
        /// </summary>
        public override Result TrySaveActivationRequest(System.Xml.XmlDocument activationRequest)
        {
            if (activationRequest == null || activationRequest.DocumentElement == null)
                throw new ArgumentNullException("activationRequest");

            return TryWithClient(dbClient =>
            {
                Setting entity;
                Result result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSetting(dbClient, SettingType.NETGUID, Guid.Empty, true, out entity);
                // An OK lookup that finds no row becomes an explicit failure, while a failed
                // lookup keeps its own result; the same pattern recurs below.
                if (!result.HasRecordsAffected)
                    return result.IsOk ? new FailedResult("The site setting {0} does not exist.", SettingType.NETGUID) : result;

                entity.Data1 = activationRequest.OuterXml;
                return ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(dbClient, entity);
            });
        }

        /// <summary>
        /// Starts the evaluation period now, unless it has started already (it is never restarted).
        /// </summary>
        public override Result TryActivateEvaluation()
        {
            // Writes the start as UTC text in the 14-digit yyyyMMddHHmmss form with invariant
            // culture, encoded as UTF-16 in the site setting's BinaryData, which TryLoadSite
            // decodes with the same encoding.
            return TryWithClient(dbClient =>
            {
                Setting entity;
                Result result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSetting(dbClient, SettingType.NETGUID, Guid.Empty, true, out entity);
                if (!result.HasRecordsAffected)
                    return result.IsOk ? new FailedResult("The site setting {0} does not exist.", SettingType.NETGUID) : result;

                // A non-blank stamp returns DataOKResult(0), signalling that nothing was written;
                // a null or blank value counts as not started.
                if (entity.BinaryData != null && !string.IsNullOrWhiteSpace(System.Text.UnicodeEncoding.Unicode.GetString(entity.BinaryData)))
                    return new DataOKResult(0);

                entity.BinaryData = System.Text.UnicodeEncoding.Unicode.GetBytes(DateTime.UtcNow.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));
                return ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(dbClient, entity);
            });
        }

        /// <summary>
        /// Stores the activation document with every license (and the site) it activates.
        /// </summary>
        public override Result TryActivateLicenses(ELROVAN.Licensing.ISite site, ELROVAN.Licensing.LicensedProduct<AutomationManagerLicense> product, ELROVAN.Licensing.Documents.ActivationDocument activationDocument)
        {
            // Returns DataOKResult with the number of rows written, counting each activated
            // license and the site once; for example, two licenses plus the site give 3. A save
            // failure stops at once and returns, and rows already updated stay updated.
            if (site == null)
                throw new ArgumentNullException("site");
            if (activationDocument == null)
                throw new ArgumentNullException("activationDocument");

            return TryWithClient(dbClient =>
            {
                List<Setting> entities;
                Result result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSettingsByType(dbClient, SettingType.RESLICENSE, true, out entities);
                if (!result)
                    return result;

                int activated = 0;
                foreach (Setting entity in entities)
                {
                    // The record is built with an empty data2, so each license is judged only on
                    // its XML in Data1, whatever Data2 held before. Activate decides whether the
                    // document covers the license, and a successful activation overwrites Data2.
                    var recordData = new ELROVAN.Licensing.LicenseRecordData(site.SiteId, entity.RowGuid, entity.Target, entity.Data1, string.Empty);
                    AutomationManagerLicense license = LicenseDocument<AutomationManagerLicense>.GetLicense(product, recordData);
                    if (license != null && license.Activate(activationDocument))
                    {
                        entity.Data2 = activationDocument.Xml;
                        result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(dbClient, entity);
                        if (!result)
                            return result;
                        activated++;
                    }
                }

                // The site setting receives the same document when it holds an activation for this
                // site; if the site row is missing, this step is skipped without failure.
                if (activationDocument.GetActivation(site) != null)
                {
                    Setting siteEntity;
                    result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSetting(dbClient, SettingType.NETGUID, Guid.Empty, true, out siteEntity);
                    if (result.HasRecordsAffected)
                    {
                        siteEntity.Data2 = activationDocument.Xml;
                        result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(dbClient, siteEntity);
                        if (!result)
                            return result;
                        activated++;
                    }
                }

                // Writing zero rows, including the case of no stored licenses, is reported as a
                // failure.
                return activated > 0 ? (Result)new DataOKResult(activated) : new FailedResult("The activation document activates no license of this site.");
            });
        }

        /// <summary>
        /// Deletes the RESLICENSE row whose target is licenseId.
        /// </summary>
        public override Result TryDeleteLicense(Guid licenseId)
        {
            return TryWithClient(dbClient => ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryDeleteSetting(dbClient, SettingType.RESLICENSE, licenseId));
        }

        /// <summary>
        /// Attaches to a license count the consumers that use its licenses.
        /// </summary>
        public void AddLicenseConsumers(AutomationManagerLicenseCount count, bool isMSP, bool orchestrationFound, bool isEvaluation)
        {
            // For a Regular count, an MSP outside evaluation gets the MSP agent consumer, plus the
            // MSP server consumer when orchestration was found. Everyone else, including an MSP
            // during evaluation, gets the plain agent consumer. Found orchestration also adds the
            // service orchestration consumer, so an MSP not evaluating with orchestration gets
            // three consumers and a non-MSP without it gets one. OEMCSC gets only its own
            // consumer, and other types get none. Consumers are appended, so calling this twice on
            // one count adds them twice.
            if (count == null)
                throw new ArgumentNullException("count");

            switch (count.Type)
            {
                case LicenseCountType.Regular:
                    if (isMSP && !isEvaluation)
                    {
                        count.LicenseConsumers.Add(new Consumers.MSPAgentLicenseConsumer());
                        if (orchestrationFound)
                            count.LicenseConsumers.Add(new Consumers.MSPServerLicenseConsumer());
                    }
                    else
                    {
                        count.LicenseConsumers.Add(new Consumers.AgentLicenseConsumer());
                    }

                    if (orchestrationFound)
                        count.LicenseConsumers.Add(new Consumers.ServiceOrchestrationLicenseConsumer());
                    break;
                case LicenseCountType.OEMCSC:
                    count.LicenseConsumers.Add(new Consumers.OEMCSCLicenseConsumer());
                    break;
            }
        }

        /// <summary>
        /// Saves a license setting and stamps its row with the row integrity value that <see cref="RowIDValidated"/> checks.
        /// </summary>
        private static Result TrySaveLicenseSetting(ELROVAN.DataAccess.DbClient.IDbClient dbClient, Setting setting)
        {
            // The row is saved, read back, then saved again. The integrity value is built from the
            // RowGuid of the stored row, found again by SettingType and Target, so it must be read
            // after the first save.
            Result result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(dbClient, setting);
            if (!result)
                return result;

            Setting saved;
            result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSetting(dbClient, setting.SettingType, setting.Target, true, out saved);
            if (!result.HasRecordsAffected)
                return result.IsOk ? new FailedResult("The license {0} was not saved.", setting.Target.ToELROVANString()) : result;

            string rowValue;
            // HashOrLegacyEncrypt uses the same old key info as RowIDValidated, and its output is
            // stored as ASCII bytes, the form RowIDValidated decodes. If it fails, the first save
            // remains in place without a fresh integrity value.
            if (!new CryptoManager().HashOrLegacyEncrypt(saved.RowGuid.ToELROVANString().ToSecureString(), out rowValue, 0, new OldCryptoKeys("lDqL0vpxU8yBIHcc", true)))
                return new FailedResult("Unable to protect the license {0}.", setting.Target.ToELROVANString());

            saved.BinaryData = System.Text.ASCIIEncoding.ASCII.GetBytes(rowValue);
            return ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(dbClient, saved);
        }

        /// <summary>
        /// Runs action with a pooled client, skipping it when none is available, and returns the
        /// client even when action throws. An exception is logged through ExceptionHandler and
        /// returned as a FailedResult.
        /// </summary>
        private static Result TryWithClient(Func<ELROVAN.DataAccess.DbClient.IDbClient, Result> action)
        {
            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;
            Result result;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result.IsOk)
                    result = action(dbClient);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally { ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient); }

            return result;
        }

        #endregion
    }
}
