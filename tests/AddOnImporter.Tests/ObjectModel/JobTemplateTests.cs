/*
 * Round-trips a job template through XML and checks the task rewriting done for reapplied tasks.
 * The template is filled with a manual invoker, a module with tasks, a recurring weekly schedule
 * and two agents, then written into a fresh element. The result is reparsed from its OuterXml
 * text, and every part of the copy is compared with what went in. The schedule comes from the
 * ScheduleTests helper, whose time of day is 10:30.
 */
using System;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class JobTemplateTests
    {
        [Fact]
        public void TemplateRoundTripsThroughXml()
        {
            Guid moduleId = Guid.NewGuid(), invokerId = Guid.NewGuid(), agent1 = Guid.NewGuid(), agent2 = Guid.NewGuid(), runbookJobId = Guid.NewGuid();
            var tasks = XmlOperations.CreateDocument("<Tasks><Task><Property><Type>RunCommand</Type></Property></Task></Tasks>", XmlEncodingType.UTF_16);
            // The recurring schedule is built with isLocalTime false and WhenRecurring's flag set,
            // so the copy is expected to report UTC time and UseWakeOnLan. null is passed where
            // the copy is expected to report no RecurringMasterJobId.
            var template = new JobTemplate(
                "nightly", new JobInvoker(JobInvokerType.InvokeManual, invokerId, "admin"),
                new WhatSettings(moduleId, "Install", tasks),
                new WhenRecurring(ScheduleTests.Schedule("DayOfWeek", "Mon,Fri", 0, false), true),
                new WhoSettings(agent1 + ";" + agent2, "pc1;pc2", false),
                MasterJobFlags.LaunchWindowWaitForNext, runbookJobId, null, true, 30, true);

            var doc = XmlOperations.CreateDocument("<JobTemplate/>", XmlEncodingType.UTF_16);
            template.ToXml(doc.DocumentElement);
            // Reparsing from the OuterXml string gives the copy a document of its own, so nothing
            // can be read back from nodes shared with the original.
            var copy = JobTemplate.CreateFromXml(XmlOperations.CreateDocument(doc.OuterXml, XmlEncodingType.UTF_16).DocumentElement);

            Assert.Equal(template.MasterJobId, copy.MasterJobId);
            Assert.Equal("nightly", copy.Description);
            Assert.Equal(JobInvokerType.InvokeManual, copy.Invoker.InvokerType);
            Assert.Equal(invokerId, copy.Invoker.InvokerID);
            Assert.Equal("admin", copy.Invoker.InvokerInfo);

            Assert.Equal(new[] { moduleId }, copy.What.WhatItemIds);
            Assert.Equal("Install", copy.What.WhatName);
            Assert.True(copy.What.IsModule);
            // The tasks must survive unchanged as XML, compared by their full outer text.
            Assert.Equal(tasks.DocumentElement.OuterXml, copy.What.Tasks.DocumentElement.OuterXml);

            Assert.True(copy.When.IsRecurring && copy.When.UseWakeOnLan && !copy.When.IsLocalTime);
            var schedule = copy.When.RecurringSchedule;
            Assert.Equal(IntervalType.DayOfWeek, schedule.IntervalType);
            Assert.Equal("Mon,Fri", schedule.Period);
            // Comes from the <Time>10:30</Time> that the Schedule helper always writes.
            Assert.Equal(new TimeSpan(10, 30, 0), schedule.Time);
            Assert.IsType<DayOfWeekScheduleStrategy>(schedule.RescheduleStrategy);

            Assert.False(copy.Who.IsTeam);
            // The "a;b" Guid string and "pc1;pc2" names are split into items in the same order.
            Assert.Equal(new[] { agent1, agent2 }, copy.Who.Items.Select(i => i.Id));
            Assert.Equal("pc1;pc2", copy.Who.GetNames());

            Assert.Equal(MasterJobFlags.LaunchWindowWaitForNext, copy.Flags);
            Assert.Equal(runbookJobId, copy.RunbookMasterJobId);
            Assert.Null(copy.RecurringMasterJobId);
            Assert.True(copy.SelectOneAgent && copy.ScheduleInParallel);
            Assert.Equal(30, copy.Timeout);
        }

        [Fact]
        public void ReappliedTaskWithoutJobsLeavesTheJobGuidOfTheTaskBeforeIt()
        {
            Guid jobTask = Guid.NewGuid();
            // The first Task has a Jobs element with a Guid, the second has no Jobs element at
            // all.
            var tasks = XmlOperations.CreateDocument("<Tasks><Task><Jobs><Guid>" + jobTask + "</Guid></Jobs></Task><Task/></Tasks>", XmlEncodingType.UTF_16);

            var what = new WhatReapplyTasks(tasks, "reapply");

            // SelectSingleNode returns the first Task in document order that has a Jobs child, so
            // this reads the Guid kept on the first task after the rewrite.
            Assert.Equal(jobTask, XmlOperations.GetGuidNodeValue(what.Tasks.SelectSingleNode("Tasks/Task/Jobs"), "Guid"));
        }
    }
}
