/*
 * Runs the component data access against a fresh test database in one sequence. Dispatchers are
 * inserted, read, listed, logged off and deleted. An agent row is written by SQL, then looked up
 * and logged off. Console rows of two ages are checked for activity, and the agent is placed in a
 * team that is itself a member of a parent team. Each call's Result goes through AmDb.Ok, so a
 * failure reports its error text. The team section reuses the agent created earlier, so the
 * sections must stay in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.DataAccess;
using ELROVAN.OperatingSystem.Networking;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    public class ComponentsDataAccessTests
    {
        /// <remarks>[ActivityInterface].[Console] is the table ActivityInterface_Console on MySQL (MySqlClient's MapCommandText).</remarks>
        [Fact]
        public void DispatchersAgentsConsolesTeamsAndMembersAreRegistered()
        {
            using (var db = new AmDb())
            {
                // dispatchers
                var dispatcher = new DispatcherEntity { IdentityInfo = new IdentityInfo(Guid.NewGuid(), "machine-1", string.Empty), Name = "disp1", Domain = "corp", Version = "9.1" };
                dispatcher.OSInfo.OSName = "Linux";
                AmDb.Ok(DispatcherDataAccess.TryInsert(db.Client, dispatcher, new NetworkInterfaceInfo()));
                // The id for every later dispatcher call is read from the entity's IdentityInfo
                // after the insert.
                Guid id = dispatcher.IdentityInfo.ComponentId;
                AmDb.Ok(DispatcherDataAccess.TrySetCacheSize(db.Client, id, 10, 2048));
                AmDb.Ok(DispatcherDataAccess.TryGetData(db.Client, id, out DispatcherEntity read));
                Assert.Equal(new[] { "disp1", "corp", "9.1" }, new[] { read.Name, read.Domain, read.Version });
                AmDb.Ok(DispatcherDataAccess.TryGetList(db.Client, out DispatcherList dispatchers));
                // The only dispatcher in the database is expected in the list and shown as online
                // right after its insert.
                Assert.True(Assert.Single(dispatchers).Online);
                AmDb.Ok(DispatcherDataAccess.TryLogoff(db.Client, id));
                AmDb.Ok(DispatcherDataAccess.TryGetStatus(db.Client, id, out int status));
                Assert.Equal(0, status);
                // Logoff leaves the cache values set earlier in place; 10 comes back as int and
                // 2048 as long, so the expected array carries 2048L.
                Assert.Equal(new object[] { 10, 2048L }, db.Rows("SELECT CacheSize, FreeCacheSpace FROM Dispatchers")[0]);
                AmDb.Ok(DispatcherDataAccess.TryDelete(db.Client, id));
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM Dispatchers")));

                // agents
                Guid agent = Guid.NewGuid();
                db.Execute($"INSERT INTO Agents (ID, Name, Licensed, Status, WTCOffset) VALUES ('{agent}', 'pc1', 0, 1, 60)");
                // The agent is stored as 'pc1' but looked up as 'PC1', so the exact-name match is
                // expected to ignore case.
                AmDb.Ok(AgentDataAccess.TryGetListByExactName(db.Client, "PC1", out IEnumerable<AgentBaseEntity> agents));
                Assert.Equal(agent, Assert.Single(agents).Id);
                // The inserted row has Status 1. The first logoff changes it and affects one
                // record, and the second affects none, so only rows that actually change are
                // counted.
                Assert.Equal(1, AgentDataAccess.TryLogOff(db.Client, agent).RecordsAffected);
                Assert.Equal(0, AgentDataAccess.TryLogOff(db.Client, agent).RecordsAffected);

                // consoles logged on long ago are logged off
                db.Execute($"INSERT INTO ActivityInterface_Console VALUES ('{Guid.NewGuid()}', DATE_SUB(UTC_TIMESTAMP(), INTERVAL 2 DAY), NULL, 0), ('{Guid.NewGuid()}', UTC_TIMESTAMP(), NULL, 0)");
                // One console logged on two days ago and one now; with a limit of one day only the
                // older one is logged off, giving one affected record.
                Assert.Equal(1, ConsoleDataAccess.TryCheckActive(db.Client, 1, DbIntervalType.Day).RecordsAffected);

                // teams and members
                Guid team = Guid.NewGuid(), parent = Guid.NewGuid();
                db.Execute($"INSERT INTO tblTeam (ID, name, description, data) VALUES ('{team}', 'Servers', 's', NULL), ('{parent}', 'All', 'a', NULL)");
                // The agent becomes a direct member of team, and team then becomes a member of
                // parent, so parent holds the agent only through the child team.
                AmDb.Ok(TeamMembersDataAccess.TrySetTeamMember(db.Client, team, agent, false, true, out bool added));
                Assert.True(added);
                AmDb.Ok(TeamMembersDataAccess.TrySetTeamMember(db.Client, parent, team, true, false, out added));
                AmDb.Ok(TeamDataAccess.TryIsMember(db.Client, team, agent, out bool isMember));
                Assert.True(isMember);
                // The agent is not a direct member of parent, so this lookup is expected to follow
                // the nested team.
                AmDb.Ok(TeamMembersDataAccess.TryIsMemberOfTeam(db.Client, parent, agent, out bool viaChild));
                Assert.True(viaChild);
                AmDb.Ok(TeamDataAccess.TryGetParentTeams(db.Client, team, out List<TeamEntity> parents));
                Assert.Equal("All", Assert.Single(parents).Name);
                AmDb.Ok(TeamDataAccess.TryGetData(db.Client, team, out TeamEntity servers));
                Assert.Contains(agent.ToString(), servers.Properties.Xml.OuterXml, StringComparison.OrdinalIgnoreCase);   // explicit member kept in the team's properties
                AmDb.Ok(TeamMembersDataAccess.TryGetTeamMembership(db.Client, agent, out List<TeamMemberEntity> memberships));
                Assert.Equal(team, Assert.Single(memberships).TeamId);
                AmDb.Ok(TeamDataAccess.TryGetAgentMembers(db.Client, team, out IEnumerable<AgentBaseEntity> members));
                // The member row carries the agent's name, WTCOffset 60 from the insert, and
                // status 0 left by the logoff above.
                Assert.Equal(new object[] { "pc1", 60, 0 }, members.Select(m => new object[] { m.Name, m.WTCOffset, m.Status }).Single());

                // Removing the direct membership makes TryIsMember report false for the same team
                // and agent.
                AmDb.Ok(TeamMembersDataAccess.TryRemoveTeamMember(db.Client, team, agent));
                AmDb.Ok(TeamDataAccess.TryIsMember(db.Client, team, agent, out isMember));
                Assert.False(isMember);
            }
        }
    }
}
