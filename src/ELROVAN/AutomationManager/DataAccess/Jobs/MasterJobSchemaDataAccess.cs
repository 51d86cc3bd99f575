/*
 * Static data-access helpers that read and change job rows for a master job and its children in
 * the JobSchema and JobSchemaHistory tables through an IDbClient. Each method builds a text
 * command, runs it and reports the outcome as a Result. TrySetRunbookJobsOnHold first queries
 * child ids, and TryDeleteSelectedInTempTable on MySQL first fills a temporary table. Exceptions
 * raised inside the try blocks become a FailedResult and are passed to ExceptionHandler, while the
 * explicit null checks on dbClient throw ArgumentNullException to the caller instead. Schema XML
 * is written as UTF-16 bytes of its OuterXml.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex.DataAccess;
using DbType = ELROVAN.DataAccess.DbType;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Holds no fields; every method receives the IDbClient it works through and creates its own
    /// command from it.
    /// </summary>
    public static class MasterJobSchemaDataAccess
    {
        /// <summary>
        /// Collects the ids of JobSchemaHistory rows whose ParentId is the given master job and
        /// that are not obsolete. On success runbookJobGuids holds them, possibly none, and the
        /// result is a DataOKResult carrying their count; if the reader cannot be opened the list
        /// stays null.
        /// </summary>
        public static Result TryGetFinishedRunbookJobs(IDbClient dbClient, Guid runbookMasterJobId, out List<Guid> runbookJobGuids)
        {
            if (dbClient == null)
            {
                // Thrown before the try block, so a missing client reaches the caller as an
                // exception rather than as a FailedResult.
                throw new ArgumentNullException( "dbClient" );
            }
            // The out list is set to null first so that every exit, including a failed query,
            // leaves it assigned.
            runbookJobGuids = null;
            IDataReader dataReader = null;
            Result result = null;
            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.AddParameterWithValue( "@MasterJobSchemaId", runbookMasterJobId );
                    dbCommand.CommandText = "SELECT Id FROM JobSchemaHistory WHERE ParentId = @MasterJobSchemaId AND IsObsolete = 0";

                    result = dbClient.TryExecuteReader( dbCommand, out dataReader );

                    // A null result from TryExecuteReader is handled the same as success, and the
                    // reader is read.
                    if ((result == null) || (result))
                    {
                        runbookJobGuids = new List<Guid>();

                        while( dataReader.Read() )
                        {
                            Guid jobGuid = dataReader.GetGuid( "Id" );
                            runbookJobGuids.Add( jobGuid );
                        }
                        dataReader.Close();
                        // The count replaces the reader's result; TrySetRunbookJobsOnHold tests
                        // HasRecordsAffected on the value returned here before it builds its
                        // update.
                        result = new DataOKResult( runbookJobGuids.Count );
                    }
                }
            }
            catch( Exception exception )
            {
                // The exception becomes the returned result and is also handed to the handler; the
                // method does not rethrow.
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            finally
            {
                // Runs on success and on exceptions, so the reader is released even if GetGuid
                // throws midway; it is passed by ref so the helper can change the local.
                dbClient.CloseReader( ref dataReader );
            }
            return result;
        }

        /// <summary>
        /// Same pattern as TryGetFinishedRunbookJobs, but reads JobSchema instead of
        /// JobSchemaHistory and keeps only non-obsolete children whose Status equals withStatus,
        /// sent as its integer value.
        /// </summary>
        public static Result TryGetRunbookJobs( IDbClient dbClient, Guid runbookMasterJobId, JobStatusType withStatus, out List<Guid> runbookJobGuids )
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            runbookJobGuids = null;
            IDataReader dataReader = null;
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.AddParameterWithValue( "@MasterJobSchemaId", runbookMasterJobId );
                    dbCommand.AddParameterWithValue( "@Status", (int)withStatus );
                    dbCommand.CommandText = "SELECT Id FROM JobSchema WHERE ParentId = @MasterJobSchemaId AND Status = @Status  AND IsObsolete = 0";

                    result = dbClient.TryExecuteReader( dbCommand, out dataReader );

                    if( (result == null) || (result) )
                    {
                        runbookJobGuids = new List<Guid>();

                        while( dataReader.Read() )
                        {
                            Guid jobGuid = dataReader.GetGuid( "Id" );
                            runbookJobGuids.Add( jobGuid );
                        }
                        dataReader.Close();
                        result = new DataOKResult( runbookJobGuids.Count );
                    }
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            finally
            {
                dbClient.CloseReader( ref dataReader );
            }
            return result;
        }

        public static Result TryUpdateJobSchema( IDbClient dbClient, Guid masterjobSchemaId, XmlDocument jobSchema, bool setStartDateTime )
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    string startDateTimeColumn = String.Empty;
                    if( setStartDateTime )
                    {
                        startDateTimeColumn = ", StartDateTime = getUTCDate() ";
                    }

                    string sql = string.Format( " UPDATE JobSchema SET Schema = @Schema{0} WHERE Id = @Id", startDateTimeColumn );

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue( "@Id", masterjobSchemaId );
                    // Stores the XML as UTF-16 little-endian bytes of OuterXml, the same encoding
                    // TryActivate, TryFinish and TryAbort use, so anything reading the column back
                    // must decode it the same way.
                    dbCommand.AddParameterWithValue( "@Schema", Encoding.Unicode.GetBytes( jobSchema.OuterXml ) );

                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            // A failure, whether returned by TryExecute or built from a caught exception, is also
            // traced with the job id before the result is returned.
            if( !result )
            {
                ELROVANDiagnostics.Trace( string.Format( "Failed to set start date/time for master job: {0}. Error = {1}", masterjobSchemaId.ToELROVANString(), result.Error ) );
            }
            return result;
        }

        /// <summary>
        /// Marks one JobSchema row Active, resets its HeartbeatCount to 0 and replaces its schema,
        /// optionally stamping StartDateTime the same way TryUpdateJobSchema does.
        /// </summary>
        public static Result TryActivate(IDbClient dbClient, Guid masterjobSchemaId, XmlDocument jobSchema, bool setStartDateTime)
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    string startDateTimeColumn = String.Empty;
                    if( setStartDateTime )
                    {
                        startDateTimeColumn = ", StartDateTime = getUTCDate() ";
                    }

                    string sql = string.Format( "UPDATE JobSchema SET HeartbeatCount = 0, Status = @Status, Schema = @Schema{0} WHERE Id = @Id", startDateTimeColumn );

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue( "@Id", masterjobSchemaId );
                    dbCommand.AddParameterWithValue( "@Status", (int)JobStatusType.Active );
                    dbCommand.AddParameterWithValue( "@Schema", Encoding.Unicode.GetBytes( jobSchema.OuterXml ) );

                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            if( !result )
            {
                ELROVANDiagnostics.Trace( string.Format( "Failed to activate runbook master jobs: {0}. Error = {1}", masterjobSchemaId.ToELROVANString(), result.Error ) );
            }
            return result;
        }

        /// <summary>
        /// Writes the final status and schema to the JobSchemaHistory row with the given id.
        /// EndDateTime is filled only while it is still null, because COALESCE keeps an existing
        /// value; a second call therefore leaves the first end time in place.
        /// </summary>
        public static Result TryFinish(IDbClient dbClient, Guid masterjobSchemaId, JobStatusType finalStatus, XmlDocument jobSchema, bool setStartDateTime)
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    string startDateTimeColumn = string.Empty;
                    if( setStartDateTime )
                    {
                        startDateTimeColumn = ", StartDateTime = getUTCDate() ";
                    }

                    string sql = string.Format( " UPDATE JobSchemaHistory SET Status = @Status, Schema = @Schema{0}, EndDateTime = COALESCE(EndDateTime, getUTCDate() ) WHERE Id = @Id", startDateTimeColumn );

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue( "@Id", masterjobSchemaId );
                    dbCommand.AddParameterWithValue( "@Status", (int)finalStatus );
                    dbCommand.AddParameterWithValue( "@Schema", Encoding.Unicode.GetBytes( jobSchema.OuterXml ) );

                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            if( !result )
            {
                ELROVANDiagnostics.Trace( string.Format( "Failed to finish master job: {0}. Error = {1}", masterjobSchemaId.ToELROVANString(), result.Error ) );
            }
            return result;
        }

        /// <summary>
        /// Sets one JobSchema row to Failed with the new schema, but only while its Status is 3 or
        /// lower; a row with a higher status is left unchanged because the WHERE clause does not
        /// match it.
        /// </summary>
        public static Result TryAbort( IDbClient dbClient, Guid masterjobSchemaId, XmlDocument jobSchema )
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    string sql = "UPDATE JobSchema SET Status = @Status, Schema = @Schema WHERE Id = @Id AND Status <= 3";

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue( "@Id", masterjobSchemaId );
                    dbCommand.AddParameterWithValue( "@Schema", Encoding.Unicode.GetBytes( jobSchema.OuterXml ) );
                    dbCommand.AddParameterWithValue( "@Status", (int)JobStatusType.Failed );

                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            if( !result )
            {
                ELROVANDiagnostics.Trace( string.Format( "Failed to abort master job: {0}. Error = {1}", masterjobSchemaId.ToELROVANString(), result.Error ) );
            }
            return result;
        }

        /// <summary>
        /// When setObsolete is true, marks a master job and every JobSchema row whose ParentId is
        /// that job as obsolete with a timestamp; when false, clears the flag on the master row
        /// only and leaves its children as they are. There is no null check here, so a null
        /// dbClient fails inside the try and comes back as a FailedResult.
        /// </summary>
        public static Result TryUpdateObsolete( IDbClient dbClient, Guid runbookMasterJobId, bool setObsolete )
        {
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    string sql;
                    if( setObsolete )
                    {
                        // MySQL gets NOW() and other databases GETUTCDATE() for the obsolete
                        // timestamp.
                        if( dbClient.Type == DbType.MYSQL )
                        {
                            sql = "UPDATE JobSchema SET IsObsolete = 1, ObsoleteDateTime = NOW() WHERE ParentId = @Id OR Id = @Id";
                        }
                        else
                        {
                            sql = "UPDATE JobSchema SET IsObsolete = 1, ObsoleteDateTime = GETUTCDATE() WHERE ParentId = @Id OR Id = @Id";
                        }
                    }
                    else
                    {
                        if( dbClient.Type == DbType.MYSQL )
                        {
                            sql = "UPDATE JobSchema SET IsObsolete = 0, ObsoleteDateTime = NULL WHERE Id = @Id";
                        }
                        else
                        {
                            sql = "UPDATE JobSchema SET IsObsolete = 0, ObsoleteDateTime = NULL WHERE Id = @Id";
                        }
                    }

                    dbCommand.CommandType = CommandType.Text;
                    // Every statement above matches on @Id, which selects the master row and, when
                    // marking obsolete, also its children.
                    dbCommand.AddParameterWithValue( "@Id", runbookMasterJobId );
                    dbCommand.AddParameterWithValue( "@MasterJobSchemaId", runbookMasterJobId );
                    dbCommand.CommandText = sql;

                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            return result;
        }

        /// <summary>
        /// Copies obsolete rows (IsObsolete = 1) from JobSchemaHistory, or from JobSchema when
        /// history is false, into a new table named tempTableName. Rows taken from JobSchema get a
        /// NULL EndDateTime column, so both variants produce the same five columns. The name is
        /// placed into the SQL text directly rather than passed as a parameter.
        /// </summary>
        public static Result TrySelectIntoTempTable( IDbClient dbClient, string tempTableName, bool history )
        {
            Result result = null;
            try
            {
                string selectSql;
                if( history )
                {
                    selectSql = string.Format( "SELECT Id, Schema, StartDateTime, EndDateTime, IsObsolete INTO {0} FROM JobSchemaHistory WHERE IsObsolete = 1", tempTableName );
                }
                else
                {
                    selectSql = string.Format( "SELECT Id, Schema, StartDateTime, NULL AS EndDateTime, IsObsolete INTO {0} FROM JobSchema WHERE IsObsolete = 1", tempTableName );
                }
                if( dbClient.Type == DbType.MYSQL )
                {
                    // MySQL does not create a table from SELECT ... INTO, so the INTO clause is
                    // cut out and the query is wrapped: with tempTableName tmp, SELECT Id, ...
                    // INTO tmp FROM JobSchema WHERE IsObsolete = 1 becomes CREATE TEMPORARY TABLE
                    // tmp AS SELECT Id, ... FROM JobSchema WHERE IsObsolete = 1.
                    selectSql = string.Format( "CREATE TEMPORARY TABLE {0} AS {1}", tempTableName, selectSql.Replace( " INTO " + tempTableName, string.Empty ) );
                }

                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = selectSql;

                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            return result;
        }

        /// <summary>
        /// Deletes from JobSchemaHistory, or from JobSchema when history is false, every row whose
        /// Id appears in tempTableName. On MySQL it first builds that table itself with
        /// TrySelectIntoTempTable and returns early if that fails; on other databases the table
        /// must already exist, for example from an earlier TrySelectIntoTempTable call with the
        /// same name and history flag.
        /// </summary>
        public static Result TryDeleteSelectedInTempTable( IDbClient dbClient, string tempTableName, bool history )
        {
            Result result;
            try
            {
                string selectSql = string.Empty;
                if( dbClient.Type == DbType.MYSQL )
                {
                    result = TrySelectIntoTempTable( dbClient, tempTableName, history );
                    if( !result )
                    {
                        return result;
                    }
                    if( history )
                    {
                        selectSql = string.Format( "DELETE JobSchemaHistory FROM JobSchemaHistory INNER JOIN {0} ON JobSchemaHistory.Id = {0}.Id;", tempTableName );
                    }
                    else
                    {
                        selectSql = string.Format( "DELETE JobSchema FROM JobSchema INNER JOIN {0} ON JobSchema.Id = {0}.Id;", tempTableName );
                    }
                }
                else
                {
                    if( history )
                    {
                        selectSql = string.Format( "DELETE JobSchemaHistory FROM JobSchemaHistory INNER JOIN {0} ON JobSchemaHistory.Id = {0}.Id;", tempTableName );
                    }
                    else
                    {
                        selectSql = string.Format( "DELETE JobSchema FROM JobSchema INNER JOIN {0} ON JobSchema.Id = {0}.Id;", tempTableName );
                    }
                    result = Result.OKResult;
                }

                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = selectSql;

                    // The outcome of the DELETE becomes the method's result on both database
                    // paths.
                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            return result;
        }

        /// <summary>
        /// Puts the children of a recurring job on hold: every JobSchema row whose ParentId is
        /// recurringJobId and whose Status is 2 gets Status OnHold and HeartbeatCount -1. Children
        /// in any other status are not touched.
        /// </summary>
        public static Result TrySetRecurringJobsOnHold( IDbClient dbClient, Guid recurringJobId )
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            Result result = null;
            try
            {
                using( IDbCommand dbCommand = dbClient.GetCommand() )
                {
                    string sql = "UPDATE JobSchema SET Status = @JobStatus, HeartbeatCount = @HeartbeatCount WHERE (status = 2 AND ParentId = @Id)";

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;

                    dbCommand.AddParameterWithValue( "@Id", recurringJobId );
                    dbCommand.AddParameterWithValue( "@JobStatus", JobStatusType.OnHold );
                    dbCommand.AddParameterWithValue( "@HeartbeatCount", -1 );
                    result = dbClient.TryExecute( dbCommand );
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            return result;
        }

        /// <summary>
        /// Looks up the finished child ids of runbookJobId in JobSchemaHistory, then updates the
        /// JobSchema rows whose ParentId is one of those ids and whose status is 5 or higher,
        /// setting Status to 2 and HeartbeatCount to -1. The update runs only when the lookup
        /// result reports affected records; otherwise the lookup result itself is returned.
        /// </summary>
        public static Result TrySetRunbookJobsOnHold( IDbClient dbClient, Guid runbookJobId )
        {
            if( dbClient == null )
            {
                throw new ArgumentNullException( "dbClient" );
            }
            Result result = null;
            try
            {
                List<Guid> runbookJobGuids;
                result = TryGetFinishedRunbookJobs( dbClient, runbookJobId, out runbookJobGuids );
                if( result.HasRecordsAffected )
                {
                    StringBuilder guidCollectionAsString = new StringBuilder();
                    foreach( Guid jobGuid in runbookJobGuids )
                    {
                        // Builds a quoted, comma-separated id list: for two ids A and B the
                        // builder holds 'A','B', and TrimEnd below drops the final comma so the
                        // clause reads IN ('A','B').
                        guidCollectionAsString.AppendFormat( "'{0}',", jobGuid.ToELROVANString() );
                    }
                    using( IDbCommand dbCommand = dbClient.GetCommand() )
                    {
                        string sql = string.Format( "UPDATE JobSchema SET Status = 2, HeartbeatCount = @HeartbeatCount WHERE ParentId in ({0}) AND status >= 5", guidCollectionAsString.ToString().TrimEnd( ',' ) );

                        dbCommand.CommandType = CommandType.Text;
                        dbCommand.CommandText = sql;

                        dbCommand.AddParameterWithValue( "@HeartbeatCount", -1 );

                        result = dbClient.TryExecute( dbCommand );
                    }
                }
            }
            catch( Exception exception )
            {
                result = new FailedResult( exception );
                ExceptionHandler.HandleException( exception );
            }
            return result;
        }
    }
}
