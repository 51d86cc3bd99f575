/*
 * Wraps given task XML, passed through XmlBuilder.CheckJobTaskGUIDs, as a template with a fresh
 * Guid, marked neither runbook nor project.
 */
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class WhatReapplyTasks : WhatSettings
    {
        public WhatReapplyTasks(XmlDocument tasks, string description) : base(Guid.NewGuid(), description, XmlBuilder.CheckJobTaskGUIDs(tasks), isRunbook: false, false)
        {
        }
    }
}
