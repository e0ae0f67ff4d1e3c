// Part of the stand-ins for the maker's libraries, which cannot be had: the receive loop that the
// UDP bus and the CAN channel, both on this machine's loopback, share.
using System;
using System.Net;
using System.Net.Sockets;

namespace Libs.PraxisUDP
{
    internal static class LoopbackReceiver
    {
        /// <summary>
        /// Hands every datagram and its sender to onDatagram until the socket is closed; other
        /// socket errors (such as a port that was not listening) are passed over.
        /// </summary>
        public static void Run(UdpClient udpClient, Action<byte[], IPEndPoint> onDatagram)
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] bytes;
                try
                {
                    bytes = udpClient.Receive(ref remote);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (NullReferenceException) when (udpClient.Client == null)
                {
                    // closed before the receive began: UdpClient has let go of its socket
                    return;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.Interrupted || ex.SocketErrorCode == SocketError.OperationAborted)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                onDatagram(bytes, remote);
            }
        }
    }
}
