/*
 * Reads and writes rows of the CHANGES table, where each row is a numbered change set (CSN) for
 * one agent, with its FJSN and LJSN, the ParentCSN and ParentLJSN it hangs from, an IsActive flag,
 * timestamps and process guids. Every method takes an IDbClient, builds its own parameterised text
 * command, runs it through TryExecuteReader or TryExecute, and reports through a Result: a
 * DataOKResult carrying a row count on reads, or a FailedResult when an exception is caught, which
 * is also passed to ExceptionHandler. The methods share no state between calls. TryGetNewCSN
 * derives the next number from the highest stored CSN for the agent, and TryCloseChangeSet clears
 * the IsActive flag that TryGetActiveChangeSet filters on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Common;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Job changes data access layer class.
    /// </summary>
    public static class ChangeSetsDataAccess
    {
        #region Public static methods

        #region Query methods

        /// <summary>
        /// Tries to get the change set.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent disposition identifier.</param>
        /// <param name="csn">Change set number.</param>
        /// <param name="changeSetEntity">Change set entity.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetChangeSet(IDbClient dbClient, Guid agentId, int csn, out ChangeSetEntity changeSetEntity)
        {
            // Stays Result.Empty only if nothing below assigns it. After a successful reader call
            // it becomes DataOKResult(1) or DataOKResult(0), so callers can tell a missing row
            // from a failed query.
            var result = Result.Empty();
            // The out value stays default when the query fails or finds no row, so check the
            // result before using the entity.
            changeSetEntity = default(ChangeSetEntity);
            IDataReader dr = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    // AgentId and CSN together identify one change set, so TOP 1 only guards
                    // against duplicates. This is the only read here that loads StartDateTime and
                    // StopDateTime.
                    cmd.CommandText = "SELECT TOP 1 RowId, AgentId, CSN, FJSN, LJSN, ParentCSN, ParentLJSN, IsActive, StartDateTime, StopDateTime FROM CHANGES WHERE AgentId = @AgentId AND CSN = @CSN";

                    cmd.AddParameterWithValue("CSN", csn);
                    cmd.AddParameterWithValue("AgentId", agentId);

                    // The Result converts to a boolean in the check below, and dr is only usable
                    // when that check passes.
                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        if (dr.Read())
                        {
                            changeSetEntity = new ChangeSetEntity
                            {
                                RowId = dr.GetGuid("RowId"),
                                AgentId = dr.GetGuid("AgentId"),
                                CSN = dr.GetInt("CSN"),
                                FJSN = dr.GetInt("FJSN"),
                                LJSN = dr.GetInt("LJSN"),
                                ParentCSN = dr.GetInt("ParentCSN"),
                                ParentLJSN = dr.GetInt("ParentLJSN"),
                                IsActive = dr.GetBoolean("IsActive"),
                                StartDateTime = dr.GetDateTime("StartDateTime"),
                                StopDateTime = dr.GetDateTime("StopDateTime")
                            };
                            // The count 1 marks a found row. The else branch returns 0 rather than
                            // leaving the reader's result, unlike the other single-row reads in
                            // this class.
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }
                        // Closed here as soon as the row is mapped. The finally block still calls
                        // CloseReader in case an exception skipped this line.
                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, including a column missing from the reader, is
                // turned into a failed result instead of being thrown to the caller.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on every path. It takes dr by ref, and dr is still null if the command was
                // never executed.
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        /// <summary>
        /// Tries to get last active change set.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent disposition identifier.</param>
        /// <param name="changeSetEntity">Change set entity.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetActiveChangeSet(IDbClient dbClient, Guid agentId, out ChangeSetEntity changeSetEntity)
        {
            var result = Result.Empty();
            changeSetEntity = default(ChangeSetEntity);
            IDataReader dr = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    // IsActive = 1 skips change sets closed by TryCloseChangeSet. ORDER BY CSN
                    // DESC picks the newest active one, so with active CSNs 2 and 5 the row for 5
                    // is returned.
                    cmd.CommandText = "SELECT TOP 1 RowId, CSN, FJSN, LJSN, ParentCSN, ParentLJSN, IsActive FROM CHANGES " +
                                                "WHERE AgentId = @AgentId AND IsActive = 1 ORDER BY CSN DESC";

                    cmd.AddParameterWithValue("AgentId", agentId);

                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        if (dr.Read())
                        {
                            // AgentId is taken from the parameter rather than read, and
                            // StartDateTime and StopDateTime are not selected, so they keep their
                            // default values in this entity.
                            changeSetEntity = new ChangeSetEntity
                            {
                                RowId = dr.GetGuid("RowId"),
                                AgentId = agentId,
                                CSN = dr.GetInt("CSN"),
                                FJSN = dr.GetInt("FJSN"),
                                LJSN = dr.GetInt("LJSN"),
                                ParentCSN = dr.GetInt("ParentCSN"),
                                ParentLJSN = dr.GetInt("ParentLJSN"),
                                IsActive = dr.GetBoolean("IsActive")
                            };
                            // When no active row exists, result keeps the value returned by
                            // TryExecuteReader and the entity stays default, so callers should
                            // test the entity and not only the result.
                            result = new DataOKResult(1);
                        }

                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        /// <summary>
        /// Tries to get last change set.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent disposition identifier.</param>
        /// <param name="rowId">Row identifier.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetLastChangeSet(IDbClient dbClient, Guid agentId, out Guid rowId)
        {
            var result = Result.Empty();
            rowId = Guid.Empty;
            IDataReader dr = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // The SQL is built by GetTopSelectSql from the column, table, filter and order
                    // parts instead of a literal TOP clause. It returns the RowId of the highest
                    // CSN for the agent, active or not.
                    string sql = dbClient.GetTopSelectSql(1, "RowId", "CHANGES", "AgentId = @AgentId", "CSN DESC", string.Empty);
                    cmd.CommandType = CommandType.Text;

                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("AgentId", agentId);

                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        if (dr.Read())
                        {
                            rowId = dr.GetGuid("RowId");
                            // With no rows for the agent, rowId stays Guid.Empty and the reader's
                            // own result is returned.
                            result = new DataOKResult(1);
                        }

                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        /// <summary>
        /// Gets the number of unprocessed change sets.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent identifer.</param>
        /// <param name="changeSets">Change sets.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetUnprocessedChangeSets(IDbClient dbClient, Guid agentId, out List<ChangeSetEntity> changeSets)
        {
            // Stays null unless the reader call succeeds, so a failed query returns no list rather
            // than an empty one.
            changeSets = default(List<ChangeSetEntity>);
            Result result;
            IDataReader dr = default(IDataReader);

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    var inAgents = string.Empty;
                    // The agent filter is optional: when agentId does not pass IsValid, the clause
                    // is left out and change sets of every agent are returned.
                    if (agentId.IsValid())
                    {
                        // string.Format with no arguments just returns the literal. The clause is
                        // spliced into the {0} slot of the query below, and the value itself stays
                        // a bound parameter.
                        inAgents = string.Format("and C.AgentId = @AgentId");
                    }
                    // Selects change sets with ParentCSN 0 whose CSN has no matching row in
                    // CHANGESPROCESSED. For example, CSNs 1 and 2 with ParentCSN 0 and only CSN 1
                    // processed give a single row for CSN 2.
                    var sqlFormat = @"
                    select
                        C.RowId,
                        C.AgentId,
                        C.ParentCSN,
                        C.ParentLJSN,
                        C.CSN
                    from CHANGES as C
                    where C.ParentCSN = @ParentCSN {0}
                        and C.CSN not in
                        (
                            select CS.CSN
                            from CHANGESPROCESSED as CS
                            where CS.CSN = C.CSN
                        )";

                    var sql = string.Format(sqlFormat, inAgents);

                    cmd.CommandType = CommandType.Text;

                    // ParentCSN is always bound to 0, so change sets that hang off another change
                    // set are never listed here.
                    cmd.AddParameterWithValue("ParentCSN", 0);

                    if (agentId.IsValid())
                    {
                        // Added only when the clause above was added, keeping the parameters in
                        // step with the placeholders in the SQL.
                        cmd.AddParameterWithValue("AgentId", agentId);
                    }

                    cmd.CommandText = sql;

                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        // Created only after a successful query. A query with no matching rows
                        // then yields an empty list and DataOKResult(0).
                        changeSets = new List<ChangeSetEntity>();

                        while (dr.Read())
                        {
                            // Only identity and parent columns are read. FJSN, LJSN, IsActive and
                            // the timestamps keep their default values in these entities.
                            var changeSet = new ChangeSetEntity
                            {
                                RowId = dr.GetGuid("RowId"),
                                AgentId = dr.GetGuid("AgentId"),
                                ParentCSN = dr.GetInt("ParentCSN"),
                                ParentLJSN = dr.GetInt("ParentLJSN"),
                                CSN = dr.GetInt("CSN")
                            };
                            changeSets.Add(changeSet);
                        }
                        dr.Close();
                        // The result's count equals the number of entities in changeSets.
                        result = new DataOKResult(changeSets.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;

        }

        /// <summary>
        /// Tries to the parent change set.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent identifer.</param>
        /// <param name="csn">Change set number.</param>
        /// <param name="parentSequence">Change set parent sequence numbers.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetParentSequence(IDbClient dbClient, Guid agentId, int csn, out ChangeSetInfo parentSequence)
        {
            var result = Result.Empty();
            parentSequence = default(ChangeSetInfo);
            IDataReader dr = default(IDataReader);

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Reads the parent CSN and this change set's own FJSN, so the returned pair
                    // mixes a value of the parent with a value of the child.
                    const string sql = "Select ParentCSN, FJSN From CHANGES Where AgentId = @AgentId and CSN = @CSN";

                    cmd.AddParameterWithValue("AgentId", agentId);
                    cmd.AddParameterWithValue("CSN", csn);
                    cmd.CommandText = sql;

                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        if (dr.Read())
                        {
                            var parentCsn = dr.GetInt("ParentCSN");
                            var fjsn = dr.GetInt("FJSN");
                            // For example, a row with ParentCSN 3 and FJSN 41 gives
                            // ChangeSetInfo(3, 41). If no row matches, the out value stays default
                            // and the reader's result is returned.
                            parentSequence = new ChangeSetInfo(parentCsn, fjsn);
                            result = new DataOKResult(1);
                        }

                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        /// <summary>
        /// Tries to get new CSN.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent identifer.</param>
        /// <param name="newCSN">New CSN.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetNewCSN(IDbClient dbClient, Guid agentId, out int newCSN)
        {
            var result = Result.Empty();
            newCSN = 0;
            IDataReader dr = default(IDataReader);

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Only the highest existing CSN for this agent is read. Numbering is per
                    // agent, so different agents can hold the same CSN.
                    const string sql = "Select Top 1 CSN From CHANGES Where AgentId = @AgentId Order By CSN Desc";

                    cmd.AddParameterWithValue("AgentId", agentId);
                    cmd.CommandText = sql;

                    // Starting value for an agent with no change sets. It is set before the query,
                    // so a failed query also leaves 1 in the out value, and callers must check the
                    // result first.
                    newCSN = 1;

                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        if (dr.Read())
                        {
                            newCSN = dr.GetInt("CSN");
                            // The next number is one past the highest stored, so if the agent's
                            // highest CSN is 7, newCSN becomes 8.
                            newCSN = newCSN + 1;
                        }
                        dr.Close();
                        // Reports a count of 1 whether or not a row was found, because a fresh
                        // agent still gets a valid number (1).
                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        /// <summary>
        /// Tries to get child change sets.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent identifer.</param>
        /// <param name="sequence">Change set sequence.</param>
        /// <param name="childCSNs">Child CSNs.</param>
        /// <returns>Result instance.</returns>
        public static Result TryGetChildChangeSets(IDbClient dbClient, Guid agentId, ChangeSetInfo sequence, out List<int> childCSNs)
        {
            var result = Result.Empty();
            childCSNs = default(List<int>);
            IDataReader dr = default(IDataReader);

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Children are the change sets whose ParentCSN and ParentLJSN equal the given
                    // sequence's CSN and JSN, so a child is tied to a specific point in its parent
                    // and not just to the parent number.
                    const string sql = "Select CSN, ParentCSN From CHANGES Where ParentCSN = @ParentCSN and ParentLJSN = @ParentLJSN and AgentId = @AgentId";

                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("ParentCSN", sequence.CSN);
                    cmd.AddParameterWithValue("ParentLJSN", sequence.JSN);
                    cmd.AddParameterWithValue("AgentId", agentId);

                    result = dbClient.TryExecuteReader(cmd, out dr);

                    if (result)
                    {
                        childCSNs = new List<int>();

                        while (dr.Read())
                        {
                            var csn = dr.GetInt("CSN");
                            var parentCsn = dr.GetInt("ParentCSN");
                            // A row whose CSN equals its own ParentCSN points back at itself. It
                            // is skipped so the sequence is not reported as its own child, e.g.
                            // for sequence (3, 40) a row with CSN 3 is dropped and a row with CSN
                            // 5 is kept.
                            if (csn == parentCsn)
                            {
                                continue;
                            }
                            childCSNs.Add(csn);
                        }

                        dr.Close();
                        // The count excludes the skipped self-references.
                        result = new DataOKResult(childCSNs.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        #endregion

        #region Manipulation methods

        /// <summary>
        /// Tries to insert change set.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent disposition identifier.</param>
        /// <param name="changeSetEntity">Change set entity.</param>
        /// <returns>Result instance.</returns>
        public static Result TryInsertChangeSet(IDbClient dbClient, Guid agentId, ChangeSetEntity changeSetEntity)
        {
            var result = Result.Empty();

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // LJSN and ProcessGuid-related status columns other than ProcessGuid are not
                    // written here. FJSN is always stored as 0, whatever the entity holds.
                    const string sql = "Insert Into CHANGES " +
                                            "(FJSN,AgentId,CSN,ParentCSN,ParentLJSN,IsActive,RowId,StopDateTime,StartDateTime,ProcessGuid) " +
                                            "Values (@FJSN,@AgentId,@CSN,@ParentCSN,@ParentLJSN,@IsActive,@RowId,@StopDateTime,@StartDateTime,@ProcessGuid)";

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("FJSN", 0);
                    // The agentId argument is stored rather than changeSetEntity.AgentId, so the
                    // two need not match.
                    cmd.AddParameterWithValue("AgentID", agentId);
                    cmd.AddParameterWithValue("CSN", changeSetEntity.CSN);
                    cmd.AddParameterWithValue("ParentLJSN", changeSetEntity.ParentLJSN);
                    cmd.AddParameterWithValue("ParentCSN", changeSetEntity.ParentCSN);
                    cmd.AddParameterWithValue("RowId", changeSetEntity.RowId);
                    // The stop and start timestamps are fixed values set on insert. The entity's
                    // own StartDateTime and StopDateTime are ignored. TryUpdateChangeSet can later
                    // fill StartDateTime.
                    cmd.AddParameterWithValue("StopDateTime", 0);
                    cmd.AddParameterWithValue("StartDateTime", Constants.NullDate);
                    cmd.AddParameterWithValue("IsActive", changeSetEntity.IsActive);
                    cmd.AddParameterWithValue("ProcessGuid", changeSetEntity.ProcessGuid);
                    // TryExecute is called with true, as in every write in this class. Its result
                    // is returned as is, with no row-count check.
                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to start change.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="rowId">Row identifier.</param>
        /// <param name="changeSetInfo">Change set info.</param>
        /// <returns>Result instance.</returns>
        public static Result TryUpdateChangeSet(IDbClient dbClient, Guid rowId, AgentJobChangeSetInfo changeSetInfo)
        {
            var result = Result.Empty();

            try
            {
                // First lets update JobStartTime for the change set. If this fails, no point of going any further.
                using (var cmd = dbClient.GetCommand())
                {
                    // StartDateTime becomes the earliest StartDateTime in AGENTJOBSTREAMSTATISTICS
                    // for streams that started from this change set and share its
                    // AutomationJobGuid. coalesce keeps the current value when no such statistics
                    // exist, so the row is still updated.
                    cmd.CommandType = CommandType.Text;
                    const string sql = @"
                    update
                        CHANGES
                    set
                        StartDateTime = coalesce(
                            (
                            select
                                min(AJSS.StartDateTime)
                            from AGENTJOBSTREAMSTATISTICS AJSS
                                inner join CHANGES C on AJSS.AutomationJobGuid = C.AutomationJobGuid
                                    and AJSS.FromChangeSetRowId = C.RowId
                            where C.RowId = @RowId),
                            StartDateTime)
                    where RowId = @RowId;";

                    cmd.CommandText = sql;
                    // This parameter is bound but not referenced by the SQL above. Only RowId is
                    // used.
                    cmd.AddParameterWithValue("final_jsn", changeSetInfo.JSN);
                    cmd.AddParameterWithValue("RowId", rowId);
                    result = dbClient.TryExecute(cmd, true);
                }

                // The second update runs only when the first touched a row. An unknown rowId
                // therefore leaves final_jsn unwritten and returns the first update's result.
                if (result.HasRecordsAffected)
                {
                    using (var cmd = dbClient.GetCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        // Records changeSetInfo.JSN as the final JSN of the change set.
                        const string sql = "update CHANGES set final_jsn = @final_jsn where RowId = @RowId";

                        cmd.CommandText = sql;

                        cmd.AddParameterWithValue("final_jsn", changeSetInfo.JSN);
                        cmd.AddParameterWithValue("RowId", rowId);

                        var updateResult = dbClient.TryExecute(cmd, true);

                        // A failed second update replaces the result. A successful one leaves the
                        // first update's result in place, so the returned record count comes from
                        // the StartDateTime update.
                        if (!updateResult)
                        {
                            result = updateResult;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to close change.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="rowId">Row identifier.</param>
        /// <returns>Result instance.</returns>
        public static Result TryCloseChangeSet(IDbClient dbClient, Guid rowId)
        {
            var result = Result.Empty();

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Clearing IsActive removes the change set from TryGetActiveChangeSet. The row
                    // itself is kept, so TryGetChangeSet and TryGetLastChangeSet still find it.
                    const string sql = "Update CHANGES Set IsActive = 0 Where RowId = @RowId";

                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("RowId", rowId);
                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to delete the change set table data for the agent.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="agentId">Agent identifier.</param>
        /// <returns>Result instance.</returns>
        public static Result TryDeleteForAgent(IDbClient dbClient, Guid agentId)
        {
            var result = Result.Empty();

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Removes every change set of the agent, active or not. Related rows such as
                    // CHANGESPROCESSED entries are not touched by this statement.
                    const string sql = "Delete From CHANGES Where AgentId = @AgentId";

                    cmd.CommandText = sql;
                    cmd.AddParameterWithValue("AgentId", agentId);
                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to set current process guid.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="rowId">Row identifier.</param>
        /// <param name="currentProcessGuid">Current process guid</param>
        /// <returns>Result instance.</returns>
        public static Result TrySetCurrentProcessGuid(IDbClient dbClient, Guid rowId, Guid currentProcessGuid)
        {
            var result = Result.Empty();

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Assigns the running process guid and resets CurrentJobStatus to
                    // Constants.ZeroGuid in the same statement, so a status from an earlier
                    // process does not stay attached to the new one.
                    const string sql = "Update CHANGES Set CurrentProcessGuid = @CurrentProcessGuid, CurrentJobStatus = @CurrentJobStatus Where RowId = @RowId";

                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("CurrentProcessGuid", currentProcessGuid);
                    cmd.AddParameterWithValue("CurrentJobStatus", Constants.ZeroGuid);
                    cmd.AddParameterWithValue("RowId", rowId);
                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to set final process guid.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="rowId">Row identifier.</param>
        /// <param name="currentProcessGuid">Current Process Guid.</param>
        /// <param name="finalProcessGuid">Final process guid.</param>
        /// <returns>Result instance.</returns>
        public static Result TrySetFinalProcessGuid(IDbClient dbClient, Guid rowId, Guid currentProcessGuid, Guid finalProcessGuid)
        {
            var result = Result.Empty();

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The CurrentProcessGuid condition means only the process recorded by
                    // TrySetCurrentProcessGuid can set the final guid. If another process has
                    // since taken the row, no row is updated.
                    const string sql = "Update CHANGES Set FinalProcessGuid = @FinalProcessGuid, CurrentJobStatus = @CurrentJobStatus " +
                                            "Where RowId = @RowId And CurrentProcessGuid = @CurrentProcessGuid";

                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("CurrentProcessGuid", currentProcessGuid);
                    cmd.AddParameterWithValue("FinalProcessGuid", finalProcessGuid);
                    // CurrentJobStatus is reset at the same moment the final guid is recorded.
                    cmd.AddParameterWithValue("CurrentJobStatus", Constants.ZeroGuid);
                    cmd.AddParameterWithValue("RowId", rowId);

                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to reset process guid.
        /// </summary>
        /// <param name="dbClient">Database client instance.</param>
        /// <param name="currentProcessGuid">Current process guid.</param>
        /// <returns>Result instance.</returns>
        public static Result TryResetProcessGuid(IDbClient dbClient, Guid currentProcessGuid)
        {
            var result = Result.Empty();

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Matches on CurrentProcessGuid and not on RowId, so every change set of any
                    // agent currently held by that process has its CurrentJobStatus reset in one
                    // statement. The process guids themselves stay as they are.
                    const string sql = "Update CHANGES Set CurrentJobStatus = @CurrentJobStatus Where CurrentProcessGuid = @CurrentProcessGuid";

                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("CurrentJobStatus", Constants.ZeroGuid);
                    cmd.AddParameterWithValue("CurrentProcessGuid", currentProcessGuid);
                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion

        #endregion
    }
}
