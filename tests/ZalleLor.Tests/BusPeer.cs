using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Libs.PraxisUDP.Messages;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    /// <summary>
    /// A peer on the loopback bus, as another processor or client would be: it keeps what it
    /// receives, datagram by datagram, and sends what a real peer would send.
    /// </summary>
    public sealed class BusPeer : IDisposable
    {
        private readonly List<(MGAddress Sender, List<PraxisMessage> Messages)> received = new List<(MGAddress, List<PraxisMessage>)>();

        public BusPeer(MGAddress address)
        {
            Client = new XPUdpClient((byte)address, 502);
            Client.OnMessageReceived += (sender, message) =>
            {
                lock (received)
                {
                    received.Add((sender, message.PraxisMessageGroups.SelectMany(g => g.PraxisMessages).ToList()));
                }
            };
        }

        public XPUdpClient Client { get; }

        /// <summary>
        /// Every test that adds processors runs on a bus of its own (256 ports from the base), so
        /// processors of earlier tests (they live on, as IOServerApp does) hear nothing of it. Its
        /// CAN buses lie 36000 ports below.
        /// </summary>
        public static void UseBus(int portBase)
        {
            Environment.SetEnvironmentVariable("PRAXIS_UDP_PORT_BASE", portBase.ToString());
            Environment.SetEnvironmentVariable("PRAXIS_CAN_PORT_BASE", (portBase - 36000).ToString());
        }

        public void Clear()
        {
            lock (received)
            {
                received.Clear();
            }
        }

        /// <summary>
        /// The messages of the first datagram from the sender that fits, waiting up to the
        /// timeout; null when none came.
        /// </summary>
        public List<PraxisMessage> WaitFor(MGAddress sender, Func<List<PraxisMessage>, bool> fits, int timeoutMs = 3000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                lock (received)
                {
                    var datagram = received.FirstOrDefault(d => d.Sender == sender && fits(d.Messages));
                    if (datagram.Messages != null)
                    {
                        return datagram.Messages;
                    }
                }
                Thread.Sleep(20);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        public static ChannelAckStatusValueMessage Command(uint channelNumber, byte setType, byte ackStatus = 0, byte status = 0, int value = 0)
        {
            return new ChannelAckStatusValueMessage
            {
                Record = new MG_ES_SET_CHANNEL_RECORD
                {
                    unChanSetType = setType,
                    mecrChannel = new MG_ES_CHANNEL_RECORD
                    {
                        ctChannel = new CHANNEL_TYPE { nXProcNumber = (byte)(channelNumber / 1000), nBoardNumber = (byte)(channelNumber / 100 % 10), nChannelNumber = (byte)(channelNumber % 100) }
                    }
                },
                SetType = setType,
                AckStatus = ackStatus,
                Status = status,
                Value = value
            };
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 3000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }
}
