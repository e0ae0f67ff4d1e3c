/*
 * Sets the diagnostic channel type code on construction and otherwise relies entirely on the
 * Channel base.
 */
using ZalleLor.DotNet.IOServer.Boards;
using ZalleLor.DotNet.IOServer.Global;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;

using Libs.PraxisCAN.Messages;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public class ChannelDiagnostic : Channel
    {
        public ChannelDiagnostic()
        {
            m_structChConfig.nChannelType = (byte)ZalleLor.Global.ENUM_CHANNEL_TYPES.CHAN_DIAGNOSTIC;
        }
    }
}
