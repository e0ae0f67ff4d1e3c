/*
 * Checks how VXProcessorController puts the sample processors into the shared IOServerApp. The
 * main XP01 is added with channels of the types its configuration gives; the standby XP02 takes
 * processor number 1 of the main it backs; a processor can be configured again; and a setup that
 * throws does not stop a later setup on another thread.
 */
using System;
using System.Linq;
using System.Threading;
using Libs.PraxisLogger;
using Xunit;
using ZalleLor.DotNet.Core;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    [Collection(IOServerAppCollection.Name)]
    public class VXProcessorControllerTests
    {
        [Fact]
        public void MainProcessorOfTheSampleIsAddedWithItsChannels()
        {
            BusPeer.UseBus(46000);
            var controller = IOServerAppCollection.AddProcessor(IOServerAppCollection.SampleConfig("XP01.json"), null, true);

            var processor = controller.Processors[MGAddress.XP01];
            Assert.IsType<MainVXProcessor>(processor);
            Assert.True(processor.IsLocalXP);
            Assert.Equal(MGAddress.XP01, IOServerApp.Instance.GetProcessor(1).GetVXPConfig().Address);
            // Channel numbers are processor times 1000 plus the channel: 1001 is analog in, 1003
            // digital in, 1004 digital out, and 1006 is not configured.
            Assert.IsType<ChannelAnalogIn>(IOServerApp.Instance.GetChannel(1001));
            Assert.IsType<ChannelDigitalIn>(IOServerApp.Instance.GetChannel(1003));
            Assert.IsType<ChannelDigitalOut>(IOServerApp.Instance.GetChannel(1004));
            Assert.Equal("PUMP1_SETPOINT", IOServerApp.Instance.GetChannel(1005).m_structChConfig.szTag);
            Assert.Null(IOServerApp.Instance.GetChannel(1006));
        }

        [Fact]
        public void StandbyRegistersItsProcessorUnderTheMainsNumber()
        {
            BusPeer.UseBus(46000);
            var controller = IOServerAppCollection.AddProcessor(IOServerAppCollection.SampleConfig("XP02.json"));

            var processor = controller.Processors[MGAddress.XP02];
            Assert.IsType<RedundantVXProcessor>(processor);
            // The standby's XPNumber is its main's, while GetProcessor(1) now holds the XP02
            // configuration.
            Assert.Equal(MGAddress.XP01, processor.XPNumber);
            Assert.Equal(MGAddress.XP02, IOServerApp.Instance.GetProcessor(1).GetVXPConfig().Address);
            Assert.Equal("FIRE_DOOR1", IOServerApp.Instance.GetChannel(1003).m_structChConfig.szTag);
            // Priority 1 of processor 1 has four channel records.
            Assert.Equal(4, IOServerApp.Instance.ChannelRecordMessages(1, 1).Count());
        }

        [Fact]
        public void ProcessorIsConfiguredAgainAndAFailedSetupLeavesTheServerToTheNext()
        {
            BusPeer.UseBus(57100);
            var config = IOServerAppCollection.SampleConfig("XP01.json");
            IOServerAppCollection.AddProcessor(config, null, true);

            // A second configuration of the processor replaces its boards.
            var processor = IOServerApp.Instance.GetProcessor(1);
            // Configuring the same processor again succeeds and rebuilds its boards from the
            // configuration.
            Assert.True(processor.SetConfigXProcessor(config));
            Assert.Equal("BILGE1_HIGH", processor.GetLocationBoard(1).GetLocationChannel(1).m_structChConfig.szTag);

            // A processor number that the configuration does not give fails, and a setup on
            // another thread still goes through.
            Assert.ThrowsAny<Exception>(() => IOServerApp.Instance.SetConfig(9, config, null, PraxisLogger.Instance));
            BusPeer.UseBus(57400);
            var setup = new Thread(() => IOServerAppCollection.AddProcessor(config, null, true)) { IsBackground = true };
            setup.Start();
            // The setup must finish within 10 s, showing the failed one left nothing that blocks
            // it.
            Assert.True(setup.Join(10000));
            Assert.Equal("FIRE_DOOR1", IOServerApp.Instance.GetChannel(1003).m_structChConfig.szTag);
        }
    }
}
