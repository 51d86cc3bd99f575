/*
 * Runs a tasklet import in the background and exposes its state through properties that a caller
 * polls. It derives from MarshalByRefObject, so it can be used by reference across application
 * domains. A caller sets the Db* and PackagePath properties, calls StartImportTasklets, then reads
 * ProgressStatus, ProgressMessage and ProgressPercentage. The worker connects the datastore once
 * using a DPAPI-protected password, optionally loads the package, and runs the import manager. The
 * final status and message are staged in private fields and copied to the public properties only
 * when the worker completes, so ProgressStatus reads BUSY for the whole run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using GalvoMex;

namespace AddOnImporter
{
    public class AlternativeEntryPoint : MarshalByRefObject
    {
        // 1. NOT_STARTED = 0 <-- Initial
        // 2. BUSY = 1 <-- Import is running
        // 3. COMPLETED_OK = 2 <-- Completed successfully
        // 4. COMPLETED_FAILED = 3 <-- Completed with error
        private const int IMPORT_NOT_STARTED = 0;
        private const int IMPORT_BUSY = 1;
        private const int IMPORT_COMPLETED_OK = 2;
        private const int IMPORT_COMPLETED_FAILED = 3;
        /// <summary>
        /// Guards only the check-and-set of ProgressStatus in StartImportTasklets, so two
        /// concurrent calls cannot both start a worker.
        /// </summary>
        private object m_remoteObjectLock;
        /// <summary>
        /// Set once the datastore connects. While it is false, each run retries
        /// InitializeDataStore; once it is true, later runs skip connecting and do not pick up
        /// changed Db* settings.
        /// </summary>
        private bool m_datastoreInitialized;
        /// <summary>
        /// Worker-side staging for the final status and message, which bgWorker_RunWorkerCompleted
        /// publishes.
        /// </summary>
        private int m_progressStatus;
        private string m_progressMessage;
        /// <summary>
        /// ProgressPercentage and ProgressMessage are also written directly by ReportProgress
        /// during an import, so a caller sees progress before completion.
        /// </summary>
        public int ProgressPercentage { get; private set; }
        public string ProgressMessage { get; private set; }
        public int ProgressStatus { get; private set; }
        public string DbServer { get; set; }
        public string DbName { get; set; }
        public string DbUsername { get; set; }
        /// <summary>
        /// Expected as Base64 text of DPAPI-protected UTF-16 bytes; see DecryptPassword.
        /// </summary>
        public string DbPassword { get; set; }
        /// <summary>
        /// Cast without any check to the data-access DbType enum in InitializeDataStore.
        /// </summary>
        public int DbType { get; set; }
        public bool DbProtocolEncryption { get; set; }
        /// <summary>
        /// When null or empty, the package loaded by an earlier run is kept; otherwise the package
        /// is reloaded on each run.
        /// </summary>
        public string PackagePath { get; set; }

        public AlternativeEntryPoint()
        {
            this.ProgressPercentage = 0;
            this.ProgressMessage = string.Empty;
            this.ProgressStatus = IMPORT_NOT_STARTED;
            this.InitDatabaseConnectionSettings();
            m_remoteObjectLock = new object();
            m_datastoreInitialized = false;
            this.m_progressMessage = this.ProgressMessage;
            this.m_progressStatus = this.ProgressStatus;
        }

        /// <summary>
        /// Returns true only when a new worker was started. While a run is BUSY, it returns false
        /// and sets ProgressMessage without touching that run. A finished run (OK or FAILED) may be
        /// started again.
        /// </summary>
        public bool StartImportTasklets()
        {
            bool retVal = false;
            try
            {
                lock (m_remoteObjectLock)
                {
                    if (this.ProgressStatus == IMPORT_BUSY)
                    {
                        this.ProgressMessage = "Import is running. Only one import is allowed.";
                    }
                    else
                    {
                        // Set to BUSY inside the lock, before the worker starts, so a second
                        // caller sees it at once; only bgWorker_RunWorkerCompleted replaces it.
                        this.ProgressStatus = IMPORT_BUSY;
                        this.ProgressMessage = string.Empty;
                        BackgroundWorker backGroundWorker = new BackgroundWorker() { WorkerReportsProgress = false, WorkerSupportsCancellation = true };
                        backGroundWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
                        backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
                        backGroundWorker.RunWorkerAsync();
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported through ProgressMessage, and the method returns false.
                this.ProgressMessage = ex.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Runs on the background worker. Every path through it leaves m_progressStatus at
        /// COMPLETED_OK or COMPLETED_FAILED, and the completion handler publishes that value.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.ProgressPercentage = 0;
            // The staging fields start from the current public values, BUSY with an empty message.
            this.m_progressStatus = this.ProgressStatus;
            this.m_progressMessage = this.ProgressMessage;
            try
            {
                if (!this.m_datastoreInitialized)
                {
                    if (this.InitializeDataStore())
                    {
                        this.m_datastoreInitialized = true;
                    }
                    else
                    {
                        this.m_progressStatus = IMPORT_COMPLETED_FAILED;
                        // InitializeDataStore has already written its failure reason to
                        // ProgressMessage; staging it here keeps it through the completion copy.
                        this.m_progressMessage = this.ProgressMessage;
                    }
                }
                if (this.m_datastoreInitialized)
                {
                    // If the package file cannot be opened, the exception reaches the catch below,
                    // which also fails the run.
                    if (!string.IsNullOrEmpty(this.PackagePath) && !PackageResource.InitializeFromLocation(this.PackagePath))
                    {
                        this.m_progressStatus = IMPORT_COMPLETED_FAILED;
                        this.m_progressMessage = "Solution package is invalid.";
                        return;
                    }
                    // The callback is attached before Import so that ReportProgress receives
                    // updates during the import.
                    Singleton<TaskletImportManager>.Instance.ReportProgress = new TaskletImportManager.FireReportProgressDelegate(ReportProgress);
                    Result result = Singleton<TaskletImportManager>.Instance.Import();
                    // Result converts to bool for success. On failure, its Error text becomes the
                    // final message.
                    if (result)
                    {
                        this.m_progressStatus = IMPORT_COMPLETED_OK;
                        // The count comes from the manager's TaskletFiles; for example, 5 files
                        // give "5 tasklets successfully imported!".
                        this.m_progressMessage = string.Format("{0} tasklets successfully imported!", Singleton<TaskletImportManager>.Instance.TaskletFiles.Count());
                    }
                    else
                    {
                        this.m_progressStatus = IMPORT_COMPLETED_FAILED;
                        this.m_progressMessage = result.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                this.m_progressStatus = IMPORT_COMPLETED_FAILED;
                this.m_progressMessage = ex.Message;
            }
        }

        /// <summary>
        /// Publishes the staged status and message after DoWork returns; until then ProgressStatus
        /// still reads BUSY.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ProgressStatus = this.m_progressStatus;
            this.ProgressMessage = this.m_progressMessage;
        }

        /// <summary>
        /// Defaults for a new instance. DbType 0 is cast later in InitializeDataStore, and the
        /// empty password goes to DecryptPassword unchanged.
        /// </summary>
        private void InitDatabaseConnectionSettings()
        {
            this.DbServer = "";
            this.DbName = "";
            this.DbUsername = "";
            this.DbPassword = "";
            this.DbType = 0;
            this.DbProtocolEncryption = false;
        }

        /// <summary>
        /// Returns true only when the password decrypts, the settings report IsValid, and
        /// Datastore.Initialize succeeds. Each failure leaves its reason in ProgressMessage, which
        /// bgWorker_DoWork stages as the final message. Exceptions are caught here and become the
        /// message, including a Base64 error that DecryptPassword throws before its own try.
        /// </summary>
        private bool InitializeDataStore()
        {
            bool retVal = false;
            try
            {
                SecureString sspassword = null;
                if (this.DecryptPassword(this.DbPassword, out sspassword))
                {
                    ELROVAN.AutomationManager.DataAccess.ConnectionSettings settings = new ELROVAN.AutomationManager.DataAccess.ConnectionSettings(this.DbServer, this.DbName, this.DbUsername, sspassword, (ELROVAN.DataAccess.DbType)this.DbType, this.DbProtocolEncryption);
                    if (settings.IsValid)
                    {
                        retVal = ELROVAN.DataAccess.Datastore.Initialize(settings, new ELROVAN.AutomationManager.DataAccess.TableNameProvider());
                        if (!retVal)
                        {
                            this.ProgressMessage = "Database connection failed. Please verify your database setting.";
                        }
                    }
                    else
                    {
                        this.ProgressMessage = "Database is invalid.";
                    }
                }
                else
                {
                    this.ProgressMessage = "Password is invalid.";
                }
            }
            catch (Exception ex)
            {
                this.ProgressMessage = ex.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Reverses DPAPI protection in CurrentUser scope, so only data protected under the same
        /// Windows user account decrypts. The entropy is the SHA-256 digest of a fixed ASCII string
        /// with its 32 bytes reversed, and it must equal the entropy used when the data was
        /// protected. Any failure inside the try is passed to ExceptionHandler and returns false,
        /// with ssPassword left null.
        /// </summary>
        private bool DecryptPassword(string encryptedPassword, out SecureString ssPassword)
        {
            bool retVal = false;
            byte[] dataDecrypted = null;
            // This runs outside the try, so input that is not Base64 throws to the caller.
            byte[] dataEncrypted = Convert.FromBase64String(encryptedPassword);
            string decryptedPassword = string.Empty;
            ssPassword = null;
            try
            {
                System.Security.Cryptography.SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                byte[] signatureKey = System.Text.Encoding.ASCII.GetBytes("PASSWORD_SALT_PLACEHOLDER");
                signatureKey = sha256.ComputeHash(signatureKey);
                Array.Reverse(signatureKey);
                dataDecrypted = System.Security.Cryptography.ProtectedData.Unprotect(dataEncrypted, signatureKey, DataProtectionScope.CurrentUser);
                // Encoding.Unicode reads the decrypted bytes as UTF-16.
                decryptedPassword = System.Text.Encoding.Unicode.GetString(dataDecrypted);
                // A password that decrypts to empty or whitespace gives a null SecureString, yet
                // the method still returns true.
                ssPassword = ToSecureString(decryptedPassword);
                retVal = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Builds a new SecureString by appending the characters one at a time; null, empty or
        /// whitespace-only input returns null instead.
        /// </summary>
        private SecureString ToSecureString(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return null;
            }
            else
            {
                SecureString result = new SecureString();

                char[] chars = source.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    char c = chars[i];

                    result.AppendChar(c);
                }

                return result;
            }
        }

        /// <summary>
        /// Handed to TaskletImportManager as its progress callback, so it runs on the worker thread
        /// and sets the public properties directly. userState must be a string or null; any other
        /// type throws InvalidCastException inside the import.
        /// </summary>
        private void ReportProgress(int percentage, object userState = null)
        {
            this.ProgressPercentage = percentage;
            this.ProgressMessage = (string)userState;
        }
    }
}
