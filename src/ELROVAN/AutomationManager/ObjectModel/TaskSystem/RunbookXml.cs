/*
 * Serializes a runbook and the projects and modules it contains into the XML documents the task
 * system exchanges: a flat Tasks list, a Jobs document with a group of every contained parameter,
 * an input Parameters document grouped per container, and two Outputs documents for a runbook's
 * output parameters. Most builders load the object into a new TaskEcosystem for counts or
 * recursive member and parameter lists, create a UTF-16 document through GalvoMex.XmlOperations,
 * and copy task or parameter xml into it with ImportNode. CreateTasks for a runbook recurses into
 * the Project and Module overloads and stamps each returned task node with the owning member's job
 * identity. CheckJobTaskGUIDs is a separate pass over a finished Tasks document that replaces
 * repeated job GUIDs.
 */
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using System;
using GalvoMex;
using StringExtensionMethods = GalvoMex.StringExtensionMethods;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    /// <summary>
    /// Builds the Tasks xml.
    /// </summary>
    public static partial class XmlBuilder
    {

        /// <summary>
        /// Returns null when the ecosystem built from the runbook reports no tasks. Otherwise it
        /// returns a Tasks document whose root holds the runbook's header node followed by the task
        /// nodes of every contained Project or Module, each tagged with the job that owns it.
        /// </summary>
        private static XmlDocument CreateTasks(Runbook runbook)

        {
            XmlDocument tasksXml = null;

            //Build a taskSystem to create a flat list of Tasks, so we can can create them all at once
            TaskEcosystem e = new TaskEcosystem();
            e.AddMember(runbook, ResolveOption.None);

            int numberOfTasks = e.Stats.NumberOfTasks;
            // The loop is a single-pass block, not an iteration: its body runs only when
            // NumberOfTasks is above zero, and every path through it ends in break, so i never
            // passes 0. With zero tasks, tasksXml stays null and the caller receives null.
            for (int i = 0; i < numberOfTasks; i++)
            {
                tasksXml = GalvoMex.XmlOperations.CreateDocument("<Tasks/>", XmlEncodingType.UTF_16);
                if ((tasksXml.DocumentElement == null))
                {
                    break;
                }

                // Although the root element is itself Tasks, the runbook header is built as a
                // child Tasks node under it, carrying three boolean attributes keyed by AMFields
                // names.
                XmlNode tasks = GalvoMex.XmlOperations.CreateNode(tasksXml.DocumentElement, "Tasks");
                GalvoMex.XmlOperations.SetBoolAttributeValue(tasks, AMFields.PARAM_NODE_Status, true);
                GalvoMex.XmlOperations.SetBoolAttributeValue(tasks, AMFields.PARAM_NODE_Enabled, true);
                GalvoMex.XmlOperations.SetBoolAttributeValue(tasks, AMFields.VERSION, true);

                XmlNode runbookNode = GalvoMex.XmlOperations.CreateNode(tasks, AMFields.PARAM_NODE_Enabled);
                GalvoMex.XmlOperations.SetNodeValue(runbookNode, AMFields.NAME, runbook.Name);
                GalvoMex.XmlOperations.SetGuidNodeValue(runbookNode, AMFields.TASK_ATTRIBUTE_Guid, runbook.Key);

                XmlNode jobsXml = GalvoMex.XmlOperations.CreateNode(runbookNode, AMFields.JOBS_NODE);
                XmlNode conditionsNode = GalvoMex.XmlOperations.CreateNode(jobsXml, AMFields.CONDITIONS_NODE);
                // Only jobs flagged IsConditional contribute. Each condition's xml belongs to
                // another document, so it is imported into tasksXml before AppendChild, which
                // rejects nodes from a different document; the deep flag copies the whole subtree.
                foreach (RunbookJob join in runbook.Jobs)
                {
                    if ((join.IsConditional))
                     conditionsNode.AppendChild(tasksXml.ImportNode(join.Condition.Xml, true));
                }

                XmlNode parameters = GalvoMex.XmlOperations.CreateNode(jobsXml, AMFields.PARAMETERS_NODE);
                foreach (IParameter p in runbook.Parameters)
                {
                    parameters.AppendChild(tasksXml.ImportNode(p.Xml, true));
                }

                // Every ecosystem member is visited, but only Project and Module members produce a
                // document; any other type leaves o1 null and is skipped. Each returned root child
                // is cloned, given the member's JobGuid as an owner attribute and its JobName as a
                // node value, then appended after the header, giving one flat list in ecosystem
                // order.
                foreach (ITaskSystemContainer o in e.AllMembersRecursive)
                {
                    XmlDocument o1 = null;
                    if (o is Project)
                    {
                        o1 = CreateTasks(o as Project);
                    }
                    else if (o is Module)
                    {
                        o1 = CreateTasks(o as Module);
                    }
                    if ((o1 != null))
                    {
                        if ((o1.DocumentElement != null))
                        {
                            foreach (XmlNode node in o1.DocumentElement.ChildNodes)
                            {
                                // The clone is edited instead of node, so the document returned by
                                // the recursive call keeps its nodes as built. The clone is still
                                // owned by that document, which is why it is imported before
                                // appending.
                                XmlNode node1 = node.CloneNode(true);
                                GalvoMex.XmlOperations.SetGuidAttributeValue(node1, AMFields.PARAM_ATTRIBUTE_OwnerJobID, o.JobGuid);
                                GalvoMex.XmlOperations.SetNodeValue(node1, AMFields.PARAM_ATTRIBUTE_UpdateIfJob, o.JobName);

                                if ((tasksXml.DocumentElement != null))
                                {
                                    tasksXml.DocumentElement.AppendChild(tasksXml.ImportNode(node1, true));
                                }
                            }
                        }
                    }
                }
                break;
            }
            return tasksXml;
        }

        /// <summary>
        /// Returns null for a project whose ecosystem reports no tasks. Otherwise it gathers the
        /// task nodes of each module, in Modules order, under a new Tasks root and writes the
        /// project's identity into the first of them. If no module yields a node, the empty Tasks
        /// document is returned as it is.
        /// </summary>
        private static XmlDocument CreateTasks(Project project)
        {
            XmlDocument tasksXml = null;

            //Build a taskSystem to create a flat list of Tasks, so we can can create them all at once
            TaskEcosystem e = new TaskEcosystem();
            e.AddMember(project, ResolveOption.None);

            int numberOfTasks = e.Stats.NumberOfTasks;
            for (int i = 0; i < numberOfTasks; i++)
            {
                tasksXml = GalvoMex.XmlOperations.CreateDocument("<Tasks/>", XmlEncodingType.UTF_16);
                if ((tasksXml.DocumentElement == null))
                {
                    break;
                }

                foreach (Module module in project.Modules)
                {
                    XmlDocument moduleDoc = CreateTasks(module);
                    if ((moduleDoc != null))
                    {
                        if ((moduleDoc.DocumentElement != null))
                        {
                            foreach (XmlNode node in moduleDoc.DocumentElement.ChildNodes)
                            {
                                tasksXml.DocumentElement.AppendChild(tasksXml.ImportNode(node.CloneNode(true), true));
                            }
                        }
                    }
                }

                // The project data is attached to the first collected node, which is the first
                // node of the first module that produced any, not to a node of its own.
                XmlNode xmlNode = tasksXml.DocumentElement.FirstChild;
                if ((xmlNode == null))
                {
                    break;
                }

                GalvoMex.XmlOperations.SetBoolAttributeValue(xmlNode, AMFields.PARAM_NODE_Status, true);
                // The child selected by the Status constant is created only when absent, so a node
                // that already carries it is reused instead of getting a second one.
                XmlNode taskNode = xmlNode.SelectSingleNode(AMFields.PARAM_NODE_Status);
                if ((taskNode == null))
                {
                    taskNode = GalvoMex.XmlOperations.CreateNode(xmlNode, AMFields.PARAM_NODE_Status);
                }

                XmlNode task = taskNode;
                GalvoMex.XmlOperations.SetGuidNodeValue(task, AMFields.TASK_ATTRIBUTE_Guid, project.Key);
                GalvoMex.XmlOperations.SetGuidNodeValue(task, AMFields.SELF_ID, project.RowGuid);
                GalvoMex.XmlOperations.SetNodeValue(task, AMFields.NAME, project.Name);
                GalvoMex.XmlOperations.SetNodeValue(task, AMFields.DESCRIPTION, project.Description);
                // Properties are optional: a null document or one without a root adds nothing;
                // otherwise its root is deep-imported into the task node's document and appended.
                if (((project.Properties != null) && (project.Properties.DocumentElement != null)))
                {
                    task.AppendChild(task.OwnerDocument.ImportNode(project.Properties.DocumentElement, true));
                }

                break;
            }
            return tasksXml;
        }

        /// <summary>
        /// When exporting, create the JOBS node.
        /// Keep in mind that this xml is nested inside the Task node, so it only need to update nodes at the current level
        /// Thus, this function returns "<Jobs><Selected> and not "<Tasks><Jobs><Selected>.
        /// </summary>
        public static XmlDocument CreateJobs(Runbook runbook)
        {
            // Starts from a new document parsed from the runbook's Jobs xml, so the result keeps
            // the Jobs root with no Tasks wrapper. When the ecosystem counts zero parameters, this
            // parsed copy is returned without a parameter group.
            XmlDocument jobsXml = GalvoMex.XmlOperations.CreateDocument(runbook.XmlJobs.OuterXml, XmlEncodingType.UTF_16);
            TaskEcosystem containedTasks = new TaskEcosystem();
            containedTasks.AddMember(runbook, ResolveOption.None);
            if (containedTasks.Stats.NumberOfParameters > 0)
            {
                XmlNode parameterTaksGroup = GalvoMex.XmlOperations.CreateNode(jobsXml.DocumentElement, AMFields.PARAM_ELEMENT_ParameterTaskGroup);
                GalvoMex.XmlOperations.SetBoolAttributeValue(parameterTaksGroup, AMFields.PARAM_NODE_Status, true);
                XmlNode parametersNode = GalvoMex.XmlOperations.CreateNode(parameterTaksGroup, AMFields.PARAMETERS_NODE);

                foreach (IParameter p in containedTasks.AllParametersRecursive)
                {
                    // Each parameter is attributed to its container's parent, whose lowercased
                    // Type is written as the owner-type attribute and also fills the
                    // TEMPLATE_TaskNameNode format that picks the node receiving the owner's name.
                    // For example, an owner Type of "Module" becomes "module" in both places.
                    ITaskSystemContainer owner = p.Container.Parent;
                    string ownerType = owner.Type.ToLower();
      
                    XmlNode newParameter = p.Xml.CloneNode(true);
                    GalvoMex.XmlOperations.SetAttributeValue(newParameter, AMFields.PARAM_ATTRIBUTE_ElementOwnerType, ownerType);
                    GalvoMex.XmlOperations.SetGuidAttributeValue(newParameter, AMFields.TASK_ATTRIBUTE_Guid, owner.Key);
                    GalvoMex.XmlOperations.SetNodeValue(newParameter, string.Format(AMFields.TEMPLATE_TaskNameNode, ownerType), owner.Name);
                    // String equality is ordinal and case-sensitive and is applied to the
                    // lowercased owner type, so these two AMFields constants match only if they
                    // are lower case. Only matching owners get the job guid, job name and row guid
                    // attributes.
                    if (((ownerType == AMFields.PARAM_ELEMENT_Parameter)
                                || (ownerType == AMFields.JOB_ELEMENT_RunbookJob)))
                    {
                        GalvoMex.XmlOperations.SetGuidAttributeValue(newParameter, AMFields.PARAM_ATTRIBUTE_OwnerJobID, owner.JobGuid);
                        GalvoMex.XmlOperations.SetAttributeValue(newParameter, AMFields.PARAM_ATTRIBUTE_UpdateIfJob, owner.JobName);
                        GalvoMex.XmlOperations.SetGuidAttributeValue(newParameter, AMFields.SELF_ID, owner.RowGuid);
                    }
                    parametersNode.AppendChild(parametersNode.OwnerDocument.ImportNode(newParameter, true));
                }
            }
            return jobsXml;
        }

        /// <summary>
        /// When running tasks via API or Agent, construct the input parameters in this format
        /// Requires the running Task and a collection of the input paramters.
        /// </summary>
        /// <returns>XML</returns>
        public static XmlDocument CreateInputParameters(TaskEcosystem taskSystem, bool ReencryptPasswordValues)
        {
            XmlDocument inputParametersDoc =
                GalvoMex.XmlOperations.CreateDocument("<Parameters/>", XmlEncodingType.UTF_16);

            if (inputParametersDoc.DocumentElement != null)
            {
                IEnumerable<ITaskSystemContainer> taskSystemMembers = taskSystem.AllContainersRecursive;
                IEnumerable<IParameter> inputParameters = taskSystem.GetInputParameters();

                // The root attribute records whether the ecosystem has any input parameter at all,
                // regardless of which groups receive them.
                GalvoMex.XmlOperations.SetBoolAttributeValue(inputParametersDoc.DocumentElement,
                    AMFields.HAS_PARAMETERS,
                    (inputParameters.Count() > 0));

                // One group is written per container, in AllContainersRecursive order, except
                // containers whose Type equals the ecosystem type; a container with no input
                // parameters still gets a group.
                foreach (ITaskSystemContainer task in taskSystemMembers)
                {
                    if (task.Type.Equals(AMFields.TYPE_TaskEcosystem))
                        continue;


                    XmlNode inputParameterGroup =
                        GalvoMex.XmlOperations.CreateNode(inputParametersDoc.DocumentElement, AMFields.PARAM_ELEMENT_ParameterTaskGroup);

                    // The group id is a new GUID on every call, so two documents built from the
                    // same ecosystem differ in their group ids.
                    Guid inputParameterGroupId = Guid.NewGuid();
                    GalvoMex.XmlOperations.SetGuidAttributeValue(inputParameterGroup, AMFields.PARAM_ATTRIBUTE_GroupID, inputParameterGroupId);
                    GalvoMex.XmlOperations.SetAttributeValue(inputParameterGroup, AMFields.PARAM_ATTRIBUTE_ElementOwnerType, task.Type);
                    GalvoMex.XmlOperations.SetGuidAttributeValue(inputParameterGroup, AMFields.TASK_ATTRIBUTE_Guid, task.Key);

                    // Job and row guids are written only when IsValid returns true for them, so
                    // the attributes are absent rather than empty for containers without them.
                    if (task.JobGuid.IsValid())
                        GalvoMex.XmlOperations.SetGuidAttributeValue(inputParameterGroup, AMFields.PARAM_ATTRIBUTE_OwnerJobID, task.JobGuid);

                    if (task.RowGuid.IsValid())
                        GalvoMex.XmlOperations.SetGuidAttributeValue(inputParameterGroup, AMFields.SELF_ID, task.RowGuid);

                    // The parent-module attribute, holding the parent's key, is set only when the
                    // container's parent is a Project; a null Container skips the check.
                    if (task.Container != null)
                    {
                        if ((task.Container.Parent is Project))
                            GalvoMex.XmlOperations.SetGuidAttributeValue(inputParameterGroup, AMFields.PARAM_ATTRIBUTE_ParentModuleID, task.Container.Parent.Key);
                    }

                    GalvoMex.XmlOperations.SetNodeValue(inputParameterGroup, AMFields.NAME, task.Name);
                    GalvoMex.XmlOperations.SetNodeValue(inputParameterGroup, AMFields.PARAM_ATTRIBUTE_UpdateIfJob, task.JobName);

                    string memberName = task.UniqueName;
                    // Parameters are matched by comparing the UniqueName of each parameter's
                    // container parent with this container's UniqueName using ordinal,
                    // case-sensitive Equals. A parameter whose owner matches no container is
                    // written to no group, and the Parameters child is created only when at least
                    // one matches.
                    IEnumerable<IParameter> taskParameters = inputParameters.Where(par => par.Container.Parent.UniqueName.Equals(memberName));

                    if (taskParameters.Count() > 0)
                    {
                        XmlNode parametersNode = GalvoMex.XmlOperations.CreateNode(inputParameterGroup, AMFields.PARAMETERS_NODE);
                        foreach (var p in taskParameters)
                        {
                            // AppendChild returns the imported node, so the value edits below land
                            // on the copy inside this document, not on p.Xml.
                            XmlNode paramNode = parametersNode.AppendChild(parametersNode.OwnerDocument.ImportNode(p.Xml, true));

                            // Only one slot passes through ReencryptAESValueToLegacy with the
                            // caller's flag: Value2 into the Password node for Credentials, Value1
                            // into the Value node for Password. Every other type writes Value1 and
                            // Value2 unchanged, and Value3 goes to the original-value node for
                            // every type.
                            if (p.ParameterType == Enums.ParameterType.Credentials)
                            {
                                GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_Value, p.Values.Value1.ToString());
                                GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_Password, ELROVAN.AutomationManager.DataAccess.Security.CryptoHelper.ReencryptAESValueToLegacy(p.Values.Value2.ToString(), ReencryptPasswordValues));
                            }
                            else
                            {
                                if (p.ParameterType == Enums.ParameterType.Password)
                                {
                                    GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_Value,  ELROVAN.AutomationManager.DataAccess.Security.
                                        CryptoHelper.ReencryptAESValueToLegacy(p.Values.Value1.ToString(), ReencryptPasswordValues));
                                    GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_Password, p.Values.Value2.ToString());
                                }
                                else
                                {
                                    GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_Value, p.Values.Value1.ToString());
                                    GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_Password, p.Values.Value2.ToString());
                                }
                            }


                            GalvoMex.XmlOperations.SetNodeValue(paramNode, AMFields.PARAM_NODE_OriginalValue, p.Values.Value3.ToString());

                        }
                    }

                }

            }
            return inputParametersDoc;
        }

        /// <summary>
        /// Creates the xml structure for RunBookOutputParametersResults
        /// Done before the task is run so it sets a node that will be updated with the results process tor each output parameter.
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="ReencryptPasswordValues"></param>
        /// <returns></returns>
        public static XmlDocument CreateRunBookOutputParametersResults(Runbook runbook, bool ReencryptPasswordValues)
        {
            // Unlike CreateOutputParameters, each Output element here is built from scratch rather
            // than imported from the parameter's xml.
            XmlDocument outputParametersDoc = GalvoMex.XmlOperations.CreateDocument("<Outputs/>", XmlEncodingType.UTF_16);

            try
            {
                TaskEcosystem runBook = new TaskEcosystem();
                runBook.AddMember(runbook);

                // Only the runbook's direct Parameters flagged IsOutput are included, in their
                // list order; parameters of nested projects or modules are not searched.
                IEnumerable<IParameter> outputParameters = runbook.Parameters.Where(p => p.IsOutput());

                if (outputParameters.Count() > 0)
                {
                    foreach (IParameter p in outputParameters)
                    {
                        XmlNode outputNode = GalvoMex.XmlOperations.CreateNode(outputParametersDoc.DocumentElement, "Output");
                        GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.NAME, p.Name);

                        Enums.ParameterType paramType = p.ParameterType;
                        // This node holds the parameter type's enum name, not the type of an
                        // owning container.
                        GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_ATTRIBUTE_ElementOwnerType, paramType.ToString());

                        // Uses the same per-type rule as CreateInputParameters: Value2 is
                        // reencrypted for Credentials, Value1 for Password, and neither otherwise,
                        // while Value3 is copied as the original value after every branch.
                        if (paramType == Enums.ParameterType.Credentials)
                        {
                            GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Value, p.Values.Value1.ToString());
                            GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Password, ELROVAN.AutomationManager.DataAccess.Security.CryptoHelper.ReencryptAESValueToLegacy(p.Values.Value2.ToString(), ReencryptPasswordValues));
                        }
                        else if (paramType == Enums.ParameterType.Password)
                        {
                            GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Value, ELROVAN.AutomationManager.DataAccess.Security.CryptoHelper.ReencryptAESValueToLegacy(p.Values.Value1.ToString(), ReencryptPasswordValues));
                            GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Password, p.Values.Value2.ToString());
                        }
                        else
                        {
                            GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Value, p.Values.Value1.ToString());
                            GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Password, p.Values.Value2.ToString());
                        }

                        GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_OriginalValue, p.Values.Value3.ToString());

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes to ExceptionHandler.HandleException and is not rethrown, so
                // the caller receives whatever Output nodes were added before the failure.
                GalvoMex.ExceptionHandler.HandleException(ex);
            }

            return outputParametersDoc;
        }

        /// <summary> 
        /// Updates the results of output parameter to be returned when running a task
        /// This means that it needs to match the name of the parameter exactly and get the results from the executed task.
        /// </summary> 
        public static XmlDocument CreateOutputParameters(Runbook runbook, bool ReencryptPasswordValues)
        {
            // Each output parameter's full xml is imported and then trimmed, so the result keeps
            // the parameter's stored layout apart from the removed children. Failures are handled
            // as in CreateRunBookOutputParametersResults, so a partial document can be returned.
            XmlDocument outputParametersDoc = GalvoMex.XmlOperations.CreateDocument("<Outputs/>", XmlEncodingType.UTF_16);

            try
            {
                if (outputParametersDoc.DocumentElement != null)
                {

                    TaskEcosystem tasks = new TaskEcosystem();
                    tasks.AddMember(runbook, ResolveOption.None);

                    IEnumerable<IParameter> outputParameters = runbook.Parameters.Where(p => p.IsOutput());
                    if (outputParameters.Count() > 0)
                    {
                        foreach (IParameter p in outputParameters)
                        {
                            // The nodes named by the User, ClearText and Password-element
                            // constants are removed from the imported copy before any value is
                            // rewritten.
                            XmlNode outputNode = outputParametersDoc.DocumentElement.AppendChild(outputParametersDoc.DocumentElement.OwnerDocument.ImportNode(p.Xml, true));
                            GalvoMex.XmlOperations.RemoveNode(outputNode, AMFields.PARAM_NODE_User);
                            GalvoMex.XmlOperations.RemoveNode(outputNode, AMFields.PARAM_NODE_ClearText);
                            GalvoMex.XmlOperations.RemoveNode(outputNode, AMFields.PARAM_ELEMENT_Password);

                            Enums.ParameterType paramType = p.ParameterType;

                            // Only the secret slot is rewritten: the Password node for Credentials
                            // and the Value node for Password. Other types, and the other slot of
                            // these two, keep the values imported with p.Xml.
                            if (paramType == Enums.ParameterType.Credentials)
                            {
                                GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Password, ELROVAN.AutomationManager.DataAccess.Security.CryptoHelper.ReencryptAESValueToLegacy(p.Values.Value2.ToString(), ReencryptPasswordValues));
                            }
                            else
                            {
                                if (paramType == Enums.ParameterType.Password)
                                {
                                    GalvoMex.XmlOperations.SetNodeValue(outputNode, AMFields.PARAM_NODE_Value,  ELROVAN.AutomationManager.DataAccess.Security.
                                        CryptoHelper.ReencryptAESValueToLegacy(p.Values.Value1.ToString(), ReencryptPasswordValues));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GalvoMex.ExceptionHandler.HandleException(ex);
            }

            return outputParametersDoc;
        }

        /// <summary>
        /// Jobtasks (runbook/Jobs/Selected/Jobtask) have a unique guid that should be unique for each task. .
        /// </summary> 
        /// <param name="tasksXml"></param>
        internal static XmlDocument CheckJobTaskGUIDs(XmlDocument tasksXml)
        {
            // Works on a copy parsed from tasksXml.OuterXml, so the argument is left as it was and
            // the renumbered document is returned.
            XmlDocument retVal = GalvoMex.XmlOperations.CreateDocument(tasksXml.OuterXml, XmlEncodingType.UTF_16);
            if ((retVal != null))
            {
                if ((retVal.DocumentElement != null))
                {
                    // Keep track of guids already found so there are not duplicates.
                    List<Guid> guids = new List<Guid>();
                    XmlNode jobsNode = null;
                    XmlNode selectedNode = null;

                    //Check every Tasks/Task node
                    foreach (XmlNode taskNode in retVal.DocumentElement.ChildNodes)
                    {
                        // A task node whose Status attribute reads true is not checked itself; its
                        // CONDITIONS_NODE child becomes the place where later duplicates have
                        // their references updated. selectedNode is never reset, so it stays the
                        // last such node seen, and duplicates found before any such node get no
                        // reference update.
                        if (GalvoMex.XmlOperations.GetBoolAttributeValue(taskNode, AMFields.PARAM_NODE_Status, false))
                        {
                            selectedNode = taskNode.SelectSingleNode(AMFields.CONDITIONS_NODE);
                            continue;
                        }

                        //Find the jobs node
                        if (GalvoMex.XmlOperations.NodeExist(taskNode, AMFields.JOBS_NODE))
                            jobsNode = taskNode.SelectSingleNode(AMFields.JOBS_NODE);
                        else
                            jobsNode = null;
                        

                        if (jobsNode != null)
                        {
                            // Find the Jobtask Guid in each task - if it is already used - generate a new Guid.
                            Guid jobtaskGuid = GalvoMex.XmlOperations.GetGuidNodeValue(jobsNode, AMFields.TASK_ATTRIBUTE_Guid);
                            // Example: task nodes with job guids A, A and B. The first A is
                            // recorded. The second gets a new guid N, and if selectedNode is set,
                            // the first node there matched by the QRY_EqualGuidAttribute query for
                            // A, written with ToELROVANString, is changed to N. B is recorded,
                            // leaving the list as A, N, B.
                            if (guids.Contains(jobtaskGuid))
                            {
                                Guid selectedGuid = jobtaskGuid;
                                jobtaskGuid = Guid.NewGuid();
                                GalvoMex.XmlOperations.SetGuidNodeValue(jobsNode, AMFields.TASK_ATTRIBUTE_Guid, jobtaskGuid);

                                // Update the node that references the Jobtask
                                XmlNode m;
                                if (selectedNode != null)
                                {
                                    m = selectedNode.SelectSingleNode(string.Format(AMFields.QRY_EqualGuidAttribute, (selectedGuid.ToELROVANString())));
                                    if ((m != null))
                                    {
                                        GalvoMex.XmlOperations.SetGuidAttributeValue(m, AMFields.TASK_ATTRIBUTE_Guid, jobtaskGuid);
                                    }
                                }
                            }
                            // The replacement guid, not the repeated one, is recorded. Task nodes
                            // without a Jobs child never reach this point and leave the list
                            // unchanged.
                            guids.Add(jobtaskGuid);
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
