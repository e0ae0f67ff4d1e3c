/*
 * Checks what the sample processors send and take on the UDP bus. Each test sets up a processor
 * from a sample configuration on a port base of its own, then uses a BusPeer under another address
 * to listen and to send commands, channel data or life checks. Channel values of the shared
 * IOServerApp are read to see commands take effect, and tests that change a channel set it back
 * for later tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Libs.PraxisUDP.Messages;
using ProcDCP;
using WinController.Extension;
using Xunit;
using ZalleLor.DotNet.Core;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    [Collection(IOServerAppCollection.Name)]
    public class UdpBusTests
    {
        /// <summary>
        /// A backup of -1 keeps the configuration's own backup; 0 or more replaces it. The
        /// processor is looked up under the configuration's address.
        /// </summary>
        private static VXProcessor AddProcessor(string name, int portBase, IControllerDataAccessor memory = null, int backup = -1)
        {
            BusPeer.UseBus(portBase);
            VxpConfiguration config = IOServerAppCollection.SampleConfig(name);
            if (backup >= 0)
            {
                config.XProcessor.m_BackupProc = backup;
            }
            var controller = IOServerAppCollection.AddProcessor(config, memory);
            return controller.Processors[config.Address];
        }

        /// <summary>
        /// True only for a datagram with exactly count messages, one of them channel data of
        /// processor 1 for the given channel: IsRecord(d, 4, 5) matches the priority 1 record of
        /// channels 1, 2, 5 and 101.
        /// </summary>
        private static bool IsRecord(List<PraxisMessage> datagram, int count, byte channelNumber)
        {
            return datagram.Count == count && datagram.OfType<ChannelDataMessage>().Any(m => m.ProcessorNumber == 1 && m.ChannelNumber == channelNumber);
        }

        [Fact]
        public void ActiveProcessorSendsItsChannelsPerPriorityAndItsTxItems()
        {
            AddProcessor("XP01.json", 46300);
            using var peer = new BusPeer(MGAddress.XP03);

            // Priority 1: channels 1, 2, 5 and 101; priority 2: channels 3, 4 and 102; TX item:
            // channel 1.
            Assert.NotNull(peer.WaitFor(MGAddress.XP01, d => IsRecord(d, 4, 5)));
            // The three-message record of priority 2, then the single-message TX item of channel
            // 1.
            Assert.NotNull(peer.WaitFor(MGAddress.XP01, d => IsRecord(d, 3, 3)));
            Assert.NotNull(peer.WaitFor(MGAddress.XP01, d => IsRecord(d, 1, 1)));
        }

        [Fact]
        public void StandbyTakesOverWhenTheMainsLifeChecksStopAndGivesBackWhenTheyReturn()
        {
            AddProcessor("XP02.json", 46600);
            using var listener = new BusPeer(MGAddress.XP03);
            using var main = new BusPeer(MGAddress.XP01);
            bool mainAlive = true;
            // Sends up to 40 life checks, one each 250 ms while mainAlive is set, so the thread
            // ends after about 10 s.
            var lifeChecks = new Thread(() =>
            {
                for (int i = 0; i < 40; i++)
                {
                    if (mainAlive)
                    {
                        main.Client.Send(MGAddress.BROADCAST, new XPLifeCheckMessage { LifeCheckCounter = (byte)i }, 502);
                    }
                    Thread.Sleep(250);
                }
            });
            lifeChecks.Start();

            // The standby sends life checks of its own while it stays passive.
            Assert.NotNull(listener.WaitFor(MGAddress.XP02, d => d.OfType<XPLifeCheckMessage>().Any()));
            // While the main's life checks arrive, no priority 1 record from XP02 is expected
            // within 2.5 s.
            Assert.Null(listener.WaitFor(MGAddress.XP02, d => IsRecord(d, 4, 1), 2500));

            mainAlive = false;
            // With the life checks stopped, XP02 is expected to send the record within 4 s.
            Assert.NotNull(listener.WaitFor(MGAddress.XP02, d => IsRecord(d, 4, 1), 4000));

            mainAlive = true;
            // The pause and Clear drop records sent before XP02 gives back, so only later ones
            // count.
            Thread.Sleep(1500);
            listener.Clear();
            Assert.Null(listener.WaitFor(MGAddress.XP02, d => IsRecord(d, 4, 1), 2000));
            // Waits for the life check loop to run out its 40 passes.
            lifeChecks.Join();
        }

        [Fact]
        public void SymbolAliasesAreSentInChunksFromControllerMemory()
        {
            var memory = new FakeControllerMemory(4000);
            // One symbol of 2500 bytes, more than one chunk holds.
            memory.Add("XP01.PumpControl", 100, 2500, 0);
            memory.Add("XP01.Other", 3000, 4, 0);
            AddProcessor("XP01.json", 46900, memory);
            using var peer = new BusPeer(MGAddress.XP03);

            var datagram = peer.WaitFor(MGAddress.XP01, d => d.OfType<PAL1131SymbolAliasMessage>().Any());

            Assert.NotNull(datagram);
            var chunks = datagram.OfType<PAL1131SymbolAliasMessage>().ToList();
            // Chunks are at most 1000 bytes: 2500 bytes from 100 give 100, 1100 and 2100 with
            // sizes 1000, 1000 and 500.
            Assert.Equal(new uint[] { 100, 1100, 2100 }, chunks.Select(c => c.Address));
            Assert.Equal(new ushort[] { 1000, 1000, 500 }, chunks.Select(c => c.Size));
            // Joined in order, the payloads equal the 2500 bytes of controller memory.
            Assert.Equal(memory.GetData(100, 2500), chunks.SelectMany(c => c.Payload));
        }

        [Fact]
        public void MimicPulseValueIsSentBeforeTheCycleAndResetAfterIt()
        {
            var processor = AddProcessor("XP01.json", 47200);
            using var peer = new BusPeer(MGAddress.XP03);

            // Value 5000 in thousandths sets channel 1002 to 5.0.
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1002, 1, value: 5000), 502);
            BusPeer.WaitUntil(() => IOServerApp.Instance.GetChannel(1002).m_structChConfig.cvrChannelValue.dblValue == 5.0);
            // The pre-cycle tasks run here directly rather than from a cycle loop.
            processor.HandlePre1131Tasks();

            var datagram = peer.WaitFor(MGAddress.XP01, d => IsRecord(d, 1, 2));
            Assert.NotNull(datagram);
            // The value goes out as 5000, and the channel is then back at 0.
            Assert.Equal(5000, ((ChannelDataMessage)datagram[0]).Value);
            Assert.Equal(0.0, IOServerApp.Instance.GetChannel(1002).m_structChConfig.cvrChannelValue.dblValue);

            peer.Clear();
            // With the channel now at 0, a second run sends no record within 500 ms.
            processor.HandlePre1131Tasks();
            Assert.Null(peer.WaitFor(MGAddress.XP01, d => IsRecord(d, 1, 2), 500));
        }

        [Fact]
        public void CommandsAcknowledgeNamedAlarmsSetStatusAndSetValue()
        {
            // A main without backup takes commands from LOCALHOST too.
            AddProcessor("XP01.json", 47500, backup: 0);
            using var peer = new BusPeer(MGAddress.LOCALHOST);
            var config = IOServerApp.Instance.GetChannel(1001).m_structChConfig;
            // Value 0 is below the low and the very low limit: two alarm bits, neither acknowledged.
            Assert.Equal(0x03, config.cvrChannelValue.usStatus & 0x0F);
            Assert.Equal(0x00, config.cvrChannelValue.usAck & 0x03);

            // Acknowledges only the very low alarm (board not-acknowledged bit 0x02).
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1001, 4, ackStatus: 0x02), 502);
            // After the first ack bit appears, 200 ms more lets any second bit show before only
            // 0x01 is checked.
            BusPeer.WaitUntil(() => (config.cvrChannelValue.usAck & 0x03) != 0);
            Thread.Sleep(200);
            Assert.Equal(0x01, config.cvrChannelValue.usAck & 0x03);

            // Command type 2 sets a status bit; type 1 below sets the value.
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1001, 2, status: 0x20), 502);
            BusPeer.WaitUntil(() => (config.cvrChannelValue.usStatus & 0x20) != 0);
            Assert.Equal(0x20, config.cvrChannelValue.usStatus & 0x20);

            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1001, 1, value: 45500), 502);
            BusPeer.WaitUntil(() => config.cvrChannelValue.dblValue != 0);
            // 45500 is 45.5, above both low limits, so the lower four alarm bits clear.
            Assert.Equal(45.5, config.cvrChannelValue.dblValue);
            Assert.Equal(0, config.cvrChannelValue.usStatus & 0x0F);
        }

        [Fact]
        public void ValueCommandSwitchesADigitalInputByItsLastInput()
        {
            AddProcessor("XP01.json", 56500, backup: 0);
            using var peer = new BusPeer(MGAddress.LOCALHOST);
            var door = IOServerApp.Instance.GetChannel(1003);
            var config = door.m_structChConfig;
            // FIRE_DOOR1 (3 decimals) starts with input 0: in alarm, value 1.
            BusPeer.WaitUntil(() => (config.cvrChannelValue.usStatus & 0x0F) == 0x02);
            Assert.Equal((1.0, 0x02), (config.cvrChannelValue.dblValue, config.cvrChannelValue.usStatus & 0x0F));

            // 1000 is 1 at three decimals: input 1 reads as value 0 with no alarm, and 0 switches
            // back.
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1003, 1, value: 1000), 502);
            BusPeer.WaitUntil(() => (config.cvrChannelValue.usStatus & 0x0F) == 0);
            Assert.Equal((0.0, 0), (config.cvrChannelValue.dblValue, config.cvrChannelValue.usStatus & 0x0F));

            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1003, 1, value: 0), 502);
            BusPeer.WaitUntil(() => (config.cvrChannelValue.usStatus & 0x0F) != 0);
            Assert.Equal((1.0, 0x02), (config.cvrChannelValue.dblValue, config.cvrChannelValue.usStatus & 0x0F));

            // The same command again is not applied. Commands are handled one after the other, so
            // a value command to TANK1_LEVEL marks the end of the ones sent before it.
            void Handled(int marker)
            {
                peer.Client.Send(MGAddress.XP01, BusPeer.Command(1001, 1, value: marker), 502);
                BusPeer.WaitUntil(() => IOServerApp.Instance.GetChannel(1001).m_structChConfig.cvrChannelValue.dblValue == marker / 1000.0);
            }
            // The first marker ensures earlier commands are handled before the handler counts
            // changes.
            Handled(50000);
            int changes = 0;
            door.PropertyChanged += (sender, e) => changes++;
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1003, 1, value: 0), 502);
            Handled(60000);
            // The repeated command raises no PropertyChanged on the door, and the second marker
            // shows it was handled.
            Assert.Equal((60.0, 0), (IOServerApp.Instance.GetChannel(1001).m_structChConfig.cvrChannelValue.dblValue, changes));

            // Back to normal for later tests.
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1003, 1, value: 1000), 502);
            Handled(50000);
        }

        [Fact]
        public void ChannelDataUpdatesLocalChannelsAndMirrorsRemoteOnes()
        {
            AddProcessor("XP01.json", 47800, backup: 0);
            using var peer = new BusPeer(MGAddress.XP03);

            // Channel 3 of XP01 on board 0 is a digital input: 0x03 is the board's low status.
            peer.Client.Send(MGAddress.BROADCAST, new ChannelDataMessage { ProcessorNumber = 1, BoardNumber = 0, ChannelNumber = 3, Value = 0, Status = 0x00, AckStatus = 0 }, 502);
            var digitalIn = IOServerApp.Instance.GetChannel(1003).m_structChConfig;
            // Waits for channel 1003 to take the status of the broadcast data.
            BusPeer.WaitUntil(() => digitalIn.cvrChannelValue.usStatus == 0);
            Assert.Equal(0, digitalIn.cvrChannelValue.usStatus);

            // Channel 3001 inhibits channel 1001; its low limit (board status 0x03) inhibits it.
            peer.Client.Send(MGAddress.MCG05, new ChannelDataMessage { ProcessorNumber = 3, BoardNumber = 0, ChannelNumber = 1, Value = 1500, Status = 0x03, AckStatus = 0 }, 502);
            var analogIn = IOServerApp.Instance.GetChannel(1001).m_structChConfig;
            // Bit 0x200 of channel 1001 is the inhibit bit set from channel 3001.
            BusPeer.WaitUntil(() => (analogIn.cvrChannelValue.usStatus & 0x200) != 0);
            // Value 1500 is 1.5 on channel 3001.
            Assert.Equal(1.5, IOServerApp.Instance.GetChannel(3001).m_structChConfig.cvrChannelValue.dblValue);
            Assert.Equal(0x200, analogIn.cvrChannelValue.usStatus & 0x200);

            // The remote channel lives on in the process: back to normal for later tests.
            peer.Client.Send(MGAddress.MCG05, new ChannelDataMessage { ProcessorNumber = 3, BoardNumber = 0, ChannelNumber = 1, Value = 1500, Status = 0x00, AckStatus = 0 }, 502);
            // Waits for the remote channel's normal status before the next test.
            BusPeer.WaitUntil(() => IOServerApp.Instance.GetChannel(3001).m_structChConfig.cvrChannelValue.usStatus == 0);
        }
    }
}
