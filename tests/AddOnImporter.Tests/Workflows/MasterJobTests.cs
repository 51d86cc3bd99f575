using System;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>The life of a master job: activated by its first running agent job, finished into the history.</summary>
    public class MasterJobTests
    {
        private const string SmtpOnCompletion =
            "<Properties><JobNotificationSMTP Enable=\"yes\"><JobStatus>Completed|Failed</JobStatus><server>127.0.0.1</server><port>1</port>" +
            "<from>am@example.com</from><to>ops@example.com</to></JobNotificationSMTP></Properties>";

        [Fact]
        public void MasterJobIsActivatedThenFinishedIntoHistoryWithItsNotificationQueued()
        {
            using (var store = new JobsDatastore())
            {
                Assert.True(SettingDataAccess.TrySaveSetting(store.Client, SettingType.GLOBALPROPERTIES, string.Empty, XmlOperations.CreateDocument(SmtpOnCompletion), Guid.Empty));
                Guid task = Guid.NewGuid();

                Result result = store.Report(JobStatusType.Active, JobStatusType.Active, task, out _);
                Assert.True(result, result.Error);
                Assert.Equal(JobStatusType.Active, store.MasterJobStatus());
                Assert.Equal(JobStatusType.Active, store.AgentJobStatus());

                result = store.Report(JobStatusType.Completed, JobStatusType.Completed, task, out _);
                Assert.True(result, result.Error);
                Assert.Equal(JobStatusType.Completed, store.AgentJobStatus());
                var finish = Assert.IsType<FinishMasterJobTransaction>(Assert.Single(store.Queued));
                Assert.Equal(store.MasterJobId, finish.MasterJobId);

                store.ProcessQueued();
                Assert.Equal(JobStatusType.Unknown, store.MasterJobStatus());
                Assert.Equal(JobStatusType.Completed, store.MasterJobStatus(history: true));
                Assert.Equal(JobStatusType.Completed, store.AgentJobStatus(history: true));
                var notification = Assert.IsType<FinishedMasterJobNotificationsTransaction>(Assert.Single(store.Queued));
                Assert.Equal(store.MasterJobId, notification.MasterJobId);
            }
        }
    }
}
