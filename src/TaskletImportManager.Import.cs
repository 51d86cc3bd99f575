/*
 * Lists the loaded package's tasklets and add-ons on a background task, and Import waits for that
 * task before importing them into the datastore through TaskletUpdaterHelper, upgrading the
 * modules that use them and writing an audit entry. Initialize must run before Import, because
 * Import waits on the task that Initialize sets. Each step after the import runs only when the
 * previous one succeeded, and the pooled database client is returned on every path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ELROVAN.AutomationManager.Updater.Shared;
using ELROVAN.AutomationManager.Updater.TaskletUploader;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter
{
    partial class TaskletImportManager
    {
        /// <summary>
        /// Starts listing the tasklets and add-ons of the loaded package in the background.
        /// </summary>
        private void Initialize()
        {
            // Repeated calls start the listing only once.
            if (_initialized)
                return;
            _initialized = true;
            // Without a package, an already completed task is used, so the Wait in Import returns
            // at once and the null check there reports the failure.
            _listContentsTask = PackageResource.Package != null
                ? Task.Factory.StartNew(GenerateTaskletList)
                : Task.FromResult(0);
        }

        /// <summary>
        /// Imports the package's tasklets and add-ons into the datastore, upgrades the modules that use them
        /// and writes an audit entry. Progress goes to <see cref="ReportProgress"/>.
        /// </summary>
        public Result Import()
        {
            Result result;
            IDbClient dbClient = null;
            try
            {
                _listContentsTask.Wait();
                if (PackageResource.Package == null || _taskletFilesToImport == null)
                    return new FailedResult("No solution package has been loaded.");

                result = ClientPool.TryGetClient(out dbClient);
                if (!result)
                    return result;

                TaskletUpdaterHelper helper = new TaskletUpdaterHelper();
                bool enabled;
                // Only a datastore that answers "disabled" stops the import; if the Try call
                // itself fails, the import goes ahead.
                if (helper.TryIsImportTaskletsEnabled(dbClient, out enabled) && !enabled)
                    return new FailedResult("The import of tasklets is disabled in this datastore.");

                UpdateTaskletProgressInfo progress = new UpdateTaskletProgressInfo { totalItemsForProgress = _taskletFilesToImport.Count };
                progress.FireReportProgress = FireReportProgress;
                // Math.Max(1, …) keeps an empty list from dividing by zero, and Math.Min caps the
                // percentage at 100; for example, 3 of 8 items gives 100 * 3 / 8.
                progress.FireOverallReportProgress = () => FireReportProgress(Math.Min(100, 100 * progress.itemCountForProgress / Math.Max(1, progress.totalItemsForProgress)));

                result = helper.ImportELROVANPackage(dbClient, _taskletFilesToImport, false, PackageResource.Package.Archive, progress);
                if (result)
                {
                    FireReportProgress(100, Properties.Resources.Update_Upgrading);
                    result = helper.AutoUpgradeModulesForTasklets(dbClient);
                }
                if (result)
                {
                    // Counts as a core pack when no add-on was imported or when at least one
                    // imported add-on is a core pack member.
                    bool isCorePack = helper.importedELROVANAddOns.Count == 0 || helper.importedELROVANAddOns.Any(a => a.Entity.IsCorePackMember);
                    Audit(dbClient, helper.LastImportedPackName, isCorePack);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if (dbClient != null)
                    ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }
    }
}
