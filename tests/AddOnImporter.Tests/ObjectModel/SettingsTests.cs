/*
 * Tests how layered settings resolve values and report their origin. Global settings are saved to
 * and loaded from the test database. Team, agent and dispatcher settings are then built in memory
 * over them, and each value is read with its SettingOrigin. A second test does the same for
 * automation settings parsed from XML, then writes the agent-installer view and checks, for each
 * value, whether the agent set it itself.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.GenericProperties;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class SettingsTests
    {
        /// <summary>
        /// Every entity gets a new random owner id and its XML wrapped in a Properties element.
        /// </summary>
        private static PropertiesEntity Entity(string xml) => new PropertiesEntity { OwnerID = Guid.NewGuid(), PropertiesXml = "<Properties>" + xml + "</Properties>" };

        // Global settings from the database; team, agent and dispatcher settings read through their parents.
        [Fact]
        public void SettingsAreReadWithInheritance()
        {
            GlobalProperties global;
            using (new TestDatabase())
            {
                // The client is borrowed from the pool and must be handed back, which the finally
                // block does even when saving or loading fails.
                Assert.True(Datastore.ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    var xml = XmlOperations.CreateDocument("<Properties><SpeedWDS2WAS>5000</SpeedWDS2WAS><DispatcherRecovery>CACHEDLIST</DispatcherRecovery>" +
                        "<AutodetectDispatcherList>NO</AutodetectDispatcherList><DispatcherAddressList>disp1:3163</DispatcherAddressList></Properties>", XmlEncodingType.UTF_16);
                    // Result is passed where a bool is expected, and its Error text becomes the
                    // assertion's message.
                    Result saved = SettingDataAccess.TrySaveSetting(client, SettingType.GLOBALPROPERTIES, string.Empty, xml, Guid.Empty);
                    Assert.True(saved, saved.Error);
                    Result loaded = GlobalProperties.TryLoad(client, out global);
                    Assert.True(loaded, loaded.Error);
                }
                finally
                {
                    Datastore.ClientPool.ReturnClient(ref client);
                }
            }

            // The chain is agent over team over global; the dispatcher sits directly over global.
            var team = new TeamProperties(global, Entity("<SpeedWDS2WAS>2000</SpeedWDS2WAS><DispatcherRecovery>GLOBAL</DispatcherRecovery>"));
            var agent = new AgentProperties(team, Entity("<SpeedWDS2WAS>1000</SpeedWDS2WAS><AutodetectDispatcherList useGlobalSettings=\"true\">YES</AutodetectDispatcherList>"));
            var dispatcher = new DispatcherProperties(global, Entity("<DispatcherCacheTiming>GLOBAL</DispatcherCacheTiming>"));

            Assert.Equal("1000 AGENT_SETTING", Show(agent.SpeedWDS2WAS));
            // The agent sets no recovery and the team says "GLOBAL", so the value and its origin
            // come from the global settings.
            Assert.Equal("CACHEDLIST GLOBAL_SETTING", Show(agent.DispatcherRecovery));               // the team's "GLOBAL" inherits
            // The agent's own YES is skipped because useGlobalSettings is true, so the global NO
            // wins.
            Assert.Equal("NO GLOBAL_SETTING", Show(agent.AutodetectDispatcherList));                 // useGlobalSettings
            Assert.Equal("disp1:3163 GLOBAL_SETTING", Show(agent.DispatcherAddressList));
            Assert.Equal("NONE AGENT_SETTING", Show(agent.SnapshotSkip));                           // set nowhere: the default
            Assert.Equal("5000 GLOBAL_SETTING", Show(dispatcher.SpeedWDS2WAS));
            // The dispatcher says "GLOBAL", but the global settings do not set the cache timing,
            // so the default PRELOAD is reported with the dispatcher as origin.
            Assert.Equal("PRELOAD DISPATCHER_SETTING", Show(dispatcher.DispatcherCacheTiming));
            // An agent with empty settings under the same team is expected to be equal, while one
            // that sets its own recovery is not.
            Assert.True(agent.Equals(new AgentProperties(team, Entity(""))));
            Assert.False(agent.Equals(new AgentProperties(team, Entity("<DispatcherRecovery>RETRY</DispatcherRecovery>"))));

            // ReadStrategy changes how later reads resolve. Forcing inheritance ignores the
            // agent's 1000 and takes the team's 2000.
            agent.ReadStrategy = new ReadForceInheritStrategy();
            Assert.Equal("2000 TEAM_SETTING", Show(agent.SpeedWDS2WAS));
            agent.ReadStrategy = new ReadForceNoInheritStrategy();
            Assert.Equal("RETRY AGENT_SETTING", Show(agent.DispatcherRecovery));
            // Without inheritance the agent's own YES counts even though it is marked
            // useGlobalSettings.
            Assert.Equal("YES AGENT_SETTING", Show(agent.AutodetectDispatcherList));
        }

        /// <summary>
        /// Formats a value and its origin as "value origin" for the comparisons above.
        /// </summary>
        private static string Show<T>(PropertyValue<T> value) => value.Value + " " + value.SettingOrigin;

        // Agent settings over team settings: "GLOBAL" or useGlobalSettings inherit; the agent installer gets the
        // resulting dispatcher settings, marked whether the agent sets them itself.
        [Fact]
        public void AutomationPropertiesFromXmlAndForTheAgentInstaller()
        {
            var parent = new AutomationProperties(XmlOperations.CreateDocument(
                "<settings><dispatcherlocation><autodetect>false</autodetect><addresslist>d1:4000;d2</addresslist><recovery>CACHEDLIST</recovery>" +
                "<retrievecompletelist>true</retrievecompletelist></dispatcherlocation><bps><wds2was>300</wds2was></bps><clocksync>true</clocksync></settings>",
                XmlEncodingType.UTF_16).DocumentElement);
            // The agent layer overrides recovery with GLOBAL and sets retrievecompletelist itself.
            // It also marks bandwidth as inherited and clock sync as its own.
            var agent = new AutomationProperties(parent, XmlOperations.CreateDocument(
                "<settings><dispatcherlocation><recovery>GLOBAL</recovery><retrievecompletelist>false</retrievecompletelist></dispatcherlocation>" +
                "<bps><wds2was useGlobalSettings=\"true\">1</wds2was></bps><clocksync useGlobalSettings=\"false\">false</clocksync></settings>",
                XmlEncodingType.UTF_16).DocumentElement);

            Assert.False(agent.DispatcherDiscovery.Autodetect);
            // Entries keep their given port, and an entry without a port gets 3163, so
            // "d1:4000;d2" reads as d1:4000 and d2:3163.
            Assert.Equal("d1:4000,d2:3163", string.Join(",", agent.DispatcherDiscovery.AddressList));
            // The agent's "GLOBAL" resolves to the parent's CACHEDLIST.
            Assert.Equal(DispatcherRecoveryType.CACHEDLIST, agent.DispatcherRecovery);
            Assert.Equal(ELROVAN.AutomationManager.ObjectModel.GenericProperties.DispatcherLocationType.FIXED, agent.DispatcherLocations);
            // useGlobalSettings="true" makes the agent's own value of 1 give way to the parent's
            // 300.
            Assert.Equal(300, agent.BandwidthThrottling);
            Assert.False(agent.ClockSync);
            Assert.Contains("Dispatcher addresses: d1:4000, d2:3163", agent.ToString());

            var installer = XmlOperations.CreateDocument("<agent/>", XmlEncodingType.UTF_16);
            // Writes the resolved dispatcher settings under the given element; each is marked with
            // an isagentsetting attribute.
            agent.GetAgentPropertiesForInstaller(installer.DocumentElement);
            var location = installer.DocumentElement.SelectSingleNode("dispatcherlocation");
            // autodetect comes only from the parent, so it is marked as not the agent's own.
            Assert.Equal("false|false", Node(location, "autodetect"));
            // The installer's address list drops the ports and joins the hosts with ';'.
            Assert.Equal("d1;d2", location.SelectSingleNode("addresslist").InnerText);
            Assert.Equal("false|true", Node(location, "retrievecompletelist"));
            // Recovery resolved through "GLOBAL" counts as inherited, while retrievecompletelist
            // was set by the agent.
            Assert.Equal("CACHEDLIST|false", Node(location, "recovery"));
        }

        /// <summary>
        /// Returns a child's text and its isagentsetting attribute as "text|flag".
        /// </summary>
        private static string Node(System.Xml.XmlNode parent, string name)
        {
            var node = parent.SelectSingleNode(name);
            return node.InnerText + "|" + XmlOperations.GetAttributeValue(node, "isagentsetting");
        }
    }
}
