/*
 * Tests the client-facing channel calls of the IO server on the sample processor: text, update,
 * block and set calls, pool queries and TX channels. Each test adds the sample on a port base of
 * its own, sometimes with changed settings. It sets values with App.SetChannelValue and reads them
 * back through the client calls.
 */
using System.Linq;
using Xunit;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    /// <summary>
    /// The client channel jobs of IIOServerApp on the sample processor.
    /// </summary>
    [Collection(IOServerAppCollection.Name)]
    public class ClientChannelTests
    {
        private static IOServerApp App => IOServerApp.Instance;

        /// <summary>
        /// Asserts that the call succeeds, so a test gets a filled record or fails right here.
        /// </summary>
        private static CHANUPDATERECORD Update(uint channelNumber)
        {
            var record = new CHANUPDATERECORD();
            Assert.True(App.UpdateChannelData(channelNumber, ref record));
            return record;
        }

        [Fact]
        public void ChannelDataGivesTextsDecimalsAndValueTextAlsoForChannelsWithRunningTimers()
        {
            // A delay keeps 1001 among the channels with running timers (100000 and up).
            IOServerAppCollection.AddSample(49000, c => IOServerAppCollection.Setting(c, 1001).AlarmDelay = 30);
            App.SetChannelValue(1001, 12.34);

            var text = new CHANTEXTRECORD();
            Assert.True(App.GetChannelData(false, 1001, ref text));
            Assert.Equal(("TANK1_LEVEL", "%", "%4.1f"), (text.szTag, text.szUnits, text.szValue));
            var record = Update(1001);
            string value = null, separator = ",";
            // 12.34 with the format %4.1f and "," as decimal separator gives 12,3.
            Channel.GetValueText(ref record, ref text, false, ref separator, ref value);
            Assert.Equal("12,3", value);
            // In a low alarm the status text is taken from the third of four slots.
            string status = "none";
            record.unAlarmType = 1;
            record.cvrChannelValue.usStatus = 0x02;
            Channel.GetStatusText(false, ref record, ref text, ref status);
            // With alarm type 1 and status 0x02, the text comes back null, overwriting the "none"
            // placed beforehand.
            Assert.Null(status);

            var numbers = new uint[] { 1003, 100000 };
            var texts = new CHANTEXTRECORD[2];
            uint length = 0;
            // Number 100000 lies in the running-timer range, and its entry still gets a tag and
            // channel handle 1.
            Assert.True(App.GetBlockChannelData(false, 2, numbers, texts, ref length));
            Assert.Equal("FIRE_DOOR1", texts[0].szTag);
            Assert.NotNull(texts[1].szTag);
            Assert.Equal(1, texts[1].bChannelHandle);

            // Back to normal: the delay stops.
            App.SetChannelValue(1001, 50);
        }

        [Fact]
        public void UpdateChannelDataGivesValueStatusAndLimits()
        {
            // 1005 as an analog output with a special format.
            IOServerAppCollection.AddSample(49300, c =>
            {
                IOServerAppCollection.Setting(c, 1005).ChannelType = (int)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT;
                IOServerAppCollection.Setting(c, 1005).InputType = (int)ENUM_AO_POINTTYPE.AOUT_FROM_MIMIC;
                IOServerAppCollection.Setting(c, 1005).DisplayFormat = "XX.X";
            });
            App.SetChannelValue(1001, 10);
            App.SetChannelValue(1005, 12.5);
            // Display format XX.X turns 12.5 into the special value 0012.500.
            Assert.Equal("0012.500", Update(1005).szSpecialValue);

            var numbers = new uint[] { 1001, 1003, 1099 };
            var records = new CHANUPDATERECORD[3];
            uint length = 0;
            // 1099 is not a channel: the block call still succeeds but returns only 2 records, so
            // records[0] is 1001 with value 10, status 0x02 and limits 5 to 20.
            Assert.True(App.UpdateBlockChannelData(3, numbers, records, ref length));
            Assert.Equal(2u, length);
            Assert.Equal((10.0, 0x02, 5.0, 20.0), (records[0].cvrChannelValue.dblValue, records[0].cvrChannelValue.usStatus & 0x0F, records[0].dblLimitLow, records[0].dblLimitHigh));
            var unknown = new CHANUPDATERECORD();
            // The single-channel call reports the unknown channel with false instead.
            Assert.False(App.UpdateChannelData(1099, ref unknown));
        }

        [Fact]
        public void SetChannelDataSetsValueAndTheAlarmStatusThatFollowsAndTakesTheClientsStatus()
        {
            IOServerAppCollection.AddSample(49600);
            App.SetChannelValue(1001, 50);
            var record = Update(1001);
            Assert.Equal(0, record.cvrChannelValue.usStatus & 0x0F);

            record.cvrChannelValue.dblValue = 10;
            // Setting value 10 through the record makes the server derive the 0x02 alarm itself.
            Assert.True(App.SetChannelData(1001, ref record));
            Assert.Equal((10.0, 0x02), (Update(1001).cvrChannelValue.dblValue, Update(1001).cvrChannelValue.usStatus & 0x0F));

            // A client status bit of 0x100 is kept alongside the derived 0x02, giving 0x102 under
            // the 0x10F mask.
            record.cvrChannelValue.usStatus = 0x100;
            Assert.True(App.SetChannelData(1001, ref record));
            Assert.Equal(0x102, Update(1001).cvrChannelValue.usStatus & 0x10F);
        }

        [Fact]
        public void SetChannelValueTakesADigitalInputIntoAlarmAndBackToNormal()
        {
            IOServerAppCollection.AddSample(49900);
            // For the door, 1 is normal and 0 is the alarm with value 1.0 and 0x02; going back to
            // 1 returns value 0.0 and status 0.
            App.SetChannelValue(1003, 1);
            Assert.Equal((0.0, 0), (Update(1003).cvrChannelValue.dblValue, Update(1003).cvrChannelValue.usStatus & 0x0F));

            App.SetChannelValue(1003, 0);
            Assert.Equal((1.0, 0x02), (Update(1003).cvrChannelValue.dblValue, Update(1003).cvrChannelValue.usStatus & 0x0F));

            App.SetChannelValue(1003, 1);
            Assert.Equal((0.0, 0), (Update(1003).cvrChannelValue.dblValue, Update(1003).cvrChannelValue.usStatus & 0x0F));
        }

        [Fact]
        public void PoolQueriesAnswerThePoolOfTheHornAndItsSourcesStatus()
        {
            IOServerAppCollection.AddSample(50200);
            // Pool 1 holds 1001 and 1003, so for horn 1004 the range starts at 0 with 2 entries;
            // 1001 is a source rather than a horn and yields false.
            Assert.Equal(new[] { 1001, 1003 }, App.GetPoolTable(1).Select(p => p.m_Channel));
            int low = 0, number = 0;
            Assert.True(App.GetChannelPoolRange(1, 1004, ref low, ref number, 10));
            Assert.Equal((0, 2), (low, number));
            number = 0;
            Assert.False(App.GetChannelPoolRange(1, 1001, ref low, ref number, 10));

            App.SetChannelValue(1001, 10);
            // Reference 0 of pool 1 is 1001, so its status follows that channel: 0x02 at 10 and 0
            // at 50.
            Assert.Equal(0x02, App.GetProcessStatusForReference(1, 0) & 0x0F);
            App.SetChannelValue(1001, 50);
            Assert.Equal(0, App.GetProcessStatusForReference(1, 0) & 0x0F);
        }

        [Fact]
        public void TxChannelsAreTheChannelsOfTheTxItems()
        {
            IOServerAppCollection.AddSample(50500);
            // TX item 1 lists only channel 1001.
            Assert.Equal(new uint[] { 1001 }, App.GetTxChannels(1).Select(c => c.m_structChConfig.uiChannelNr));
        }
    }
}
