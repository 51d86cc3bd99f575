#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators;

using GalvoMex;
using ELROVAN.Security;
using Task = ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks.Task;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Query;
using ELROVAN.AutomationManager.DataAccess.Query;

#endregion

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    /// <summary>
    /// Represents an collection of nested tasks.
    /// </summary>
    /// <remarks>This type of member work as a very basic stack as no internal information about processed preconditions
    /// will be stored.</remarks>
    public class Module : AbstractTaskSystemContainer
    {
        #region Private

        private bool _deleteUsedResources = true;

        /// <summary>
        /// Creates a new, empty instance of the Module class.
        /// </summary>
        public Module() : this(new ModuleData())
        {
        }

        /// <summary>
        /// Creates a new instance of the Module class.
        /// </summary>
        /// <param name="entity"></param>
        public Module(ModuleData entity)
        {
            Members = new TaskSystemMemberList<ITaskSystemMember>(this);
            LoadEntity(entity);
        }

        /// <summary>
        /// Creates a new instance of the Module class.
        /// </summary>
        /// <param name="masterJobData"></param>
        private Module(MasterJobEntity masterJobData)
        {
            Members = new TaskSystemMemberList<ITaskSystemMember>(this);
            LoadMasterJob(masterJobData);
        }

        #endregion

        #region ITaskSystemMember

        public List<Task> Tasks => Members.OfType<Task>().ToList();
        public override string Description { get; set; }

        public bool LimitInvoke { get; set; }
        public bool DeleteUsedResources { get=> _deleteUsedResources; set => _deleteUsedResources = value; }

        public override Guid JobGuid
        {
            get
            {
                return Container == null || Container.Parent == null ? Guid.Empty : Container.Parent.JobGuid;
            }
        }

        public override string JobName
        {
            get
            {
                return Container == null || Container.Parent == null ? string.Empty : Container.Parent.JobName;
            }
        }

        public override Guid RowGuid
        {
            get
            {
                return  this.Container?.ForeignKey  ?? Guid.Empty;
            }
        }
        #endregion

        #region Public

        public static Result TryLoad(Guid moduleID, out Module module)
        {
            module = null;
            ModuleData entity;
            Result result = ModuleDataAccess.TryGetData(moduleID, out entity);
            if (result.HasRecordsAffected)
            {
                module = new Module(entity);
            }

            return result;
        }

        public static Result TryLoad(IDbClient dbClient, Guid moduleID, out Module module)
        {
            module = null;
            ModuleData entity;
            Result result = ModuleDataAccess.TryGetData(dbClient, moduleID, out entity);
            if (result.HasRecordsAffected)
            {
                module = new Module(entity);
            }

            return result;
        }

        public static Result TryLoadModuleInformation(IDbClient dbClient, Guid moduleId, out ModuleData moduleEntity)
        {
            return ModuleDataAccess.TryGetData(dbClient, moduleId, out moduleEntity);
        }

        public static Result TryLoadFromJob(Guid masterJobID, out Module module)
        {
            module = null;
            IDbClient dbClient = null;
            try
            {
                Result result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                MasterJobEntity entity;
                result = MasterJobDataAccess.TryGetActiveData(dbClient, masterJobID, true, out entity);

                if (result.HasRecordsAffected)
                {
                    module = new Module(entity);
                }
                return result;
            }
            catch (Exception e)
            {
                Result result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
                return result;
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }


        #endregion

        #region Loading



        private void LoadEntity(ModuleData moduleData)
        {
            if (moduleData == null || moduleData.Tasks == null || moduleData.Tasks.DocumentElement == null)
            {
                return;
            }

            Key = moduleData.Guid;
            Name = moduleData.Name;
            Description = moduleData.Description;

            XmlNode taskCondistions = null;

            foreach (XmlNode moduleTask in moduleData.Tasks.DocumentElement.ChildNodes)
            {
                bool taskEnabled = GalvoMex.XmlOperations.GetBoolAttributeValue(moduleTask, "Module", false);

                if (taskEnabled)
                {
                    XmlNode taskParameters = moduleTask.SelectSingleNode("Parameters");
                    if (taskParameters != null)
                    {
                        foreach (XmlNode taskParameter in taskParameters.ChildNodes)
                        {
                            AddParameter(taskParameter);
                        }
                    }

                    taskCondistions = moduleTask.SelectSingleNode("Conditions");

                    LimitInvoke = GalvoMex.XmlOperations.GetBoolNodeValue(moduleTask, "LimitInvoke", false);
                    DeleteUsedResources = GalvoMex.XmlOperations.GetBoolNodeValue(moduleTask, "DeleteUsedResources", true);
                }

                XmlNode taskProperties = moduleTask.SelectSingleNode("Property");
                bool canAssignTask = TaskOKForJob(taskProperties);

                if (taskEnabled || canAssignTask)
                {
                    var condition = GetTaskCondition(taskProperties, taskCondistions);
                    AddTask(moduleTask, condition);
                }
            }
        }

        private void LoadMasterJob(MasterJobEntity masterJobData)
        {
            ModuleData moduleData = new ModuleData
            {
                Guid = masterJobData.ModuleGuid,
                Name = masterJobData.ModuleName,
                Description = masterJobData.Description,
                Enabled = masterJobData.Enabled,
                FolderGuid = Guid.Empty
            };

            XmlOperations.LoadXml(moduleData.Tasks, masterJobData.Tasks.OuterXml, XmlEncodingType.UTF_16);

            LoadEntity(moduleData);
        }
        /// <summary>
        /// Loads the modules of a job's tasks xml (document or its tasks node), keyed by module id.
        /// </summary>
        public static Dictionary<Guid, Module> LoadModulesFromTasks(XmlNode tasksXml)
        {
            XmlNode tasksNode = tasksXml is XmlDocument document ? document.DocumentElement : tasksXml;
            if (tasksNode == null)
            {
                return new Dictionary<Guid, Module>();
            }

            return LoadModulesFromTaskList(tasksNode.ChildNodes.OfType<XmlElement>());
        }

        /// <summary>
        /// Loads the modules of a list of job tasks. A module starts at a task marked as first task or as module information
        /// (see <see cref="XmlBuilder.CreateTasks(Module)"/>), whose child node "Module" holds the module's id, name and description.
        /// </summary>
        public static Dictionary<Guid, Module> LoadModulesFromTaskList(IEnumerable<XmlNode> taskList)
        {
            Dictionary<Guid, Module> modules = new Dictionary<Guid, Module>();
            ModuleData moduleData = null;

            foreach (XmlNode taskNode in taskList)
            {
                bool startsModule = XmlOperations.GetBoolAttributeValue(taskNode, ExecutableConstants.FirstTaskAttribute, false) ||
                                    XmlOperations.GetBoolAttributeValue(taskNode, ExecutableConstants.TaskNode, false);

                if (moduleData == null || startsModule)
                {
                    if (moduleData != null)
                    {
                        modules[moduleData.Guid] = new Module(moduleData);
                    }

                    XmlNode moduleInfo = taskNode.SelectSingleNode(ExecutableConstants.TaskNode);
                    moduleData = new ModuleData
                    {
                        Guid = XmlOperations.GetGuidNodeValue(moduleInfo, ExecutableConstants.ItemIdAttribute),
                        Name = XmlOperations.GetNodeValue(moduleInfo, ExecutableConstants.NameAttribute),
                        Description = XmlOperations.GetNodeValue(moduleInfo, ExecutableConstants.DescriptionNode),
                        Enabled = true,
                        Tasks = XmlOperations.CreateDocument("<Tasks/>", XmlEncodingType.UTF_16)
                    };
                }

                moduleData.Tasks.DocumentElement.AppendChild(moduleData.Tasks.ImportNode(taskNode, true));
            }

            if (moduleData != null)
            {
                modules[moduleData.Guid] = new Module(moduleData);
            }

            return modules;
        }

        #endregion

        #region OMServices

        public static Result TryGetFolders(out List<FolderEntity> folders)
        {
            return TryGetFolders(FolderType.Modules, out folders);
        }

        public static Result TryGetFolders(IDbClient dbClient, out List<FolderEntity> folders)
        {
            return TryGetFolders(dbClient, FolderType.Modules, out folders);
        }        
        #endregion

        #region Tasks
        /// <summary>
        /// Adds the task to the module
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskCondition">The condition under which the task should be run</param>
        /// <param name="taskEvaluator">The evaluator under which the task should be run</param>
        public void AddTask(Task task, Condition taskCondition, Evaluator taskEvaluator = null)
        {
            Members.Add(task, taskCondition, taskEvaluator);
        }

        /// <summary>
        /// Adds the task node to the Module, takes a condition and evaluator to run the task.
        /// </summary>
        /// <param name="taskNode"></param>
        /// <param name="taskCondition">The condition under which the task should be run</param>
        /// <param name="taskEvaluator">The evaluator under which the task should be run</param>
        public void AddTask(XmlNode taskNode, Condition taskCondition, Evaluator taskEvaluator = null)
        {
            Task task = new Task(taskNode);
            AddTask(task, taskCondition, taskEvaluator);
        }

        /// <summary>
        /// Extracts a instance of the task
        /// </summary>
        /// <param name="taskIndex">The task index, zero based</param>
        /// <returns></returns>
        public Task GetTaskAtIndex(int taskIndex)
        {
            Task result = null;
            int index = -1;
            foreach (Task task in Members)
            {
                index++;
                if (index == taskIndex)
                {
                    result = task;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Hides the tasks that are not to be run again. The entries of <paramref name="rescheduledTasks"/> stand for the tasks
        /// of the job in order (Item1: task id, Item2: "True" when the task is to be run); this module's tasks start at
        /// <paramref name="startIndex"/>.
        /// </summary>
        public void FilterTasks(List<Tuple<string, string>> rescheduledTasks, int startIndex)
        {
            if (rescheduledTasks == null)
            {
                return;
            }

            List<Task> tasks = Tasks;
            for (int i = 0; i < tasks.Count; i++)
            {
                int index = startIndex + i;
                if (index < 0 || index >= rescheduledTasks.Count)
                {
                    continue;
                }

                Tuple<string, string> entry = rescheduledTasks[index];
                bool run = entry != null && bool.TryParse(entry.Item2, out bool value) && value;
                if (!run)
                {
                    tasks[i].IsHidden = true;
                    if (tasks[i].Xml != null)
                    {
                        XmlOperations.SetBoolAttributeValue(tasks[i].Xml, ExecutableConstants.HiddenAttribute, true);
                    }
                }
            }
        }

        #endregion

        #region Verify Parameter Usage

        public override void VerifyParameterUsage(IParameter parameter)
        {
            base.VerifyParameterUsage(parameter);

            if (!parameter.IsUsed)
            {
                foreach (Task task in Members.OfType<Task>())
                {
                    task.VerifyParameterUsage(parameter);
                }
            }
        }

        #endregion
        #region Private

        private static bool TaskOKForJob(XmlNode xmlProperties)
        {
            while (xmlProperties != null)
            {
                if (!XmlOperations.GetBoolNodeValue(xmlProperties, "Enabled", false))
                {
                    return false;
                }

                if (!ProductEdition.TaskListIsLimited())
                {
                    return true;
                }

                return ProductEdition.TaskIsSupported(XmlOperations.GetNodeValue(xmlProperties, "Type"));
            }
            return false;
        }

        private static Condition GetTaskCondition(XmlNode xmlProperties, XmlNode xmlModuleConditions)
        {
            while (xmlProperties != null)
            {
                if (xmlModuleConditions == null)
                {
                    return null;
                }

                var key = XmlOperations.GetGuidNodeValue(xmlProperties, "Guid");

                foreach (XmlNode xmlTaskCondition in xmlModuleConditions.ChildNodes)
                {
                    var guid = XmlOperations.GetGuidAttributeValue(xmlTaskCondition, "Guid");
                    if (guid.Equals(key))
                    {
                        var condition = new Condition(xmlTaskCondition);
                        return condition;
                    }
                }
                break;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Represents the link to a parent, there can be multiple parents pointing to the same child.
    /// That is why we need an intermediate between them to hold the path through the task system hierachy with the extra associated information.
    /// </summary>
    public class ParentAssociation
    {
        /// <summary>
        /// Creates a new instance of the ParentAssociationClass
        /// </summary>
        /// <param name="foreignKey"></param>
        /// <param name="name"></param>
        /// <param name="parentMember"></param>
        public ParentAssociation(Guid foreignKey, string name, ITaskSystemContainer parentMember)
            : this(foreignKey, name, parentMember, condition: null)
        {
        }

        /// <summary>
        /// Creates a new instance of the ParentAssociationClass
        /// </summary>
        /// <param name="foreignKey"></param>
        /// <param name="name"></param>
        /// <param name="parentMember"></param>
        /// <param name="condition"></param>
        public ParentAssociation(Guid foreignKey, string name, ITaskSystemContainer parentMember, Condition condition)
            : this(foreignKey, name, parentMember, condition, evaluator: null)
        {
        }

        private string _name = string.Empty;

        /// <summary>
        /// Creates a new instance of the ParentAssociationClass
        /// </summary>
        /// <param name="foreignKey"></param>
        /// <param name="name"></param>
        /// <param name="parentMember"></param>
        /// <param name="condition"></param>
        /// <param name="evaluator"></param>
        public ParentAssociation(Guid foreignKey, string name, ITaskSystemContainer parentMember, Condition condition, Evaluator evaluator)
        {
            Key = Guid.NewGuid();
            ForeignKey = foreignKey;
            Name = name;
            Parent = parentMember;
            Condition = condition;
            if (Condition != null)
            {
                Condition.Owner = this;
            }
            Evaluator = evaluator;
            if (Evaluator != null)
            {
                Evaluator.Owner = this;
            }
        }

        /// <summary>
        /// An Instance ID.
        /// </summary>
        private Guid Key { get; set; }

        /// <summary>
        /// Task master of the appropriate used one need to be more distinguishable
        /// </summary>
        public Guid ForeignKey { get; private set; }

        /// <summary>
        /// The name of the daughter. If the value is equal to empty string the value in the Parent will be used instead.
        /// </summary>
        public string Name
        {
            get
            {
                return string.IsNullOrEmpty(_name) ? Parent.Name : _name;
            }
            private set
            {
                _name = value;
            }
        }

        /// <summary>
        /// The father that has a daughter with the associated data. <see cref="Name"/>
        /// </summary>
        public ITaskSystemContainer Parent { get; private set; }

        public Condition Condition { get; private set; }

        /// <summary>
        /// Signals if the parent association has a condition.
        /// </summary>
        public bool IsConditional
        {
            get
            {
                return Condition != null && Condition.Enabled;
            }
        }

        /// <summary>
        /// Signals if the parent association has a evaluator.
        /// </summary>
        public bool HasEvaluator
        {
            get
            {
                return Evaluator != null && Evaluator.Enabled;
            }
        }

        /// <summary>
        /// Evaluation orders for the daughter
        /// </summary>
        public Evaluator Evaluator { get; private set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj)
        {
            ParentAssociation item = obj as ParentAssociation;
            if (item == null)
            {
                return false;
            }

            ParentAssociation left = item;
            if (left == null)
            {
                return false;
            }

            if (left.ForeignKey.Equals(ForeignKey) && left.Parent.Equals(Parent))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serves as a hash function for the current object.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (ForeignKey.GetHashCode() * 397) ^ (Parent != null ? Parent.GetHashCode() : 0);
            }
        }
    }
}
