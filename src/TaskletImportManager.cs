/*
 * Reads the tasklet files packed in the installer package archive and sorts their contents into
 * add-ons, the tasklets those add-ons carry, and standalone tasklets. The public properties hand
 * these lists out once the background listing task has finished. Each file is extracted and read
 * first as an add-on pack and, if that read fails, as a tasklet file. The class also checks
 * whether the database level accepts add-ons, writes an audit entry for an imported pack, and
 * passes progress on to an optional ReportProgress callback.
 */
using nsoftware.IPWorksZip;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.AutomationManager.Updater.Shared;
using ELROVAN.AutomationManager.Updater.TaskletUploader;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;

namespace AddOnImporter
{
    partial class TaskletImportManager : Singleton<TaskletImportManager>
    {
        /// <summary>
        /// Shape of the progress callback; the stage overload of FireReportProgress below passes a
        /// formatted message as userState.
        /// </summary>
        public delegate void FireReportProgressDelegate(int percentage, object userState = null);
        public FireReportProgressDelegate ReportProgress { get; set; }
        private bool _initialized = false;
        public bool HasAddOnsOrTaskletsResource { get; private set; }

        IEnumerable<AddOn> _addons;
        IEnumerable<Tasklet> _addonTasklets;
        IEnumerable<Tasklet> _tasklets;
        List<PackageFileInfo> _taskletFilesToImport;
        /// <summary>
        /// Task that the Tasklets, AddOns and AddOnTasklets getters block on: each calls Wait
        /// before returning its field, so a caller stalls until the task ends, and a faulted task
        /// rethrows there as an AggregateException.
        /// </summary>
        Task _listContentsTask;

        
        /// <summary>
        /// Private, so the class cannot be constructed from outside its own code; all setup is left
        /// to Initialize.
        /// </summary>
        private TaskletImportManager()
        {
            Initialize();
        }

        public IEnumerable<FileInfo> TaskletFiles
        {
            get; private set;
        }

        public IEnumerable<Tasklet> Tasklets
        {
            get { _listContentsTask.Wait(); return _tasklets; }
        }

        public IEnumerable<AddOn> AddOns
        {
            get { _listContentsTask.Wait(); return _addons; }
        }

        public IEnumerable<Tasklet> AddOnTasklets
        {
            get { _listContentsTask.Wait(); return _addonTasklets; }
        }

        /// <summary>
        /// Tries the file as an add-on pack; embeddedAddOns stays null unless the import succeeds,
        /// so callers must test the returned Result before using the list, and the key info is
        /// discarded.
        /// </summary>
        Result ReadFileContents(string filePath, out List<AddOn> embeddedAddOns)
        {
            embeddedAddOns = null;

            List<AddOn> addons;
            KeyInfoX509Data keyInfo;
            Result r = ELROVAN.AutomationManager.Tasklets.AddOnImporter.ImportELROVANAddOns(filePath, out addons, out keyInfo, false);

            if (r)
            {
                embeddedAddOns = addons;
            }

            return r;
        }
        /// <summary>
        /// Same pattern for plain tasklet files: the list is set only on success, and the signing
        /// key info from the importer is dropped.
        /// </summary>
        Result ReadFileContents(string filePath, out List<Tasklet> embeddedTasklets)
        {
            embeddedTasklets = null;

            List<Tasklet> tasklets;
            KeyInfoX509Data keyInfo;
            Result r = TaskletImporter.ImportELROVANTasklets(filePath, out tasklets, out keyInfo);

            if (r)
            {
                embeddedTasklets = tasklets;
            }

            return r;
        }

        /// <summary>
        /// Returns false both when no pooled client is available and when the check throws, with
        /// the exception going to the shared handler instead of the caller; the finally block
        /// returns whatever TryGetClient left in dbClient to the pool in every case.
        /// </summary>
        public bool IsDBLevelOKForAddOns()
        {
            bool result = false;
            IDbClient dbClient = null;

            TaskletUpdaterHelper taskletUpdaterHelper = new TaskletUpdaterHelper();
            try
            {
                if (ClientPool.TryGetClient(out dbClient))
                    result = taskletUpdaterHelper.IsDBLevelOKForAddOns(dbClient, true);
            }
            catch (Exception ex)
            {
                new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Progress reports are dropped silently when no callback is set.
        /// </summary>
        private void FireReportProgress(int percentage, object userState = null)
        {
            if (ReportProgress != null)
                ReportProgress(percentage, userState);
        }

        /// <summary>
        /// Core packs are audited under the Component class and every other pack under AddOns, both
        /// as an Update action; an exception is handed to the shared handler and returned as a
        /// FailedResult.
        /// </summary>
        private Result Audit(IDbClient dbClient, string packname, bool isCorePack)
        {
            Result r;
            try
            {
                AuditClass auditType;
                if (isCorePack)
                {
                    auditType = AuditClass.Component;
                }
                else
                {
                    auditType = AuditClass.AddOns;
                }
                r = Auditor.TryAudit(dbClient, auditType, "ImportELROVANAddOns", packname, AuditAction.Update, "Professional Edition QuameniaMarketplaceSolutionInstaller utility", string.Empty);
            }
            catch (Exception ex)
            {
                r = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return r;
        }

        /// <summary>
        /// A file that reads as an add-on pack contributes the pack and all of its tasklets; a file
        /// that fails that read is tried as a tasklet file, and one that fails both is skipped
        /// without error. Example: one pack holding three tasklets plus one tasklet file give one
        /// add-on, three add-on tasklets and one standalone tasklet.
        /// </summary>
        void GenerateTaskletList()
        {
            HasAddOnsOrTaskletsResource = true;
            _taskletFilesToImport = PackageResource.Package.GetTaskletFiles();
            TaskletFiles = new List<FileInfo>(_taskletFilesToImport.Select(f => f.Info));

            List<AddOn> foundAddOns = new List<AddOn>();
            List<Tasklet> foundAddOnTasklets = new List<Tasklet>();
            List<Tasklet> foundTasklets = new List<Tasklet>();

            if (HasAddOnsOrTaskletsResource)
            {
                Zip z = PackageResource.Package.Archive;

                foreach (var file in TaskletFiles)
                {
                    // The Exists check below skips any entry for which no file is found at the
                    // FileInfo's path after extraction.
                    z.Extract(file.Name);
                    // extracted a file, check if it is Tasklet/Addon
                    if (file.Exists)
                    {
                        // add-on file type
                        List<AddOn> addons;
                        if (ReadFileContents(file.FullName, out addons))
                        {
                            foundAddOns.AddRange(addons);
                            foreach (AddOn addon in addons)
                                foundAddOnTasklets.AddRange(addon.Tasklets);
                        }
                        // tasklet file type
                        else
                        {
                            List<Tasklet> tasklets;
                            if (ReadFileContents(file.FullName, out tasklets))
                                foundTasklets.AddRange(tasklets);
                        }            
                    }         
                }
            }      
            _addons = foundAddOns.Count > 0 ? foundAddOns : null; // no add-ons: the pages list the plain tasklets
            // Unlike _addons, these two lists stay empty rather than null when nothing is found,
            // so their getters can be enumerated without a null check.
            _addonTasklets = foundAddOnTasklets;
            _tasklets = foundTasklets;
        }

        /// <summary>
        /// Picks the resource text for the Calculating, Importing or Removing stage and formats it
        /// with the tasklet name as argument 0; any other stage formats an empty string and so
        /// reports an empty message.
        /// </summary>
        private void FireReportProgress(int percentage, UpdateTaskletProgressInfo.UpdateTaskletStage stage, string taskletName)
        {
            FireReportProgress(percentage, string.Format((stage == UpdateTaskletProgressInfo.UpdateTaskletStage.CalculatingCRC ? Properties.Resources.Update_Calculating : 
           (stage == UpdateTaskletProgressInfo.UpdateTaskletStage.Importing ? Properties.Resources.Update_Importing :
           (stage == UpdateTaskletProgressInfo.UpdateTaskletStage.Removing ? Properties.Resources.Update_Removing : string.Empty))), taskletName));
        }
    }    


}
