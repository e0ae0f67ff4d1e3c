// Stand-in for the maker's CAN channel to a processor's IO boards, which cannot be had: one UDP
// socket on this machine's loopback. The processor with bus address a binds the port
// PRAXIS_CAN_PORT_BASE + a on PRAXIS_CAN_HOST (defaults 42000 and 127.0.0.1); the boards' side of
// its bus is the port base + 1000 + a. Every message goes there, and only what comes from there is
// taken. Messages travel as Newtonsoft.Json with their type names, so every field round-trips.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Libs.PraxisCAN.Messages;
using Libs.PraxisUDP;
using Newtonsoft.Json;

namespace Libs.PraxisCAN
{
    public class PraxisCANChannel : IPraxisCANChannel, IDisposable
    {
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects
        };

        private readonly UdpClient udpClient;
        private readonly IPEndPoint boards;
        private readonly List<Request> requests = new List<Request>();

        public event PraxisCANReceivedMessageHandler PraxisCANReceivedMessageEvent;

        public PraxisCANChannel(byte address)
        {
            var host = IPAddress.Parse(Environment.GetEnvironmentVariable("PRAXIS_CAN_HOST") ?? "127.0.0.1");
            int portBase = int.Parse(Environment.GetEnvironmentVariable("PRAXIS_CAN_PORT_BASE") ?? "42000");
            udpClient = new UdpClient(new IPEndPoint(host, portBase + address));
            boards = new IPEndPoint(host, portBase + 1000 + address);
            new Thread(Receive) { IsBackground = true, Name = "PraxisCANChannel " + address }.Start();
        }

        public void Transmit(PraxisCANMessage message, int timeout)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, serializerSettings));
            udpClient.Send(bytes, bytes.Length, boards);
        }

        /// <summary>
        /// onReply gets the reply: the same board position, message type, and for an IO point the
        /// same point and parameter, no longer a request. A reply that comes after the timeout is
        /// raised as any other message.
        /// </summary>
        public void TransmitAsync(PraxisCANMessage message, Action<object> onReply, int timeout)
        {
            lock (requests)
            {
                requests.Add(new Request { Message = message, OnReply = onReply, Deadline = DateTime.UtcNow.AddMilliseconds(timeout) });
            }
            Transmit(message, timeout);
        }

        public void CancelRequests(int boardPosition)
        {
            lock (requests)
            {
                requests.RemoveAll(r => r.Message.BoardPosition == boardPosition);
            }
        }

        public void Dispose()
        {
            udpClient.Close();
        }

        private static bool IsReplyTo(PraxisCANMessage reply, PraxisCANMessage request)
        {
            if (reply.IsRequest || reply.MessageType != request.MessageType || reply.BoardPosition != request.BoardPosition)
            {
                return false;
            }
            return !(reply is PraxisCANIOPointDataSafeMessage point && request is PraxisCANIOPointDataSafeMessage requested)
                || (point.Number == requested.Number && point.ParameterID == requested.ParameterID);
        }

        private void Receive()
        {
            LoopbackReceiver.Run(udpClient, (bytes, remote) =>
            {
                if (remote.Port != boards.Port)
                {
                    return;
                }

                try
                {
                    var message = JsonConvert.DeserializeObject<PraxisCANMessage>(Encoding.UTF8.GetString(bytes), serializerSettings);
                    Request request;
                    lock (requests)
                    {
                        requests.RemoveAll(r => r.Deadline < DateTime.UtcNow);
                        request = requests.FirstOrDefault(r => IsReplyTo(message, r.Message));
                        requests.Remove(request);
                    }
                    if (request != null)
                    {
                        request.OnReply(message);
                    }
                    else
                    {
                        PraxisCANReceivedMessageEvent?.Invoke(message);
                    }
                }
                catch (Exception ex)
                {
                    PraxisLogger.PraxisLogger.Instance.Error($"PraxisCANChannel: {ex}");
                }
            });
        }

        private class Request
        {
            public PraxisCANMessage Message { get; set; }
            public Action<object> OnReply { get; set; }
            public DateTime Deadline { get; set; }
        }
    }
}
