namespace ELROVAN.AutomationManager.DataAccess.Licenses
{
    /// <summary>
    /// SQL of the licence usage reports: table ReportData, one row per report of a UsageData collection.
    /// CurrentUTCDateTime is the server's UTC time (computed column); GeneratedDateTime defaults to it.
    /// </summary>
    internal static class Sql
    {
        internal static class ReportCollection
        {
            public const string Name = "ReportData";

            public const string SelectByRowGUID = "SELECT * FROM ReportData WHERE RowGUID = @RowGUID";

            /// <summary>The reports of the collections of a period (LIKE pattern).</summary>
            public const string CheckExistanceByPeriod = "SELECT R.* FROM ReportData R INNER JOIN UsageData U ON U.RowGUID = R.CollectionRowGUID WHERE U.Period LIKE @Period";

            /// <summary>Reports not yet accepted (HTTP 200) by the licence reporter.</summary>
            public const string SelectByReportStatus = "SELECT * FROM ReportData WHERE ReportStatus IS NULL OR ReportStatus <> 200 ORDER BY GeneratedDateTime";

            public const string SelectForExport = "SELECT R.*, D.Name AS ReportedByName FROM ReportData R LEFT JOIN Dispatchers D ON D.ID = R.ReportedBy WHERE R.GeneratedDateTime >= @From AND R.GeneratedDateTime <= @To ORDER BY R.GeneratedDateTime";

            public const string Insert = "INSERT INTO ReportData (RowGUID, CollectionRowGUID, ReportAttempts, Request) VALUES (@RowGUID, @CollectionRowGUID, 0, @Request)";

            public const string UpdateByRowGUIDBeforeSend = "UPDATE ReportData SET CollectionRowGUID = @CollectionRowGUID, Request = @Request WHERE RowGUID = @RowGUID";

            /// <summary>{0} status and reported time, {1} request, {2} response: each ", column = value" or empty.</summary>
            public const string UpdateByRowGUIDAfterSend = "UPDATE ReportData SET ReportedBy = @ReportedBy, ReportAttempts = @ReportAttempts{0}{1}{2} WHERE RowGUID = @RowGUID";

            internal static class Field
            {
                public const string RowGuid = "RowGUID";
                public const string CollectionRowGuid = "CollectionRowGUID";
                public const string GeneratedDateTime = "GeneratedDateTime";
                public const string ReportAttempts = "ReportAttempts";
                public const string ReportedDateTime = "ReportedDateTime";
                public const string ReportedBy = "ReportedBy";
                public const string ReportedByName = "ReportedByName";
                public const string ReportStatus = "ReportStatus";
                public const string Request = "Request";
                public const string Response = "Response";
            }
        }

        internal static class Parameter
        {
            public const string RowGUID = "@RowGUID";
            public const string CollectionRowGUID = "@CollectionRowGUID";
            public const string Request = "@Request";
            public const string Response = "@Response";
            public const string ReportedBy = "@ReportedBy";
            public const string ReportStatus = "@ReportStatus";
            public const string ReportAttempts = "@ReportAttempts";
            public const string Period = "@Period";
            public const string From = "@From";
            public const string To = "@To";
        }
    }
}
