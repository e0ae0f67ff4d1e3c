using System;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public abstract partial class Channel
    {
        #region eALARM_CH

        /// <summary>
        /// Bits of the channel status word (and of the virtual channel's input status) that a
        /// channel sets itself: the alarm in the limit nibble, the sensor or board fail and the
        /// inhibit. Typed so that their complement stays a 16 bit mask.
        /// </summary>
        protected enum ALARM_CH_STATUS : ushort
        {
            ALARM = 0x0002,
            BOARD_FAIL = 0x0040,
            INHIBITED = 0x0200
        }

        protected const ALARM_CH_STATUS eALARM_CH_ALARM = ALARM_CH_STATUS.ALARM;
        protected const ALARM_CH_STATUS eALARM_CH_BOARD_FAIL = ALARM_CH_STATUS.BOARD_FAIL;
        protected const ALARM_CH_STATUS eALARM_CH_INHIBITED = ALARM_CH_STATUS.INHIBITED;

        #endregion

        /// <summary>
        /// Resolves the channel's range in the processor's pool table. Only channels that take
        /// their value from a pool have one; the base channel has none.
        /// </summary>
        protected virtual void UpdateChannelPoolList(int i_iMaxPoolEntries)
        {
        }

        /// <summary>
        /// Called when the channel leaves its board: it is no longer recalculated by the data
        /// server's channel handler.
        /// </summary>
        public virtual void Delete()
        {
            theApp.m_pDataServer?.RemoveFromProcessChannelHandler(this);
        }

        /// <summary>
        /// A copy channel takes the setup of its original; it is valid when that setup took.
        /// </summary>
        public virtual bool SetCopyConfigChannel()
        {
            return IsChannelSettuped();
        }

        /// <summary>
        /// Forces the given value out again as the channel's value, so the driver of the channel
        /// is overwritten with it at the next processing.
        /// </summary>
        protected virtual void ForceData(ref double io_dblValue)
        {
            m_structVirtualChannelItems.dblValueIn = io_dblValue;
            OnPropertiesChanged();
        }
    }
}
