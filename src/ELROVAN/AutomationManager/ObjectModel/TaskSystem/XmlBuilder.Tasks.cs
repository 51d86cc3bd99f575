/*
 * Flattens a task ecosystem into one Tasks document. AppendTasks walks the containers depth-first
 * and turns each Module or Project into its own Tasks fragment. The fragment's task nodes are then
 * copied into the shared document and stamped with the container's type, job id and, for projects,
 * its key. For a module, the first task that has xml carries the module-level data: identity,
 * parameters, gathered conditions and two settings.
 */
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;
using Task = ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks.Task;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public static partial class XmlBuilder
    {
        /// <summary>
        /// Creates the flat tasks xml of all modules and projects in the ecosystem, in order. Each task carries the
        /// attributes "type" (module or project), "key" (the id of the job it belongs to) and, for projects, "revisionId".
        /// </summary>
        public static XmlDocument CreateTasks(TaskEcosystem taskEcosystem)
        {
            // The shared document that every container's tasks are appended to, in member order.
            XmlDocument tasksXml = XmlOperations.CreateDocument("<Tasks/>", XmlEncodingType.UTF_16);

            foreach (ITaskSystemContainer member in taskEcosystem.Members)
            {
                AppendTasks(tasksXml, member);
            }

            return tasksXml;
        }

        /// <summary>
        /// Modules and projects are leaves, so their tasks are copied and the walk stops there. Any
        /// other container only groups: its container members are visited recursively, and its
        /// other members are ignored.
        /// </summary>
        private static void AppendTasks(XmlDocument tasksXml, ITaskSystemContainer container)
        {
            XmlDocument part;
            if (container is Module)
            {
                // The cast picks the Module overload at compile time, because the variable is
                // typed as ITaskSystemContainer.
                part = CreateTasks((Module)container);
            }
            else if (container is Project)
            {
                part = CreateTasks((Project)container);
            }
            else
            {
                foreach (ITaskSystemMember member in container.Members)
                {
                    if (member is ITaskSystemContainer)
                    {
                        AppendTasks(tasksXml, (ITaskSystemContainer)member);
                    }
                }
                // A grouping container has no fragment of its own, so nothing is left to copy
                // after its members are visited.
                return;
            }

            // Guards against a null fragment or one without a root; a fragment that has a root but
            // no tasks simply loops zero times.
            if (part == null || part.DocumentElement == null)
            {
                return;
            }

            foreach (XmlNode node in part.DocumentElement.ChildNodes)
            {
                // ImportNode deep-copies the node into tasksXml, because a node from another
                // document cannot be appended directly. The stamps land on the copy and leave the
                // fragment unchanged.
                XmlNode taskNode = tasksXml.DocumentElement.AppendChild(tasksXml.ImportNode(node, true));
                XmlOperations.SetAttributeValue(taskNode, AMFields.JOB_ATTRIBUTE_Type, container.Type);
                XmlOperations.SetGuidAttributeValue(taskNode, AMFields.JOB_ATTRIBUTE_Key, container.JobGuid);
                // Only project tasks get revisionId, which holds the project's Key; module tasks
                // carry just type and key.
                if (container is Project)
                {
                    XmlOperations.SetGuidAttributeValue(taskNode, AMFields.JOB_ATTRIBUTE_RevisionId, container.Key);
                }
            }
        }

        /// <summary>
        /// Creates the tasks xml of a module. The first task is marked as first task and module information; it holds the
        /// module (id, name, description, row id), its parameters with their current values, the conditions of its tasks
        /// and the LimitInvoke and DeleteUsedResources settings.
        /// </summary>
        public static XmlDocument CreateTasks(Module module)
        {
            XmlDocument tasksXml = XmlOperations.CreateDocument("<Tasks/>", XmlEncodingType.UTF_16);
            XmlNode firstTask = null;
            // Conditions are gathered in a scratch document while the tasks are copied, then moved
            // into the first task once it is known.
            XmlDocument conditions = XmlOperations.CreateDocument("<Conditions/>", XmlEncodingType.UTF_16);

            foreach (Task task in module.Tasks)
            {
                // Tasks without xml are skipped entirely, so they never become the first task and
                // never contribute a condition.
                if (task.Xml == null)
                {
                    continue;
                }

                XmlNode taskNode = tasksXml.DocumentElement.AppendChild(tasksXml.ImportNode(task.Xml, true));
                // The first task that has xml, which need not be the first item of module.Tasks,
                // is the one that carries the module data.
                if (firstTask == null)
                {
                    firstTask = taskNode;
                }

                // A conditional task whose condition lacks xml is still copied; only its condition
                // is left out.
                if (task.IsConditional && task.Condition.Xml != null)
                {
                    conditions.DocumentElement.AppendChild(conditions.ImportNode(task.Condition.Xml, true));
                }
            }

            // No task had xml, so the empty Tasks root is returned without any module information.
            if (firstTask == null)
            {
                return tasksXml;
            }

            // The same name, Module, serves twice: as a true attribute marking this task, and as
            // the child node built just below to hold the module's details.
            XmlOperations.SetBoolAttributeValue(firstTask, ExecutableConstants.FirstTaskAttribute, true);
            XmlOperations.SetBoolAttributeValue(firstTask, ExecutableConstants.TaskNode, true);

            // RemoveNode runs before CreateNode so the details are rebuilt from the current module
            // rather than kept from the imported task xml. Parameters and Conditions follow the
            // same order.
            XmlOperations.RemoveNode(firstTask, ExecutableConstants.TaskNode);
            XmlNode moduleInfo = XmlOperations.CreateNode(firstTask, ExecutableConstants.TaskNode);
            XmlOperations.SetGuidNodeValue(moduleInfo, ExecutableConstants.ItemIdAttribute, module.Key);
            XmlOperations.SetNodeValue(moduleInfo, ExecutableConstants.NameAttribute, module.Name);
            // A null description is written as an empty string.
            XmlOperations.SetNodeValue(moduleInfo, ExecutableConstants.DescriptionNode, module.Description ?? string.Empty);
            XmlOperations.SetGuidNodeValue(moduleInfo, ExecutableConstants.RowIdAttribute, module.RowGuid);

            XmlOperations.RemoveNode(firstTask, ExecutableConstants.ParametersNode);
            XmlNode parametersNode = XmlOperations.CreateNode(firstTask, ExecutableConstants.ParametersNode);
            // Parameters without xml are skipped, and the rest are deep-copied into tasksXml,
            // because the Parameters node belongs to that document.
            foreach (IParameter parameter in module.Parameters)
            {
                if (parameter.Xml != null)
                {
                    parametersNode.AppendChild(tasksXml.ImportNode(parameter.Xml, true));
                }
            }

            XmlOperations.RemoveNode(firstTask, ExecutableConstants.ConditionsNode);
            XmlNode conditionsNode = XmlOperations.CreateNode(firstTask, ExecutableConstants.ConditionsNode);
            // Conditions are imported a second time, from the scratch document into tasksXml,
            // since nodes cannot move between documents directly.
            foreach (XmlNode condition in conditions.DocumentElement.ChildNodes)
            {
                conditionsNode.AppendChild(tasksXml.ImportNode(condition, true));
            }

            XmlOperations.SetBoolNodeValue(firstTask, ExecutableConstants.LimitInvokeNode, module.LimitInvoke);
            XmlOperations.SetBoolNodeValue(firstTask, ExecutableConstants.DeleteUsedResourcesNode, module.DeleteUsedResources);

            return tasksXml;
        }
    }
}
