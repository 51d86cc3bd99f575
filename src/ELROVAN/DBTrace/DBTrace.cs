namespace ELROVAN.DBTrace
{
    /// <summary>
    /// Trace categories of the database tracing.
    /// </summary>
    public static class Trace
    {
        public static class Categories
        {
            public const string Error = "Error";
        }
    }
}
