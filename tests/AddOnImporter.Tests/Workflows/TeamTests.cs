/*
 * Tests team membership and team-targeted jobs against a fresh TestDatabase per test. The Team
 * helper inserts a tblTeam row directly and reads it back through TeamDataAccess, so every
 * workflow call starts from a loaded TeamEntity. The first test adds an agent, adds it again and
 * then removes it, counting team-invoked master jobs per module, agent jobs and audit rows. The
 * second test adds two agents, builds a job template aimed at the team, schedules it once and
 * checks the rows recorded for the team and for each member.
 */
using System;
using System.Text;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Components;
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
    /// <summary>Teams: members added and removed get the team's add and remove jobs; a job on a team runs on its members.</summary>
    public class TeamTests
    {
        /// <summary>A team as the console saves it, with the modules it runs on members added and removed.</summary>
        private static TeamEntity Team(Guid addModule, Guid removeModule)
        {
            Guid id = Guid.NewGuid();
            // Each module id goes after an M prefix inside the addjobguid and removejobguid
            // elements of the properties XML.
            string properties = "<properties><enabled>yes</enabled><addjobguid>M" + addModule + "</addjobguid><removejobguid>M" + removeModule + "</removejobguid></properties>";
            // The properties are stored as UTF-16 bytes from Encoding.Unicode, not as text, in the
            // data column.
            Rows.Execute("INSERT INTO tblTeam (ID, name, data) VALUES (@id, 'Office PCs', @data)", "@id", id, "@data", Encoding.Unicode.GetBytes(properties));
            Assert.True(ClientPool.TryGetClient(out IDbClient client));
            try
            {
                // HasRecordsAffected proves the inserted row was found, and the finally block
                // returns the pooled client even when this assert throws.
                Assert.True(TeamDataAccess.TryGetData(client, id, out TeamEntity team).HasRecordsAffected);
                return team;
            }
            finally { ClientPool.ReturnClient(ref client); }
        }

        /// <summary>
        /// Counts only master jobs whose invoker is InvokeTeam, which keeps manual jobs for the
        /// same module out of the count.
        /// </summary>
        private static int TeamJobs(Guid moduleId)
            => Rows.Count("schedulerMasterJobs", "ModuleGuid = @module AND JobInvoker = @invoker", "@module", moduleId, "@invoker", (int)JobInvokerType.InvokeTeam);

        [Fact]
        public void MemberAddedAndRemovedGetsTheTeamsAddAndRemoveJobs()
        {
            using (new TestDatabase())
            {
                Guid add = Rows.Module("Install Office"), remove = Rows.Module("Remove Office"), agentId = Rows.Agent("PC1");
                TeamEntity team = Team(add, remove);
                var agent = new Agent(agentId, "PC1", true, 0, 0);

                Result result = TeamWorkflows.TrySetMember(team, agent, true);
                Assert.True(result, result.Error);
                // IsTeam = 0 on the membership row records the member as an agent rather than a
                // team.
                Assert.Equal(1, Rows.Count("tblTeamObject", "TeamID = @team AND ObjectID = @agent AND IsTeam = 0", "@team", team.Id, "@agent", agentId));
                Assert.Equal(1, TeamJobs(add));
                // PC1 gets exactly one agent job from the add module.
                Assert.Equal(1, Rows.Count("srvJob", "AgentGUID = @agent", "@agent", agentId));

                // Adding the same agent again still succeeds, but the next line shows that it
                // creates no second add job.
                Assert.True(TeamWorkflows.TrySetMember(team, agent, true));
                Assert.Equal(1, TeamJobs(add));

                result = TeamWorkflows.TryRemoveTeamMember(team, agent, true);
                Assert.True(result, result.Error);
                // The count has no filter, so the whole membership table must be empty after the
                // removal.
                Assert.Equal(0, Rows.Count("tblTeamObject"));
                Assert.Equal(1, TeamJobs(remove));
                // The three membership calls leave two audit rows keyed by the team id in its
                // string form.
                Assert.Equal(2, Rows.Count("Audit_Log", "ObjectId = @team", "@team", team.Id.ToELROVANString()));
            }
        }

        [Fact]
        public void JobOnATeamRunsOnItsMembersAndRecordsTheTeam()
        {
            using (new TestDatabase())
            {
                Guid module = Rows.Module("Inventory"), pc1 = Rows.Agent("PC1"), pc2 = Rows.Agent("PC2");
                TeamEntity team = Team(Guid.Empty, Guid.Empty);
                Assert.True(TeamWorkflows.TrySetMember(team, new Agent(pc1, "PC1", true, 0, 0), true));
                Assert.True(TeamWorkflows.TrySetMember(team, new Agent(pc2, "PC2", true, 0, 0), true));
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    Assert.True(WhatModule.TryLoad(client, module, null, out WhatModule what).HasRecordsAffected);
                    // The template is manual and immediate, and its WhoSettings names the team
                    // instead of individual agents.
                    var template = new JobTemplate("Inventory", new JobInvoker(JobInvokerType.InvokeManual), what, new WhenImmediate(false), new WhoSettings(team), MasterJobFlags.NoFlags);
                    Assert.True(SchedulerFactory.TryCreateScheduler(client, template, out JobScheduler scheduler));

                    // ProcessOnlyStrategy handles the scheduling transactions right away, so the
                    // rows can be checked as soon as the call returns.
                    Result result = scheduler.TryScheduleOrQueueNextJob(client, out Guid masterJobId, TransactionProcessor.ProcessOnlyStrategy);

                    Assert.True(result, result.Error);
                    // One ACOTeams row ties the master job to the team itself.
                    Assert.Equal(1, Rows.Count("ACOTeams", "MJ_Nr = @mj AND TeamMemberID = @team", "@mj", masterJobId, "@team", team.Id));
                    // The team expands to one agent job for each of its two members.
                    Assert.Equal(2, Rows.Count("srvJob", "MasterJobGUID = @mj", "@mj", masterJobId));
                    Assert.Equal(1, Rows.Count("schedulerMasterJobs", "MasterJobGuid = @mj AND IsTeam = 1", "@mj", masterJobId));
                }
                finally { ClientPool.ReturnClient(ref client); }
            }
        }
    }
}
