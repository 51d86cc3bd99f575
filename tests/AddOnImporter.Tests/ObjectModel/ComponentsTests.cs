/*
 * Exercises the agent, team, dispatcher and console objects against a test database through the
 * shared client pool. WithClient borrows a pooled client for the length of one lambda. Rows
 * flattens query results into strings so tests can compare whole tables with one assertion. Each
 * test creates its TestDatabase before it borrows a client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using Console = ELROVAN.AutomationManager.ObjectModel.Components.Console;

namespace AddOnImporter.Tests.ObjectModel
{
    public class ComponentsTests
    {
        /// <summary>
        /// The client goes back to the pool in the finally block even when an assertion inside use
        /// throws. The lambda's value is passed through, and the tests return 0 only because a Func
        /// needs a result.
        /// </summary>
        internal static T WithClient<T>(Func<IDbClient, T> use)
        {
            Assert.True(Datastore.ClientPool.TryGetClient(out IDbClient client));
            try { return use(client); }
            finally { Datastore.ClientPool.ReturnClient(ref client); }
        }

        /// <summary>
        /// Each row becomes its column values joined with "|" in select order, using each value's
        /// ToString. The reader is closed before returning.
        /// </summary>
        internal static List<string> Rows(IDbClient client, string sql)
        {
            var rows = new List<string>();
            var command = client.GetCommand();
            command.CommandText = sql;
            Result result = client.TryExecuteReader(command, out var reader);
            Assert.True(result, result.Error);
            while (reader.Read())
                rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
            client.CloseReader(ref reader);
            return rows;
        }

        [Fact]
        public void LogOffWithoutAUserNameKeepsTheLastConsoleUser()
        {
            Guid agentId = Guid.NewGuid();
            using (new TestDatabase())
            {
                WithClient(client =>
                {
                    Assert.True(Agent.TrySetLoggedOnUser(client, agentId, true, "LAB\\operator", DateTime.UtcNow));
                    Assert.True(Agent.TrySetLoggedOnUser(client, agentId, false, null, DateTime.UtcNow));
                    Assert.True(ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetSetting(client, SettingType.AGENTLASTKNOWNCONSOLEUSER, agentId, out ELROVAN.AutomationManager.Entities.Setting setting));
                    // After a logoff with no user name, the stored value still holds the last
                    // known user, behind a "0:" prefix.
                    Assert.Equal("0:LAB\\operator", setting.Value);
                    return 0;
                });
            }
        }

        [Fact]
        public void AgentsAndTeamsWithTheirMembersLoad()
        {
            Guid pc1 = Guid.NewGuid(), pc2 = Guid.NewGuid(), pc3 = Guid.NewGuid(), top = Guid.NewGuid(), sub = Guid.NewGuid();
            using (var db = new TestDatabase())
            {
                db.RunScript(
                    $"INSERT INTO Agent (Id, Name, Enabled, ExpectedInterval, LicenseCount) VALUES ('{pc1}', 'pc1', 0, 60, 2), ('{pc2}', 'pc2', 1, 0, 0), ('{pc3}', 'PC3', 1, 0, 0), ('{Guid.NewGuid()}', 'srv', 1, 0, 0);\n" +
                    $"INSERT INTO tblTeam (ID, name, description) VALUES ('{top}', 'Top', 'all'), ('{sub}', 'Sub', '');\n" +
                    $"INSERT INTO tblTeamObject (EntityID, TeamID, ObjectID, IsTeam) VALUES (UUID(), '{top}', '{pc1}', 0), (UUID(), '{top}', '{sub}', 1), (UUID(), '{sub}', '{pc2}', 0), (UUID(), '{sub}', '{pc3}', 0), (UUID(), '{sub}', '{pc1}', 0);\n");

                WithClient(client =>
                {
                    Assert.True(Agent.TryLoad(client, pc1, out Agent agent));
                    // pc1 was inserted with Enabled 0, ExpectedInterval 60 and LicenseCount 2. The
                    // assertion fixes how those columns appear on the loaded agent, so changing
                    // the load mapping will fail here.
                    Assert.Equal(new object[] { pc1, "pc1", true, 60, 2 }, new object[] { agent.AgentId, agent.Name, agent.IsLicensed, agent.Entity.WTCOffset, agent.Entity.Status });

                    Assert.True(Agent.TryLoadByNameFilter(client, "Pc", out AgentMemberList agents));
                    // The filter "Pc" matches pc1, pc2 and PC3 but not srv, so the name match
                    // ignores case.
                    Assert.Equal(new[] { "pc1", "pc2", "PC3" }, agents.Select(a => a.Name).OrderBy(n => n));

                    Assert.True(Team.TryLoad(client, top, out Team team));
                    Assert.Equal("Top", team.Name);
                    // A filter that matches no team still succeeds and gives an empty list.
                    Assert.True(Team.TryLoadAll(client, Guid.NewGuid().ToString(), out List<Team> none));
                    Assert.Empty(none);
                    Assert.True(team.TryGetAllMembersRecursive(client, out MemberList members));
                    // pc1 belongs to both Top and Sub but is listed once, and Sub appears as a
                    // member in its own right. Ordinal ordering puts the upper-case names PC3 and
                    // Sub before pc1 and pc2.
                    Assert.Equal(new[] { "PC3", "Sub", "pc1", "pc2" }, members.Select(m => m.Name).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.True(team.TryGetResultingAgents(client, out AgentMemberList resulting));
                    // The resulting agents are pc1, pc2 and PC3: the nested team is flattened away
                    // and pc1 is counted once.
                    Assert.Equal(3, resulting.Count);
                    return 0;
                });
            }
        }

        // A dispatcher logs on with the identity of this machine (registry) checked against the database, and off;
        // each step leaves an audit entry, as does the console.
        [Fact]
        public void DispatcherLogsOnAndOffWithItsIdentityCheckedAndAudited()
        {
            using (var db = new TestDatabase())
            {
                var info = new DispatcherMachineInfoEntity { Name = "disp1", Domain = "lab", OSInfo = new OSInfo(), SystemInfo = new SystemInfo(), NetInfo = new ELROVAN.OperatingSystem.Networking.NetworkInterfaceInfo() };
                var dispatcher = new Dispatcher();
                Guid id = dispatcher.DispatcherID;
                // The id's text form is what the dispatcher row stores as MachineID and what its
                // audit entries name.
                string text = id.ToELROVANString();
                WithClient(client =>
                {
                    Assert.True(dispatcher.IsNew(client));
                    Result result = dispatcher.TryLogon(client, info);
                    Assert.True(result, result.Error);
                    Assert.Equal(id, dispatcher.DispatcherID);
                    Assert.Equal(new[] { $"disp1|1|{text}" }, Rows(client, "SELECT Name, Status, MachineID FROM Dispatchers"));
                    Assert.True(new Dispatcher().TryLoadFromDB(client));
                    Assert.True(dispatcher.TryLogoff(client));
                    Assert.True(new Console().TryAudit(client, AuditAction.Logon, "console", "admin"));

                    // Ordering by object type descending and then by action text puts the three
                    // dispatcher entries (type 10) before the console's logon (type 9).
                    Assert.Equal(new[] { $"10|LOG OFF|{text}", $"10|LOG ON|{text}", $"10|REGISTER|{text}", "9|LOG ON|admin" },
                        Rows(client, "SELECT E.ObjectTypeId, E.ActionText, E.ActionObject FROM Audit_Entry E JOIN Audit_Log L ON L.Id = E.AuditId ORDER BY E.ObjectTypeId DESC, E.ActionText"));
                    // Logoff sets the dispatcher's status from 1 back to 0.
                    Assert.Equal(new[] { "0" }, Rows(client, "SELECT Status FROM Dispatchers"));

                    // Another machine holds this id in the database: the dispatcher takes a new one and keeps it.
                    db.RunScript($"UPDATE Dispatchers SET MachineID = 'other-machine'");
                    var again = new Dispatcher();
                    Assert.True(again.TryLogon(client, info));
                    Assert.NotEqual(id, again.DispatcherID);
                    // A dispatcher created afterwards reads the same new id, so the replacement
                    // was kept. The old row stays, which is why the table now holds two.
                    Assert.Equal(again.DispatcherID, new Dispatcher().DispatcherID);
                    Assert.Equal(2, Rows(client, "SELECT ID FROM Dispatchers").Count);
                    return 0;
                });
            }
        }
    }
}
