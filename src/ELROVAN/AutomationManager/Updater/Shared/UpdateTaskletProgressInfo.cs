/*
 * Bundles the callbacks that report update progress: one per tasklet, with a percentage, a stage
 * and the tasklet name, and one for overall progress.
 */
using System.Security.Permissions;

namespace ELROVAN.AutomationManager.Updater.Shared
{
    public class UpdateTaskletProgressInfo
    {
        public delegate void FireReportProgressDelegate(int percentage, UpdateTaskletStage stage, string taskletName);
        public delegate void FireReportOverallProgressDelegate();

        public enum UpdateTaskletStage
        {
            CalculatingCRC,
            Importing,
            Removing,
            UpgradingModules
        }

        /// <summary>
        /// These counters are public fields that callers update for the overall report.
        /// </summary>
        public int itemCountForProgress;
        public int totalItemsForProgress;

        public FireReportProgressDelegate FireReportProgress { get; set; }
        public FireReportOverallProgressDelegate FireOverallReportProgress { get; set; }
    }
}
