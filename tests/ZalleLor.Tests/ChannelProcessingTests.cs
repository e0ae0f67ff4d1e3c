/*
 * Tests how the IO server processes each kind of channel. Each test adds the sample configuration
 * with a few settings changed, on a port base of its own. It then drives channels through
 * App.SetChannelValue, bus commands or status sets and checks value and status bits. Timed
 * behaviour is polled with BusPeer.WaitUntil, which returns silently on timeout, so the assertion
 * after each wait is what fails a slow run.
 */
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;
using ZalleLor.DotNet.Core;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    /// <summary>
    /// Channel processing per kind, on configurations made from the sample.
    /// </summary>
    [Collection(IOServerAppCollection.Name)]
    public class ChannelProcessingTests
    {
        private static IOServerApp App => IOServerApp.Instance;

        /// <summary>
        /// Both helpers read the live channel record on every call, so they see changes made by the
        /// processing threads.
        /// </summary>
        private static ushort Status(uint channelNumber) => App.GetChannel(channelNumber).m_structChConfig.cvrChannelValue.usStatus;

        private static double Value(uint channelNumber) => App.GetChannel(channelNumber).m_structChConfig.cvrChannelValue.dblValue;

        [Fact]
        public void AnalogInputAlarmsAfterItsDelayAndStaysInhibitedForTheDelayAfterItsInhibitor()
        {
            // TANK1_LEVEL: 1 s alarm delay, inhibited by FIRE_DOOR1 with 1 s after the inhibitor.
            IOServerAppCollection.AddSample(53400, c =>
            {
                var tank = IOServerAppCollection.Setting(c, 1001);
                (tank.AlarmDelay, tank.Inhibitor, tank.AfterInhibitor) = (1, 1003, 1);
            });
            // Door 1003 at 1 is normal, so the inhibitor is off; tank 50 then 10 starts the 1 s
            // alarm delay, hence no alarm right after the set and 0x02 once the delay runs out.
            App.SetChannelValue(1003, 1);
            App.SetChannelValue(1001, 50);
            App.SetChannelValue(1001, 10);
            Assert.Equal(0, Status(1001) & 0x0F);
            BusPeer.WaitUntil(() => (Status(1001) & 0x0F) != 0);
            Assert.Equal(0x02, Status(1001) & 0x0F);

            // Door 0 is the door's alarm, which inhibits the tank, so tank 2 shows the 0x200
            // inhibit bit at once.
            App.SetChannelValue(1003, 0);
            App.SetChannelValue(1001, 2);
            Assert.Equal(0x200, Status(1001) & 0x200);
            // With the door back at 1, the 0x200 bit is held for the 1 s after-inhibitor delay: it
            // is still set at 500 ms and cleared afterwards.
            App.SetChannelValue(1003, 1);
            Thread.Sleep(500);
            Assert.Equal(0x200, Status(1001) & 0x200);
            BusPeer.WaitUntil(() => (Status(1001) & 0x200) == 0);
            Assert.Equal(0, Status(1001) & 0x200);
            // Waits until 1001 no longer sits at 100000, the first number of the channels with
            // running timers, which shows it has left the timer handler.
            BusPeer.WaitUntil(() => App.GetChannel(100000) != App.GetChannel(1001));
            Assert.NotSame(App.GetChannel(1001), App.GetChannel(100000));
        }

        [Fact]
        public void DigitalInputAlarmsAndReturnsAfterItsDelayAndLeavesTheHandler()
        {
            // FIRE_DOOR1: 1 s alarm delay; TANK1_LEVEL inhibited by it, 1 min after the inhibitor.
            IOServerAppCollection.AddSample(53700, c =>
            {
                IOServerAppCollection.Setting(c, 1003).AlarmDelay = 1;
                var tank = IOServerAppCollection.Setting(c, 1001);
                (tank.Inhibitor, tank.AfterInhibitor, tank.AfterInhibitorUnit) = (1003, 1, "min");
            });
            // The door starts from normal; with the 1 s delay, its status only reaches 0 once the
            // delay has passed.
            App.SetChannelValue(1003, 1);
            BusPeer.WaitUntil(() => Status(1003) == 0);
            var door = App.GetChannel(1003);

            // The door alarm at 0 is not immediate: the low nibble stays 0 until the 1 s delay
            // ends, and then the value is 1.0 with 0x02.
            App.SetChannelValue(1003, 0);
            Assert.Equal(0, Status(1003) & 0x0F);
            BusPeer.WaitUntil(() => (Status(1003) & 0x0F) != 0);
            Assert.Equal((1.0, 0x02), (Value(1003), Status(1003) & 0x0F));
            // With the door in alarm, the tank reading 10 is inhibited.
            App.SetChannelValue(1001, 10);
            Assert.Equal(0x200, Status(1001) & 0x200);

            App.SetChannelValue(1003, 1);
            BusPeer.WaitUntil(() => (Status(1003) & 0x0F) == 0);
            Assert.Equal((0.0, 0), (Value(1003), Status(1003) & 0x0F));
            BusPeer.WaitUntil(() => App.GetChannel(100000) != door);
            Assert.NotSame(door, App.GetChannel(100000));
            // The after-inhibit delay counts in minutes.
            Thread.Sleep(1500);
            // 1.5 s after the door returned, far short of one minute, the tank is still inhibited.
            Assert.Equal(0x200, Status(1001) & 0x200);

            // Channels live on in the process: this one would wait out its minute in the handler
            // and then enter the alarm lists of later tests.
            App.m_pDataServer.RemoveFromProcessChannelHandler(App.GetChannel(1001));
        }

        [Fact]
        public void DigitalInputFedFromAnotherChannelFollowsItsSource()
        {
            // FIRE_DOOR1 (normally closed in the sample) follows TANK1_LEVEL: 0 is its alarm.
            IOServerAppCollection.AddSample(54000, c => (IOServerAppCollection.Setting(c, 1003).Sensor, IOServerAppCollection.Setting(c, 1003).FromChannel) = (2, 1001));
            // At 50 the tank is normal, so the door following it is normal; tank 0 puts the door
            // in alarm, with value 1.0 and 0x02.
            App.SetChannelValue(1001, 50);
            BusPeer.WaitUntil(() => Status(1003) == 0);
            Assert.Equal(0, Status(1003) & 0x0F);

            App.SetChannelValue(1001, 0);
            BusPeer.WaitUntil(() => Status(1003) != 0);
            Assert.Equal((1.0, 0x02), (Value(1003), Status(1003) & 0x0F));
        }

        [Fact]
        public void MimicPulseDigitalInputIsResetBeforeTheCycle()
        {
            // Builds the processor directly on a bus of its own from XP01.json, with m_BackupProc
            // 0 and 1003 set to sensor 4, normally closed.
            BusPeer.UseBus(54300);
            var config = IOServerAppCollection.SampleConfig("XP01.json");
            config.XProcessor.m_BackupProc = 0;
            (IOServerAppCollection.Setting(config, 1003).Sensor, IOServerAppCollection.Setting(config, 1003).NormClosed) = (4, true);
            var controller = IOServerAppCollection.AddProcessor(config, null, true);
            using var peer = new BusPeer(MGAddress.LOCALHOST);
            Assert.Equal(0.0, Value(1003));

            // Command splits 1003 into processor 1003/1000 = 1, board 1003/100 % 10 = 0 and
            // channel 1003 % 100 = 3, and sends set type 1 with value 1000 from LOCALHOST to XP01
            // on port 502.
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1003, 1, value: 1000), 502);
            BusPeer.WaitUntil(() => Value(1003) != 0);
            // The command queues the channel for the cycle right after processing it.
            Thread.Sleep(200);
            Assert.Equal(0x02, Status(1003) & 0x0F);
            // Running the pre-1131 tasks by hand resets the channel to value 0 with a clear low
            // nibble.
            controller.Processors[MGAddress.XP01].HandlePre1131Tasks();
            Assert.Equal((0.0, 0), (Value(1003), Status(1003) & 0x0F));
        }

        [Fact]
        public void DigitalInputFrom1131TakesItsAlarmFromTheStatusUnlessInhibitedBy1131()
        {
            IOServerAppCollection.AddSample(54900, c => (IOServerAppCollection.Setting(c, 1003).Sensor, IOServerAppCollection.Setting(c, 1003).NormClosed) = (6, true));
            var door = App.GetChannel(1003);

            // As the bus's status command sets it: alarm bit 0x01, 1131 inhibit 0x20.
            door.SetChannelStatus(0x01);
            // Status 0x01 gives value 1.0 with 0x02; a status of 0x20 alone gives value 0 and
            // clears 0x02.
            Assert.Equal((1.0, 0x02), (Value(1003), Status(1003) & 0x02));
            door.SetChannelStatus(0x20);
            Assert.Equal((0.0, 0), (Value(1003), Status(1003) & 0x02));
        }

        [Fact]
        public void DigitalInputWithTheNotAlarmNotAckedSensorFailModeFailsOnlyOnABoardFail()
        {
            // With FailDetect 5, toggling the door into alarm without any board fail must leave
            // bit 0x40 clear.
            IOServerAppCollection.AddSample(56800, c => IOServerAppCollection.Setting(c, 1003).FailDetect = 5);
            App.SetChannelValue(1003, 1);
            App.SetChannelValue(1003, 0);
            Assert.Equal(0, Status(1003) & 0x40);
        }

        [Fact]
        public void DigitalOutputFromAMimicPulseIsTakenAsAPulse()
        {
            IOServerAppCollection.AddSample(57700, c => IOServerAppCollection.Setting(c, 1102).ActCond = 4);
            // ActCond 4 on output 1102 makes it count as a mimic pulse channel.
            Assert.True(App.GetChannel(1102).IsMimicPulseChannel());
        }

        [Fact]
        public void PooledHornSoundsWhileAPoolSourceIsInAlarm()
        {
            // Horn 1004 pools sources 1001 and 1003; with both normal, the horn reads 0 with 0x04
            // under the 0x06 mask.
            IOServerAppCollection.AddSample(54600);
            App.SetChannelValue(1001, 50);
            App.SetChannelValue(1003, 1);
            Assert.Equal((0.0, 0x04), (Value(1004), Status(1004) & 0x06));

            // Door alarm gives horn value 1.0 with 0x02 and door back gives 0.0; tank alarm at 10
            // sounds it again, and tank back at 50 returns 0.0 with 0x04.
            App.SetChannelValue(1003, 0);
            Assert.Equal((1.0, 0x02), (Value(1004), Status(1004) & 0x06));
            App.SetChannelValue(1003, 1);
            Assert.Equal(0.0, Value(1004));

            App.SetChannelValue(1001, 10);
            Assert.Equal(1.0, Value(1004));
            App.SetChannelValue(1001, 50);
            Assert.Equal((0.0, 0x04), (Value(1004), Status(1004) & 0x06));
        }

        [Fact]
        public void BusAddressesAndParsedFieldsInvertAndAdvance()
        {
            foreach (var address in new[] { MGAddress.XP01, MGAddress.SERVER_1, MGAddress.MCG00 })
            {
                // Each address must survive a round trip to an IP and back; loopback maps to
                // LOCALHOST.
                Assert.Equal(address, MGAddressHelpers.IpToMGAddress(MGAddressHelpers.MgAddressToIp(address)));
            }
            Assert.Equal(MGAddress.LOCALHOST, MGAddressHelpers.IpToMGAddress(IPAddress.Loopback));

            string source = "a,b,c";
            // Four calls are made on three fields, and the fourth yields an empty string once the
            // source is used up.
            Assert.Equal(new[] { "a", "b", "c", "" }, Enumerable.Range(0, 4).Select(_ => StringUtilities.ParseNextComma(ref source)));
            string items = "x;;y";
            string separator = ";;";
            // The two-character separator ";;" splits "x;;y" into x and y.
            Assert.Equal(new[] { "x", "y" }, Enumerable.Range(0, 2).Select(_ => StringUtilities.ParseNextUserItem(ref items, ref separator)));
        }
    }
}
