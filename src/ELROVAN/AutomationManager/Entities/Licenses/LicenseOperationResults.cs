namespace ELROVAN.AutomationManager.Entities.Licenses
{
    /// <summary>
    /// Records-affected count of a collection (de)serialization: 0 when nothing was made.
    /// </summary>
    public enum CollectionOperationResult
    {
        OperationFailed = 0,
        EntityCreated = 1
    }

    /// <summary>
    /// Records-affected count of a report configuration (de)serialization: 0 when nothing was made.
    /// </summary>
    public enum ReportOperationResult
    {
        OperationFailed = 0,
        EntityCreated = 1
    }

    /// <summary>
    /// Format strings of the licence usage messages.
    /// </summary>
    public static class JupiterMessages
    {
        /// <summary>An empty root element; {0} is its name.</summary>
        public const string CREATEXMLROOTELEMENTFORMAT = "<{0} />";

        /// <summary>The usage collection period of a date: year and month.</summary>
        public const string USAGECOLLECTIONMONTH = "{0:yyyy-MM}";
    }
}
