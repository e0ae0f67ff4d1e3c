/*
 * The tests drive the alarm handling of the IOServerApp singleton through its public calls and
 * read back what its alarm lists report. Each test starts with AddSample under its own port base,
 * which sets up the sample processor and acknowledges both sample channels at their normal values.
 * The test then raises alarms with SetChannelValue, acknowledges them, and reads lists through
 * List, which also checks that the record count matches the returned length. The client group
 * selection always goes by ref through a fresh Select value.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    /// <summary>
    /// The alarm jobs of IIOServerApp on the sample processor. The alarm lists are shared by all
    /// processors of the process, so each test puts TANK1_LEVEL (1001, group 1) and FIRE_DOOR1
    /// (1003, group 2) back to normal first and reads the lists for these two groups.
    /// </summary>
    [Collection(IOServerAppCollection.Name)]
    public class AlarmTests
    {
        /// <summary>
        /// The first test shows how these codes behave. Code 1 takes a channel's entries out of the
        /// unacknowledged count, 0 leaves the count as it is, and 2 puts them back.
        /// </summary>
        private const uint CodeAcknowledge = 1, CodeReset = 0, CodeClear = 2;

        private static IOServerApp App => IOServerApp.Instance;

        private static void AddSample(int portBase, Action<VxpConfiguration> change = null)
        {
            // The change callback runs after the group settings, so a test can override them, as
            // the warnings test does with Report.
            IOServerAppCollection.AddSample(portBase, c =>
            {
                IOServerAppCollection.Setting(c, 1001).Groups1 = 1;
                IOServerAppCollection.Setting(c, 1003).Groups1 = 2;
                change?.Invoke(c);
            });
            App.SetChannelValue(1001, 50);
            App.SetChannelValue(1003, 1);
            // Code 1 for both channels, with 0x10 selecting each whole group, acknowledges
            // whatever entries earlier tests left behind.
            App.AcknowledgeBlockChannel(2, new uint[] { 1001, 1003 }, new ushort[] { 1, 1 }, false, false, false, ref Select(0x10, 0x10));
        }

        /// <summary>
        /// Only entries 1 and 2 of aruiGroups are set. In the tests, 0 drops the group, 0x10 takes
        /// the whole group, and a channel number makes the group follow that channel.
        /// </summary>
        private static ref CAMCLIENT_GROUPS_INUSE Select(uint group1, uint group2)
        {
            var groups = new CAMCLIENT_GROUPS_INUSE();
            groups.aruiGroups[1] = group1;
            groups.aruiGroups[2] = group2;
            // The value lives in a new one-element array on the heap, so the returned ref stays
            // valid. Each call also gives the callee its own storage to write to.
            return ref new[] { groups }[0];
        }

        /// <summary>
        /// The buffer and length start at 20, so at most 20 records come back. The call must return
        /// true, the count's dwValidRecords must equal the length it wrote, and the buffer is cut
        /// to that length.
        /// </summary>
        private static (ALARM_COUNT_LIST_RECORD Count, ALARMDATARECORD[] Records) List(uint reportType, uint start = 0, uint number = 20, uint group1 = 0x10, uint group2 = 0x10)
        {
            var count = new ALARM_COUNT_LIST_RECORD();
            var records = new ALARMDATARECORD[20];
            uint length = 20;
            Assert.True(App.GetAlarmXXXListCG(reportType, start, number, ref Select(group1, group2), 0, 0, 0, 99999, ref count, records, ref length));
            Assert.Equal(count.dwValidRecords, length);
            return (count, records.Take((int)length).ToArray());
        }

        private static uint[] Channels(uint reportType)
        {
            return List(reportType).Records.Select(r => r.uiChannel).ToArray();
        }

        /// <summary>
        /// The counts cover the whole list, not just the returned page.
        /// </summary>
        private static uint UnAcked() => List(0).Count.acrListCount.uiNrOfUnAckedAlarms;

        [Fact]
        public void AcknowledgeCodesAcknowledgeEveryAlarmOfAChannelOrClearTheAcknowledges()
        {
            AddSample(51000);
            App.SetChannelValue(1001, 2);
            App.SetChannelValue(1003, 0);
            // The value 2 gives 1001 two entries and 0 gives 1003 one, so three are
            // unacknowledged.
            Assert.Equal(3u, UnAcked());

            Assert.True(App.AcknowledgeChannel(1003, CodeAcknowledge, false, false, false, ref Select(0, 0)));
            Assert.Equal(2u, UnAcked());
            Assert.True(App.AcknowledgeChannel(1001, CodeAcknowledge, false, false, false, ref Select(0, 0)));
            Assert.Equal((0u, 3u), (UnAcked(), List(0).Count.acrListCount.uiNrOfAlarms));

            // Reset changes nothing here, while Clear brings back 1001's two entries as
            // unacknowledged.
            Assert.True(App.AcknowledgeChannel(1001, CodeReset, false, false, false, ref Select(0, 0)));
            Assert.Equal(0u, UnAcked());
            Assert.True(App.AcknowledgeChannel(1001, CodeClear, false, false, false, ref Select(0, 0)));
            Assert.Equal(2u, UnAcked());
            // An unknown channel number gives false.
            Assert.False(App.AcknowledgeChannel(1099, CodeAcknowledge, false, false, false, ref Select(0, 0)));
        }

        [Fact]
        public void BlockAcknowledgeAcknowledgesEachChannelByItsCode()
        {
            AddSample(51300);
            App.SetChannelValue(1001, 2);
            App.SetChannelValue(1003, 0);

            // Each channel takes the code at its own index: 1003 is acknowledged and 1001's two
            // entries stay open. The acknowledged entry therefore sorts last.
            App.AcknowledgeBlockChannel(2, new uint[] { 1003, 1001 }, new ushort[] { 1, 0 }, false, false, false, ref Select(0, 0));

            Assert.Equal(2u, UnAcked());
            Assert.Equal(1003u, List(0).Records.Last().uiChannel);
        }

        [Fact]
        public void ListsPerReportTypeAreOrderedPagedCountedAndFilteredByGroup()
        {
            AddSample(51600);
            App.SetChannelValue(1003, 0);
            // Puts over a second between 1003's entry and the later ones of 1001.
            Thread.Sleep(1100);
            App.SetChannelValue(1001, 10);
            App.AcknowledgeChannel(1003, CodeAcknowledge, false, false, false, ref Select(0, 0));
            App.SetChannelValue(1001, 2);

            // Not acknowledged before acknowledged; newest first.
            Assert.Equal(new uint[] { 1001, 1001, 1003 }, Channels(0));
            // Report types 0 and 2 give the same list here, while 1, 3 and 4 give nothing.
            Assert.Equal(Channels(0), Channels(2));
            Assert.Empty(Channels(1).Concat(Channels(3)).Concat(Channels(4)));

            var page = List(0, start: 1, number: 1);
            // Worked page: start 1 and number 1 give one valid record out of 3 in use. The counts
            // still cover all three entries: 2 unacknowledged, and uiNrOfAlarms 1, which matches
            // the one acknowledged entry as 3 did in the first test.
            Assert.Equal((3u, 1u, 2u, 1u), (page.Count.dwMaxItemsInUse, page.Count.dwValidRecords, page.Count.acrListCount.uiNrOfUnAckedAlarms, page.Count.acrListCount.uiNrOfAlarms));
            Assert.Equal(1001u, page.Records[0].uiChannel);

            // Group 1 deselected leaves only 1003 of group 2.
            Assert.Equal(new uint[] { 1003 }, List(2, group1: 0).Records.Select(r => r.uiChannel));
        }

        [Fact]
        public void ClientGroupsSelectAllOrFollowASelectChannel()
        {
            AddSample(51900);
            App.SetChannelValue(1003, 0);

            // Group 2 follows channel 1003 while its limit is active.
            Assert.Equal(new uint[] { 1003 }, List(0, group1: 0, group2: 1003).Records.Select(r => r.uiChannel));
            // With 1001 as the select channel, nothing comes back, since 1001 is at its normal
            // value.
            Assert.Empty(List(0, group1: 0, group2: 1001).Records);
            Assert.Empty(List(0, group1: 0, group2: 0).Records);
        }

        [Fact]
        public void SpecialListsAnswerInhibitsSkipsLastAlarmsAndAnEmptyMyList()
        {
            AddSample(52200);
            App.SetChannelValue(1003, 0);

            Assert.Equal(new uint[] { 3001, 1001 }, Channels((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_INHIBITS));
            Assert.Empty(Channels((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_ACTIVEINHIBITS));
            Assert.Empty(Channels((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_DIAGNOSTICS));
            Assert.Contains(1003u, Channels((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_LASTALARMS));

            // dwMaxItemsInUse is preset to 50 so the assertion shows that the call writes it back
            // as 0.
            var count = new ALARM_COUNT_LIST_RECORD { dwMaxItemsInUse = 50 };
            uint length = 50;
            Assert.True(App.GetAlarmXXXListCG((uint)ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_4, 0, 50, ref Select(0x10, 0x10), 0, 0, 0, 99999, ref count, new ALARMDATARECORD[50], ref length));
            Assert.Equal((0u, 0u), (length, count.dwMaxItemsInUse));

            // A channel whose scan is switched off is skipped, and it leaves the alarm and the
            // inhibit lists.
            App.SetChannelValue(1001, 10);
            // Scan is switched off straight in the channel's configuration. The next value and the
            // check for deleted channels then remove 1001 from the lists.
            App.GetChannel(1001).m_structChConfig.csConfig.bScanOn = false;
            App.SetChannelValue(1001, 30);
            App.m_pAlarmServer.CheckForDeletedChannelsInAlarmList();
            Assert.DoesNotContain(1001u, Channels(0));
            Assert.Equal(new uint[] { 3001 }, Channels((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_INHIBITS));
            Assert.Contains(1001u, Channels((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_SKIPS));
        }

        [Fact]
        public void RemovingAnotherChannelsEntriesKeepsEachListsOwnEntries()
        {
            AddSample(52500);
            App.SetChannelValue(1001, 2);
            App.SetChannelValue(1003, 0);
            App.AcknowledgeChannel(1001, CodeAcknowledge, false, false, false, ref Select(0, 0));

            // 1001 is no alarm channel any more: the next update removes its entries.
            App.GetChannel(1001).m_structChConfig.nReportType = (byte)ENUM_ALARM_TYPE.ALARMTYPE_STATUS;
            App.AcknowledgeChannel(1003, CodeAcknowledge, false, false, false, ref Select(0, 0));

            Assert.Equal(new uint[] { 1003 }, Channels(0));
            Assert.Equal(new uint[] { 1003 }, Channels(2));
        }

        [Fact]
        public void WarningsOfOneChannelBecomeAnAlarmAfterEachNewEntry()
        {
            // Report 4 makes TANK1_LEVEL a warning channel (report type 3).
            AddSample(52800, c => IOServerAppCollection.Setting(c, 1001).Report = 4);
            // A second pass checks that the same happens again after the first pass's entries.
            for (int i = 0; i < 2; i++)
            {
                // A warning channel without alarms, once the checks of earlier entries are done
                // (the lists stay empty for three looks in a row).
                int emptyLooks = 0;
                BusPeer.WaitUntil(() =>
                {
                    Thread.Sleep(200);
                    // Each look acknowledges 1001 again and asks it to be a warning channel. Any
                    // non-empty list sets the count of empty looks back to 0.
                    App.AcknowledgeChannel(1001, CodeAcknowledge, false, false, false, ref Select(0, 0));
                    App.GetChannel(1001).WarningChannelIsWarningChannel(true);
                    emptyLooks = Channels(0).Length == 0 && Channels(3).Length == 0 ? emptyLooks + 1 : 0;
                    return emptyLooks >= 3;
                }, 6000);

                // The value 10 gives one entry in the warning list, type 3.
                App.SetChannelValue(1001, 10);
                Assert.Equal(new uint[] { 1001 }, Channels(3));
                // At 2 the warning leaves list 3, and list 0 holds two entries of 1001, both of
                // report type 2.
                App.SetChannelValue(1001, 2);
                BusPeer.WaitUntil(() => Channels(3).Length == 0);

                Assert.Equal(new uint[] { 1001, 1001 }, Channels(0));
                Assert.Equal(new ushort[] { 2, 2 }, List(0).Records.Select(r => r.usAlarmReportType));
                Assert.Equal(new uint[] { 1001, 1001 }, Channels(2));
                // Back to the normal value before the next pass.
                App.SetChannelValue(1001, 50);
            }
        }

        [Fact]
        public void AlarmChangesAreWrittenToTheLog()
        {
            AddSample(53100);
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured only for these three steps. The finally block restores
            // the console even if a step throws, since other tests share it.
            Console.SetOut(log);
            try
            {
                App.SetChannelValue(1001, 10);
                App.AcknowledgeChannel(1001, CodeAcknowledge, false, false, false, ref Select(0, 0));
                App.SetChannelValue(1001, 50);
            }
            finally
            {
                Console.SetOut(console);
            }

            string[] lines = log.ToString().Split('\n').Where(l => l.Contains("channel 1001 TANK1_LEVEL report type 2")).ToArray();
            // The first matching line must show the alarm going on and the last one going off.
            Assert.EndsWith(" on", lines.First().TrimEnd());
            Assert.EndsWith(" off", lines.Last().TrimEnd());
            Assert.Contains(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm"), lines[0]);
        }
    }
}
