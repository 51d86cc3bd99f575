using System;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Workflows;
using ELROVAN.AutomationManager.Workflows.Schedulers;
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
                Assert.IsType<DBNull>(Rows.Scalar("SELECT ScheduleGuid FROM Agent"));

                Result result = MasterJobWorkflows.TryInvokeProject(module, agent, null, new XmlDocument(), JobInvokerType.InvokeManual, out Guid agentJobId);

                Assert.True(result, result.Error);
                Assert.Equal(1, Rows.Count("srvJob", "JobGUID = @job AND AgentGUID = @agent AND Status = 0", "@job", agentJobId, "@agent", agent));
                Assert.Equal("PC1|Install Office|" + module, Rows.Scalar("SELECT CONCAT(Who, '|', ModuleName, '|', ModuleGuid) FROM schedulerMasterJobs"));
                Assert.IsType<Guid>(Rows.Scalar("SELECT ScheduleGuid FROM Agent"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NothingIsScheduledForAnUnknownOrNotInvokableModule(bool limitedToSchedules)
        {
            using (new TestDatabase())
            {
                Guid agent = Rows.Agent("PC1"), module = limitedToSchedules ? Rows.Module("Office", limitInvoke: true) : Guid.NewGuid();

                Result result = MasterJobWorkflows.TryInvokeProject(module, agent, "PC1", new XmlDocument(), JobInvokerType.InvokeManual, out Guid agentJobId);

                Assert.Equal(!limitedToSchedules, (bool)result);
                Assert.Equal(Guid.Empty, agentJobId);
                Assert.Equal(0, Rows.Count("tblMasterJob"));
            }
        }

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
                            when = new WhenRecurring(new RecurringSchedule(XmlOperations.CreateDocument("<Schedule><Type>Every</Type><Period>Day</Period><Interval>1</Interval><Time>10:00</Time></Schedule>"), false), false);
                            break;
                        case "new agent": when = new WhenNewAgent(); break;
                        case "every boot": when = new WhenEveryBoot(false); break;
                        default: when = new WhenImmediate(false); break;
                    }
                    var template = new JobTemplate("Office", new JobInvoker(JobInvokerType.InvokeManual), what, when, new WhoSettings(agent, "PC1", false), MasterJobFlags.NoFlags);

                    Result result = SchedulerFactory.TryCreateScheduler(client, template, out JobScheduler chosen);

                    Assert.Equal(scheduler, chosen.GetType().Name);
                    if (chosen is BluePrintJobScheduler && schedule != "every boot")
                    {
                        // the blue print: a master job with the template's schedule, that makes the jobs
                        Assert.True(result, result.Error);
                        Assert.Equal(1, Rows.Count("schedulerMasterJobs", "MasterJobGuid = @id AND ScheduleDateTime = @when AND IsRecurring = @recurring AND IsRunBook = @runbook",
                            "@id", template.MasterJobId, "@when", when.ScheduleDateTime, "@recurring", when.IsRecurring, "@runbook", what.IsRunbook));
                    }
                }
                finally { ClientPool.ReturnClient(ref client); }
            }
        }
    }
}
