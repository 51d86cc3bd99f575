/*
 * Builds a project template from one project, taken either from a supplied template's tasks or
 * from the database. The project is filtered to the rescheduled tasks, placed in a TaskEcosystem,
 * given the input parameters and turned into task XML. The overload without a client rents one
 * from Datastore.ClientPool and returns it in a finally block, and the other overloads delegate to
 * the full TryLoad.
 */
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WhatBuilders = ELROVAN.AutomationManager.ObjectModel.TaskSystem.XmlBuilder;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class WhatProject : WhatSettings
    {
        /// <summary>
        /// Sets the flags for a project that is not a runbook.
        /// </summary>
        private WhatProject(Guid id, string name, XmlDocument tasks) : base(id, name, tasks, isRunbook: false, isProject: true)
        {
        }

        public static Result TryLoad(Guid projectId, JobInputParameterList inputParameters, out WhatProject whatProject)
        {
            whatProject = null;
            Result result;
            IDbClient dbClient = null;

            try
            {
                // A failed rental becomes the returned result and no load is attempted; the client
                // is still handed back in the finally block.
                if ((result = Datastore.ClientPool.TryGetClient(out dbClient)).Success)
                {
                    result = TryLoad(dbClient, projectId, inputParameters, out whatProject);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        public static Result TryLoad(IDbClient dbClient, Guid projectId, JobInputParameterList inputParameters, out WhatProject whatProject)
        {
            return TryLoad(dbClient, projectId, inputParameters, null, out whatProject);
        }

        /// <summary>
        /// Loads project tasks as .What string.
        /// </summary>
        /// <param name="dbClient">IDbClient instance to access Automation Manager database.</param>
        /// <param name="projectId">Project id to load.</param>
        /// <param name="inputParameters">Input parameters to load a state of project on Automation Manager/Device/User level.</param>
        /// <param name="rescheduledTasks">Job tasks to be executed.</param>
        /// <param name="whatProject">Loaded project template.</param>
        /// <returns>Result of loading the project.</returns>
        public static Result TryLoad(IDbClient dbClient, Guid projectId, JobInputParameterList inputParameters, List<Tuple<string, string>> rescheduledTasks, out WhatProject whatProject, WhatSettings what = null)
        {
            whatProject = null;
            Result result;

            try
            {
                Project project;

                // With a supplied template, the first project found in its tasks is used and
                // marked as one record; if none is found, First throws and the catch turns that
                // into a failed result.
                if (what != null)
                {
                    project = Project.LoadProjectsFromTasks(what.Tasks).First();
                    result = new DataOKResult(1);
                }
                else
                {
                    result = Project.TryLoad(dbClient, projectId, out project);
                }


                // No records means nothing was loaded, so the load result is returned with
                // whatProject still null.
                if (result.HasRecordsAffected)
                {
                    // Filtering happens before the ecosystem is built, so the ecosystem receives
                    // the already filtered project.
                    project.FilterTasks(rescheduledTasks);

                    TaskEcosystem taskEcosystem = new TaskEcosystem();

                    taskEcosystem.AddMember(project, ResolveOption.None);

                    if (inputParameters != null)
                    {
                        taskEcosystem.ProcessInputParameters(inputParameters);
                    }

                    XmlDocument xml = WhatBuilders.CreateTasks(taskEcosystem);

                    // If the builder returns null, the load result is still returned as is and
                    // whatProject stays null.
                    if (xml != null)
                    {
                        // The template uses the projectId argument, not an id read from the
                        // project, even when the project came from a supplied template.
                        whatProject = new WhatProject(projectId, project.Name, xml);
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
    }
}
