// Stand-in for the maker's Libs.PraxisCAN, which cannot be had: the CAN channel's interface and
// the messages. The channel itself is PraxisCANChannel, on this machine's loopback; the IO boards
// are devices and are not rebuilt.
using System;

namespace Libs.PraxisCAN
{
    using Libs.PraxisCAN.Messages;

    public delegate void PraxisCANReceivedMessageHandler(PraxisCANMessage receivedMessage);

    public interface IPraxisCANChannel
    {
        event PraxisCANReceivedMessageHandler PraxisCANReceivedMessageEvent;

        void Transmit(PraxisCANMessage message, int timeout);

        void TransmitAsync(PraxisCANMessage message, Action<object> onReply, int timeout);

        void CancelRequests(int boardPosition);
    }
}

namespace Libs.PraxisCAN.Messages
{
    public enum CANMessageType
    {
        KEEP_ALIVE,
        RESET,
        IO_POINT_DATA_SAFE
    }

    public enum CANMessageDirection
    {
        DIR_FROM_XP
    }

    public abstract class PraxisCANMessage
    {
        protected PraxisCANMessage(CANMessageType messageType)
        {
            MessageType = messageType;
        }

        public CANMessageType MessageType { get; private set; }
        public byte BoardPosition { get; set; }
        public bool IsRequest { get; set; }
        /// <summary>
        /// Status that a reply carries back to the requester.
        /// </summary>
        public ushort Status { get; set; }

        /// <summary>
        /// The reply to this request: the same message, no longer a request, carrying the status.
        /// </summary>
        public PraxisCANMessage CreateReply(ushort status)
        {
            var reply = (PraxisCANMessage)MemberwiseClone();
            reply.IsRequest = false;
            reply.Status = status;
            return reply;
        }
    }

    public class PraxisCANKeepAliveMessage : PraxisCANMessage
    {
        public PraxisCANKeepAliveMessage() : base(CANMessageType.KEEP_ALIVE)
        {
        }

        public byte BoardType { get; set; }
        public bool BootloaderMode { get; set; }
        public uint Parameters { get; set; }
        public byte ProcessorUsage { get; set; }
        public bool SafeIOPoints { get; set; }
        public uint UpTimeHundredsOfMilliseconds { get; set; }
    }

    public abstract class PraxisCANIOPointDataMessage : PraxisCANMessage
    {
        protected PraxisCANIOPointDataMessage(CANMessageType messageType) : base(messageType)
        {
        }
    }

    public class PraxisCANIOPointDataSafeMessage : PraxisCANIOPointDataMessage
    {
        public PraxisCANIOPointDataSafeMessage() : base(CANMessageType.IO_POINT_DATA_SAFE)
        {
        }

        public CANMessageDirection Direction { get; set; }
        /// <summary>
        /// IO point 0 is the board itself (its version numbers and counters).
        /// </summary>
        public bool IsZeroPoint => Number == 0;
        public ushort Number { get; set; }
        public ushort ParameterID { get; set; }
        public uint Value { get; set; }
    }
}
