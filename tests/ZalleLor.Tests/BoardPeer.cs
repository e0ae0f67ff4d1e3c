/*
 * Simulates IO board 1 for tests by exchanging Newtonsoft JSON datagrams with the processor's CAN
 * port on the loopback. The constructor reads the CAN port base from the environment and binds the
 * board's socket. It then starts two background threads: one receives, records and answers
 * requests, and the other sends keep-alives. Both threads read the shared Alive and disposed flags
 * and the point list, which is locked on each access. Tests read what was received through Points
 * and LastValue and push inputs with SendPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Libs.PraxisCAN.Messages;
using Newtonsoft.Json;
using ZalleLor.DotNet.IOServer.Boards;

namespace ZalleLor.Tests
{
    /// <summary>
    /// Plays IO board 1 (board position 0) on the boards' side of XP01's CAN loopback, as the
    /// device would: keep-alives with a rising uptime every 250 ms while alive, its firmware
    /// version once the processor answers, a reply to every request, and input points on demand.
    /// It keeps the IO point requests it receives.
    /// </summary>
    public sealed class BoardPeer : IDisposable
    {
        /// <summary>
        /// Objects type handling writes the type name into the JSON, so Receive can deserialize to
        /// the base PraxisCANMessage and still get the concrete keep-alive or point message; the
        /// processor side must use the same convention.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        private readonly UdpClient socket;
        private readonly IPEndPoint processor;
        private readonly List<PraxisCANIOPointDataSafeMessage> points = new List<PraxisCANIOPointDataSafeMessage>();
        private readonly Thread keepAlives;
        private volatile bool disposed;
        /// <summary>
        /// Starts at 1 and rises by one for each keep-alive sent; it only advances while Alive, so
        /// a board brought back carries on counting from where it paused.
        /// </summary>
        private uint upTime = 1;

        public BoardPeer()
        {
            // PRAXIS_CAN_PORT_BASE must be set before construction, for example by BusPeer.UseBus,
            // or int.Parse throws; with a base of 19300 the board binds port 20301 and sends to
            // the processor at 19301.
            int portBase = int.Parse(Environment.GetEnvironmentVariable("PRAXIS_CAN_PORT_BASE"));
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, portBase + 1000 + 1));
            processor = new IPEndPoint(IPAddress.Loopback, portBase + 1);
            new Thread(Receive) { IsBackground = true }.Start();
            keepAlives = new Thread(() =>
            {
                while (!disposed)
                {
                    if (Alive)
                    {
                        Send(new PraxisCANKeepAliveMessage { SafeIOPoints = true, UpTimeHundredsOfMilliseconds = upTime++ });
                    }
                    // The sleep runs whether or not Alive is set, so a paused board checks the
                    // flag again every 250 ms.
                    Thread.Sleep(250);
                }
            }) { IsBackground = true };
            keepAlives.Start();
        }

        public bool Alive { get; set; } = true;

        /// <summary>
        /// The IO point requests received for the point, in order.
        /// </summary>
        public List<PraxisCANIOPointDataSafeMessage> Points(ushort number)
        {
            // The copy is taken under the lock because the receive thread adds to the list
            // concurrently; callers get a snapshot they can enumerate freely.
            lock (points)
            {
                return points.Where(p => p.Number == number).ToList();
            }
        }

        public uint? LastValue(ushort number, ParameterID parameter)
        {
            // Null when no request for that point and parameter has arrived yet.
            return Points(number).LastOrDefault(p => p.ParameterID == (ushort)parameter)?.Value;
        }

        public void SendPoint(ushort number, ParameterID parameter, uint value)
        {
            Send(new PraxisCANIOPointDataSafeMessage { IsRequest = true, Number = number, ParameterID = (ushort)parameter, Value = value });
        }

        private void Send(PraxisCANMessage message)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, settings));
            try
            {
                socket.Send(bytes, bytes.Length, processor);
            }
            catch (Exception) when (disposed)
            {
            }
        }

        private void Receive()
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (!disposed)
            {
                PraxisCANMessage message;
                try
                {
                    // Any failure, whether a malformed datagram or the exception raised once
                    // Dispose closes the socket, skips to the loop test, which ends the thread
                    // after disposal.
                    message = JsonConvert.DeserializeObject<PraxisCANMessage>(Encoding.UTF8.GetString(socket.Receive(ref remote)), settings);
                }
                catch (Exception)
                {
                    continue;
                }
                // While not Alive, keep-alives and requests get no answer and requests are not
                // recorded, which is how the board goes silent.
                if (message is PraxisCANKeepAliveMessage && Alive)
                {
                    SendPoint(0, (ParameterID)IOPointZeroParameterID.IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_FIRMWARE_VERSION, 2400);
                }
                else if (message is PraxisCANIOPointDataSafeMessage point && point.IsRequest && Alive)
                {
                    lock (points)
                    {
                        points.Add(point);
                    }
                    // Recorded before the reply goes out, so by the time the processor sees the
                    // reply the request is already visible to LastValue.
                    Send(point.CreateReply(0));
                }
            }
        }

        public void Dispose()
        {
            // Set before closing the socket so that the Send filter swallows errors from the
            // closed socket and both loops see the flag; Join then waits at most one 250 ms sleep
            // for the keep-alive thread.
            disposed = true;
            socket.Close();
            keepAlives.Join();
        }
    }
}
