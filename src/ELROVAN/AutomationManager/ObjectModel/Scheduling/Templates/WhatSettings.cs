/*
 * Describes what a job runs: one or more item ids, a name, an optional tasks XML document, and
 * whether the item is a runbook, a project or, when neither, a module. Constructors with
 * validation on reject a null tasks document. CreateFromXml turns validation off, so stored
 * settings without tasks still load. ToXml and CreateFromXml use the same element names: every id
 * is listed under one container element, and the tasks document's root element is embedded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class WhatSettings
    {
        private const string ELEMENT_WHAT_IDS = "WhatIds";
        private const string ELEMENT_WHAT_ID = "WhatId";
        private const string ELEMENT_WHAT_NAME = "WhatName";
        private const string ELEMENT_TASKS = "Tasks";
        private const string ELEMENT_IS_PROJECT = "IsProject";
        private const string ELEMENT_IS_RUNBOOK = "IsRunbook";

        /// <summary>
        /// Returns the backing list itself, typed as IEnumerable; ids keep their insertion order,
        /// and duplicates are not removed.
        /// </summary>
        public IEnumerable<Guid> WhatItemIds { get { return _whatItemIds; } }

        public int WhatItemCount { get { return _whatItemIds.Count; } }
        
        public string WhatName { get; protected set; }

        public XmlDocument Tasks { get; set; }

        /// <summary>
        /// Module is the fallback case: it is true only when both IsProject and IsRunbook are
        /// false.
        /// </summary>
        public bool IsModule { get { return IsProject == false && IsRunbook == false; } }

        public bool IsProject { get; protected set; }

        public bool IsRunbook { get; protected set; }

        /// <summary>
        /// Runbook takes precedence over project. With IsRunbook and IsProject both true, Type is
        /// RUNBOOK; with both false, it is MODULE, which agrees with IsModule.
        /// </summary>
        public string Type
        {
            get
            {
                if (IsRunbook)
                {
                    return ELROVAN.AutomationManager.ObjectModel.Scheduling.WhatTypes.RUNBOOK;
                }

                if (IsProject)
                {
                    return ELROVAN.AutomationManager.ObjectModel.Scheduling.WhatTypes.PROJECT;
                }
                else
                {
                    return ELROVAN.AutomationManager.ObjectModel.Scheduling.WhatTypes.MODULE; 
                }
            }
        }

        #region Private members

        private readonly List<Guid> _whatItemIds = new List<Guid>();
        #endregion

        #region Protected Constructors

        /// <summary>
        /// Adds the single id without any validation and leaves Tasks null; the list field is
        /// already initialized when this body runs.
        /// </summary>
        protected WhatSettings(Guid id, string name, bool isRunbook, bool isProject)
        {
            _whatItemIds.Add(id);
            WhatName = name;
            IsRunbook = isRunbook;            
            IsProject = isProject;
        }

        /// <summary>
        /// Chains with both flags false and validation on, so a null tasks argument throws.
        /// </summary>
        protected WhatSettings(IEnumerable<Guid> moduleIds, string name, XmlDocument tasks)            
            :this(moduleIds, name, tasks, false, false, true)
        {
        }
        #endregion
        
        #region Public Constructors
        public WhatSettings(Guid id, string name, XmlDocument tasks, bool isRunbook = false, bool isProject = false) : this(id, name, tasks, isRunbook, isProject, true)
        {
        }

        /// <summary>
        /// Wraps the single id in a one-element array, so all id handling goes through the
        /// list-based constructor.
        /// </summary>
        private WhatSettings(Guid id, string name, XmlDocument tasks, bool isRunbook, bool isProject, bool parameterValidation)
            : this(new Guid[] { id }, name, tasks, isRunbook, isProject, parameterValidation)
        {
        }

        public WhatSettings(IEnumerable<Guid> ids, string name, XmlDocument tasks, bool isRunbook, bool isProject, bool parameterValidation)
        {
            // Validation checks only tasks; a null ids sequence still fails in List<T>.AddRange
            // with ArgumentNullException.
            if (parameterValidation && tasks == null)
            {
                throw new ArgumentNullException(Strings.Get(176) /*This setting is required for the modules*/);
            }

            _whatItemIds.AddRange(ids);
            WhatName = name;
            Tasks = tasks;
            IsRunbook = isRunbook;
            IsProject = isProject;
        }
        #endregion
        
        #region ToXml/CreateFromXML
        public virtual void ToXml(XmlNode whatNode)
        {
            XmlNode whatIdsNode = XmlOperations.CreateNode(whatNode, ELEMENT_WHAT_IDS);

            // Each id becomes its own WhatId element, in list order, under the one WhatIds
            // container.
            foreach (Guid whatItemId in _whatItemIds)
            {
                XmlOperations.CreateGuidNode(whatIdsNode, ELEMENT_WHAT_ID, whatItemId);
            }

            XmlOperations.SetNodeValue(whatNode, ELEMENT_WHAT_NAME, WhatName);            

            if (Tasks != null)
            {
                // A tasks document with no root element is treated like no tasks, so no Tasks
                // element is written.
                if (Tasks.DocumentElement != null)
                {
                    XmlOperations.ImportXmlNode(whatNode, ELEMENT_TASKS, Tasks.DocumentElement);
                }
            }

            XmlOperations.SetBoolNodeValue(whatNode, ELEMENT_IS_RUNBOOK, IsRunbook);
            XmlOperations.SetBoolNodeValue(whatNode, ELEMENT_IS_PROJECT, IsProject);
        }

        public static WhatSettings CreateFromXml(XmlNode whatNode)
        {
            List<Guid> whatIds = new List<Guid>();

            XmlNode whatIdsNode = whatNode.SelectSingleNode(ELEMENT_WHAT_IDS);

            if (whatIdsNode != null)
            {
                // Each child node's InnerText is converted in document order, so the rebuilt list
                // keeps the order in which the ids were written.
                foreach (XmlNode whatIdNode in whatIdsNode.ChildNodes)
                {
                    whatIds.Add(whatIdNode.InnerText.ToGuid());
                }
            }

            string name = XmlOperations.GetNodeValue(whatNode, ELEMENT_WHAT_NAME);
            XmlDocument tasksDocument = null;
            XmlNode tasksNode = whatNode.SelectSingleNode(ELEMENT_TASKS);

            if (tasksNode != null)
            {
                // The Tasks element's inner XML is parsed into a new document, so the restored
                // Tasks does not belong to the source tree.
                tasksDocument = XmlOperations.CreateDocument(tasksNode.InnerXml, XmlEncodingType.UTF_16);
            }

            // Missing flags read as false, and with both false the item is a module.
            bool isRunbook = XmlOperations.GetBoolNodeValue(whatNode, ELEMENT_IS_RUNBOOK, false);
            bool isProject = XmlOperations.GetBoolNodeValue(whatNode, ELEMENT_IS_PROJECT, false);

            // Validation is off, so a stored entry without Tasks loads with Tasks null instead of
            // throwing.
            return new WhatSettings(whatIds, name, tasksDocument, isRunbook, isProject, false);
        }
        #endregion
    }
}
