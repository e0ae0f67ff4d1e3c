/*
 * Declares an hour-counter channel whose empty constructor leaves all setup and behaviour to
 * Channel.
 */
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using System.Data.SQLite;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer.Global;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public class ChannelHourCounter : Channel
    {
        public ChannelHourCounter()
        {

        }

    }



}
