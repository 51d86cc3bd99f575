/*
 * Imports a package of tasklet and add-on files from a zip archive into the database. It then
 * updates the modules that use tasklets which are new or whose version changed, and adds those
 * tasklets' required variables to the global properties. ImportELROVANPackage sorts the extracted
 * files into add-on files and plain tasklet files, imports the plain ones through ImportTasklets,
 * then the add-ons with their help files through ImportAddOns. The stored tasklet list is loaded
 * once per instance and never reloaded, so it keeps the pre-import state.
 * AutoUpgradeModulesForTasklets compares importedELROVANTasklets against that list, so it gives
 * results only after an import on the same instance.
 */
using Newtonsoft.Json;
using nsoftware.IPWorksZip;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Package;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.Entities.Tasklets;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.AutomationManager.Updater.Shared;
using ELROVAN.AutomationManager.Variables;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using static ELROVAN.AutomationManager.Entities.Tasklets.TaskletRequiredVariable;

namespace ELROVAN.AutomationManager.Updater.TaskletUploader
{
    /// <summary>
    /// Holds per-instance caches, so one instance serves one import run followed by its module
    /// upgrade.
    /// </summary>
    public class TaskletUpdaterHelper
    {
        /// <summary>
        /// Tasklets as stored in the database when first loaded. A failed load leaves it null so
        /// the next call retries; a successful load is kept for the life of the instance.
        /// </summary>
        private List<TaskletExtract> _currentELROVANTasklets = null;
        /// <summary>
        /// Rebuilt as a new list by each ImportTasklets call; ImportAddOns then appends each add-on
        /// tasklet it saves.
        /// </summary>
        public List<Tasklet> importedELROVANTasklets = null;
        public List<AddOn> importedELROVANAddOns = null;
        /// <summary>
        /// Global properties entity and its parsed XML, set together by RefreshGlobalProperties;
        /// the XML is edited in place and written back to the entity's PropertiesXml before saving.
        /// </summary>
        private PropertiesEntity _currentGlobalProperties = null;
        private XmlDocument _currentGlobalPropertiesXmlDoc = null;

        /// <summary>
        /// First set to the last plain tasklet file name without extension, then overwritten with
        /// the PackName of each add-on saved after it.
        /// </summary>
        public string LastImportedPackName { get; private set; }

        public Result TryIsImportTaskletsEnabled(IDbClient dbClient, out bool enabled)
        {
            // Import stays enabled unless a setting record is found; for example, a stored value
            // that converts to true gives enabled = false.
            enabled = true;
            Result result = SettingDataAccess.TryGetGlobalSetting(dbClient, SettingType.DISABLE_TASKLET_IMPORT, out Setting disableTaskletImportSetting);
            if (result.HasRecordsAffected)
            {
                enabled = !disableTaskletImportSetting.Value.ToBool();
            }

            // The lookup result is returned even when no record exists, so the caller can tell a
            // failed read from an absent setting.
            return result;
        }

        public Result GetCurrentELROVANTasklets(IDbClient dbClient, out List<TaskletExtract> currentELROVANTasklets)
        {
            currentELROVANTasklets = null;

            Result result = LoadCurrentELROVANTasklets(dbClient);
            if (result)
            {
                // The out list is only set on success and is the cached instance itself, not a
                // copy.
                currentELROVANTasklets = _currentELROVANTasklets;
            }
            return result;
        }

        private Result LoadCurrentELROVANTasklets(IDbClient dbClient)
        {
            Result result;
            if (_currentELROVANTasklets == null)
            {
                List<TaskletExtract> currentELROVANTasklets;
                // Lets AddOnHelper learn the database level before the extracts are read.
                CheckCurrentDBLevel(dbClient);
                result = TaskletsDataAccess.TryGetELROVANTaskletExtracts(dbClient, false, out currentELROVANTasklets);
                if (result)
                {
                    _currentELROVANTasklets = currentELROVANTasklets;
                }
            }
            else
            {
                // A cached list counts as success without touching the database.
                result = Result.OKResult;
            }
            return result;
        }

        public bool IsDBLevelOKForAddOns(IDbClient dbClient, bool resetFirst = true)
        {
            if (resetFirst)
            {
                // Clears any stored level to 0 before the check runs.
                AddOnHelper.SetCurrentDBLevel(0);
            }

            CheckCurrentDBLevel(dbClient);

            return AddOnHelper.DBSupportsAddOns;
        }

        private void CheckCurrentDBLevel(IDbClient dbClient)
        {
            // The database is only queried when AddOnHelper reports the check failed and that it
            // cannot check by itself; if the query fails, the stored level is left unchanged.
            if (!AddOnHelper.CheckCurrentDBLevel(out bool canCheckDBLevel))
            {
                if (!canCheckDBLevel)
                {
                    if (DbLevelDataAccess.TryGetCurrentDbLevel(dbClient, out int dbLevel))
                    {
                        AddOnHelper.SetCurrentDBLevel(dbLevel);
                    }
                }
            }
        }

        private Result ImportHelpFile(IDbClient dbClient, HelpFile helpfile, List<Guid> importedHelpFiles, out bool dbHasChanged, out string helpfileName)
        {
            Result result = Result.OKResult;
            dbHasChanged = false;
            helpfileName = String.Empty;
            // A missing help file is treated as success with nothing changed.
            if (helpfile == null)
            {
                return result;
            }

            Guid hdGUID = helpfile.HelpFileGUID;
            // A null list is replaced by a local one, so only a list passed in by the caller keeps
            // the recorded GUIDs across calls.
            if (importedHelpFiles == null)
            {
                importedHelpFiles = new List<Guid>();
            } else if (importedHelpFiles.Contains(hdGUID))
            {
                // A help file already imported in this run is skipped and reports no change.
                return result;
            }

            result = HelpDataAccess.TrySaveHelpFile(dbClient, helpfile.Entity, out bool hasChanged);
            if (result)
            {
                dbHasChanged = true;
                helpfileName = helpfile.FileName;
                importedHelpFiles.Add(hdGUID);
            }
            else if (hasChanged)
            {
                result = Result.OKResult;
                importedHelpFiles.Add(hdGUID);
            }
            return result;
        }

        private Result ImportTasklets(IDbClient dbClient, List<PackageFileInfo> taskletFilesToImport, bool removeUnImported, Zip zipArchive, UpdateTaskletProgressInfo progress)
        {
            Result result = Result.OKResult;
            // Reset on each call; tasklets saved from a file only count once the whole file has
            // saved.
            importedELROVANTasklets = new List<Tasklet>();

            Result loadCurrentTasklets = LoadCurrentELROVANTasklets(dbClient);

            if (!loadCurrentTasklets)
            {
                return loadCurrentTasklets;
            }
            
            foreach (PackageFileInfo packageFileInfo in taskletFilesToImport)
            {
                progress.itemCountForProgress++;

                zipArchive.Extract(packageFileInfo.Info.Name);
                if (packageFileInfo.Info.Exists)
                {
                    progress.FireReportProgress(100, UpdateTaskletProgressInfo.UpdateTaskletStage.CalculatingCRC, packageFileInfo.Info.Name);
                    uint calculatedCRC = PackageFileInfo.CalculateCRC(packageFileInfo.Info);
                    // The CRC is compared as 8 uppercase zero-padded hex digits with a
                    // case-sensitive match. For example, 0x1A2B becomes "00001A2B", so the stored
                    // CRC must use that exact form.
                    if (calculatedCRC.ToString("X8").Equals(packageFileInfo.CRC))
                    {
                        progress.FireReportProgress(0, UpdateTaskletProgressInfo.UpdateTaskletStage.Importing, packageFileInfo.Info.Name);
                        result = TaskletImporter.ImportELROVANTasklets(packageFileInfo.Info.FullName, out List<Tasklet> tasklets, out KeyInfoX509Data _);
                        if (result)
                        {
                            progress.FireReportProgress(50, UpdateTaskletProgressInfo.UpdateTaskletStage.Importing, packageFileInfo.Info.Name);

                            int progressIncrement;
                            // Per-file progress is 0 at the start, 50 after parsing, and the
                            // remaining 50 is split by integer division. For example, 3 tasklets
                            // give an increment of 16, so progress reaches 66, 82 and 98. No
                            // tasklets gives 0, and the loop does not run.
                            progressIncrement = tasklets.Count > 0 ? 50 / tasklets.Count : 0;
                            for (int i = 0; i < tasklets.Count; i++)
                            {
                                Tasklet tasklet = tasklets[i];
                                result = TaskletsDataAccess.TrySaveTasklet(dbClient, tasklet.Entity);
                                if (!result)
                                {
                                    // A failed save stops this file; tasklets saved before it stay
                                    // in the database but are not added to the imported list.
                                    break;
                                }
                                progress.FireReportProgress(50 + (1 + i) * progressIncrement, UpdateTaskletProgressInfo.UpdateTaskletStage.Importing, packageFileInfo.Info.Name);
                            }

                            if (result)
                            {
                                importedELROVANTasklets.AddRange(tasklets);
                            }
                        }
                    }
                    else
                    {
                        result = new FailedResult(String.Format("Invalid file: {0} (current CRC: {1}, calculated CRC: {2})", packageFileInfo, packageFileInfo.CRC, calculatedCRC.ToString("X8")));
                    }
                }
                else
                {
                    result = new FailedResult(String.Format("Failed to unpack {0}", packageFileInfo));
                }

                // The first failing file ends the loop, so later files are neither extracted nor
                // imported.
                if (!result)
                {
                    break;
                }
                progress.FireOverallReportProgress();
            }

            // At this point the imported list holds only tasklets from the plain files. Every
            // stored tasklet whose Identifier is not among them is deleted, and the first failed
            // delete stops the removal.
            if (result && removeUnImported)
            {
                progress.FireReportProgress(100, UpdateTaskletProgressInfo.UpdateTaskletStage.Removing, String.Empty);

                foreach (TaskletExtract tasklet in _currentELROVANTasklets)
                {
                    progress.itemCountForProgress++;
                    if (!importedELROVANTasklets.Exists(ti => ti.Entity.Identifier == tasklet.Identifier))
                    {
                        result = TaskletsDataAccess.TryDeleteTasklet(dbClient, tasklet.Identifier);
                    }

                    if (!result)
                    {
                        break;
                    }

                    progress.FireOverallReportProgress();
                }
            }
            return result;
        }

        /// <summary>
        /// Imports the package's payload files: add-on files (with their help files) and plain tasklet files.
        /// Each file is extracted from <paramref name="zipArchive"/> and checked against its CRC first.
        /// </summary>
        public Result ImportELROVANPackage(IDbClient dbClient, List<PackageFileInfo> filesToImport, bool removeUnImported, Zip zipArchive, UpdateTaskletProgressInfo progress)
        {
            // Loading before any import fills the cache with the pre-import tasklets, which later
            // removal and version comparison rely on.
            Result result = LoadCurrentELROVANTasklets(dbClient);
            if (!result)
            {
                return result;
            }

            List<PackageFileInfo> taskletFiles = new List<PackageFileInfo>();
            List<KeyValuePair<PackageFileInfo, List<AddOn>>> addOnFiles = new List<KeyValuePair<PackageFileInfo, List<AddOn>>>();
            // A file counts as an add-on file only if it was extracted, its CRC matches and it
            // parses as add-ons. The add-on parser is not called when the CRC fails. Every other
            // file, including unreadable ones, goes to the tasklet list, where ImportTasklets
            // extracts it again and reports the failure.
            foreach (PackageFileInfo packageFileInfo in filesToImport)
            {
                zipArchive.Extract(packageFileInfo.Info.Name);
                List<AddOn> addons;
                if (packageFileInfo.Info.Exists && PackageFileInfo.CalculateCRC(packageFileInfo.Info).ToString("X8").Equals(packageFileInfo.CRC)
                    && ELROVAN.AutomationManager.Tasklets.AddOnImporter.ImportELROVANAddOns(packageFileInfo.Info.FullName, out addons, out KeyInfoX509Data _))
                {
                    addOnFiles.Add(new KeyValuePair<PackageFileInfo, List<AddOn>>(packageFileInfo, addons));
                }
                else
                {
                    taskletFiles.Add(packageFileInfo);
                }
            }

            // Plain tasklets are imported first; if that fails, the add-on loop below does not run
            // because result is part of its condition.
            result = ImportTasklets(dbClient, taskletFiles, removeUnImported, zipArchive, progress);
            if (result && taskletFiles.Count > 0)
            {
                // For example, a last plain file named "Core.pkg" gives the pack name "Core".
                LastImportedPackName = System.IO.Path.GetFileNameWithoutExtension(taskletFiles[taskletFiles.Count - 1].Info.Name);
            }

            importedELROVANAddOns = new List<AddOn>();
            // Shared by all add-on files, so a help file used by several add-ons or tasklets is
            // saved only once per import.
            List<Guid> importedHelpFiles = new List<Guid>();
            for (int i = 0; result && i < addOnFiles.Count; i++)
            {
                progress.itemCountForProgress++;
                result = ImportAddOns(dbClient, addOnFiles[i].Value, importedHelpFiles, addOnFiles[i].Key.Info.Name, progress);
                progress.FireOverallReportProgress();
            }
            return result;
        }

        private Result ImportAddOns(IDbClient dbClient, List<AddOn> addons, List<Guid> importedHelpFiles, string fileName, UpdateTaskletProgressInfo progress)
        {
            Result result = Result.OKResult;
            progress.FireReportProgress(0, UpdateTaskletProgressInfo.UpdateTaskletStage.Importing, fileName);
            int imported = 0;
            foreach (AddOn addon in addons)
            {
                // Each add-on saves its own help file first, then each tasklet's help file and the
                // tasklet itself; the first failure skips the remaining steps.
                result = ImportHelpFile(dbClient, addon.HelpFile, importedHelpFiles, out bool _, out string _);
                for (int i = 0; result && i < addon.Tasklets.Count; i++)
                {
                    Tasklet tasklet = addon.Tasklets[i];
                    result = ImportHelpFile(dbClient, tasklet.HelpFile, importedHelpFiles, out bool _, out string _);
                    if (result)
                    {
                        result = TaskletsDataAccess.TrySaveTasklet(dbClient, tasklet.Entity);
                    }
                    if (result)
                    {
                        // Tasklets are recorded as soon as they save, so they stay in the list
                        // even if the add-on's own save later fails.
                        importedELROVANTasklets.Add(tasklet);
                    }
                }
                if (result)
                {
                    result = AddOnsDataAccess.TrySaveAddOn(dbClient, addon.Entity);
                }
                if (!result)
                {
                    break;
                }
                importedELROVANAddOns.Add(addon);
                LastImportedPackName = addon.Entity.PackName;
                // The pre-increment reports after each add-on; for example, 4 add-ons report 25,
                // 50, 75 and 100.
                progress.FireReportProgress(100 * ++imported / addons.Count, UpdateTaskletProgressInfo.UpdateTaskletStage.Importing, fileName);
            }
            return result;
        }

        public Result AutoUpgradeModulesForTasklets(IDbClient dbClient)
        {
            Result result = Result.OKResult;

            result = LoadCurrentELROVANTasklets(dbClient);
            if (!result)
            {
                return result;
            }

            List<Tasklet> upgradedTasklets = new List<Tasklet>();

            // Before any import this list is null and nothing is upgraded. Otherwise a tasklet
            // counts as upgraded when it is missing from the cached list or its Version.Version
            // differs from the stored one.
            if (importedELROVANTasklets != null)
            {
                foreach (Tasklet importedTasklet in importedELROVANTasklets)
                {
                    TaskletExtract currentTasklet = _currentELROVANTasklets.FirstOrDefault(ct => ct.Identifier == importedTasklet.Entity.Identifier);
                    if (currentTasklet != null)
                    {
                        if (importedTasklet.Entity.Version.Version != currentTasklet.Version.Version)
                        {
                            upgradedTasklets.Add(importedTasklet);
                        }
                    } else
                    {
                        upgradedTasklets.Add(importedTasklet);
                    }
                }
            }

            AutoUpgradeModules(dbClient, upgradedTasklets);

            // Only the load result is returned; failures while upgrading modules or saving
            // variables are not reported.
            return result;
        }

        private void AutoUpgradeModules(IDbClient dbClient, List<Tasklet> upgradedTasklets)
        {
            if (upgradedTasklets == null)
            {
                return;
            }

            foreach (var upgradedTask in upgradedTasklets)
            {
                bool moduleUpgraded = false;
                // Every module that uses this tasklet type gets its tasks XML rewritten and saved.
                // moduleUpgraded becomes true if at least one module was saved.
                if (ModuleTasksDataAccess.TryGetModulesForTaskType(dbClient, upgradedTask.Entity.Identifier, out IEnumerable<ModuleTasksModuleEntity> modules))
                {
                    using (var enumerator = modules.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ModuleTasksModuleEntity module = enumerator.Current;
                            if (ModuleDataAccess.TryGetData(dbClient, module.ModuleGuid, out ModuleData moduleData))
                            {
                                if (moduleData != null)
                                {
                                    if (TaskletImporter.UpgradeTaskletInModuleTasks(upgradedTask, moduleData.Tasks.DocumentElement))
                                    {
                                        if (ModuleDataAccess.TryUpdateData(dbClient, moduleData))
                                        {
                                            moduleUpgraded = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Variables are added only when some module was actually updated and the tasklet
                // declares required variables.
                if (moduleUpgraded && upgradedTask.Entity.Metadata.RequiredVariables.Count > 0)
                {
                    RefreshGlobalProperties(dbClient);
                    // Missing variables or variableVersions nodes are created, so the path always
                    // exists before entries are added.
                    XmlNode variablesNode = _currentGlobalPropertiesXmlDoc.DocumentElement.SelectSingleNode("variables");
                    if (variablesNode == null)
                    {
                        variablesNode = XmlOperations.CreateNode(_currentGlobalPropertiesXmlDoc.DocumentElement, "variables");
                    }
                    XmlNode variablesVerNode = variablesNode.SelectSingleNode("variableVersions");
                    if (variablesVerNode == null)
                    {
                        variablesVerNode = XmlOperations.CreateNode(variablesNode, "variableVersions");
                    }
                    bool variableCreated = false;
                    foreach (TaskletRequiredVariable taskVar in upgradedTask.Entity.Metadata.RequiredVariables)
                    {
                        // Names match case-insensitively, so "Server" and "SERVER" are the same. A
                        // repeated name within one tasklet's list is also skipped, because earlier
                        // entries are already added to the same node.
                        if (!VariableExists(taskVar.Name, variablesVerNode))
                        {
                            XmlNode variableNode = XmlOperations.CreateNode(variablesVerNode, "variableVersion");
                            // A new entry gets a fresh updateID, an empty scopeID and an empty
                            // variableName value, plus an empty password node for Credentials
                            // variables.
                            XmlOperations.CreateGuidNode(variableNode, "updateID", Guid.NewGuid());
                            XmlOperations.CreateNode(variableNode, "name", taskVar.Name);
                            XmlOperations.CreateNode(variableNode, "description", taskVar.Description);
                            XmlOperations.CreateEnumNode(variableNode, "varType", taskVar.VarType);
                            XmlOperations.CreateGuidNode(variableNode, "scopeID", Guid.Empty);
                            XmlNode variableVersionsNode = XmlOperations.CreateNode(variableNode, "variables");
                            XmlOperations.CreateNode(variableVersionsNode, "variableName", "");
                            if (taskVar.VarType == VariableType.Credentials)
                            {
                                XmlOperations.CreateNode(variableVersionsNode, "variablePassword", "");
                            }
                            variableCreated = true;
                        }
                    }
                    if (variableCreated)
                    {
                        // The whole edited document is written back and saved only when an entry
                        // was created; the dispatcher trigger is only updated after a successful
                        // save.
                        _currentGlobalProperties.PropertiesXml = _currentGlobalPropertiesXmlDoc.OuterXml;
                        if (SettingDataAccess.TrySaveGlobalProperties(dbClient, _currentGlobalProperties))
                        {
                            SettingDataAccess.TryUpdateTrigger(SettingType.NOTIFYCHANGEDISPATCHER);
                        }
                    }
                }
            }
        }

        private bool VariableExists(string variableName, XmlNode variablesNode)
        {
            foreach (XmlNode childNode in variablesNode.ChildNodes)
            {
                // Compares each child's "name" value against the requested name.
                if (XmlOperations.GetNodeValue(childNode, "name").Equals(variableName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private void RefreshGlobalProperties(IDbClient dbClient)
        {
            // The cached UpdateGuid, or an empty GUID when nothing is cached, is passed to the
            // lookup.
            Guid updateGuid = Guid.Empty;
            if (_currentGlobalProperties != null)
            {
                updateGuid = _currentGlobalProperties.UpdateGuid;
            }
            if (SettingDataAccess.TryGetGlobalProperties(dbClient, updateGuid, out PropertiesEntity propertiesEntity))
            {
                // The returned entity replaces the cache when its UpdateGuid is valid or nothing
                // is cached yet. Otherwise the cached entity and XML are kept, including any edits
                // already made to that XML.
                if (propertiesEntity.UpdateGuid.IsValid() || _currentGlobalProperties == null)
                {
                    _currentGlobalProperties = propertiesEntity;
                    _currentGlobalPropertiesXmlDoc = XmlOperations.CreateDocument(_currentGlobalProperties.PropertiesXml);
                }
            }
        }
    }
}
