// Stand-in for the maker's Libs.PraxisUDP.Messages, which cannot be had: the messages that the
// processors exchange over the UDP bus. Every field travels (see XPUdpClient).
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Libs.PraxisUDP.Messages
{
    /// <summary>
    /// Message kinds, read through PraxisMessage.MessageID or PraxisMessage.Type alike.
    /// </summary>
    public static class PraxisMessageType
    {
        public const uint XPLIFECHECK = 0x01;
        public const uint ChannelRecord = 0x02;
        public const uint ChannelData = 0x03;
        /// <summary>
        /// Another name of ChannelData.
        /// </summary>
        public const uint DATACHANNELDATA = ChannelData;
        public const uint ChannelAckStatusValue = 0x04;
        public const uint PAL1131SymbolAlias = 0x05;
        public const uint Pal1131RetainVariable = 0x06;
    }

    /// <summary>
    /// Commands of the bus itself, apart from the processors' message kinds.
    /// </summary>
    public enum MessageCommands : uint
    {
        ALIVE = 0x80
    }

    public abstract class PraxisMessage
    {
        protected PraxisMessage(uint messageID)
        {
            MessageID = messageID;
        }

        [JsonProperty]
        public uint MessageID { get; private set; }

        [JsonIgnore]
        public uint Type => MessageID;
    }

    public class PraxisMessageGroup
    {
        public List<PraxisMessage> PraxisMessages { get; set; } = new List<PraxisMessage>();
    }

    /// <summary>
    /// The messages of one datagram.
    /// </summary>
    public class PraxisUDPMessage
    {
        public List<PraxisMessageGroup> PraxisMessageGroups { get; set; } = new List<PraxisMessageGroup>();
    }

    public class XPLifeCheckMessage : PraxisMessage
    {
        public XPLifeCheckMessage() : base(PraxisMessageType.XPLIFECHECK)
        {
        }

        public byte LifeCheckCounter { get; set; }
    }

    /// <summary>
    /// Value, status and not-acknowledged bits of one channel. TRecord is the receiver's channel
    /// record (processor, board and channel number, value, status, ack status), which the bus
    /// fills from the message's fields.
    /// </summary>
    public class ChannelDataMessage<TRecord> : PraxisMessage
    {
        public ChannelDataMessage() : base(PraxisMessageType.ChannelData)
        {
        }

        public byte ProcessorNumber { get; set; }
        public byte BoardNumber { get; set; }
        public byte ChannelNumber { get; set; }
        public int Value { get; set; }
        public byte Status { get; set; }
        public byte AckStatus { get; set; }

        [JsonIgnore]
        public TRecord Record
        {
            get
            {
                var record = new JObject
                {
                    ["ctChannel"] = new JObject
                    {
                        ["nXProcNumber"] = ProcessorNumber,
                        ["nBoardNumber"] = BoardNumber,
                        ["nChannelNumber"] = ChannelNumber
                    },
                    ["lValue"] = Value,
                    ["unStatus"] = Status,
                    ["unAckStatus"] = AckStatus
                };
                return record.ToObject<TRecord>();
            }
        }
    }

    /// <summary>
    /// A command for one channel: SetType bit 4 acknowledges the bits of AckStatus, bit 2 sets
    /// Status, bit 1 sets Value. TSetRecord names the channel.
    /// </summary>
    public class ChannelAckStatusValueMessage<TSetRecord> : PraxisMessage
    {
        public ChannelAckStatusValueMessage() : base(PraxisMessageType.ChannelAckStatusValue)
        {
        }

        public TSetRecord Record { get; set; }
        public byte SetType { get; set; }
        public byte AckStatus { get; set; }
        public byte Status { get; set; }
        public int Value { get; set; }
    }

    public class PAL1131SymbolAliasMessage : PraxisMessage
    {
        public PAL1131SymbolAliasMessage() : base(PraxisMessageType.PAL1131SymbolAlias)
        {
        }

        public uint Address { get; set; }
        public ushort Size { get; set; }
        public byte[] Payload { get; set; }
    }

    public class Pal1131RetainVariableMessage : PraxisMessage
    {
        public Pal1131RetainVariableMessage() : base(PraxisMessageType.Pal1131RetainVariable)
        {
        }

        public uint Address { get; set; }
        public ushort DataSize { get; set; }
        public byte[] DataBytes { get; set; }
    }
}
