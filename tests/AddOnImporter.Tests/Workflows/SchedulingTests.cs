/*
 * Tests how repository items are invoked and scheduled, each in a new TestDatabase filled through
 * Rows. The tests go through MasterJobWorkflows, through RunbookMasterJobWorkflows, or through a
 * scheduler that SchedulerFactory picks for a JobTemplate. They then check the rows left in
 * srvJob, tblMasterJob, schedulerMasterJobs and Agent. Tests that need a client take one from
 * ClientPool and return it in finally. The last theory maps each kind of When and What setting to
 * the scheduler class the factory creates.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Workflows;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>Invoking repository items on agents: a scheduler chosen by the template makes the master job and its agent jobs.</summary>
    public class SchedulingTests
    {
        [Fact]
        public void ModuleInvokedOnAnAgentGetsAMasterJobAndAnAgentJob()
        {
            using (new TestDatabase())
            {
                Guid agent = Rows.Agent("PC1"), module = Rows.Module("Install Office");
                // A freshly written agent has no ScheduleGuid; after the invoke it reads back as a
                // Guid.
                Assert.IsType<DBNull>(Rows.Scalar("SELECT ScheduleGuid FROM Agent"));

                // The agent name is passed as null, yet the scheduled master job's Who reads PC1.
                Result result = MasterJobWorkflows.TryInvokeProject(module, agent, null, new XmlDocument(), JobInvokerType.InvokeManual, out Guid agentJobId);

                Assert.True(result, result.Error);
                Assert.Equal(1, Rows.Count("srvJob", "JobGUID = @job AND AgentGUID = @agent AND Status = 0", "@job", agentJobId, "@agent", agent));
                // Who, ModuleName and ModuleGuid joined with '|' give one string, for example
                // "PC1|Install Office|" followed by the module id.
                Assert.Equal("PC1|Install Office|" + module, Rows.Scalar("SELECT CONCAT(Who, '|', ModuleName, '|', ModuleGuid) FROM schedulerMasterJobs"));
                Assert.IsType<Guid>(Rows.Scalar("SELECT ScheduleGuid FROM Agent"));
            }
        }

        [Fact]
        public void MasterJobForTwoAgentsReadsBackWithBoth()
        {
            using (new TestDatabase())
            {
                Guid pc1 = Rows.Agent("PC1"), pc2 = Rows.Agent("PC2");
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    Assert.True(WhatModule.TryLoad(client, Rows.Module("Install Office"), null, out WhatModule what).HasRecordsAffected);
                    // Both agents go into one Who list, and the template runs the module
                    // immediately on a manual invoke.
                    var who = new WhoSettings(new[] { new WhoItem(pc1, "PC1", false), new WhoItem(pc2, "PC2", false) });
                    var template = new JobTemplate("Office", new JobInvoker(JobInvokerType.InvokeManual), what, new WhenImmediate(false), who, MasterJobFlags.NoFlags);
                    Assert.True(SchedulerFactory.TryCreateScheduler(client, template, out JobScheduler scheduler));

                    // The master job is read back from the live table; the Who ids are compared
                    // after sorting, since their order is not fixed.
                    Result result = scheduler.TryScheduleOrQueueNextJob(client, out Guid masterJobId, TransactionProcessor.ProcessOnlyStrategy);

                    Assert.True(result, result.Error);
                    Assert.True(MasterJob.TryLoad(client, masterJobId, false, out MasterJob masterJob).HasRecordsAffected);
                    Assert.Equal(new[] { pc1, pc2 }.OrderBy(id => id), masterJob.Who.Items.Select(item => item.Id).OrderBy(id => id));
                }
                finally { ClientPool.ReturnClient(ref client); }
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NothingIsScheduledForAnUnknownOrNotInvokableModule(bool limitedToSchedules)
        {
            using (new TestDatabase())
            {
                // false uses a Guid with no module row; true uses a real module marked
                // LimitInvoke.
                Guid agent = Rows.Agent("PC1"), module = limitedToSchedules ? Rows.Module("Office", limitInvoke: true) : Guid.NewGuid();

                Result result = MasterJobWorkflows.TryInvokeProject(module, agent, "PC1", new XmlDocument(), JobInvokerType.InvokeManual, out Guid agentJobId);

                // An unknown module returns success with nothing scheduled, while the limited
                // module returns failure; in both cases the agent job id stays Guid.Empty and no
                // master job exists.
                Assert.Equal(!limitedToSchedules, (bool)result);
                Assert.Equal(Guid.Empty, agentJobId);
                Assert.Equal(0, Rows.Count("tblMasterJob"));
            }
        }

        [Fact]
        public void RunbookOfTwoJobsInvokedOnAnAgentCreatesItsFirstRunbookJobWithItsAgentJob()
        {
            using (new TestDatabase())
            {
                Guid agent = Rows.Agent("PC1"), runbook = Rows.Runbook("Deploy", Rows.Module("Install Office"), Rows.Module("Configure Office"));

                // The agents are passed as a string, here the one agent id.
                Result result = RunbookMasterJobWorkflows.TryInvokeRunbook(runbook, agent.ToString(), new XmlDocument(), JobInvokerType.InvokeManual, null, out Guid runbookMasterJob);

                Assert.True(result, result.Error);
                // Exactly one runbook master job is flagged IsRunBook.
                Assert.Equal(1, Rows.Count("tblMasterJob", "Guid = @id AND IsRunBook = 1", "@id", runbookMasterJob));
                // its first job only: a master job of the runbook master job running the first module, with the agent job on the agent
                var tasks = (byte[])Rows.Scalar("SELECT Tasks FROM tblMasterJob WHERE RunBookJob_Guid = @id", "@id", runbookMasterJob);
                // Tasks is stored as UTF-16 bytes, so it is decoded with Encoding.Unicode before
                // searching for the first module's name.
                Assert.Contains("<Name>Install Office</Name>", Encoding.Unicode.GetString(tasks));
                Assert.Equal(1, Rows.Count("srvJob J JOIN tblMasterJob M ON M.Guid = J.MasterJobGUID", "M.RunBookJob_Guid = @id AND J.AgentGUID = @agent",
                    "@id", runbookMasterJob, "@agent", agent));
            }
        }

        /// <summary>
        /// Each row pairs the case name used by the switch below with the class name the factory is
        /// expected to create.
        /// </summary>
        public static TheoryData<string, string> Schedules => new TheoryData<string, string>
        {
            { "now", "SimpleJobScheduler" },
            { "recurring", "RecurringJobScheduler" },
            { "new agent", "NewAgentJobScheduler" },
            { "every boot", "EveryBootJobScheduler" },
            { "runbook", "RunbookJobScheduler" },
        };

        [Theory]
        [MemberData(nameof(Schedules))]
        public void SchedulerIsChosenByTheSchedule(string schedule, string scheduler)
        {
            using (new TestDatabase())
            {
                Guid agent = Rows.Agent("PC1");
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    WhatSettings what;
                    // Only the runbook case loads a WhatRunbook; every other case invokes a
                    // module.
                    if (schedule == "runbook")
                    {
                        Assert.True(WhatRunbook.TryLoad(client, Rows.Runbook("Deploy", Rows.Module("Install Office")), null, out WhatRunbook runbook).HasRecordsAffected);
                        what = runbook;
                    }
                    else
                    {
                        Assert.True(WhatModule.TryLoad(client, Rows.Module("Install Office"), null, out WhatModule module).HasRecordsAffected);
                        what = module;
                    }
                    WhenSettings when;
                    switch (schedule)
                    {
                        case "recurring":
                            // A daily schedule at 10:00, built from XML.
                            when = new WhenRecurring(new RecurringSchedule(XmlOperations.CreateDocument("<Schedule><Type>Every</Type><Period>Day</Period><Interval>1</Interval><Time>10:00</Time></Schedule>"), false), false);
                            break;
                        case "new agent": when = new WhenNewAgent(); break;
                        case "every boot": when = new WhenEveryBoot(false); break;
                        // The default covers both "now" and "runbook", which are immediate.
                        default: when = new WhenImmediate(false); break;
                    }
                    var template = new JobTemplate("Office", new JobInvoker(JobInvokerType.InvokeManual), what, when, new WhoSettings(agent, "PC1", false), MasterJobFlags.NoFlags);

                    // The result is checked only for blue print schedulers; for the others only
                    // the chosen type is compared.
                    Result result = SchedulerFactory.TryCreateScheduler(client, template, out JobScheduler chosen);

                    Assert.Equal(scheduler, chosen.GetType().Name);
                    if (chosen is BluePrintJobScheduler)
                    {
                        // the blue print: a master job with the template's schedule, that makes the jobs
                        Assert.True(result, result.Error);
                        // The row is found by the template's MasterJobId together with
                        // ScheduleDateTime and IsRecurring taken from the When setting and
                        // IsRunBook taken from the What setting.
                        Assert.Equal(1, Rows.Count("schedulerMasterJobs", "MasterJobGuid = @id AND ScheduleDateTime = @when AND IsRecurring = @recurring AND IsRunBook = @runbook",
                            "@id", template.MasterJobId, "@when", when.ScheduleDateTime, "@recurring", when.IsRecurring, "@runbook", what.IsRunbook));
                    }
                }
                finally { ClientPool.ReturnClient(ref client); }
            }
        }
    }
}
