/*
 * Tests change sets, the hold on a recurring master job, and the listing of global custom
 * properties. The change-set and hold tests work on a `JobsDatastore`'s agent and jobs and read
 * the resulting rows back with SQL. The properties test saves a `VariablesContainer` document as
 * the GLOBALPROPERTIES setting and reads it back through `GlobalWorkflows`.
 */
using System;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Cache;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Variables;
using ELROVAN.AutomationManager.Workflows;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>Change sets of the agents' job sequences, recurring jobs put on hold, the global custom properties.</summary>
    public class ChangeSetAndPropertiesTests
    {
        [Fact]
        public void ChangeSetsAreUpdatedByTheAgentsJobsCheckedAndChained()
        {
            using (var store = new JobsDatastore())
            {
                // With no previous change set (0, 0), the agent's first change set gets CSN 1.
                Result result = ChangeSetWorkflows.TryCreateNewChangeSet(store.Client, store.AgentId, 0, 0, true, out ChangeSetEntity first);
                Assert.True(result, result.Error);
                Assert.Equal(1, first.CSN);

                // Updating with JSN 7 for the agent job writes the sequence into srvJob ("1:7"),
                // sets `final_jsn` in CHANGES, and adds a ChangeSet row for that job.
                result = ChangeSetWorkflows.TryUpdateChangeSet(store.Client, store.AgentId, 7, store.AgentJobId, true);
                Assert.True(result, result.Error);
                Assert.Equal("1:7", Rows.Scalar("SELECT CONCAT(CSN, ':', JSN) FROM srvJob"));
                Assert.Equal(7, Convert.ToInt32(Rows.Scalar("SELECT final_jsn FROM CHANGES")));
                Assert.Equal(1, Rows.Count("ChangeSet", "AgentJobId = @job AND JSN = 7", "@job", store.AgentJobId));

                Guid process = Guid.NewGuid();
                result = ChangeSetWorkflows.TryCheckChangeSets(process, store.AgentId);
                Assert.True(result, result.Error);
                // After the check, `FinalProcessGuid` holds `Constants.FFFGuid` rather than the
                // process GUID that was passed in.
                Assert.Equal(Constants.FFFGuid.ToString(), Rows.Scalar("SELECT FinalProcessGuid FROM CHANGES").ToString());

                result = ChangeSetWorkflows.TryCreateNewChangeSet(store.Client, store.AgentId, 1, 7, true, out ChangeSetEntity second);
                Assert.True(result, result.Error);
                // Creating the next change set from parent CSN 1 and JSN 7 leaves CSN 1 with
                // parent 0 and inactive ("1:0:0"), and adds CSN 2 with parent 1 and active
                // ("2:1:1").
                Assert.Equal("1:0:0|2:1:1", Rows.Scalar("SELECT GROUP_CONCAT(CONCAT(CSN, ':', ParentCSN, ':', IsActive) ORDER BY CSN SEPARATOR '|') FROM CHANGES"));
            }
        }

        [Fact]
        public void RecurringJobPutOnHoldHoldsItsAbortingRuns()
        {
            using (var store = new JobsDatastore())
            {
                Guid aborting = Guid.NewGuid(), finished = Guid.NewGuid();
                // Two runs of the master job are inserted: the one with status 2 should be held,
                // and the one with status 4 should be left alone.
                Rows.Execute("INSERT INTO JobSchema (Id, ParentId, Status) VALUES (@a, @mj, 2), (@f, @mj, 4)", "@a", aborting, "@f", finished, "@mj", store.MasterJobId);

                Result result = RecurringMasterJobWorkflows.TryPutOnHold(store.Client, store.MasterJobId, Guid.Empty);

                Assert.True(result, result.Error);
                // After the hold, the first run reads `OnHold` while the other reads `Completed`.
                Assert.Equal(JobStatusType.OnHold, (JobStatusType)Convert.ToInt32(Rows.Scalar("SELECT Status FROM JobSchema WHERE Id = @id", "@id", aborting)));
                Assert.Equal(JobStatusType.Completed, (JobStatusType)Convert.ToInt32(Rows.Scalar("SELECT Status FROM JobSchema WHERE Id = @id", "@id", finished)));
                Assert.Equal(1, Rows.Count("Audit_Log", "ObjectId = @id", "@id", store.MasterJobId.ToELROVANString()));
            }
        }

        /// <summary>
        /// Wraps the value text in the `&lt;Value&gt;&lt;Value1&gt;` element that `AddVariable`
        /// takes.
        /// </summary>
        private static XmlNode Value(string value) => XmlOperations.CreateDocument("<Value><Value1>" + value + "</Value1></Value>").DocumentElement;

        [Fact]
        public void GlobalCustomPropertiesAreListedWithTheirPasswordsMasked()
        {
            using (new TestDatabase())
            {
                // The cached data provider is reset before the test saves and loads its
                // properties.
                Singleton<CachedDataProvider>.Reset();
                var properties = XmlOperations.CreateDocument("<Properties><Variables/></Properties>");
                var variables = new VariablesContainer(properties.DocumentElement.SelectSingleNode("Variables"));
                VariableCategory category = variables.AddCategory("Database");
                variables.AddVariable("DbServer", "The database server", category, VariableType.Text, Value("sql01"));
                variables.AddVariable("DbPassword", "The sa password", category, VariableType.PassWord, Value("Secret-1"));
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // The properties document is saved as the GLOBALPROPERTIES setting with an
                    // empty string and `Guid.Empty` as target.
                    Assert.True(SettingDataAccess.TrySaveSetting(client, SettingType.GLOBALPROPERTIES, string.Empty, properties, Guid.Empty));
                    Result result = GlobalWorkflows.TryLoadCustomProperties(client, out XmlDocument custom);

                    Assert.True(result, result.Error);
                    // Each Property node is flattened to "Name|Value|Category|Type"; the
                    // comparison is ordinal and in the order the variables were added.
                    var listed = custom.DocumentElement.SelectNodes("Property").Cast<XmlNode>()
                        .Select(p => string.Join("|", new[] { "Name", "Value", "Category", "Type" }.Select(n => XmlOperations.GetNodeValue(p, n)))).ToArray();
                    // The `PassWord` variable's value is listed as "******" while the `Text` value
                    // appears as stored.
                    Assert.Equal(new[] { "DbServer|sql01|Database|Text", "DbPassword|******|Database|PassWord" }, listed, StringComparer.Ordinal);
                }
                finally { ClientPool.ReturnClient(ref client); }
            }
        }
    }
}
