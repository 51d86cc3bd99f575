/*
 * Builds a project, meaning a container of modules with project parameters and per-module
 * conditions, from one of three sources: a stored ProjectData record whose modules are loaded from
 * the database by Guid, the tasks XML of a master job, or a flat list of task nodes. The static
 * TryLoad and TryLoadFromJob overloads either borrow a pooled database client and return it in a
 * finally block, or work with a client the caller passes in. They report outcome through Result
 * objects instead of throwing. LoadProjectsFromTasks cuts a run of sibling task nodes into groups
 * and turns each group into a Project through LoadTaskList. Modules live in the inherited Members
 * collection together with a row guid and a condition, and Modules, GetModuleAtIndex and
 * FilterTasks read or prune that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Databridge;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.ExtensionMethods;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.DataAccess.Repository;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public partial class Project : AbstractTaskSystemContainer
    {
        #region Properties

        /// <summary>
        /// Backing record for the project; it can be null, for example after the task-list
        /// constructor, which never assigns it, and the Properties getter guards against that.
        /// </summary>
        private ProjectData Entity { get; set; }

        /// <summary>
        /// Returns the stored project properties, or a placeholder document when none are loaded
        /// </summary>
        public XmlDocument Properties
        {
            get
            {
                if (Entity == null || Entity.Properties == null || Entity.Properties.DocumentElement == null)
                {
                    // A new placeholder document is built on every read, so callers may modify it
                    // freely.
                    return GalvoMex.XmlOperations.CreateDocument("<Unsaved />", XmlEncodingType.UTF_16);
                }
                // The result is parsed from the outer XML text rather than being Entity.Properties
                // itself, so edits to the returned document do not reach the stored record.
                return GalvoMex.XmlOperations.CreateDocument(Entity.Properties.DocumentElement.OuterXml, XmlEncodingType.UTF_16);
            }
        }

        public override string Description { get; set; }

        public bool LimitInvoke { get; set; }

        public bool GeneratedProject { get; set; }

        /// <summary>
        /// Projects within jobs show the job guid
        /// </summary>
        public override Guid JobGuid
        {
            // Container is the membership record that holds this project; its Parent supplies the
            // job key, and a project outside a container, or in one without a parent, reports
            // Guid.Empty.
            get { return Container != null && Container.Parent != null ? Container.Parent.Key : Guid.Empty; }
        }

        public override string JobName
        {
            get { return Container != null && Container.Parent != null ? Container.Parent.Name : string.Empty; }
        }

        /// <summary>
        /// Projects within jobs show the association row guid
        /// </summary>
        public override Guid RowGuid
        {
            // The container's ForeignKey is the association row, which is Guid.Empty when the
            // project is not held by a container.
            get { return Container != null ? Container.ForeignKey : Guid.Empty; }
        }

        #endregion

        #region Constructors

        public Project()
        {
            // A fresh ProjectData supplies the default identity, and Key, Name and Description are
            // copied from it so they match; the database TryLoad overloads start from this state
            // and then replace Entity.
            Entity = new ProjectData();

            Key = Entity.Guid;
            Name = Entity.Name;
            Description = Entity.Description;
        }

        /// <summary>
        /// Used only by TryLoadFromJob, after the active master job row has been read.
        /// </summary>
        private Project(MasterJobEntity masterJobData)
        {
            LoadMasterJob(masterJobData);
        }

        /// <summary>
        /// Entity is left null here, so Properties falls back to the placeholder document.
        /// </summary>
        public Project(IEnumerable<XmlNode> taskList)
        {
            LoadTaskList(taskList);
        }

        /// <summary>
        /// Scans for the first task that is flagged both as first task and as carrying project
        /// info, and takes the key, name, parameters and constraint root from it. It then adds
        /// every module found by Module.LoadModulesFromTaskList, using the module guid as the row
        /// guid.
        /// </summary>
        private void LoadTaskList(IEnumerable<XmlNode> taskList)
        {
            if (taskList == null)
            {
                return;
            }

            // Stays null when no task carries project info, and in that case every module is added
            // without a condition.
            XmlNode constraintRootNode = null;
            Dictionary<Guid, Module> modulesInProject = Module.LoadModulesFromTaskList(taskList);

            foreach (XmlNode taskNode in taskList)
            {
                bool isFirstTaskInProject = XmlOperations.GetBoolAttributeValue(taskNode, ExecutableConstants.FirstTaskAttribute, false);
                bool hasProjectInfo = XmlOperations.GetBoolAttributeValue(taskNode, ExecutableConstants.ProjectNode, false);

                if (isFirstTaskInProject && hasProjectInfo)
                {
                    // Set the key, name and parameters from the project info
                    XmlNode projectInfoNode = taskNode.SelectSingleNode(ExecutableConstants.ProjectNode);
                    Key = XmlOperations.GetGuidNodeValue(projectInfoNode, ExecutableConstants.ItemIdAttribute);
                    Name = XmlOperations.GetNodeValue(projectInfoNode, ExecutableConstants.NameAttribute);

                    if (projectInfoNode != null)
                    {
                        // Set project params
                        XmlNode paramListNode = projectInfoNode.SelectSingleNode(ExecutableConstants.ParamList);
                        if (paramListNode != null)
                        {
                            foreach (XmlNode paramNode in paramListNode.ChildNodes)
                            {
                                AddParameter(paramNode);
                            }
                        }

                        constraintRootNode = projectInfoNode.SelectSingleNode(ExecutableConstants.ConstraintRootNode);
                    }
                    // The break ends the scan, so GeneratedProject is not assigned for this task
                    // or for any later one.
                    break;
                }

                // This is assigned only for tasks reached before the project-info task. Example:
                // for tasks [A without info, B without info] it ends as true; if the very first
                // task has info and the first-task flag, the loop breaks first and the value stays
                // false.
                GeneratedProject = !hasProjectInfo;
            }

            foreach (KeyValuePair<Guid, Module> module in modulesInProject)
            {
                Guid moduleGuid = module.Key;
                Condition condition = null;

                if (constraintRootNode != null)
                {
                    // The loop keeps going after a match, so if several constraint nodes carry the
                    // same ItemId, the last one wins.
                    foreach (XmlNode moduleNode in constraintRootNode.ChildNodes)
                    {
                        Guid nodeIdGuid = XmlOperations.GetGuidAttributeValue(moduleNode, ExecutableConstants.ItemIdAttribute);
                        if (nodeIdGuid.Equals(moduleGuid))
                        {
                            condition = new Condition(moduleNode);
                        }
                    }
                }

                // The module guid doubles as the row guid here, whereas TryLoadEntity reads a
                // separate RowGuid attribute.
                AddModule(module.Value, moduleGuid, condition);
            }
        }

        /// <summary>
        /// Decides whether a sibling belongs to the current group. When the tasks carry project
        /// info, a node flagged as a project node starts a new group; otherwise a node flagged as a
        /// task node does. A null sibling ends the group, and the loop body returns on its first
        /// pass.
        /// </summary>
        private static bool ContinueToNextTask(XmlNode task, bool tasksContainProjectInfo)
        {
            while (task != null)
            {
                if (tasksContainProjectInfo)
                {
                    return !XmlOperations.GetBoolAttributeValue(task, ExecutableConstants.ProjectNode, false);
                }
                return !XmlOperations.GetBoolAttributeValue(task, ExecutableConstants.TaskNode, false);
            }
            return false;
        }

        public Project(ProjectData entity)
        {
            // Only stores the record; Key, Name, Description and the modules are not set from it.
            Entity = entity;
        }

        #endregion

        #region Static

        /// <summary>
        /// The client is returned in finally even when TryGetClient failed or an exception was
        /// caught, and exceptions are logged and turned into a FailedResult.
        /// </summary>
        public static Result TryLoad(ProjectData projectData, out Project project)
        {
            project = null;
            Result result;
            IDbClient dbClient = null;

            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryLoad(dbClient, projectData, out project);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        public static Result TryLoad(IDbClient dbClient, ProjectData projectData, out Project project)
        {
            // Starts from a default project, then lets TryLoadEntity overwrite the entity and
            // identity.
            project = new Project();
            Result result = project.TryLoadEntity(dbClient, projectData);

            if (result)
            {
                // Any success is reported as one record, even the DataOKResult(0) that
                // TryLoadEntity returns for null projectData; on failure the out project is
                // cleared.
                result = new DataOKResult(1);
            }
            else
            {
                project = null;
            }

            return result;
        }

        public static Result TryLoad(Guid projectID, out Project project)
        {
            project = null;
            ProjectData projectData;
            Result result = ProjectDataAccess.TryGetData(projectID, out projectData);
            // When no row is found, the data-access result is returned unchanged and project stays
            // null; otherwise the pooled overload borrows its own client.
            if (result.HasRecordsAffected)
            {
                result = TryLoad(projectData, out project);
            }
            return result;
        }

        public static Result TryLoad(IDbClient dbClient, Guid projectID, out Project project)
        {
            project = null;
            ProjectData projectData;
            // Same as the pooled overload, but both the data read and the module loads reuse the
            // caller's client.
            Result result = ProjectDataAccess.TryGetData(dbClient, projectID, out projectData);
            if (result.HasRecordsAffected)
            {
                result = TryLoad(dbClient, projectData, out project);
            }
            return result;
        }

        /// <summary>
        /// Pooled-client wrapper around the overload below, with the same finally-return and
        /// exception handling as TryLoad.
        /// </summary>
        public static Result TryLoadFromJob(Guid masterJobID, out Project project)
        {
            project = null;
            Result result;
            IDbClient dbClient = null;

            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryLoadFromJob(dbClient, masterJobID, out project);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        public static Result TryLoadFromJob(IDbClient dbClient, Guid masterJobID, out Project project)
        {
            if (dbClient == null)
            {
                // This check sits outside the try, so a null client throws instead of becoming a
                // FailedResult.
                throw new ArgumentNullException("dbClient");
            }
            project = null;
            Result result;
            try
            {
                MasterJobEntity masterJobData;
                result = MasterJobDataAccess.TryGetActiveData(dbClient, masterJobID, true, out masterJobData);
                if (result.HasRecordsAffected)
                {
                    // A project is built only when the read affected rows; otherwise the lookup
                    // result comes back with project null.
                    project = new Project(masterJobData);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        public static IEnumerable<Project> LoadProjectsFromTasks(XmlNode tasksXml)
        {
            List<Project> extractedProjects = new List<Project>();
            // A document is unwrapped to its root element, and "*" selects only the child elements
            // as the candidate tasks.
            List<XmlNode> allTasks = (tasksXml is XmlDocument document ? document.DocumentElement : tasksXml).SelectNodes("*").Cast<XmlNode>().ToList();

            // Whether the grouping follows project-node or task-node flags is decided from the
            // first task alone.
            bool tasksContainProjectInfo = allTasks.Count > 0 && XmlOperations.GetBoolAttributeValue(allTasks[0], ExecutableConstants.ProjectNode, false);

            int projectStringIndex = 0;
            // Example with project info: [P1, T, T, P2, T] yields [P1, T, T] and [P2, T]. The
            // index advances once per sibling taken, so after the inner loop it points at the
            // group's last task, and the outer increment moves it to the next group's start.
            while (projectStringIndex < allTasks.Count)
            {
                List<XmlNode> projectTaskList = new List<XmlNode>();

                projectTaskList.Add(allTasks[projectStringIndex]);
                XmlNode nextTask = allTasks[projectStringIndex].NextSibling;
                while (ContinueToNextTask(nextTask, tasksContainProjectInfo))
                {
                    projectTaskList.Add(nextTask);
                    nextTask = nextTask.NextSibling;
                    projectStringIndex++;
                }

                extractedProjects.Add(new Project(projectTaskList));

                projectStringIndex++;
            }

            return extractedProjects;
        }

        public static Result TryGetFolders(IDbClient dbClient, out List<FolderEntity> folders)
        {
            // Narrows the general folder lookup to project folders.
            return TryGetFolders(dbClient, FolderType.Projects, out folders);
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the project definition: its parameters, and its modules (node "Modules" of the properties, one node per
        /// module with the attributes "Guid" and "RowGuid") with their conditions.
        /// </summary>
        private Result TryLoadEntity(IDbClient dbClient, ProjectData projectData)
        {
            try
            {
                // Entity is assigned before the null check, so null projectData leaves Entity null
                // and still counts as success with zero records.
                Entity = projectData;
                if (projectData == null)
                {
                    return new DataOKResult(0);
                }

                Key = projectData.Guid;
                Name = projectData.Name;
                Description = projectData.Description;

                XmlElement root = projectData.Properties == null ? null : projectData.Properties.DocumentElement;
                if (root == null)
                {
                    // Without a properties root element, the project keeps only its identity and
                    // loads no parameters or modules.
                    return new DataOKResult(1);
                }

                // Parameter, constraint and module lists are selected relative to the document
                // node, while LimitInvoke is read from the root element.
                XmlNode parent = projectData.Properties;
                XmlNode propertiesNode = root;

                XmlNode paramListNode = parent.SelectSingleNode(ExecutableConstants.ParamList);
                if (paramListNode != null)
                {
                    foreach (XmlNode paramNode in paramListNode.ChildNodes)
                    {
                        AddParameter(paramNode);
                    }
                }

                // LimitInvoke defaults to false when the node is absent.
                LimitInvoke = XmlOperations.GetBoolNodeValue(propertiesNode, ExecutableConstants.LimitInvokeNode, false);

                XmlNode constraintRootNode = parent.SelectSingleNode(ExecutableConstants.ConstraintRootNode);
                XmlNode moduleListNode = parent.SelectSingleNode(ExecutableConstants.ModuleList);
                if (moduleListNode != null)
                {
                    foreach (XmlNode moduleNode in moduleListNode.ChildNodes)
                    {
                        Guid moduleGuid = XmlOperations.GetGuidAttributeValue(moduleNode, ExecutableConstants.ItemIdAttribute);
                        // When the RowGuid attribute is missing, the row guid falls back to the
                        // module guid.
                        Guid rowGuid = XmlOperations.GetGuidAttributeValue(moduleNode, ExecutableConstants.RowIdAttribute, moduleGuid);

                        Module module;
                        Result result = Module.TryLoad(dbClient, moduleGuid, out module);
                        if (!result)
                        {
                            // The first failing module load stops the whole load, and modules
                            // already added remain in Members.
                            return result;
                        }

                        if (module == null)
                        {
                            // A module id that loads no module is skipped rather than failing the
                            // project.
                            continue;
                        }

                        Condition condition = null;
                        if (constraintRootNode != null)
                        {
                            foreach (XmlNode conditionNode in constraintRootNode.ChildNodes)
                            {
                                Guid nodeIdGuid = XmlOperations.GetGuidAttributeValue(conditionNode, ExecutableConstants.ItemIdAttribute);
                                // A condition may be keyed by either the row guid or the module
                                // guid, and the last matching node wins.
                                if (nodeIdGuid.Equals(rowGuid) || nodeIdGuid.Equals(moduleGuid))
                                {
                                    condition = new Condition(conditionNode);
                                }
                            }
                        }

                        AddModule(module, rowGuid, condition);
                    }
                }

                return new DataOKResult(1);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return new FailedResult(ex);
            }
        }

        /// <summary>
        /// Loads the project from the tasks of a master job.
        /// </summary>
        private void LoadMasterJob(MasterJobEntity masterJobData)
        {
            Entity = new ProjectData
            {
                Guid = masterJobData.ModuleGuid,
                Name = masterJobData.ModuleName,
                Description = masterJobData.Description,
                Enabled = masterJobData.Enabled,
                FolderGuid = Guid.Empty
            };

            XmlElement tasksNode = masterJobData.Tasks == null ? null : masterJobData.Tasks.DocumentElement;
            if (tasksNode != null)
            {
                // Only the element children of the tasks root are passed on, and LoadTaskList may
                // set Key and Name from embedded project info.
                LoadTaskList(tasksNode.ChildNodes.OfType<XmlElement>().ToList());
            }

            // Runs after LoadTaskList, so the job's module guid, name and description override
            // anything read from the tasks.
            Key = masterJobData.ModuleGuid;
            Name = masterJobData.ModuleName;
            Description = masterJobData.Description;
        }

        #endregion

        #region Instance

        public List<Module> Modules
        {
            // Builds a new list on each call from the Module members only, in Members order.
            get { return Members.OfType<Module>().ToList(); }
        }

        public void AddModule(Module m, Guid rowGuid, Condition condition)
        {
            // Members stores the module along with its row guid and condition, which RowGuid-based
            // lookups and condition checks rely on.
            Members.Add(m, rowGuid, UniqueName, condition);
        }

        public Module GetModuleAtIndex(int moduleIndex)
        {
            // The index is zero-based; a negative index or one past the last module returns null.
            // Example: index 2 returns the third module.
            int countOfModules = -1;
            foreach (Module module in Modules)
            {
                countOfModules++;

                if (countOfModules == moduleIndex)
                {
                    return module;
                }
            }
            return null;
        }

        public void FilterTasks(List<Tuple<string, string>> rescheduledTasks)
        {
            try
            {
                // Does nothing when there are no entries. Exceptions are logged under a fixed
                // message and not rethrown, so a partial filter can remain.
                if (rescheduledTasks == null || rescheduledTasks.Count <= 0) return;

                List<Module> modules = this.Modules;

                int countOfTasksInProject = modules.Sum(m => m.Tasks.Count);
                // Holds the index of the last entry; it tracks the end of the slice for the module
                // being processed.
                int countOfTasksInRescheduledList = rescheduledTasks.Count - 1;

                // Filtering needs exactly one rescheduled entry per task across all modules, in
                // module order; on a mismatch it logs the two counts and leaves the project
                // unchanged.
                if (countOfTasksInProject != rescheduledTasks.Count)
                {
                    ELROVANDiagnostics.TraceError("Count of tasks in project {0} does not match count in rescheduledTasks {1}", countOfTasksInProject, rescheduledTasks.Count);
                    return;
                }

                // Walks modules from last to first, so each module's starting offset is its slice
                // end minus its task count plus one. Example: modules with 2 and 3 tasks and 5
                // entries give offset 2 for the second module and 0 for the first.
                for (int i = modules.Count - 1; i >= 0; i--)
                {
                    modules[i].FilterTasks(rescheduledTasks, countOfTasksInRescheduledList - modules[i].Tasks.Count + 1);

                    // All is true for an empty task list, so a module with no tasks is removed as
                    // well as one whose tasks are all hidden.
                    if (modules[i].Tasks.All(t => t.IsHidden))
                    {
                        Members.Remove(modules[i]);
                    }

                    countOfTasksInRescheduledList -= modules[i].Tasks.Count;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "Filtered tasks in module failed");
            }
        }

        #endregion
    }
}
