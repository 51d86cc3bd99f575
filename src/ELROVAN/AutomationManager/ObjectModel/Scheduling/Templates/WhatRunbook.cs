/*
 * Builds a runbook template from a runbook loaded from the database. The loader places the runbook
 * in a TaskEcosystem to apply the input parameters. It then resolves special functions in each
 * runbook parameter's values and builds job XML from the runbook itself. The overload without a
 * client rents one from Datastore.ClientPool and returns it in a finally block.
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
using System.Xml;
using WhatBuilders = ELROVAN.AutomationManager.ObjectModel.TaskSystem.XmlBuilder;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class WhatRunbook : WhatSettings
    {
        /// <summary>
        /// Only the runbook flag is passed to the base.
        /// </summary>
        private WhatRunbook(Guid id, string name, XmlDocument tasks) : base(id, name, tasks, isRunbook: true)
        {
        }

        public static Result TryLoad(Guid runbookId, JobInputParameterList inputParameters, out WhatRunbook whatRunbook)
        {
            whatRunbook = null;
            Result result;
            IDbClient dbClient = null;

            try
            {
                // A failed rental is returned as the result without loading, and the client is
                // still handed back in the finally block.
                if ((result = Datastore.ClientPool.TryGetClient(out dbClient)).Success)
                {
                    result = TryLoad(dbClient, runbookId, inputParameters, out whatRunbook);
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
        /// Loads runbook tasks as .What string.
        /// </summary>
        /// <param name="dbClient">IDbClient instance to access Automation Manager database.</param>
        /// <param name="runbookId">Runbook id to load.</param>
        /// <param name="inputParameters">Input parameters to load a state of runbook on Automation Manager/Device/User level.</param>
        /// <param name="whatRunbook">Loaded runbook template.</param>
        /// <returns>Result of loading the runbook.</returns>
        public static Result TryLoad(IDbClient dbClient, Guid runbookId, JobInputParameterList inputParameters, out WhatRunbook whatRunbook, WhatSettings what = null)
        {
            whatRunbook = null;
            Result result;

            try
            {
                result = Runbook.TryLoad(dbClient, runbookId, out Runbook runbook);

                // Without records, the load result is returned and whatRunbook stays null.
                if (result.HasRecordsAffected)
                {
                    TaskEcosystem taskEcosystem = new TaskEcosystem();

                    taskEcosystem.AddMember(runbook, ResolveOption.None);

                    if (inputParameters != null)
                    {
                        taskEcosystem.ProcessInputParameters(inputParameters);
                    }

                    // Runs after the input parameters are processed, so the values parsed are the
                    // ones the parameters hold at that point. Each parameter gets a new
                    // ParameterValues whose three values pass through
                    // Functions.ParseSpecialFunctions, with the Value1Encrypted flag copied
                    // unchanged.
                    foreach (IParameter parameter in runbook.Parameters)
                    {
                        ParameterValues parameterValues = parameter.Values;

                        ParameterValues parameterValuesNoFunct = new ParameterValues(
                            value1: Functions.ParseSpecialFunctions(parameterValues.Value1),
                            value2: Functions.ParseSpecialFunctions(parameterValues.Value2),
                            value3: Functions.ParseSpecialFunctions(parameterValues.Value3),
                            value1Encrypted: parameterValues.Value1Encrypted);

                        parameter.Values = parameterValuesNoFunct;
                    }

                    // The XML is built from the runbook itself with CreateJobs, not from the
                    // ecosystem, and uses the parameter values just replaced.
                    XmlDocument xml = WhatBuilders.CreateJobs(runbook);

                    // Unlike the module and project loaders, this creates the template without
                    // checking the XML for null.
                    whatRunbook = new WhatRunbook(runbookId, runbook.Name, xml);
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including any raised while parsing parameter values, are passed to
                // ExceptionHandler and turned into a failed result.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
