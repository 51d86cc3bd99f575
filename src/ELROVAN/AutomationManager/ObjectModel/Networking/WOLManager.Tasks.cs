/*
 * Runs the wake-on-LAN jobs that are due. It loads the job list from the database, skips jobs that
 * are done or scheduled later than now, and passes each remaining job to TryPerformWakeOnLanTask
 * with the given port and method. The first failed result stops the loop and is returned
 * unchanged.
 */
using System;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Networking
{
    public static partial class WOLManager
    {
        /// <summary>
        /// Wakes the agents of the unfinished wake-on-LAN jobs whose moment has come.
        /// </summary>
        /// <returns>The number of jobs whose agents were woken.</returns>
        public static Result TryPerformWakeOnLanTasks(IDbClient dbClient, int port, WakeOnLanMethodType method)
        {
            try
            {
                WOLTaskList tasks;
                Result result = TryLoadWakeOnLanTasks(dbClient, new WOLTaskList(), out tasks);
                if (!result)
                {
                    return result;
                }

                int performed = 0;
                foreach (WOLTask task in tasks)
                {
                    // The job's Event is compared with local time from DateTime.Now, so a job
                    // whose moment has not come is left for a later call.
                    if (task.Done || task.Event > DateTime.Now)
                    {
                        continue;
                    }

                    result = TryPerformWakeOnLanTask(dbClient, task, port, method);
                    if (!result)
                    {
                        return result;
                    }

                    // A successful call only counts if it left the task marked done.
                    if (task.Done)
                    {
                        performed++;
                    }
                }

                return new DataOKResult(performed);
            }
            catch (Exception exception)
            {
                // Exceptions are passed to the shared handler and returned as a FailedResult, so
                // callers never see them thrown.
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
        }
    }
}
