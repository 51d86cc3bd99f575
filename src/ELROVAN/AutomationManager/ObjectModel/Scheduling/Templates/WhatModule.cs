/*
 * Builds a WhatSettings template that holds the combined task XML of one or more modules. Every
 * overload ends in the TryLoad that takes a database client and a list of ids. Overloads without a
 * client rent one from Datastore.ClientPool and return it when done, and single-id overloads wrap
 * the id in a one-element list. The main loader takes each module from a supplied template's tasks
 * or from the database. It adds the modules that have visible tasks to one TaskEcosystem, applies
 * the input parameters once, and turns the ecosystem into XML for the new template.
 */
using ELROVAN.AutomationManager.Common;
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
    public class WhatModule : WhatSettings
    {
        /// <summary>
        /// Private, so instances come only from TryLoad; ids holds every requested module id and
        /// name holds the comma-joined module names.
        /// </summary>
        private WhatModule(IEnumerable<Guid> ids, string name, XmlDocument tasks) : base(ids, name, tasks)
        {
        }

        public static Result TryLoad(Guid moduleId, JobInputParameterList inputParameters, out WhatModule whatModule)
        {
            return TryLoad(new List<Guid>() { moduleId }, inputParameters, out whatModule);
        }

        public static Result TryLoad(IDbClient dbClient, Guid moduleId, JobInputParameterList inputParameters, out WhatModule whatModule)
        {
            return TryLoad(dbClient, new List<Guid>() { moduleId }, inputParameters, null, out whatModule);
        }

        public static Result TryLoad(IDbClient dbClient, Guid moduleId, JobInputParameterList inputParameters, List<Tuple<string, string>> rescheduledTasks, out WhatModule whatModule)
        {
            return TryLoad(dbClient, new List<Guid>() { moduleId }, inputParameters, rescheduledTasks, out whatModule);
        }

        /// <summary>
        /// The finally block hands the client back to the pool whether the load succeeded, failed
        /// or threw. If renting fails, that failed result is returned and whatModule stays null.
        /// </summary>
        public static Result TryLoad(IList<Guid> moduleIds, JobInputParameterList inputParameters, out WhatModule whatModule)
        {
            whatModule = null;
            Result result;
            IDbClient dbClient = null;

            try
            {
                if ((result = Datastore.ClientPool.TryGetClient(out dbClient)).Success)
                {
                    result = TryLoad(dbClient, moduleIds, inputParameters, null, out whatModule);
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

        /// <summary>
        /// Loads module tasks as .What string.
        /// </summary>
        /// <param name="dbClient">IDbClient instance to access Automation Manager database.</param>
        /// <param name="moduleIds">Module id to load.</param>
        /// <param name="inputParameters">Input parameters to load a state of module on Automation Manager/Device/User level.</param>
        /// <param name="rescheduledTasks">Job tasks to be executed.</param>
        /// <param name="whatModule">Loaded module template, or null on failure.</param>
        /// <returns>Result with the number of loaded modules that have visible tasks.</returns>
        public static Result TryLoad(IDbClient dbClient, IList<Guid> moduleIds, JobInputParameterList inputParameters, List<Tuple<string, string>> rescheduledTasks, out WhatModule whatModule, WhatSettings what = null)
        {
            // The output starts as null and is set back to null at the end on any failure, so a
            // failed call never hands out a partly built template.
            whatModule = null;

            Result result;
            string description = string.Empty;
            // taskCount counts the modules added to the ecosystem and becomes the count in the
            // success result. tasks is a running total of the tasks in modules already processed.
            int taskCount = default, tasks = default;
            Dictionary<Guid, Module> customModules = default;

            try
            {
                TaskEcosystem taskEcosystem = new TaskEcosystem();

                // Starts as a success with zero records, so an empty id list skips the loop and
                // still reaches the XML step as a success.
                result = new DataOKResult(0);
                customModules = null;

                // When a template is supplied, modules found in its task XML take precedence over
                // stored copies, and ids not found there fall back to the database.
                if (what != null)
                {
                    customModules = Module.LoadModulesFromTasks(what.Tasks);
                }

                foreach (Guid moduleId in moduleIds)
                {
                    Module module = null;

                    if (customModules != null)
                    {
                        if (customModules.TryGetValue(moduleId, out module) && module != null)
                        {
                            // Marks the in-memory hit as one record so the HasRecordsAffected
                            // branch below treats it the same as a database load.
                            result = new DataOKResult(1);
                        }
                    }

                    if (module == null)
                    {
                        result = Module.TryLoad(dbClient, moduleId, out module);
                    }

                    // The first failing load stops the loop and skips XML building, so modules
                    // processed before it are discarded as well.
                    if (!result)
                    {
                        break;
                    }

                    if (result.HasRecordsAffected)
                    {
                        // Taken before FilterTasks, so the running total counts each module's full
                        // task list; with modules of 3 and 2 tasks, the second is filtered with an
                        // offset of 3.
                        int taskCountInModule = module.Tasks.Count;

                        // Every loaded module adds its name, even one that is later left out of
                        // the ecosystem because it has no visible tasks.
                        description = string.IsNullOrEmpty(description) ? module.Name : $"{description}, {module.Name}";

                        if (rescheduledTasks != null && rescheduledTasks.Any())
                        {
                            module.FilterTasks(rescheduledTasks, tasks);
                        }

                        // A module whose remaining tasks are all hidden, or that has none left
                        // after filtering, is neither added nor counted.
                        if (module.Tasks.Any(t => !t.IsHidden))
                        {
                            taskCount++;
                            taskEcosystem.AddMember(module, ResolveOption.None);
                        }

                        tasks += taskCountInModule;
                    }
                    else if (module == null)
                    {
                        result = new FailedResult($"Module with Guid '{moduleId}' was not loaded.");
                        break;
                    }
                }

                if (result)
                {
                    // Input parameters are applied once to the whole ecosystem, after all modules
                    // have been added.
                    if (inputParameters != null)
                    {
                        taskEcosystem.ProcessInputParameters(inputParameters);
                    }

                    var xml = WhatBuilders.CreateTasks(taskEcosystem);

                    if (xml != null)
                    {
                        // The template keeps the full requested id list, including ids whose
                        // modules were left out.
                        whatModule = new WhatModule(moduleIds, description, xml);

                        // Replaces the last per-module result with the number of modules that had
                        // visible tasks; if the builder returned null, the last per-module result
                        // is returned with no template.
                        result = new DataOKResult(taskCount);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            if (!result)
            {
                whatModule = null;
            }

            return result;
        }
    }
}
