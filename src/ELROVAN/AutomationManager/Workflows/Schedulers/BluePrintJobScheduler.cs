/*
 * Runs an abstract scheduler built around a blueprint, a master job schema whose task XML is cut
 * down to what the product edition allows. TryCreate builds the concrete subclass, lets it
 * validate the template, and stores the schema through the overridable TryCreateSchema. When that
 * stores records, it loads the schema back as the blueprint and filters its tasks. Filtering edits
 * the task XML in place. It first picks the task list or lists, then drops unsupported tasks and
 * any conditional revert markers left with no kept task. CreateImmediateJob later turns the
 * filtered blueprint into a run-now template, so it needs BluePrint to be set first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    public abstract class BluePrintJobScheduler : JobScheduler
    {
        #region Public Methods

        public Guid BluePrintMasterJobId
        {
            // Stays Guid.Empty until a blueprint has been assigned, by either the constructor or
            // TryCreate.
            get { return (BluePrint == null) ? Guid.Empty : BluePrint.JobID; }
        }

        protected MasterJobSchema BluePrint { get; private set; } = null;
        #endregion

        #region Constructors

        protected BluePrintJobScheduler()
            : base()
        { }

        protected BluePrintJobScheduler(MasterJobSchema bluePrint)
            : this()
        {
            BluePrint = bluePrint;
            // A null bluePrint throws here. Edition filtering runs once, at the moment the
            // blueprint is set.
            FilterTasksForEdition(BluePrint.Tasks);
        }
        #endregion

        #region Protected Methods

        protected static Result TryCreate<T>(IDbClient dbClient, IJobTemplate newSchema, out T jobScheduler)
            where T : BluePrintJobScheduler, new()
        {
            // Once the instance is created below, the caller receives it even if validation,
            // storing or loading fails afterwards; in that case its BluePrint is still null.
            jobScheduler = default(T);
            Result result;

            try
            {
                jobScheduler = new T();

                // Validation is abstract and throws to reject a template. The catch below turns
                // that into a FailedResult, so nothing is stored.
                jobScheduler.ValidateSchema(newSchema);

                result = jobScheduler.TryCreateSchema(dbClient, newSchema);

                // The blueprint is loaded only when storing affected records. Otherwise the
                // storing result is returned unchanged and BluePrint stays null.
                if (result.HasRecordsAffected)
                {
                    //// Create the blueprint with all its specifics: the prototype tasks and associated conditions
                    result = MasterJobSchema.TryLoad(dbClient, newSchema.MasterJobId, out MasterJobSchema bluePrint);
                    if (result.HasRecordsAffected)
                    {
                        jobScheduler.BluePrint = bluePrint;
                        FilterTasksForEdition(jobScheduler.BluePrint.Tasks);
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
        #endregion

        #region Methods to handle Product Edition task types

        /// <summary>
        /// Removes unsupported tasks.
        /// </summary>
        /// <param name="xmlJobTaskXml">The Xml of the tasks</param>
        private static void FilterTasksForEdition(XmlDocument xmlJobTaskXml)
        {
            // Editions without a limited task list keep every task, so the XML is left untouched.
            if (ProductEdition.TaskListIsLimited() == false)
            {
                return;
            }

            // A root named "tasks" (in any case) holds several task entries, and each entry's
            // Resource/Properties node is filtered as its own list. Any other root is treated as
            // the list itself.
            if (xmlJobTaskXml.DocumentElement.Name.ToLower() == "tasks")
            {
                foreach (XmlNode xmlNode in xmlJobTaskXml.DocumentElement.ChildNodes)
                {
                    XmlNode xmlResource = xmlNode.SelectSingleNode("Resource");

                    if (xmlResource != null)
                    {
                        XmlNode xmlProperties = xmlResource.SelectSingleNode("Properties");

                        if (xmlProperties != null)
                        {
                            FilterUnsupportedTasks(xmlProperties);
                        }
                    }
                }
            }
            else
            {
                FilterUnsupportedTasks(xmlJobTaskXml.DocumentElement);
            }
        }

        private static void FilterUnsupportedTasks(XmlNode xmlTasks)
        {
            // Nodes are only collected during the loop and are removed afterwards, because
            // removing children while enumerating ChildNodes would break the enumeration.
            List<XmlNode> removeTasks = new List<XmlNode>();
            // Holds a conditional revert marker that is waiting for a kept task. Example: for [M1
            // conditional, T1 unsupported, M2, T2 supported], T1 is removed and M1 stays pending.
            // M2 then removes M1 and becomes pending itself if it is conditional. T2 clears M2, so
            // M1 and T1 are removed.
            XmlNode xmlRevertTask = null;

            foreach (XmlNode xn in xmlTasks.ChildNodes)
            {
                if (XmlOperations.GetBoolAttributeValue(xn, RevertTask.RevertIndicatorAttribute, false))
                {
                    // A new marker arrives before any kept task, so the previous pending marker
                    // guards nothing and is dropped.
                    if (xmlRevertTask != null)
                    {
                        removeTasks.Add(xmlRevertTask);
                        xmlRevertTask = null;
                    }

                    bool isRevertTask = XmlOperations.GetBoolAttributeValue(xn, "IsRevertTask", false);

                    // Only conditional markers that are not revert tasks themselves wait for a
                    // following task. All other markers are kept as they are.
                    if (XmlOperations.GetBoolAttributeValue(xn, "IsConditional", false) && !isRevertTask)
                    {
                        xmlRevertTask = xn;
                    }
                }
                else if (TaskOKForJob(xn.SelectSingleNode("Resource")))
                {
                    if (xmlRevertTask != null)
                    {
                        xmlRevertTask = null;
                    }
                }
                else
                {
                    removeTasks.Add(xn);
                }
            }

            // A marker still pending at the end of the list has no task after it, so it is
            // removed.
            if (xmlRevertTask != null)
            {
                removeTasks.Add(xmlRevertTask);
                xmlRevertTask = null;
            }

            if (removeTasks.Count > 0)
            {
                foreach (XmlNode xmlNode in removeTasks)
                {
                    xmlTasks.RemoveChild(xmlNode);
                }
                removeTasks.Clear();
            }
            removeTasks = null;
        }

        /// <summary>
        /// Receives the task's Resource node, despite the parameter name. A null node, or a false
        /// or missing UsedInJobServer, gives false, which removes the task.
        /// </summary>
        private static bool TaskOKForJob(XmlNode xmlProperties)
        {
            bool usedInJobServer = false;

            if (xmlProperties != null)
            {
                if (XmlOperations.GetBoolNodeValue(xmlProperties, "UsedInJobServer", false))
                {
                    usedInJobServer = ProductEdition.TaskIsSupported(XmlOperations.GetNodeValue(xmlProperties, "TaskID"));
                }
            }
            return usedInJobServer;
        }
        #endregion

        #region Overridden Methods

        protected virtual Result TryCreateSchema(IDbClient dbClient, IJobTemplate template)
        {
            // Default storage, which subclasses can replace. TryCreate continues only when the
            // returned result reports records affected.
            return JobProducer.TryCreateSchema(dbClient, template);
        }

        public virtual Result TryActivateJob(IDbClient dbClient, Guid masterJobId)
        {
            // Default hooks do nothing and report success.
            return Result.OKResult;
        }

        public virtual Result TryFinishJob(IDbClient dbClient, Guid masterJobId, JobStatusType jobStatus, XmlDocument lastExecutedTasks)
        {
            return Result.OKResult;
        }

        protected abstract void ValidateSchema(IJobTemplate schema);

        /// <summary>
        /// Creates the template of a job that runs the blue print's tasks now on the given members.
        /// </summary>
        protected IJobTemplate CreateImmediateJob(JobInvokerType invokerType, WhoSettings who)
        {
            // The invoker links the new job back to the blueprint's job id. Description, module,
            // tasks and flags are all copied from the filtered blueprint.
            var invoker = new JobInvoker(invokerType, BluePrint.JobID);
            var what = new WhatSettings(BluePrint.ModuleId, BluePrint.ModuleName, BluePrint.Tasks, BluePrint.IsRunbook, BluePrint.IsProject);
            WhenSettings when = new WhenImmediate(BluePrint.IsWOL);

            return new JobTemplate(BluePrint.Description, invoker, what, when, who, BluePrint.Flags);
        }
        #endregion
    }
}
