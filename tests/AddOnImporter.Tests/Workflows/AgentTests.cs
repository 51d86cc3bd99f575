/*
 * Each test runs in its own `TestDatabase` or `JobsDatastore`. Schedulers are created from
 * `JobTemplate`s on a pooled client, which is returned in `finally` even when an assertion fails.
 * `AgentWorkflows` is then called, and its effects are read back with SQL through `Rows`. Log-on
 * is called without a client, while boot jobs and delete take the client explicitly.
 */
using System;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Licensing;
using ELROVAN.AutomationManager.ObjectModel.Components;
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
    /// <summary>
    /// Agents log on through a dispatcher: registered on their first log-on (with the jobs for new agents), updated later;
    /// uninstalled and deleted with their settings and team memberships. The licence summary is the one of a datastore
    /// without a licence (no refresh: every licence is refused here).
    /// </summary>
    public class AgentTests
    {
        /// <summary>
        /// Only the id and name vary; domain, version and OS name are fixed, so the log-on tests
        /// can check them in the Agent row.
        /// </summary>
        private static FullAgent NewAgent(Guid id, string name)
        {
            var entity = new AgentFullEntity { IdentityInfo = new IdentityInfo(id), Name = name, Domain = "LAB", Version = "10.1" };
            entity.OSInfo.OSName = "Windows 11";
            return new FullAgent(entity);
        }

        [Fact]
        public void FirstLogOnRegistersTheAgentAndGivesItTheJobsForNewAgents()
        {
            using (new TestDatabase())
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // `HasRecordsAffected` confirms that the "Baseline" module was found and
                    // loaded.
                    Assert.True(WhatModule.TryLoad(client, Rows.Module("Baseline"), null, out WhatModule what).HasRecordsAffected);
                    // The template targets no one through `WhoSettings`; its `WhenNewAgent`
                    // schedule is what should give the newly registered agent a job.
                    var template = new JobTemplate("Baseline for new agents", new JobInvoker(JobInvokerType.InvokeManual), what, new WhenNewAgent(), new WhoSettings(), MasterJobFlags.NoFlags);
                    Assert.True(SchedulerFactory.TryCreateScheduler(client, template, out _));
                }
                finally { ClientPool.ReturnClient(ref client); }
                Guid agentId = Guid.NewGuid(), dispatcher = Guid.NewGuid();

                // The dispatcher is a fresh GUID. The log-on hands back the communication GUID
                // that it stores for the agent.
                Result result = AgentWorkflows.TryLogOn(dispatcher, NewAgent(agentId, "PC7"), "DISP1", false, new LicenseSummary(), CryptoType.Aes256, Guid.Empty, out Guid communication);

                Assert.True(result, result.Error);
                Assert.NotEqual(Guid.Empty, communication);
                // The agent's name, domain, OS name and communication GUID are checked in one
                // query by joining them with "|".
                Assert.Equal("PC7|LAB|Windows 11|" + communication, Rows.Scalar("SELECT CONCAT(Name, '|', Domain, '|', OSName, '|', CommunicationGUID) FROM Agent WHERE Id = @id", "@id", agentId));
                // Registering an agent stores a parseable GUID in the AGENTCHANGEDGUID setting.
                Assert.True(Guid.TryParse((string)Rows.Scalar("SELECT Value FROM Setting WHERE SettingType = @type", "@type", (int)SettingType.AGENTCHANGEDGUID), out _));
                // The template was built with a manual invoker, yet the master job behind the
                // agent's job carries `InvokeNewAgent`, which is counted here.
                Assert.Equal(1, Rows.Count("srvJob J JOIN schedulerMasterJobs M ON M.MasterJobGuid = J.MasterJobGUID",
                    "J.AgentGUID = @id AND M.JobInvoker = @invoker", "@id", agentId, "@invoker", (int)JobInvokerType.InvokeNewAgent));

                // the next log-on updates the registered agent
                result = AgentWorkflows.TryLogOn(dispatcher, NewAgent(agentId, "PC7-renamed"), "DISP1", false, new LicenseSummary(), CryptoType.Aes256, Guid.Empty, out Guid again);
                Assert.True(result, result.Error);
                // The second log-on keeps the communication GUID, renames the agent and adds no
                // second job, since it is no longer a first log-on.
                Assert.Equal(communication, again);
                Assert.Equal("PC7-renamed", Rows.Scalar("SELECT Name FROM Agent"));
                Assert.Equal(1, Rows.Count("srvJob"));
            }
        }

        [Fact]
        public void NewAgentGetsOnlyTheJobsForNewAgents()
        {
            using (new TestDatabase())
            {
                Guid other = Rows.Agent("PC1");
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    Assert.True(WhatModule.TryLoad(client, Rows.Module("Baseline"), null, out WhatModule what).HasRecordsAffected);
                    // Three templates are made: "Welcome" runs for new agents with no target,
                    // while "Patch" (immediate) and "On boot" (every boot) are aimed at the
                    // existing agent PC1.
                    foreach (var (name, when) in new (string, WhenSettings)[] { ("Welcome", new WhenNewAgent()), ("Patch", new WhenImmediate(false)), ("On boot", new WhenEveryBoot(false)) })
                        Assert.True(SchedulerFactory.TryCreateScheduler(client, new JobTemplate(name, new JobInvoker(JobInvokerType.InvokeManual), what, when,
                            name == "Welcome" ? new WhoSettings() : new WhoSettings(other, "PC1", false), MasterJobFlags.NoFlags), out _));
                }
                finally { ClientPool.ReturnClient(ref client); }
                Guid agentId = Guid.NewGuid();

                Result result = AgentWorkflows.TryLogOn(Guid.NewGuid(), NewAgent(agentId, "PC7"), "DISP1", false, new LicenseSummary(), CryptoType.Aes256, Guid.Empty, out _);

                Assert.True(result, result.Error);
                // `GROUP_CONCAT` over all the new agent's job descriptions equals just "Welcome",
                // so the new agent has that one job and none from the other two templates.
                Assert.Equal("Welcome", Rows.Scalar("SELECT GROUP_CONCAT(M.Description) FROM srvJob J JOIN schedulerMasterJobs M ON M.MasterJobGuid = J.MasterJobGUID WHERE J.AgentGUID = @id", "@id", agentId));
            }
        }

        [Fact]
        public void LogOnOfAnAgentCreatesItsBootJobsWhilePendingJobsWait()
        {
            using (new TestDatabase())
            {
                Guid agent = Rows.Agent("PC7");
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    Assert.True(WhatModule.TryLoad(client, Rows.Module("Baseline"), null, out WhatModule what).HasRecordsAffected);
                    // One schedule runs every boot and the other is scheduled seven days ahead;
                    // both target PC7.
                    foreach (WhenSettings when in new WhenSettings[] { new WhenEveryBoot(false), new WhenScheduled(DateTime.Now.AddDays(7), true, false) })
                        Assert.True(SchedulerFactory.TryCreateScheduler(client, new JobTemplate("Baseline", new JobInvoker(JobInvokerType.InvokeManual), what, when, new WhoSettings(agent, "PC7", false), MasterJobFlags.NoFlags), out _));
                    // This join is reused as the table expression for counting the agent's jobs by
                    // their master job's invoker.
                    string bootJobs = "srvJob J JOIN schedulerMasterJobs M ON M.MasterJobGuid = J.MasterJobGUID";

                    Result result = AgentWorkflows.TryCreateBootJobs(client, agent, "PC7", false);

                    Assert.True(result, result.Error);
                    // Only the every-boot template yields a job with the `InvokeBoot` invoker.
                    Assert.Equal(1, Rows.Count(bootJobs, "J.AgentGUID = @id AND M.JobInvoker = @invoker", "@id", agent, "@invoker", (int)JobInvokerType.InvokeBoot));
                    // the boot job has not run yet: no second one
                    Assert.True(AgentWorkflows.TryCreateBootJobs(client, agent, "PC7", false));
                    Assert.Equal(1, Rows.Count(bootJobs, "J.AgentGUID = @id AND M.JobInvoker = @invoker", "@id", agent, "@invoker", (int)JobInvokerType.InvokeBoot));
                }
                finally { ClientPool.ReturnClient(ref client); }
            }
        }

        [Fact]
        public void UninstalledAgentIsDeletedWithItsSettings()
        {
            using (new TestDatabase())
            {
                Guid agentId = Rows.Agent("PC8");
                // A setting is saved with the agent as its target so its removal on uninstall can
                // be checked.
                Assert.True(ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TrySaveSetting(SettingType.AGENTLASTKNOWNCONSOLEUSER, "LAB\\operator", agentId));

                Result result = AgentWorkflows.TryUninstall(agentId, "PC8", Guid.NewGuid());

                Assert.True(result, result.Error);
                Assert.Equal(0, Rows.Count("Agent"));
                Assert.Equal(0, Rows.Count("Setting", "Target = @id", "@id", agentId));
                // Uninstalling writes one audit entry keyed by the agent id in its
                // `ToELROVANString` form.
                Assert.Equal(1, Rows.Count("Audit_Log", "ObjectId = @id", "@id", agentId.ToELROVANString()));
            }
        }

        [Fact]
        public void DeletedAgentTakesItsJobHistoryAlong()
        {
            using (var store = new JobsDatastore())
            {
                Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out _));
                // The completed report followed by `ProcessQueued` moves the job into history,
                // giving one srvJobHistory row to be deleted along with the agent.
                Assert.True(store.Report(JobStatusType.Completed, JobStatusType.Completed, Guid.NewGuid(), out _));
                store.ProcessQueued();
                Assert.Equal(1, Rows.Count("srvJobHistory"));

                Result result = AgentWorkflows.TryDelete(store.Client, store.AgentId, true);

                Assert.True(result, result.Error);
                Assert.Equal(0, Rows.Count("Agent"));
                Assert.Equal(0, Rows.Count("srvJobHistory"));
                Assert.Equal(0, Rows.Count("JobStats"));
                // Deleting the agent also empties its statistics and change sets.
                Assert.Equal(0, Rows.Count("CHANGES"));
            }
        }
    }
}
