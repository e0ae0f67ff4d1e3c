// Stand-in for the maker's Libs.PraxisUDP, which cannot be had: the processors' UDP bus, here on
// this machine's loopback. An address a (0 to 255) is the UDP port PRAXIS_UDP_PORT_BASE + a on
// PRAXIS_UDP_HOST (defaults 41000 and 127.0.0.1). TAddress is the program's bus address enum;
// its BROADCAST and MCGnn members are told apart by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Libs.PraxisUDP.Messages;
using Newtonsoft.Json;

namespace Libs.PraxisUDP
{
    public delegate void PraxisUDPMessageReceivedHandler<TAddress>(TAddress sender, PraxisUDPMessage message);

    public interface IXPUdpClient<TAddress> where TAddress : struct, Enum
    {
        event PraxisUDPMessageReceivedHandler<TAddress> OnMessageReceived;

        void Send(TAddress destination, PraxisMessage message, int port);

        void Send(TAddress destination, IEnumerable<PraxisMessage> messages, int port);

        Task SendAsync(TAddress destination, IEnumerable<PraxisMessage> messages, int port);

        void JoinMulticastGroup(IPAddress groupAddress, int port);

        void LeaveMulticastGroup(IPAddress groupAddress, int port);
    }

    public class XPUdpClient<TAddress> : IXPUdpClient<TAddress>, IDisposable where TAddress : struct, Enum
    {
        private const int ADDRESS_COUNT = 256;
        private const int MAX_DATAGRAM_SIZE = 60000;

        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        private readonly int address;
        private readonly IPAddress host;
        private readonly int portBase;
        private readonly UdpClient udpClient;
        private readonly HashSet<int> groups = new HashSet<int>();
        private readonly Thread receiveThread;

        public event PraxisUDPMessageReceivedHandler<TAddress> OnMessageReceived;

        /// <summary>
        /// Binds the UDP port of the address and starts receiving. The port of the real bus (the
        /// same on every processor's own IP) is not used here.
        /// </summary>
        public XPUdpClient(byte address, int port)
        {
            this.address = address;
            host = IPAddress.Parse(Environment.GetEnvironmentVariable("PRAXIS_UDP_HOST") ?? "127.0.0.1");
            portBase = int.Parse(Environment.GetEnvironmentVariable("PRAXIS_UDP_PORT_BASE") ?? "41000");
            udpClient = new UdpClient(new IPEndPoint(host, portBase + address));

            receiveThread = new Thread(Receive) { IsBackground = true, Name = "XPUdpClient " + address };
            receiveThread.Start();
        }

        public void Send(TAddress destination, PraxisMessage message, int port)
        {
            Send(destination, new[] { message }, port);
        }

        public void Send(TAddress destination, IEnumerable<PraxisMessage> messages, int port)
        {
            SendDatagrams(Convert.ToInt32(destination), IsToAll(destination), messages.ToList());
        }

        public Task SendAsync(TAddress destination, IEnumerable<PraxisMessage> messages, int port)
        {
            // The messages are taken now, as the caller may refill them afterwards.
            var list = messages.ToList();
            return Task.Run(() => SendDatagrams(Convert.ToInt32(destination), IsToAll(destination), list));
        }

        /// <summary>
        /// The group is the address whose value is the last byte of the group's IP.
        /// </summary>
        public void JoinMulticastGroup(IPAddress groupAddress, int port)
        {
            lock (groups)
            {
                groups.Add(groupAddress.GetAddressBytes().Last());
            }
        }

        public void LeaveMulticastGroup(IPAddress groupAddress, int port)
        {
            lock (groups)
            {
                groups.Remove(groupAddress.GetAddressBytes().Last());
            }
        }

        public void Dispose()
        {
            udpClient.Close();
        }

        private static bool IsToAll(TAddress destination)
        {
            var name = destination.ToString();
            return name == "BROADCAST" || name.StartsWith("MCG");
        }

        private void SendDatagrams(int destination, bool toAll, List<PraxisMessage> messages)
        {
            var datagram = new Datagram { Sender = address, Destination = destination };
            datagram.Message.PraxisMessageGroups.Add(new PraxisMessageGroup { PraxisMessages = messages });
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(datagram, serializerSettings));

            // Too much for one datagram: each half goes in its own.
            if (bytes.Length > MAX_DATAGRAM_SIZE && messages.Count > 1)
            {
                SendDatagrams(destination, toAll, messages.GetRange(0, messages.Count / 2));
                SendDatagrams(destination, toAll, messages.GetRange(messages.Count / 2, messages.Count - messages.Count / 2));
                return;
            }

            for (int to = 0; to < ADDRESS_COUNT; to++)
            {
                if ((toAll && to != address) || (!toAll && to == destination))
                {
                    udpClient.Send(bytes, bytes.Length, new IPEndPoint(host, portBase + to));
                }
            }
        }

        private bool IsForMe(Datagram datagram)
        {
            if (datagram.Sender == address)
            {
                return false;
            }

            if (datagram.Destination == address || Enum.GetName(typeof(TAddress), datagram.Destination) == "BROADCAST")
            {
                return true;
            }

            lock (groups)
            {
                return groups.Contains(datagram.Destination);
            }
        }

        private void Receive()
        {
            LoopbackReceiver.Run(udpClient, (bytes, remote) =>
            {
                try
                {
                    var datagram = JsonConvert.DeserializeObject<Datagram>(Encoding.UTF8.GetString(bytes), serializerSettings);
                    if (datagram != null && IsForMe(datagram))
                    {
                        OnMessageReceived?.Invoke((TAddress)Enum.ToObject(typeof(TAddress), datagram.Sender), datagram.Message);
                    }
                }
                catch (Exception ex)
                {
                    PraxisLogger.PraxisLogger.Instance.Error($"XPUdpClient {address}: {ex}");
                }
            });
        }

        private class Datagram
        {
            public int Sender { get; set; }
            public int Destination { get; set; }
            public PraxisUDPMessage Message { get; set; } = new PraxisUDPMessage();
        }
    }
}
