using System;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;

namespace ELROVAN.AutomationManager.ObjectModel.SnapshotIntelligence
{
    /// <summary>
    /// Different possible SkipStates according to predefined SkipSettings
    /// </summary>
    public class SnapshotSkipSettings
    {
        /// <summary>
        /// Gets the type of the snapshot skip.
        /// </summary>
        public SnapshotSkipType SnapshotSkipType { get; private set; }

        /// <summary>
        /// Gets or sets if a task should be skipped
        /// </summary>
        public bool SkipNothing { get; set; }

        /// <summary>
        /// Gets or sets if a shutdown task should be skipped
        /// </summary>
        public bool SkipShutDown { get; set; }

        /// <summary>
        /// Gets or sets if a provistioning task should be skipped
        /// </summary>
        public bool SkipProvisioning { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotSkipSettings" /> class.
        /// </summary>
        /// <param name="snapshotSkipType">Type of the snapshot skip.</param>
        public SnapshotSkipSettings(SnapshotSkipType snapshotSkipType)
        {
            SnapshotSkipType = snapshotSkipType;
            SkipNothing = false;
            SkipShutDown = false;
            SkipProvisioning = false;
        }

        /// <summary>
        /// Verifies the respect for a given tasktype by itself and in combination with the predefined SkipSettings
        /// </summary>
        /// <param name="taskType">Type of the task.</param>
        /// <returns>
        ///   <c>true</c> if it should be skipped.
        /// </returns>
        public bool VerifyTask(string taskType)
        {
            bool skipTask = false;

            // Only the shutdown skip types skip anything; all other types skip nothing.
            if (SnapshotSkipType == SnapshotSkipType.SHUTDOWN || SnapshotSkipType == SnapshotSkipType.SHUTDOWN_PROVISIONING)
            {
                SkipShutDown = true;
            }
            else
            {
                SkipNothing = true;
            }

            if (SkipNothing == false)
            {
                string taskToSkip = taskType.Trim().ToUpper();

                if (string.Equals(taskToSkip, "SHUTDOWN.DLL", StringComparison.Ordinal) ||
                    string.Equals(taskToSkip, "PROVISIONING.DLL", StringComparison.Ordinal))
                {
                    skipTask = SkipShutDown;
                }
            }

            return skipTask;
        }
    }
}
