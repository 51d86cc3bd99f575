/*
 * Tests loading master jobs and agent jobs from a test database and the job notifications sent for
 * them. Rows are written with raw SQL through InsertMasterJob, then read through the data-access
 * and object-model load methods inside ComponentsTests.WithClient. The notification test runs a
 * tiny SMTP server on a background task and a UDP socket on loopback. It points the global SMTP
 * and SNMP notification settings at them and checks what arrives.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class JobsTests
    {
        /// <summary>
        /// Static, so every test in the class uses the same two agent ids within one run.
        /// </summary>
        private static readonly Guid Agent1 = Guid.NewGuid(), Agent2 = Guid.NewGuid();

        /// <summary>
        /// Builds one INSERT statement. extra and values must each start with a comma and list
        /// matching columns and values. WhoGuids and Tasks are converted to utf16le text in SQL.
        /// Start 12:00:00 and stop 13:02:03 give the duration 01:02:03 asserted later, since
        /// 13:02:03 − 12:00:00 is 1 h 2 min 3 s.
        /// </summary>
        private static string InsertMasterJob(string table, Guid id, int status, string extra = "", string values = "") =>
            $"INSERT INTO {table} (Guid, Status, Name, Description, Module_Guid, Module_Name, ScheduleDateTime, Who, WhoGuids, IsTeam, Tasks, StartDateTime, StopDateTime{extra}) VALUES " +
            $"('{id}', {status}, 'Install office', 'Install office', '{Guid.NewGuid()}', 'Office', '20240101120000', 'pc1;pc2', CONVERT('{Agent1};{Agent2}' USING utf16le), 0, " +
            $"CONVERT('<Tasks><Task/></Tasks>' USING utf16le), '2024-01-01 12:00:00', '2024-01-01 13:02:03'{values});\n";

        [Fact]
        public void MasterJobsAndAgentJobsLoad()
        {
            Guid active = Guid.NewGuid(), finished = Guid.NewGuid(), agentJob = Guid.NewGuid();
            using (var db = new TestDatabase())
            {
                // The active job lives in tblMasterJob with status 1 and recurring, timeout and
                // local-time columns; the finished one lives in tblMasterJobHistory with status 4.
                // Only Agent1 gets an Agents row, and the srvJob row ties the agent job to the
                // active master job.
                db.RunScript(InsertMasterJob("tblMasterJob", active, 1, ", IsRecurring, Timeout, IsLocalTime", ", 1, 60, 1") +
                             InsertMasterJob("tblMasterJobHistory", finished, 4) +
                             $"INSERT INTO Agents (ID, Name) VALUES ('{Agent1}', 'pc1');\n" +
                             $"INSERT INTO srvJob (JobGUID, MasterJobGUID, AgentGUID, AgentName, Status, Tasks, StartDateTime) VALUES " +
                             $"('{agentJob}', '{active}', '{Agent1}', 'pc1', 1, CONVERT('<Tasks><Task Status=\"1\"/></Tasks>' USING utf16le), '2024-01-01 12:00:01');\n");

                // The lambda returns 0 only because WithClient takes a function with a result, as
                // its use further down shows.
                ComponentsTests.WithClient(client =>
                {
                    Assert.True(MasterJobSchema.TryLoad(client, active, out MasterJobSchema schema));
                    // Status 1 is expected to read back as Active, and the utf16le Tasks column is
                    // expected to parse into a document whose root is "Tasks".
                    Assert.Equal(new object[] { "Install office", "Office", true, 60, JobStatusType.Active, "Tasks" },
                        new object[] { schema.Description, schema.ModuleName, schema.IsRecurring, schema.Timeout, schema.Status, schema.Tasks.DocumentElement.Name });
                    Assert.Equal(new[] { Agent1, Agent2 }, schema.Who.Items.ConvertAll(i => i.Id));
                    Assert.False(schema.Who.IsTeam);

                    // With the third argument true, the finished job is found in the history
                    // table; its Tasks are expected to stay null.
                    Assert.True(MasterJob.TryLoad(client, finished, true, out MasterJob masterJob));
                    Assert.Equal(JobStatusType.Completed, masterJob.Status);
                    Assert.Null(masterJob.Tasks);
                    // With false, the same id finds no record, so the history row is only reached
                    // through the flag.
                    Assert.False(MasterJob.TryLoad(client, finished, false, out _).HasRecordsAffected);

                    Assert.True(AgentJob.TryLoadActive(client, agentJob, true, out AgentJob job));
                    // The agent job's Tasks column is parsed back into XML, and its Status
                    // attribute is still the text "1".
                    Assert.Equal(new object[] { Agent1, "pc1", JobStatusType.Active, "1" },
                        new object[] { job.AgentId, job.AgentName, job.Status, job.Tasks.SelectSingleNode("Tasks/Task/@Status").Value });
                    return 0;
                });
            }
        }

        [Theory]
        [InlineData("20240101120000", false, "01-01-2024 12:00:00 (UTC)")]
        [InlineData("20240101120000", true, "On client execute")]
        [InlineData("AtEveryBoot", false, "On event")]
        public void NotificationShowsWhenTheJobWasScheduled(string scheduled, bool isNow, string expected)
        {
            // No start or stop time is set, so the duration is expected to read "Running". The
            // compact "yyyyMMddHHmmss" value is shown as a UTC date, IsNow overrides it with "On
            // client execute", and the non-date "AtEveryBoot" is shown as "On event".
            var entity = new MasterJobEntity { Description = "d", ScheduleDateTime = scheduled, IsNow = isNow, Status = JobStatusType.Failed };
            var info = new JobNotificationInfo(entity);
            Assert.Equal(new[] { expected, "Failed", "Running" }, new[] { info.ScheduledDatetime, info.Status, info.Duration });
        }

        // A finished master job (from the history on MariaDB) is reported by mail and by SNMP trap, as the global settings say.
        [Fact]
        public void FinishedJobIsNotifiedByMailAndSnmpTrap()
        {
            Guid finished = Guid.NewGuid();
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint. The
            // listener is started before the receiving task, so the client's connection is queued
            // even if the task has not reached AcceptTcpClient yet.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var mail = Task.Run(() => ReceiveMail(smtp));
            using (var snmp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var db = new TestDatabase())
            {
                db.RunScript(InsertMasterJob("tblMasterJobHistory", finished, 4));
                int smtpPort = ((IPEndPoint)smtp.LocalEndpoint).Port, snmpPort = ((IPEndPoint)snmp.Client.LocalEndPoint).Port;
                // Mail is enabled for both Failed and Completed, the trap only for Completed; both
                // send to the loopback ports chosen above.
                var global = new GlobalProperties(new PropertiesEntity { PropertiesXml =
                    "<Properties><JobNotificationSMTP Enable=\"true\"><JobStatus>Failed|Completed</JobStatus><server>127.0.0.1</server>" +
                    $"<port>{smtpPort}</port><from>am@lab.test</from><to>ops@lab.test</to><priority>High</priority></JobNotificationSMTP>" +
                    "<JobNotificationSNMP Enable=\"true\"><JobStatus>Completed</JobStatus><community>amtrap</community><version>SNMPv2c</version>" +
                    $"<destinations>127.0.0.1:{snmpPort}</destinations></JobNotificationSNMP></Properties>" });

                MasterJobEntity entity = ComponentsTests.WithClient(client =>
                {
                    // The entity comes from the history data-access call, so the notification
                    // texts reflect what the database returns.
                    Assert.True(MasterJobDataAccess.TryGetHistoryData(client, finished, false, out MasterJobEntity data));
                    return data;
                });
                var info = new JobNotificationInfo(entity);
                Assert.Equal(new[] { "Install office", "Completed", "01-01-2024 12:00:00 (UTC)", "01:02:03", "Office", "pc1;pc2" },
                    new[] { info.JobName, info.Status, info.ScheduledDatetime, info.Duration, info.What, info.Who });

                // The SNMP setting lists only Completed, so it is expected to reject Failed while
                // mail accepts Completed.
                Assert.True(global.JobNotificationSMTP.IsValid(JobStatusType.Completed) && global.JobNotificationSNMP.IsValid(JobStatusType.Completed));
                Assert.False(global.JobNotificationSNMP.IsValid(JobStatusType.Failed));
                global.JobNotificationSMTP.SendMessage(info);
                global.JobNotificationSNMP.SendMessage(info);

                // The mail task ends only when the client sends QUIT or closes the connection; the
                // 20-second wait keeps a stuck client from hanging the test.
                Assert.True(mail.Wait(TimeSpan.FromSeconds(20)));
                Assert.Contains("RCPT TO:<ops@lab.test>", mail.Result);
                Assert.Contains("Subject: Job 'Install office': Completed", mail.Result);
                Assert.Contains("Duration: 01:02:03", mail.Result);

                // The trap was sent before ReceiveAsync is called; the datagram waits in the
                // socket's buffer until then.
                var trap = snmp.ReceiveAsync();
                Assert.True(trap.Wait(TimeSpan.FromSeconds(20)));
                string text = Encoding.UTF8.GetString(trap.Result.Buffer);
                // SNMP messages are BER-encoded and open with the SEQUENCE tag 0x30. The community
                // and job name are plain octet strings inside it, so a UTF-8 decode of the whole
                // datagram still contains them.
                Assert.Equal(0x30, trap.Result.Buffer[0]);
                Assert.Contains("amtrap", text);
                Assert.Contains("Install office", text);
            }
            smtp.Stop();
        }

        // A minimal SMTP server: accepts one message and returns the whole conversation of the client.
        private static string ReceiveMail(TcpListener listener)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var conversation = new StringBuilder();
                // The client waits for this greeting before sending any command.
                writer.WriteLine("220 test ESMTP");
                bool data = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    conversation.AppendLine(line);
                    if (data)
                    {
                        // Inside DATA every line is message text; only a line that is a lone "."
                        // ends it, and that ending is acknowledged.
                        if (line == ".") { data = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    // The command is the first word, in upper case, so "quit" and "QUIT" are
                    // handled alike. Every command other than DATA and QUIT is accepted with 250.
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA") { data = true; writer.WriteLine("354 go on"); }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
                return conversation.ToString();
            }
        }
    }
}
