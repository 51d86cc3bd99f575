/*
 * Reads and writes rows of a report collection table and stores the license reporter registration
 * as a setting. Each method builds a text command from the Sql.ReportCollection constants and runs
 * it with TryExecuteReader or TryExecute. Rows are copied onto ReportEntity objects, and every
 * outcome is returned as a Result rather than thrown: exceptions go to ExceptionHandler and become
 * a FailedResult. Most methods use an IDbClient that the caller owns, while the parameterless
 * export overload and SaveRegistrationInfo borrow one from Datastore.ClientPool and give it back
 * in finally. Nullable columns are copied only when they are not DBNull, so unset fields keep the
 * entity's defaults.
 */
#region Using Directives

using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Licenses;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;

#endregion

namespace ELROVAN.AutomationManager.DataAccess.Licenses
{
    /// <summary>
    /// Holds no fields, so each call works only through the client it is given or borrows, and
    /// calls share no state in this class.
    /// </summary>
    public static class ReportDataAccess
    {
        #region Public Methods

        /// <summary>
        /// Loads the single row whose RowGUID matches. It returns DataOKResult(1) with entity
        /// filled, DataOKResult(0) with entity left null when no row matches, the failing Result
        /// from TryExecuteReader passed through unchanged, or a FailedResult if an exception
        /// occurs. RowGuid is copied from the argument rather than read from the row.
        /// </summary>
        public static Result TryGetReportDataById(IDbClient dbClient, Guid rowGUID, out ReportEntity entity)
        {
            Result result = Result.OKResult;
            entity = null;
            // Declared outside the try so that the finally block can close it even when reading
            // throws partway through.
            IDataReader reader = null;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Sql.ReportCollection.SelectByRowGUID;
                    command.AddParameterWithValue(Sql.Parameter.RowGUID, rowGUID);

                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        // Only the first row is read, and any further rows are ignored.
                        if (reader.Read())
                        {
                            entity = new ReportEntity();

                            // These four columns are read without a DBNull check, so the query is
                            // expected to return values for them; if one is null, the resulting
                            // exception becomes a FailedResult.
                            entity.GeneratedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.GeneratedDateTime);
                            entity.RowGuid = rowGUID;
                            entity.CollectionRowGuid = reader.GetGuid(Sql.ReportCollection.Field.CollectionRowGuid);
                            entity.ReportAttempts = reader.GetInt(Sql.ReportCollection.Field.ReportAttempts);

                            // Optional columns follow, each copied only when present, so a row
                            // that has not been reported leaves ReportedDateTime, ReportedBy,
                            // ReportStatus and the blobs at their defaults.
                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedDateTime]))
                                entity.ReportedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.ReportedDateTime);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedBy]))
                                entity.ReportedBy = reader.GetGuid(Sql.ReportCollection.Field.ReportedBy);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportStatus]))
                                entity.ReportStatus = reader.GetInt(Sql.ReportCollection.Field.ReportStatus);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Request]))
                                entity.Request = reader.GetBlob(Sql.ReportCollection.Field.Request);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Response]))
                                entity.Response = reader.GetBlob(Sql.ReportCollection.Field.Response);

                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        // The CloseReader call in finally also covers the paths where an exception
                        // skips this line.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Looks up the report row for a period. Unlike TryGetReportDataById, it returns plain
        /// OKResult whether or not a row exists, so callers must test reportEntity for null to tell
        /// the two cases apart. ReportedBy is not read here.
        /// </summary>
        public static Result TryConfirmReportDataForCollection(IDbClient dbClient, string period, out ReportEntity reportEntity)
        {
            Result result = Result.OKResult;
            reportEntity = null;
            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Sql.ReportCollection.CheckExistanceByPeriod;
                    command.AddParameterWithValue(Sql.Parameter.Period, period);

                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            reportEntity = new ReportEntity();

                            reportEntity.GeneratedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.GeneratedDateTime);
                            reportEntity.RowGuid = reader.GetGuid(Sql.ReportCollection.Field.RowGuid);
                            reportEntity.CollectionRowGuid = reader.GetGuid(Sql.ReportCollection.Field.CollectionRowGuid);
                            reportEntity.ReportAttempts = reader.GetInt(Sql.ReportCollection.Field.ReportAttempts);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedDateTime]))
                                reportEntity.ReportedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.ReportedDateTime);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportStatus]))
                                reportEntity.ReportStatus = reader.GetInt(Sql.ReportCollection.Field.ReportStatus);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Request]))
                                reportEntity.Request = reader.GetBlob(Sql.ReportCollection.Field.Request);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Response]))
                                reportEntity.Response = reader.GetBlob(Sql.ReportCollection.Field.Response);
                        }

                        reader.Close();

                        // Replaces the reader's result with OKResult, so no row count is reported
                        // to the caller.
                        result = Result.OKResult;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Loads every row returned by the parameterless SelectByReportStatus query. Only
        /// ReportStatus and Request are read among the optional columns, so ReportedDateTime,
        /// ReportedBy and Response stay at their defaults on each item. The result carries the row
        /// count, for example DataOKResult(3) for three rows.
        /// </summary>
        public static Result TryGetUnreportedData(IDbClient dbClient, out List<ReportEntity> entities)
        {
            Result result = Result.OKResult;
            // Created before the try so the out list is never null. It stays empty on a failed
            // query and holds the rows read so far if an exception interrupts the loop.
            entities = new List<ReportEntity>();
            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Sql.ReportCollection.SelectByReportStatus;

                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        while (reader.Read())
                        {
                            ReportEntity item = new ReportEntity();
                            item.GeneratedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.GeneratedDateTime);
                            item.RowGuid = reader.GetGuid(Sql.ReportCollection.Field.RowGuid);
                            item.CollectionRowGuid = reader.GetGuid(Sql.ReportCollection.Field.CollectionRowGuid);
                            item.ReportAttempts = reader.GetInt(Sql.ReportCollection.Field.ReportAttempts);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportStatus]))
                                item.ReportStatus = reader.GetInt(Sql.ReportCollection.Field.ReportStatus);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Request]))
                                item.Request = reader.GetBlob(Sql.ReportCollection.Field.Request);

                            entities.Add(item);
                        }

                        result = new DataOKResult(entities.Count);

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Fetches the most recent row by GeneratedDateTime, together with the CurrentUTCDateTime
        /// value from that row. When the table is empty, it returns DataOKResult(0), entity stays
        /// null and currentUtcDt stays DateTime.MinValue, so callers should check the count before
        /// using the time.
        /// </summary>
        public static Result TryGetLastReportDataRecord(IDbClient dbClient, out ReportEntity entity, out DateTime currentUtcDt)
        {
            Result result = Result.OKResult;

            entity = null;
            currentUtcDt = DateTime.MinValue;
            IDataReader reader = null;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    // Asks the client for dialect-specific SQL that selects one row with all
                    // columns from the report table, with no filter, ordered by GeneratedDateTime
                    // descending, so the first row read is the newest.
                    string topSelectSql = dbClient.GetTopSelectSql(
                        1,
                        "*",
                        Sql.ReportCollection.Name,
                        null,
                        Sql.ReportCollection.Field.GeneratedDateTime + " DESC",
                        null);
                    command.CommandType = CommandType.Text;
                    command.CommandText = topSelectSql;

                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            entity = new ReportEntity();

                            entity.GeneratedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.GeneratedDateTime);
                            entity.CollectionRowGuid = reader.GetGuid(Sql.ReportCollection.Field.CollectionRowGuid);
                            entity.ReportAttempts = reader.GetInt(Sql.ReportCollection.Field.ReportAttempts);
                            entity.RowGuid = reader.GetGuid(Sql.ReportCollection.Field.RowGuid);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedDateTime]))
                                entity.ReportedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.ReportedDateTime);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedBy]))
                                entity.ReportedBy = reader.GetGuid(Sql.ReportCollection.Field.ReportedBy);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportStatus]))
                                entity.ReportStatus = reader.GetInt(Sql.ReportCollection.Field.ReportStatus);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Request]))
                                entity.Request = reader.GetBlob(Sql.ReportCollection.Field.Request);

                            if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Response]))
                                entity.Response = reader.GetBlob(Sql.ReportCollection.Field.Response);

                            // Because the select uses "*", the row must carry a CurrentUTCDateTime
                            // column. The value is only taken when a row exists.
                            currentUtcDt = reader.GetDateTime("CurrentUTCDateTime");
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        #endregion Public Methods

        #region registration information

        /// <summary>
        /// Borrows a pooled client, runs the client-taking overload, and returns the client in
        /// finally. If TryGetClient fails, export stays null, whereas the other overload always
        /// hands back a list.
        /// </summary>
        public static Result TryGetDataForExport(DateTime from, DateTime to, out List<ReportEntity> export)
        {
            Result result = Result.OKResult;

            export = null;
            IDbClient dbClient = null;
            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryGetDataForExport(dbClient, from, to, out export);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }


            return result;
        }

        /// <summary>
        /// Loads the rows that SelectForExport selects between from and to; whether the bounds are
        /// inclusive is decided by that SQL. This is the only reader here that reads ReportedByName
        /// as a string instead of the ReportedBy Guid. The result carries the number of rows added.
        /// </summary>
        public static Result TryGetDataForExport(IDbClient dbClient, DateTime from, DateTime to, out List<ReportEntity> export)
        {
            Result result = Result.OKResult;

            export = new List<ReportEntity>();
            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    if (result)
                    {
                        command.CommandText = Sql.ReportCollection.SelectForExport;

                        command.AddParameterWithValue(Sql.Parameter.From, from);
                        command.AddParameterWithValue(Sql.Parameter.To, to);

                        result = dbClient.TryExecuteReader(command, out reader);

                        if (result)
                        {
                            while (reader.Read())
                            {
                                ReportEntity item = new ReportEntity();
                                item.GeneratedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.GeneratedDateTime);
                                item.RowGuid = reader.GetGuid(Sql.ReportCollection.Field.RowGuid);
                                item.CollectionRowGuid = reader.GetGuid(Sql.ReportCollection.Field.CollectionRowGuid);
                                item.ReportAttempts = reader.GetInt(Sql.ReportCollection.Field.ReportAttempts);

                                if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedDateTime]))
                                    item.ReportedDateTime = reader.GetDateTime(Sql.ReportCollection.Field.ReportedDateTime);

                                if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportedByName]))
                                    item.ReportedByName = reader.GetString(Sql.ReportCollection.Field.ReportedByName);

                                if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.ReportStatus]))
                                    item.ReportStatus = reader.GetInt(Sql.ReportCollection.Field.ReportStatus);

                                if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Request]))
                                    item.Request = reader.GetBlob(Sql.ReportCollection.Field.Request);

                                if (!Convert.IsDBNull(reader[Sql.ReportCollection.Field.Response]))
                                    item.Response = reader.GetBlob(Sql.ReportCollection.Field.Response);

                                export.Add(item);
                            }
                            result = new DataOKResult(export.Count);
                            reader.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Inserts a row from RowGuid, CollectionRowGuid and Request, and leaves every other column
        /// to the SQL. Request is stored as UTF-16 little-endian bytes, so "ab" becomes 4 bytes.
        /// Request must not be null, because Encoding.GetBytes throws ArgumentNullException on a
        /// null string, which this method returns as a FailedResult.
        /// </summary>
        public static Result TryInsert(IDbClient dbClient, ReportEntity entity)
        {
            Result result = Result.OKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    if (result)
                    {
                        command.CommandText = Sql.ReportCollection.Insert;

                        command.AddParameterWithValue(Sql.Parameter.RowGUID, entity.RowGuid);
                        command.AddParameterWithValue(Sql.Parameter.CollectionRowGUID, entity.CollectionRowGuid);
                        command.AddParameterWithValue(Sql.Parameter.Request, System.Text.UnicodeEncoding.Unicode.GetBytes(entity.Request));

                        // Returns the client's own Result from the execution, so a failing
                        // statement is reported without an exception.
                        result = dbClient.TryExecute(command);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }

            return result;
        }

        /// <summary>
        /// Binds the same three values as TryInsert but runs UpdateByRowGUIDBeforeSend, and the
        /// same rule applies: a null Request ends in a FailedResult.
        /// </summary>
        public static Result TryUpdateBeforeSend(IDbClient dbClient, ReportEntity entity)
        {
            Result result = Result.OKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    string updateSql = Sql.ReportCollection.UpdateByRowGUIDBeforeSend;

                    command.CommandType = CommandType.Text;

                    if (result)
                    {
                        command.CommandText = updateSql;

                        command.AddParameterWithValue(Sql.Parameter.RowGUID, entity.RowGuid);
                        command.AddParameterWithValue(Sql.Parameter.CollectionRowGUID, entity.CollectionRowGuid);
                        command.AddParameterWithValue(Sql.Parameter.Request, System.Text.UnicodeEncoding.Unicode.GetBytes(entity.Request));

                        result = dbClient.TryExecute(command);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }

            return result;
        }

        /// <summary>
        /// Builds the UPDATE text at run time so that columns with no value are left untouched.
        /// ReportedBy, ReportAttempts and RowGUID are always bound, while ReportStatus, Request and
        /// Response are only set when they are non-null on the entity.
        /// </summary>
        public static Result TryUpdateAfterSend(IDbClient dbClient, ReportEntity entity)
        {
            // Left unassigned because both the try path and the catch path assign it before the
            // return.
            Result result;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    // Setting a status also stamps ReportedDateTime from the SQL expression
                    // CurrentUTCDateTime rather than from the client clock. The hard-coded
                    // @ReportStatus name must match Sql.Parameter.ReportStatus for the binding
                    // below to line up.
                    string updateReportedDateTimeSql = (entity.ReportStatus == null) ? "" : ", ReportStatus = @ReportStatus, ReportedDateTime = CurrentUTCDateTime";
                    string updateRequestSql = (entity.Request == null) ? "" : ", Request = @Request";
                    string updateResponseSql = (entity.Response == null) ? "" : ", Response = @Response";

                    // Fills the three placeholders of UpdateByRowGUIDAfterSend in order. For
                    // example, with ReportStatus set, Request null and Response set, the fragments
                    // are the status clause, "" and ", Response = @Response", so only status,
                    // reported time and response change.
                    string updateSql = string.Format(Sql.ReportCollection.UpdateByRowGUIDAfterSend,
                        updateReportedDateTimeSql,
                        updateRequestSql,
                        updateResponseSql);

                    command.CommandType = CommandType.Text;

                    command.CommandText = updateSql;

                    command.AddParameterWithValue(Sql.Parameter.ReportedBy, entity.ReportedBy);

                    // Each optional parameter is added only when its fragment is in the text,
                    // which keeps the parameter list matched to the placeholders the statement
                    // actually uses.
                    if (entity.ReportStatus != null)
                        command.AddParameterWithValue(Sql.Parameter.ReportStatus, entity.ReportStatus);

                    command.AddParameterWithValue(Sql.Parameter.ReportAttempts, entity.ReportAttempts);
                    command.AddParameterWithValue(Sql.Parameter.RowGUID, entity.RowGuid);

                    if (entity.Request != null)
                        command.AddParameterWithValue(Sql.Parameter.Request, System.Text.UnicodeEncoding.Unicode.GetBytes(entity.Request));

                    if (entity.Response != null)
                        command.AddParameterWithValue(Sql.Parameter.Response, System.Text.UnicodeEncoding.Unicode.GetBytes(entity.Response));

                    result = dbClient.TryExecute(command);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }

            return result;
        }

        #endregion

        #region registration information

        /// <summary>
        /// Saves entity as the LICENSEREPORTERCONFIG setting using a pooled client. It reuses the
        /// stored setting when one exists; otherwise it prepares a new one timed from the first
        /// NETGUID setting. It then stamps entity.RegistrationUTCDateTime, which changes the
        /// caller's object, serialises entity to XML, and either updates the stored setting or adds
        /// a new one.
        /// </summary>
        public static Result SaveRegistrationInfo(ReportConfigurationEntity entity)
        {
            Result result = Result.OKResult;
            Setting setting = null;
            IDbClient dbClient = null;
            try
            {
                List<Setting> settingList = null;

                // If no client is obtained, result is false, every later step is skipped, and
                // finally still returns the client.
                result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = AutomationManager.DataAccess.Common.SettingDataAccess.
                        TryGetSettingsByType(dbClient, AutomationManager.Enums.SettingType.LICENSEREPORTERCONFIG, true, out settingList);
                    // A successful lookup that returns an empty list leaves setting null, which
                    // sends control into the creation branch below.
                    if (result && settingList.Count > 0)
                    {
                        setting = settingList[0];
                        result = new DataOKResult(1);
                    }
                }
                if (result)
                {
                    if (setting == null)
                    {
                        // Reads NETGUID settings only to borrow a CurrentUTCDateTime value for
                        // timing the new setting.
                        result = AutomationManager.DataAccess.Common.SettingDataAccess.
                            TryGetSettingsByType(dbClient, AutomationManager.Enums.SettingType.NETGUID, false, out settingList);
                        if (result)
                        {
                            // we don't want to create setting yet so let's temporarily put setting 
                            // here to get the current datetime from database
                            setting = new Setting();
                            setting.SettingType = AutomationManager.Enums.SettingType.LICENSEREPORTERCONFIG;
                            setting.Value = string.Empty;
                            setting.Target = Guid.Empty;
                            // Uses the first NETGUID setting's time when one exists, and falls
                            // back to this machine's DateTime.UtcNow when none does.
                            if (settingList.Count > 0)
                            {
                                setting.CurrentUTCDateTime = settingList[0].CurrentUTCDateTime;
                            }
                            else
                            {
                                setting.CurrentUTCDateTime = DateTime.UtcNow;
                            }
                        }
                    }
                }

                if (result)
                {
                    // don't put this above. at that time we don't have setting.CurrentUTCDateTime value
                    // and we need to use this date time to update entity.RegistrationUTCDateTime
                    entity.RegistrationUTCDateTime = setting.CurrentUTCDateTime;

                    System.Xml.XmlDocument sectionXml = null;

                    // Serialisation failure stops the save, and its Result is returned while the
                    // timestamp already set on entity remains.
                    result = AutomationManager.Entities.Licenses.ReportConfigurationEntity.ToXmlDoc(entity, out sectionXml);
                    if (result)
                    {
                        // Chooses between updating the stored setting under its existing Target
                        // and adding a new setting.
                        if (setting.Target.IsValid())
                        {
                            //found row guid target. we can update setting now
                            result = AutomationManager.DataAccess.Common.SettingDataAccess.
                                TrySaveSetting(dbClient, AutomationManager.Enums.SettingType.LICENSEREPORTERCONFIG, string.Empty, sectionXml, setting.Target);
                        }
                        else
                        {
                            // we need a new guid for target so let's generate one
                            setting.Target = Guid.NewGuid();
                            // The add path puts the XML text in Data1 on the Setting itself, while
                            // the update path above passes the XmlDocument straight to
                            // TrySaveSetting.
                            setting.Data1 = sectionXml.OuterXml;
                            result = AutomationManager.DataAccess.Common.SettingDataAccess.TryAddNewSetting(dbClient, setting);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Builds the failed result before reporting, so whatever HandleException does, the
                // caller still receives a FailedResult.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }
        #endregion
    }
}
