/*
 * Holds one scheduled job's definition and converts it to and from an XML node. The definition
 * covers an id, a description, an invoker, the what/when/who settings, flags, a timeout, parallel
 * and single-agent options, and optional runbook and recurring parent ids. Every convenience
 * constructor funnels into the 12-argument one, and all but that one generate a fresh MasterJobId.
 * ToXml writes child elements, and CreateFromXml reads the same element names back and passes the
 * stored id to the full constructor, so a round trip keeps the job's identity. Each settings
 * object writes and reads its own child node, which this class creates.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Jobs;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class JobTemplate : IJobTemplate
    {
        /// <summary>
        /// Element names shared by ToXml and CreateFromXml; renaming one changes the stored format,
        /// and XML already written under the old name is then not read back into that property.
        /// </summary>
        private const string ELEMENT_JOB_ID = "JobId";
        private const string ELEMENT_DESCRIPTION = "Description";
        private const string ELEMENT_INVOKER = "Invoker";
        private const string ELEMENT_WHAT = "What";
        private const string ELEMENT_WHEN = "When";
        private const string ELEMENT_WHO = "Who";
        private const string ELEMENT_FLAGS = "Flags";
        private const string ELEMENT_TIMEOUT = "Timeout";
        private const string ELEMENT_SCHEDULE_IN_PARALLEL = "ScheduleInParallel";
        private const string ELEMENT_RECURRING_JOB_ID = "RecurringMasterJobId";
        private const string ELEMENT_RUNBOOK_JOB_ID = "RunbookMasterJobId";
        private const string ELEMENT_SELECT_ONE_AGENT = "SelectOneAgent";

        #region Properties

        public Guid MasterJobId { get; private set; }
        public string Description { get; set; }
        public JobInvoker Invoker { get; private set; }
        public WhatSettings What { get; private set; }
        public WhenSettings When { get; private set; }
        public WhoSettings Who { get; private set; }
        public MasterJobFlags Flags { get; private set; }
        /// <summary>
        /// Publicly settable and not written by ToXml, so every constructed instance, including one
        /// rebuilt by CreateFromXml, starts with Scheduled true.
        /// </summary>
        public bool Scheduled { get; set; }
        public int Timeout { get; private set; }
        public bool ScheduleInParallel { get; private set; }
        /// <summary>
        /// Null when the template has no recurring parent; ToXml then omits the element, and
        /// CreateFromXml restores null.
        /// </summary>
        public Guid? RecurringMasterJobId { get; protected set; }
        public Guid? RunbookMasterJobId { get; protected set; }
        public bool SelectOneAgent { get; private set; }
        #endregion

        #region ctor's

        /// <summary>
        /// Resolves to the 11-argument overload with no Who settings, NoFlags, no parent ids,
        /// SelectOneAgent false, Timeout 0 and ScheduleInParallel false; that overload generates
        /// the new MasterJobId.
        /// </summary>
        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when)
            : this(description, invoker, what, when, null, MasterJobFlags.NoFlags, null, null, false, 0, false)
        {
        }

        /// <summary>
        /// The runbook id comes before the recurring id here, the same order the full constructor
        /// uses.
        /// </summary>
        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when, Guid? runbookMasterJobId, Guid? recurringMasterJobId)
            : this(description, invoker, what, when, null, MasterJobFlags.NoFlags, runbookMasterJobId, recurringMasterJobId, false, 0, false)
        {
        }

        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when, WhoSettings who, MasterJobFlags flags)
            : this(Guid.NewGuid(), description, invoker, what, when, who, flags, null, null, false, 0, false)
        {
        }

        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when, WhoSettings who, MasterJobFlags flags, Guid? runbookMasterJobId, Guid? recurringMasterJobId)
            : this(Guid.NewGuid(), description, invoker, what, when, who, flags, runbookMasterJobId, recurringMasterJobId, false, 0, false)
        {
        }

        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when, WhoSettings who, MasterJobFlags flags, bool selectOneAgent)
            : this(Guid.NewGuid(), description, invoker, what, when, who, flags, null, null, selectOneAgent, 0, false)
        {
        }

        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when, WhoSettings who, MasterJobFlags flags, Guid? runbookMasterJobId, Guid? recurringMasterJobId, bool selectOneAgent, int timeout, bool scheduleInParallel)
            : this(Guid.NewGuid(), description, invoker, what, when, who, flags, runbookMasterJobId, recurringMasterJobId, selectOneAgent, timeout, scheduleInParallel)
        {
        }

        /// <summary>
        /// The second Guid? is stored as RecurringMasterJobId, and SelectOneAgent is fixed to
        /// false. This overload differs from the 11-argument one only by lacking the selectOneAgent
        /// bool, so passing that bool selects the other overload.
        /// </summary>
        public JobTemplate(string description, JobInvoker invoker, WhatSettings what, WhenSettings when, WhoSettings who, MasterJobFlags flags, Guid? runbookMasterJobId, Guid? parallelGroupId, int timeout, bool scheduleInParallel)
            : this(Guid.NewGuid(), description, invoker, what, when, who, flags, runbookMasterJobId, parallelGroupId, false, timeout, scheduleInParallel)
        {
        }

        /// <summary>
        /// The only constructor that takes an id, which is how CreateFromXml keeps the stored
        /// MasterJobId. No argument is checked, so a null Invoker, What, When or Who is kept here
        /// and later skipped by ToXml.
        /// </summary>
        public JobTemplate(Guid jobId, string description, JobInvoker invoker, WhatSettings what, WhenSettings when, WhoSettings who, MasterJobFlags flags, Guid? runbookMasterJobId, Guid? recurringMasterJobId, bool selectOneAgent, int timeout, bool scheduleInParallel)
        {
            MasterJobId = jobId;
            Description = description;
            Invoker = invoker;
            What = what;
            When = when;
            Who = who;            
            Flags = flags;
            RunbookMasterJobId = runbookMasterJobId;
            RecurringMasterJobId = recurringMasterJobId;
            SelectOneAgent = selectOneAgent;
            // Set to true whatever the arguments are; a caller that wants it false must clear it
            // through the public setter afterward.
            Scheduled = true;
            Timeout = timeout;
            ScheduleInParallel = scheduleInParallel;
        }


        #endregion

        #region ToXml/CreateFromXml
        /// <summary>
        /// Writes into a node the caller supplies. JobId, Description, Flags, Timeout,
        /// ScheduleInParallel and SelectOneAgent are always written. The four settings objects and
        /// the two parent ids are written only when present, which lets CreateFromXml treat a
        /// missing element as null.
        /// </summary>
        public void ToXml(XmlNode jobTemplateNode)
        {
            XmlOperations.SetGuidNodeValue(jobTemplateNode, ELEMENT_JOB_ID, MasterJobId);           
            XmlOperations.SetNodeValue(jobTemplateNode, ELEMENT_DESCRIPTION, Description);

            JobInvoker invoker = Invoker;

            if (invoker != null)
            {
                // Each settings object gets its own child element and fills it itself, so that
                // part of the format is kept in the settings classes.
                XmlNode invokerNode = XmlOperations.CreateNode(jobTemplateNode, ELEMENT_INVOKER);
                invoker.ToXml(invokerNode);
            }

            if (What != null)
            {
                XmlNode whatNode = XmlOperations.CreateNode(jobTemplateNode, ELEMENT_WHAT);

                What.ToXml(whatNode);
            }

            if (When != null)
            {
                XmlNode whenNode = XmlOperations.CreateNode(jobTemplateNode, ELEMENT_WHEN);
                When.ToXml(whenNode);
            }
            if (Who != null)
            {
                XmlNode whoNode = XmlOperations.CreateNode(jobTemplateNode, ELEMENT_WHO);
                Who.ToXml(whoNode);
            }
            
            XmlOperations.SetEnumNodeValue(jobTemplateNode, ELEMENT_FLAGS, Flags);

            XmlOperations.SetIntNodeValue(jobTemplateNode, ELEMENT_TIMEOUT, Timeout);

            XmlOperations.SetBoolNodeValue(jobTemplateNode, ELEMENT_SCHEDULE_IN_PARALLEL, ScheduleInParallel);

            if (RecurringMasterJobId != null)
            {
                XmlOperations.SetGuidNodeValue(jobTemplateNode, ELEMENT_RECURRING_JOB_ID, RecurringMasterJobId.Value);
            }

            if (RunbookMasterJobId != null)
            {
                XmlOperations.SetGuidNodeValue(jobTemplateNode, ELEMENT_RUNBOOK_JOB_ID, RunbookMasterJobId.Value);   
            }

            XmlOperations.SetBoolNodeValue(jobTemplateNode, ELEMENT_SELECT_ONE_AGENT, SelectOneAgent);

        }

        /// <summary>
        /// Rebuilds a template from a node shaped like ToXml output. A settings object is parsed
        /// only when its element exists; otherwise it stays null.
        /// </summary>
        public static IJobTemplate CreateFromXml(XmlNode jobTemplateNode)
        {
            Guid masterJobId = XmlOperations.GetGuidNodeValue(jobTemplateNode, ELEMENT_JOB_ID);
            string description = XmlOperations.GetNodeValue(jobTemplateNode, ELEMENT_DESCRIPTION);
            JobInvoker invoker = null;

            // SelectSingleNode with a bare name as the XPath matches a direct child element with
            // that name.
            XmlNode invokerNode = jobTemplateNode.SelectSingleNode(ELEMENT_INVOKER);

            if (invokerNode != null)
            {
                invoker = JobInvoker.CreateFromXml(invokerNode);
            }

            WhatSettings what = null;

            XmlNode whatNode = jobTemplateNode.SelectSingleNode(ELEMENT_WHAT);

            if (whatNode != null)
            {
                what = WhatSettings.CreateFromXml(whatNode);
            }

            WhenSettings when = null;

            XmlNode whenNode = jobTemplateNode.SelectSingleNode(ELEMENT_WHEN);

            if (whenNode != null)
            {
                when = WhenSettings.CreateFromXml(whenNode);
            }

            WhoSettings who = null;

            XmlNode whoNode = jobTemplateNode.SelectSingleNode(ELEMENT_WHO);

            if (whoNode != null)
            {
                who = WhoSettings.CreateFromXml(whoNode);
            }
            
            // NoFlags is the default value passed for this read.
            MasterJobFlags flags = XmlOperations.GetEnumNodeValue(jobTemplateNode, ELEMENT_FLAGS, MasterJobFlags.NoFlags, false);

            Guid? runbookMasterJobId = null;
            // The NodeExist guard leaves the id null when ToXml omitted it for a null value, so no
            // attempt is made to read an element that is not there.
            if (XmlOperations.NodeExist(jobTemplateNode, ELEMENT_RUNBOOK_JOB_ID))
            {
                runbookMasterJobId = XmlOperations.GetGuidNodeValue(jobTemplateNode, ELEMENT_RUNBOOK_JOB_ID);
            }

            Guid? recurringMasterJobId = null;
            if (XmlOperations.NodeExist(jobTemplateNode, ELEMENT_RECURRING_JOB_ID))
            {
                recurringMasterJobId = XmlOperations.GetGuidNodeValue(jobTemplateNode, ELEMENT_RECURRING_JOB_ID);
            }

            // Defaults to false when the element is absent.
            bool selectOneAgent = XmlOperations.GetBoolNodeValue(jobTemplateNode, ELEMENT_SELECT_ONE_AGENT, false);

            #region backwards compatibility
                int timeout = XmlOperations.GetIntNodeValue(jobTemplateNode, ELEMENT_TIMEOUT);

                // ScheduleInParallel defaults to false when its element is absent.
                bool scheduleInParallel = XmlOperations.GetBoolNodeValue(jobTemplateNode, ELEMENT_SCHEDULE_IN_PARALLEL, false);
            #endregion

                // Passing masterJobId keeps the stored identity. Scheduled is not stored, so the
                // constructor resets it to true.
                return new JobTemplate(masterJobId, description, invoker, what, when, who, flags, runbookMasterJobId, 
                    recurringMasterJobId, selectOneAgent, timeout, scheduleInParallel);
        }
        #endregion
    }
}
