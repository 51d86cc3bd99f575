/*
 * Reads, bulk-inserts and deletes rows of the PROJECT_MODULES table for one project guid through
 * an IDbClient. Reading maps each row to a ProjectModuleEntity; creation inserts one row per
 * module inside a single transaction; deletion removes every row for the guid. All three methods
 * catch exceptions, turn them into a FailedResult and pass them to ExceptionHandler, so callers
 * check the returned Result instead of catching.
 */
using ELROVAN.AutomationManager.Entities.Jobs;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace ELROVAN.AutomationManager.DataAccess.Repository {
    public static class ProjectModulesDataAccess {
        private const String SQL_SELECT_MODULES = @"
            SELECT pm.Guid, pm.ModuleGuid, pm.[Order], pm.Enabled
            FROM PROJECT_MODULES pm
            WHERE pm.ProjectGuid = @ProjectGuid
        ";

        /// <summary>
        /// On success the result is a DataOKResult carrying the row count; a project with no rows
        /// gives an empty list and a count of 0.
        /// </summary>
        public static Result TryGetProjectModulesData(IDbClient dbClient, Guid projectId, out IEnumerable<ProjectModuleEntity> entities) {
            Result result = default;

            List<ProjectModuleEntity> tmpEntities = null;
            // The out value stays null unless every row has been read, because the filled list is
            // only published after the reader loop ends.
            entities = tmpEntities;

            IDataReader dr = null;
            try {
                using (IDbCommand cmd = dbClient.GetCommand()) {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SQL_SELECT_MODULES;

                    cmd.AddParameterWithValue("@ProjectGuid", projectId);

                    result = dbClient.TryExecuteReader(cmd, out dr, true);

                    if (result) {
                        tmpEntities = new List<ProjectModuleEntity>();
                        while (dr.Read()) {
                            ProjectModuleEntity entity = new ProjectModuleEntity() {
                                ProjectGuid = projectId,
                                RowGuid = dr.GetGuid("Guid"),
                                ModuleGuid = dr.GetGuid("ModuleGuid"),
                                Order = dr.GetInt("Order"),
                                Enabled = dr.GetBoolean("Enabled")
                            };

                            tmpEntities.Add(entity);
                        }
                        dr.Close();

                        entities = tmpEntities;

                        result = new DataOKResult(tmpEntities.Count);
                    }
                }
            } catch (Exception exc) {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            } finally {
                // Runs on every path, so the reader is also handed back when a Read or a column
                // conversion throws partway through the rows.
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        private const String SQL_INSERT_PROJECT_MODULE = @"
            INSERT INTO PROJECT_MODULES (
                ProjectGuid,
                [Order],
                Guid,
                ModuleGuid,
                Enabled
            ) VALUES (
                @ProjectGuid,
                @Order,
                @Guid,
                @ModuleGuid,
                @Enabled
            )";

        /// <summary>
        /// Rows take Order values from 1 in enumeration order, so three module ids get orders 1, 2
        /// and 3, each with a new row Guid and Enabled set to true. The success result carries the
        /// number of inserted rows, and an empty sequence commits with a count of 0.
        /// </summary>
        public static Result TryCreateTemporaryProject(IDbClient dbClient, Guid masterJobId, IEnumerable<Guid> moduleIds) {
            Result result;

            // The flag is true from the start of the transaction until it is explicitly committed
            // or rolled back, so the finally block rolls back if an exception escapes the insert
            // loop.
            Boolean rollbackTransaction = false;
            try {
                result = dbClient.TryBeginTransaction();

                if (result) {
                    rollbackTransaction = true;

                    //INSERT PROJECT_MODULES
                    int order = 0;
                    foreach (Guid moduleId in moduleIds) {
                        order++;
                        using (IDbCommand cmd = dbClient.GetCommand()) {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = SQL_INSERT_PROJECT_MODULE;

                            cmd.AddParameterWithValue("@ProjectGuid", masterJobId);
                            cmd.AddParameterWithValue("@ModuleGuid", moduleId);
                            cmd.AddParameterWithValue("@Order", order);
                            cmd.AddParameterWithValue("@Enabled", true);
                            cmd.AddParameterWithValue("@Guid", Guid.NewGuid());

                            result = dbClient.TryExecute(cmd, true);
                        }

                        // Stops at the first failed insert; the else branch then rolls back the
                        // rows already inserted in this transaction.
                        if (!result) break;
                    }

                    if (result) {
                        result = dbClient.TryCommitTransaction();
                        if (result) result = new DataOKResult(order);
                    }
                    else {
                        dbClient.RollbackTransaction();
                    }

                    // Cleared so the finally block does not roll back a second time after the
                    // explicit commit or rollback.
                    rollbackTransaction = false;
                }
            } catch (Exception exc) {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
                // The finally block still runs before this return, rolling back when the flag is
                // set.
                return result;
            } finally {
                if (rollbackTransaction) dbClient.RollbackTransaction();
            }

            return result;
        }

        /// <summary>
        /// Removes every module row for the project in a single statement outside any transaction;
        /// the result is whatever TryExecute returns.
        /// </summary>
        public static Result TryDeleteTemporaryProject(IDbClient dbClient, Guid masterJobId) {
            Result result = default;
            try {
                using (IDbCommand cmd = dbClient.GetCommand()) {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "DELETE FROM PROJECT_MODULES WHERE ProjectGuid = @ProjectGuid";
                    cmd.AddParameterWithValue("@ProjectGuid", masterJobId);
                    result = dbClient.TryExecute(cmd, true);
                }
            } catch (Exception exc) {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }
    }
}
