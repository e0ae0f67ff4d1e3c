/*
 * Checks retained values through the shared IOServerApp. A value set on channel 1005 by a bus
 * command reaches the SQLite store and is the channel's value once the processor is set up again.
 * A main with controller memory sends its retain channels and its PAL1131 retain variables to its
 * backup once the backup comes up. Each setup runs on a port base of its own.
 */
using System;
using System.Linq;
using System.Threading;
using Libs.PraxisUDP.Messages;
using Xunit;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.Services;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    [Collection(IOServerAppCollection.Name)]
    public class RetainTests
    {
        [Fact]
        public void RetainChannelStartsWithTheValueLastSetAfterARestart()
        {
            BusPeer.UseBus(48100);
            IOServerAppCollection.AddProcessor(IOServerAppCollection.SampleConfig("XP01.json"));
            using var peer = new BusPeer(MGAddress.XP03);
            // The value falls between 20000 and 69999, so a value stored by an earlier run is
            // unlikely to match; the command carries thousandths, so 23456 is expected back as
            // 23.456.
            int value = 20000 + (int)(DateTime.UtcNow.Ticks % 50000);

            // The channel takes the value before it is stored.
            double stored = 0;
            peer.Client.Send(MGAddress.XP01, BusPeer.Command(1005, 1, value: value), 502);
            // Polls until the store holds the new value, so the restart below reads it and not an
            // older one.
            BusPeer.WaitUntil(() => SqliteService.GetChannelValue(1005, ref stored) && stored == value / 1000.0);

            // The restart: the processor is set up anew from the same configuration.
            BusPeer.UseBus(48400);
            IOServerAppCollection.AddProcessor(IOServerAppCollection.SampleConfig("XP01.json"));

            // The new setup takes the stored value as the channel's starting value.
            Assert.Equal(value / 1000.0, IOServerApp.Instance.GetChannel(1005).m_structChConfig.cvrChannelValue.dblValue);
            // A channel with nothing stored gives false.
            Assert.False(SqliteService.GetChannelValue(9999, ref stored));
        }

        [Fact]
        public void MainSendsItsRetainChannelsAndVariablesWhenItsBackupBecomesActive()
        {
            BusPeer.UseBus(48700);
            var memory = new FakeControllerMemory(64);
            // Only the symbols with a nonzero last argument, at 16 and 24, are expected back as
            // retain variables; Mode at 20, with 0, is not.
            memory.Add("XP01.RunHours", 16, 4, 1);
            memory.Add("XP01.Mode", 20, 2, 0);
            memory.Add("XP01.StartCount", 24, 4, 3);
            var controller = IOServerAppCollection.AddProcessor(IOServerAppCollection.SampleConfig("XP01.json"), memory);
            var processor = controller.Processors[MGAddress.XP01];
            using var backup = new BusPeer(MGAddress.XP02);

            // The host's PAL1131 cycle, and the backup coming up after the main has missed it.
            bool running = true;
            var cycle = new Thread(() =>
            {
                for (int i = 0; running; i++)
                {
                    // The controller memory is copied only while the processor asks for retain
                    // variables.
                    if (processor.RequiredRetainVariables)
                    {
                        processor.UpdateDataAccessor(memory);
                    }
                    // From iteration 40, about two seconds in, the backup sends a life check every
                    // fifth pass, about every 250 ms.
                    if (i >= 40 && i % 5 == 0)
                    {
                        backup.Client.Send(MGAddress.XP01, new XPLifeCheckMessage(), 502);
                    }
                    Thread.Sleep(50);
                }
            });
            cycle.Start();

            // Waits up to 6 s for a datagram holding only channel 5, the retain channel, then up
            // to 3 s for one with retain variables.
            var channels = backup.WaitFor(MGAddress.XP01, d => d.Count == 1 && d[0] is ChannelDataMessage m && m.ChannelNumber == 5, 6000);
            var variables = backup.WaitFor(MGAddress.XP01, d => d.OfType<Pal1131RetainVariableMessage>().Any(), 3000);
            // The loop is stopped before the asserts, so the thread ends even when a wait returned
            // null.
            running = false;
            cycle.Join();

            Assert.NotNull(channels);
            Assert.NotNull(variables);
            var retain = variables.Cast<Pal1131RetainVariableMessage>().OrderBy(v => v.Address).ToList();
            // Both retain variables are four bytes, and the bytes of the one at 24 equal the
            // controller memory there.
            Assert.Equal(new uint[] { 16, 24 }, retain.Select(v => v.Address));
            Assert.Equal(new ushort[] { 4, 4 }, retain.Select(v => v.DataSize));
            Assert.Equal(memory.GetData(24, 4), retain[1].DataBytes);
        }
    }
}
