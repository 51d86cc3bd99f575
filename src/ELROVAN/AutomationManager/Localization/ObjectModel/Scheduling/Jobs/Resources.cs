/*
 * Fixed English display texts for job states, exposed as expression-bodied properties that return
 * the same literal on every read.
 */
namespace ELROVAN.AutomationManager.Localization.ObjectModel.Scheduling.Jobs
{
    /// <summary>
    /// Display texts of job states.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// These are properties, not constants, so their values cannot be used in attribute
        /// arguments or switch case labels.
        /// </summary>
        public static string STATUS_DISABLED => "Disabled";
        public static string STATUS_SCHEDULED => "Scheduled";
        public static string STATUS_ACTIVE => "Active";
        public static string STATUS_ABORTING => "Aborting";
        public static string STATUS_ABORTED => "Aborted";
        public static string STATUS_COMPLETED => "Completed";
        public static string STATUS_FAILED => "Failed";
        public static string STATUS_FAILED_AND_HALTED => "Failed and halted";
        public static string STATUS_CANCELLED => "Cancelled";
        public static string STATUS_COMPLETED_WITH_ERRORS => "Completed with errors";
        public static string STATUS_SKIPPED => "Skipped";
        public static string NA => "N/A";
    }
}
