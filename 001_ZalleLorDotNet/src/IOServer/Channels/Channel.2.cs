using System;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public abstract partial class Channel
    {
        /// <summary>
        /// Resolves the channel's range in the processor's pool table. Only channels that take
        /// their value from a pool have one; the base channel has none.
        /// </summary>
        protected virtual void UpdateChannelPoolList(int i_iMaxPoolEntries)
        {
        }
    }
}
