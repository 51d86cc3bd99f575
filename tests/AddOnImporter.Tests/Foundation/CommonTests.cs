/*
 * Checks common helpers on the machine that runs the tests. These cover machine and network
 * identity from OSManager and NetworkInterfaceDetector, the SQL status lists of JobStatusHelper,
 * the limits of the PoSh edition, the #[...] function parser, time formatting and TimeOfDay, and
 * EventOperations.RemoveCallers. Statuses turns a SQL list into a sorted, distinct int array, so
 * lists compare regardless of order or repeats. The edition test changes a static setting and sets
 * it back to Full in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.OperatingSystem.Networking;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class CommonTests
    {
        [Fact]
        public void MachineAndNetworkIdentityAreReadOnLinux()
        {
            Assert.Equal(Environment.MachineName, OSManager.GetComputerName());
            Assert.EndsWith("\\" + Environment.UserName, OSManager.GetWindowsUserName());
            Assert.False(string.IsNullOrEmpty(OSManager.GetComputerDomainName()));

            var info = NetworkInterfaceDetector.GetNetworkInterfaceInfo();
            // The IPv4 unicast addresses of interfaces that are up and not loopback must each
            // appear in the detector's semicolon-separated list.
            var expected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString());
            var addresses = info.IPAddresses.ToString().Split(';');
            Assert.All(expected, ip => Assert.Contains(ip, addresses));

            var copy = new NetworkInterfaceInfo();
            // Round-trips the info through XML and expects the addresses and MAC addresses to
            // survive.
            Assert.True(copy.FromXml(info.ToXmlDocument().DocumentElement));
            Assert.Equal(info.IPAddresses.ToString(), copy.IPAddresses.ToString());
            Assert.Equal(info.MACAddresses, copy.MACAddresses);
        }

        /// <summary>
        /// Trim removes parentheses only at the ends, so "(3,1,3)" becomes [1, 3].
        /// </summary>
        private static int[] Statuses(string sql) =>
            sql.Trim('(', ')').Split(',').Select(int.Parse).Distinct().OrderBy(i => i).ToArray();

        [Fact]
        public void JobStatusSqlListsHoldTheStatusesOfEachState()
        {
            var scheduled = new[] { JobStatusType.Scheduled, JobStatusType.Pending, JobStatusType.Queued, JobStatusType.OnHold, JobStatusType.Planned, JobStatusType.New, JobStatusType.Created, JobStatusType.Sent }.Select(s => (int)s).OrderBy(i => i).ToArray();
            var active = new[] { (int)JobStatusType.Active, (int)JobStatusType.Aborting, (int)JobStatusType.InProcess };

            Assert.Equal(scheduled, Statuses(JobStatusHelper.ScheduledStateSql));
            Assert.Equal(active, Statuses(JobStatusHelper.ActiveStateSql));
            Assert.Equal(scheduled.Concat(active).OrderBy(i => i), Statuses(JobStatusHelper.ScheduledAndActiveStateSql));
            // Compared as sets, "not finished" equals "scheduled or active".
            Assert.Equal(Statuses(JobStatusHelper.ScheduledAndActiveStateSql), Statuses(JobStatusHelper.NotFinishedStateSql));
            Assert.Contains((int)JobStatusType.CompletedWithErrors, Statuses(JobStatusHelper.FinishedStateSql));
            // No status may be both finished and not finished.
            Assert.Empty(Statuses(JobStatusHelper.FinishedStateSql).Intersect(Statuses(JobStatusHelper.NotFinishedStateSql)));
        }

        [Fact]
        public void PoShEditionLimitsTasksSettingsInvokersAndLogins()
        {
            var changes = new List<ProductEditionChangedEventArgs>();
            // The handler is kept in a variable so the finally block can unsubscribe the same
            // delegate.
            EventHandler<ProductEditionChangedEventArgs> handler = (s, e) => changes.Add(e);
            ProductEdition.OnChanged += handler;
            try
            {
                ProductEdition.CurrentEdition = ProductMode.PoSh;
                Assert.True(ProductEdition.TaskIsSupported(Localization.ScriptingShellTaskType));
                Assert.False(ProductEdition.TaskIsSupported("CopyFiles"));
                Assert.False(ProductEdition.SettingIsSupported(Localization.LogToFileParentDir));
                Assert.True(ProductEdition.SettingIsSupported("Timeout"));
                Assert.False(ProductEdition.InvokerIsSupported(JobInvokerType.InvokeELROVANOrchestra, out string message));
                // An unsupported invoker comes back with an explanatory message.
                Assert.NotEmpty(message);
                Assert.True(ProductEdition.EditionRequiresPublicAccessLogin());
                Assert.True(ProductEdition.IsValidPublicAccessUser("ELROVAN"));
                Assert.False(ProductEdition.IsValidPublicAccessPassword("elrovan".ToSecureString()));

                ProductEdition.CurrentEdition = ProductMode.Full;
                Assert.True(ProductEdition.TaskIsSupported("CopyFiles"));
                Assert.True(ProductEdition.InvokerIsSupported(JobInvokerType.InvokeELROVANOrchestra));
                Assert.False(ProductEdition.IsValidPublicAccessUser("ELROVAN"));
                // Each assignment raises one change event, in order.
                Assert.Equal(new[] { ProductMode.PoSh, ProductMode.Full }, changes.Select(c => c.NewEdition).ToArray());
            }
            finally
            {
                ProductEdition.OnChanged -= handler;
                ProductEdition.CurrentEdition = ProductMode.Full;
            }
        }

        [Fact]
        public void SpecialFunctionsAreReplacedAndOthersKept()
        {
            // ParseSpecialFunctions replaces #[Guid] and #[Random(7,8)], but leaves #[Upper(abc)]
            // and unknown names as written.
            var text = "Job #[Guid] number #[Random(7,8)] for #[Upper(abc)] and #[Nonsense(1)]".ParseSpecialFunctions();

            var parts = text.Split(' ');
            Assert.True(Guid.TryParse(parts[1], out _), text);
            // The test expects 7 for Random(7,8), so 8 is never produced.
            Assert.Equal("7", parts[3]);
            Assert.EndsWith("for #[Upper(abc)] and #[Nonsense(1)]", text);
            // ParseFunctions does handle Upper and ReplaceDiacritics, unlike ParseSpecialFunctions
            // above.
            Assert.Equal("ABC Aeroeskoebing", "#[Upper(abc)] #[ReplaceDiacritics(Ærøskøbing)]".ParseFunctions());
            // ß becomes ss, É becomes E, Æ becomes Ae and ø becomes oe.
            Assert.Equal("Strasse Ecole Aeroeskoebing", DiacriticsNormalizer.ReplaceDiacritics("Straße École Ærøskøbing"));
        }

        [Fact]
        public void FunctionsWithEmptyParenthesesAreReplaced()
        {
            Assert.Equal("PC " + Environment.MachineName, "PC #[GetComputerName()]".ParseFunctions());
        }

        [Fact]
        public void DateTimeFunctionWritesTheDayOfTheWeek()
        {
            var day = DateTime.Now.DayOfWeek;
            // The full day name is the DayOfWeek name, and the number is its enum value, with
            // Sunday as 0.
            Assert.Equal(day + " " + (int)day, "#[DateTime(::DAY_OF_WEEK_FULL:: ::DAY_OF_WEEK_NUMBER::)]".ParseFunctions());
        }

        [Fact]
        public void TimeHelpersFormatAndCompareTimesOfDay()
        {
            // Parts are pluralised as needed and zero parts are left out, as "2 days 1 second"
            // shows. The trailing space is trimmed for the comparison.
            Assert.Equal("1 day 2 hours 3 minutes 4 seconds", new TimeSpan(1, 2, 3, 4).HumanFormat().Trim());
            Assert.Equal("2 days 1 second", new TimeSpan(2, 0, 0, 1).HumanFormat().Trim());
            Assert.Equal("0 minutes", TimeSpan.Zero.HumanFormat());

            // Time() keeps only the time of day, milliseconds included, so stamps on different
            // dates compare equal.
            var morning = new DateTime(2001, 1, 1, 9, 30, 15, 5).Time();
            Assert.Equal(morning, new DateTime(2020, 6, 6, 9, 30, 15, 5).Time());
            Assert.Equal("09:30:15.005", morning.ToString("HH:mm:ss.fff"));
            Assert.Equal(23, TimeOfDay.MaxValue.Hour);
            // Hour 24 and second 60 are both out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new TimeOfDay(24, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new TimeOfDay(12, 0, 60));
        }

        [Fact]
        public void RemoveCallersDetachesEverySubscriberOfTheEvent()
        {
            int calls = 0;
            EventHandler<EventArgs> changed = (sender, e) => calls++;
            changed += (sender, e) => calls++;
            // The delegate is passed by ref so the local variable itself ends up null, with both
            // subscribers gone.
            EventOperations.RemoveCallers(ref changed);
            Assert.Null(changed);
        }
    }
}
