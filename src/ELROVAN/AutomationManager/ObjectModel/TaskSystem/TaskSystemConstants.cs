namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    /// <summary>
    /// Xml names of the project information carried by the tasks of a job.
    /// </summary>
    public static class ExecutableConstants
    {
        /// <summary>Bool attribute and child node of the first task of a project: the project information.</summary>
        public const string ProjectNode = "Project";
        /// <summary>Bool attribute of the first task of a module.</summary>
        public const string FirstTaskAttribute = "FirstTask";
        /// <summary>Bool attribute and child node of the task carrying the module information.</summary>
        public const string TaskNode = "Module";
        public const string ItemIdAttribute = "Guid";
        public const string NameAttribute = "Name";
        public const string ParamList = "*/Parameters";
        public const string ConstraintRootNode = "*/Conditions";
        public const string ModuleList = "*/Modules";
        public const string RowIdAttribute = "RowGuid";
        public const string DescriptionNode = "Description";
        public const string ParametersNode = "Parameters";
        public const string ConditionsNode = "Conditions";
        public const string LimitInvokeNode = "LimitInvoke";
        public const string DeleteUsedResourcesNode = "DeleteUsedResources";
        public const string PropertyNode = "Property";
        public const string EnabledNode = "Enabled";
        public const string TypeNode = "Type";
        public const string HiddenAttribute = "hidden";
    }

    /// <summary>
    /// Xml names used by the <see cref="XmlBuilder"/>.
    /// </summary>
    public static class AMFields
    {
        public const string NAME = "Name";
        public const string DESCRIPTION = "Description";
        public const string VERSION = "Version";
        public const string SELF_ID = "RowGuid";
        public const string HAS_PARAMETERS = "HasParameters";
        public const string JOBS_NODE = "Jobs";
        public const string CONDITIONS_NODE = "Conditions";
        public const string PARAMETERS_NODE = "Parameters";
        public const string TASK_ATTRIBUTE_Guid = "Guid";
        public const string QRY_EqualGuidAttribute = "*[@Guid='{0}']";
        public const string PARAM_NODE_Status = ExecutableConstants.ProjectNode;
        public const string PARAM_NODE_Enabled = "Runbook";
        public const string PARAM_NODE_Value = "Value";
        public const string PARAM_NODE_Password = "Password";
        public const string PARAM_NODE_OriginalValue = "OriginalValue";
        public const string PARAM_NODE_User = "User";
        public const string PARAM_NODE_ClearText = "ClearText";
        public const string PARAM_ELEMENT_Password = "EncryptedPassword";
        public const string PARAM_ELEMENT_Parameter = "module";
        public const string PARAM_ELEMENT_ParameterTaskGroup = "ParameterTaskGroup";
        public const string PARAM_ATTRIBUTE_GroupID = "Identifier";
        public const string PARAM_ATTRIBUTE_ElementOwnerType = "Type";
        public const string PARAM_ATTRIBUTE_OwnerJobID = "JobGuid";
        public const string PARAM_ATTRIBUTE_UpdateIfJob = "JobName";
        public const string PARAM_ATTRIBUTE_ParentModuleID = "ParentGuid";
        public const string JOB_ELEMENT_RunbookJob = "runbookjob";
        public const string TEMPLATE_TaskNameNode = "{0}Name";
        public const string TYPE_TaskEcosystem = "taskecosystem";
        /// <summary>Attributes a job's tasks carry for <see cref="RunbookJob.LoadFromTasks"/>.</summary>
        public const string JOB_ATTRIBUTE_Type = "type";
        public const string JOB_ATTRIBUTE_Key = "key";
        public const string JOB_ATTRIBUTE_RevisionId = "revisionId";
    }

    /// <summary>Standard attribute names.</summary>
    public static class XMLStandardAttributes
    {
        public const string Secure = "secure";
    }

    /// <summary>Standard attribute values.</summary>
    public static class XMLValues
    {
        public const string LowerCaseTrue = "true";
    }

    /// <summary>Texts and the attribute names of the scheduler information of runbooks.</summary>
    public static class Language
    {
        public const string ModuleNotFoundUsingMasterJobID = "No runbook was found for master job '{0}'.";
        public const string Scheduler4RunbookAuthenticationTypeRoleName = "SchedulerAuthenticationType";
        public const string Scheduler4RunbookWindowsUserRoleName = "SchedulerWindowsUser";
        public const string Scheduler4RunbookWisdomUserRoleName = "SchedulerWisdomUser";
    }
}
