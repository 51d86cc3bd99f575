/*
 * Collects license usage and keeps its state in one LICENSEREPORTER setting, whose Data1 holds the
 * collection settings as XML. TryCollectUsage loads or builds that setting, closes the period
 * through UsageReporter once the setting's time passes PeriodCloseDateTime, and inserts a snapshot
 * of agent counts. It then marks that snapshot as UsageToReport when nothing is marked or its
 * license points are higher, and finally adds or updates the setting row. The helpers change only
 * the in-memory Setting and entity; the database write of the setting happens once, at the end of
 * TryCollectUsage.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Licenses;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Licenses;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Licensing.UsageReport
{
    /// <summary>
    /// Needs to be executed daily, but better to use some small window.
    /// </summary>
    public class UsageCollector
    {
        /// <summary>
        /// If we can/must create new setting for our service action.
        /// </summary>
        private enum SettingUpdateType
        {
            NoChanges = 0,
            /// <summary>
            /// NewSetting means no row exists yet and one must be inserted. UpdateSetting means the
            /// existing row is rewritten.
            /// </summary>
            NewSetting = 1,
            UpdateSetting = 2
        }

        /// <summary>
        /// Try to collect and report usage.
        /// </summary>
        public Result TryCollectUsage(IDbClient dbClient, Guid dispatcherGuid)
        {
            Result result;
            Setting setting = null;
            bool isNewSetting;
            CollectionSettingsEntity collectionSettingsEntity = null;
            bool doUpdateSetting;
            // Only ever raised: NewSetting from loading is never overwritten, and later steps move
            // only NoChanges to UpdateSetting, so a new row is still inserted even when its
            // contents changed during the run.
            SettingUpdateType settingUpdate = SettingUpdateType.NoChanges;
            CollectionEntity newCollectionEntity = null;
            bool hasRecordsAffected;

            try
            {
                // A result without records affected skips every later step, because the checks
                // below all depend on it; that result is what the method returns.
                result = TryLoadCollectionSettings(dbClient, out setting, out isNewSetting, out collectionSettingsEntity, out doUpdateSetting);
                
                if (result.HasRecordsAffected)
                {
                    if (isNewSetting)
                    {
                        settingUpdate = SettingUpdateType.NewSetting;
                    }
                    else if (doUpdateSetting)
                    {
                        settingUpdate = SettingUpdateType.UpdateSetting;
                    }

                    // The clock is setting.CurrentUTCDateTime as loaded, not the machine time.
                    // Once it is past PeriodCloseDateTime, the closed period is reported with the
                    // marked usage record and then advanced.
                    if (setting.CurrentUTCDateTime > collectionSettingsEntity.PeriodCloseDateTime)
                    {
                        UsageReporter usageReporter = new UsageReporter();

                        // If the report yields no records affected, the rollover is skipped and
                        // the collection below is skipped too, since result now carries that
                        // outcome.
                        result = usageReporter.GenerateReport(dbClient, setting.CurrentUTCDateTime, collectionSettingsEntity.CurrentPeriod, collectionSettingsEntity.UsageToReport);

                        if (result.HasRecordsAffected)
                        {
                            result = collectionSettingsEntity.UpdateToNextPeriod();

                            if (result.HasRecordsAffected)
                            {
                                // The advanced period must be saved, but a pending NewSetting is
                                // kept so the row is inserted rather than updated.
                                if (settingUpdate == SettingUpdateType.NoChanges)
                                {
                                    settingUpdate = SettingUpdateType.UpdateSetting;
                                }                                    
                            }
                        }
                    }
                }

                if (result.HasRecordsAffected)
                {
                    // Runs after the rollover, so the new record is tagged with whatever
                    // CurrentPeriod the rollover left.
                    result = CollectCurrentUsage(dbClient, collectionSettingsEntity, setting.CurrentUTCDateTime, dispatcherGuid, out newCollectionEntity);
                }

                // Captured before the check below overwrites result, so whether the setting is
                // saved depends on the collection step, not on the check.
                hasRecordsAffected = result.HasRecordsAffected;

                if (hasRecordsAffected)
                {
                    result = CheckIfCurrentUsageMustBeReported(dbClient, setting, collectionSettingsEntity, newCollectionEntity, out doUpdateSetting);
                    
                    // A failed check still lets the save below run with the earlier settingUpdate.
                    // With NoChanges, the check's result is what gets returned.
                    if (result)
                    {
                        if (doUpdateSetting)
                        {
                            if (settingUpdate == SettingUpdateType.NoChanges)
                            {
                                settingUpdate = SettingUpdateType.UpdateSetting;
                            }
                        }
                    }
                }

                if (hasRecordsAffected)
                {
                    // NoChanges writes nothing, leaving the check's result as the returned value.
                    if (settingUpdate == SettingUpdateType.NewSetting)
                    {
                        result = SettingDataAccess.TryAddNewSetting(dbClient, setting);
                    }
                    else
                    {
                        if (settingUpdate == SettingUpdateType.UpdateSetting)
                        {
                            result = SettingDataAccess.TryUpdateSettingWithNewTarget(dbClient, setting);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Helpers only wrap exceptions in FailedResult; the two public methods also pass
                // them to ExceptionHandler.
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Load configuration settings.
        /// </summary>
        public Result TryLoadCollectionSettings(IDbClient dbClient, 
                                                out Setting setting, 
                                                out bool newSetting,
                                                out CollectionSettingsEntity collectionSettingsEntity,
                                                out bool updateSetting)
        {
            Result result;
            setting = null;
            updateSetting = false;
            collectionSettingsEntity = null;
            newSetting = false;

            try
            {
                // newSetting is true only when no LICENSEREPORTER row existed and one was built in
                // memory.
                SettingUpdateType settingUpdate = SettingUpdateType.NoChanges;

                result = TryLoadLicenseReporterSettings(dbClient, out setting, out settingUpdate);
                newSetting = settingUpdate == SettingUpdateType.NewSetting;

                if (result.HasRecordsAffected)
                {
                    // updateSetting comes back true when default collection settings were written
                    // into setting.Data1.
                    result = TryGetCollectionSettings(setting, out updateSetting, out collectionSettingsEntity);
                }                
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Try to load license reporter settings.
        /// If no setting records are present, in the settings, then add them.
        /// </summary>
        private Result TryLoadLicenseReporterSettings(IDbClient dbClient, out Setting setting, out SettingUpdateType settingUpdate)
        {
            Result result;
            setting = null;
            settingUpdate = SettingUpdateType.NoChanges;

            try
            {
                result = new DataOKResult(0);

                List<Setting> settings;

                // The first LICENSEREPORTER row found is used as is, with NoChanges, and
                // DataOKResult(1) tells callers, which test HasRecordsAffected, that a setting is
                // available.
                result = SettingDataAccess.TryGetSettingsByType(dbClient, SettingType.LICENSEREPORTER, true, out settings);
                
                if (!result)
                {
                    return result;
                }

                if (settings.Count > 0)
                {
                    setting = settings[0];
                    result = new DataOKResult(1);
                    return result;
                }

                // With no reporter row, the time is borrowed from the first NETGUID row, or from
                // DateTime.UtcNow when there is none.
                result = SettingDataAccess.TryGetSettingsByType(dbClient, SettingType.NETGUID,false, out settings);
                
                if (!result)
                {
                    return result;
                }

                setting = new Setting();

                if (settings.Count > 0)
                {
                    setting.CurrentUTCDateTime = settings[0].CurrentUTCDateTime;
                }
                else
                {
                    setting.CurrentUTCDateTime = DateTime.UtcNow;
                }

                // The new setting exists only in memory with an empty Data1; TryCollectUsage
                // inserts it at the end.
                setting.Target = Guid.NewGuid();
                setting.SettingType = SettingType.LICENSEREPORTER;

                settingUpdate = SettingUpdateType.NewSetting;
                
                result = new DataOKResult(1);
            }
            catch(Exception exc)
            {
                result = new FailedResult(exc);                
            }

            return result;
        }

        /// <summary>
        /// Try to get collection settings.
        /// </summary>
        private Result TryGetCollectionSettings(
                                        Setting setting,
                                        out bool updateSetting,
                                        out CollectionSettingsEntity collectionSettingsEntity)
        {
            Result result;
            collectionSettingsEntity = null;
            updateSetting = false;

            try
            {
                result = new DataOKResult(0);

                // A null setting returns DataOKResult(0) and a null entity, which stops
                // TryCollectUsage.
                if (setting != null)                
                {
                    if (!string.IsNullOrEmpty(setting.Data1))
                    {
                        result = CollectionSettingsEntity.FromXml(setting.Data1, out collectionSettingsEntity);
                    }
                    else
                    {
                        // Empty Data1 means no stored collection settings, so defaults are seeded
                        // from the setting's time and serialized back into Data1.
                        result = CollectionSettingsEntity.GetDefault(setting.CurrentUTCDateTime, out collectionSettingsEntity);

                        if (result.HasRecordsAffected)
                        {
                            result = UpdateCollectionSettings(setting, collectionSettingsEntity);
                            // Mirrors HasRecordsAffected of the update so the caller knows Data1
                            // needs saving.
                            updateSetting = result.HasRecordsAffected;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
            }

            return result;
        }


        /// <summary>
        /// Reads the current desktop and server agent counts, serializes them to XML and inserts a
        /// usage record tagged with the period, time and dispatcher. collectionEntity stays null if
        /// the XML is empty or an earlier step fails, and the returned result is then that step's
        /// result.
        /// </summary>
        private Result CollectCurrentUsage(IDbClient dbClient, 
                                           CollectionSettingsEntity collectionSettingsEntity,                                         
                                           DateTime currentUTCDateTime,
                                           Guid dispatcherGuid,
                                           out CollectionEntity collectionEntity)
        {
            Result result;
            collectionEntity = null;

            try
            {
                int desktopCount;
                int serverCount;
                string collectionData = string.Empty;

                result = AgentDataAccess.TryGetCurrentLicenseUsage(dbClient, out desktopCount, out serverCount);
                if (result)
                {
                    result = CollectionDataEntity.ToXml( new CollectionDataEntity(desktopCount, serverCount), out collectionData);
                }

                if (result)
                {
                    // An empty serialization skips the insert; the ToXml result is returned
                    // unchanged.
                    if (!string.IsNullOrEmpty(collectionData))
                    {
                        collectionEntity = new CollectionEntity(Guid.NewGuid(), collectionSettingsEntity.CurrentPeriod, currentUTCDateTime, dispatcherGuid, collectionData);
                        result = UsageDataAccess.TryInsert(dbClient, collectionEntity);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
            }

            return result;
        }

        /// <summary>
        /// Check if current usage must be reported.
        /// </summary>
        private Result CheckIfCurrentUsageMustBeReported(IDbClient dbClient,
                                                          Setting setting,
                                                          CollectionSettingsEntity collectionSettingsEntity,
                                                          CollectionEntity newCollectionEntity,
                                                          out bool updateSetting)
        {
            Result result;
            bool uploadUsageData = false;
            updateSetting = false;

            try
            {
                // With no valid marked record, the new snapshot always becomes the one to report.
                if (collectionSettingsEntity.UsageToReport.IsValid())
                {
                    int currentPoints;
                    int reportedPoints;

                    // Points from the new snapshot are compared with points from the marked
                    // record. For example, 12 current points against 10 reported moves the mark;
                    // 10 against 10 keeps it.
                    result = LicenseUsage.CalculateLicensePoints(newCollectionEntity.CollectionData.DesktopCount, newCollectionEntity.CollectionData.ServerCount, out currentPoints);
                    if (result)
                    {
                        CollectionEntity reportEntity;
                        result = UsageDataAccess.TryGetUsageDataById(dbClient, collectionSettingsEntity.UsageToReport, out reportEntity);
                        // If the marked record cannot be loaded, no upload is flagged, and the
                        // result is replaced by OKResult below.
                        if (result.HasRecordsAffected)
                        {
                            result = LicenseUsage.CalculateLicensePoints(reportEntity.CollectionData.DesktopCount, reportEntity.CollectionData.ServerCount, out reportedPoints);

                            if (result && currentPoints > reportedPoints)
                            {                        
                                uploadUsageData = true;
                            }
                        }
                    }
                }
                else
                {
                    uploadUsageData = true;
                }

                if (uploadUsageData)
                {
                    // Only the marker moves here; the XML in Data1 is rewritten so the save in
                    // TryCollectUsage persists it.
                    collectionSettingsEntity.UsageToReport = newCollectionEntity.RowGuid;
                    result = UpdateCollectionSettings(setting, collectionSettingsEntity);
                    updateSetting = result.HasRecordsAffected;
                }
                else
                {
                    // When nothing is marked, any failure from the lookups above is not passed on;
                    // the caller sees OKResult and updateSetting stays false.
                    result = Result.OKResult;
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
            }

            return result;
        }

        /// <summary>
        /// Update collection settings.
        /// </summary>
        private Result UpdateCollectionSettings(Setting setting, CollectionSettingsEntity collectionSettingsEntity)
        {
            Result result;

            try
            {
                result = new DataOKResult(0);

                string newCollectionSettings;
                result = CollectionSettingsEntity.ToXml(collectionSettingsEntity, out newCollectionSettings);

                // A serialization without records affected is returned as is, leaving Data1
                // untouched.
                if (!result.HasRecordsAffected)
                {
                    return result;
                }

                // Identical XML leaves Data1 as it was and returns the serializer's result
                // unchanged.
                if (String.Compare(setting.Data1, newCollectionSettings) == 0)
                {
                    return result;
                }

                // Changes only the in-memory setting; the caller must persist it, and
                // DataOKResult(1) signals that it should.
                setting.Data1 = newCollectionSettings;
                result = new DataOKResult(1);
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
            }

            return result;
        }
    }
}
