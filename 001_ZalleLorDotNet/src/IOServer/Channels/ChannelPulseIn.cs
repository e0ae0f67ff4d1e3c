/*
 * Pulse-input channel built on the analog-input channel. It marks itself as a pulse input and
 * looks up the channels linked to counting or RPM, chosen by its point type. For plain RPM
 * measurement it takes the speed straight from the item value; setup is passed unchanged to the
 * analog-input base.
 */
using ZalleLor.DotNet.IOServer.Global;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;
using System.Data.SQLite;
using System.Linq;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public class ChannelPulseIn : ChannelAnalogIn
    {

        protected int m_iPulsesPerScan;
        /// <summary>
        /// Holds the linked channel numbers per pulse mode; GetPulseInputChannel reads the
        /// PulseCount, PulseRPM or PulseRevCnt member chosen by the point type.
        /// </summary>
        protected PULSE_CHANNELS m_unPulseChannels;

        /// <summary>
        /// The pulse-input type code replaces any set by the ChannelAnalogIn constructor, which
        /// runs first.
        /// </summary>
        public ChannelPulseIn()
        {
            m_iPulsesPerScan = 0;
            m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_PULSEIN;
        }

        /// <summary>
        /// Returns the linked channel only when the handle belongs to the current point type. Any
        /// other pair, such as a counter handle on an RPM channel, falls through to 0, as does an
        /// unlisted point type.
        /// </summary>
        public override uint GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM i_enPulseHandle)
        {
            switch ((ENUM_PULSE_TYPE)m_structChConfig.csConfig.nPointType)
            {
                case ENUM_PULSE_TYPE.PULSE_PULSE_COUNTER:
                    switch (i_enPulseHandle)
                    {
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_START:
                            return m_unPulseChannels.PulseCount.uiStartChannel;
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_STOP:
                            return m_unPulseChannels.PulseCount.uiStopChannel;
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_RESET:
                            return m_unPulseChannels.PulseCount.uiResetChannel;
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_DIRECTION:
                            return m_unPulseChannels.PulseCount.uiDirectionChannel;
                    }

                    break;
                case ENUM_PULSE_TYPE.PULSE_RPM_MEASUREMENT:
                case ENUM_PULSE_TYPE.PULSE_RPM_ASYNCH_MEASUREMENT:
                    switch (i_enPulseHandle)
                    {
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_RPM_DIRECTION:
                            return m_unPulseChannels.PulseRPM.uiDirectionChannel;
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_RPM_OVERSPEED:
                            return m_unPulseChannels.PulseRPM.uiOverSpeedChannel;
                    }

                    break;
                case ENUM_PULSE_TYPE.PULSE_REV_COUNTER:
                    switch (i_enPulseHandle)
                    {
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_REV_START:
                            return m_unPulseChannels.PulseRevCnt.uiStartChannel;
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_REV_STOP:
                            return m_unPulseChannels.PulseRevCnt.uiStopChannel;
                        case ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_REV_RESET:
                            return m_unPulseChannels.PulseRevCnt.uiResetChannel;
                    }

                    break;
            }
            return 0;
        }

        /// <summary>
        /// Only PULSE_RPM_MEASUREMENT is handled here, not the asynchronous RPM type. An item from
        /// source 0 yields its lValue, so 1500 gives 1500.0, and any other source yields 0. All
        /// other point types use the analog-input conversion.
        /// </summary>
        protected override double GetValueFromItemI(ref ITEM_VALUE i_ivItem)
        {
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_PULSE_TYPE.PULSE_RPM_MEASUREMENT)
            {
                //IV: Get Speed from itemI for RPM measurement type
                if (i_ivItem.nenumSource == 0)
                {
                    return i_ivItem.uItem.lValue;
                }
                else
                {
                    return 0;
                }
            }
            return base.GetValueFromItemI(ref i_ivItem);
        }

        /// <summary>
        /// Adds nothing to the analog-input setup; the result is the base's.
        /// </summary>
        public override bool SetConfigChannel(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels, XProcessor i_pxprXProc = null, uint i_uiMaxChannelPool = 0)
        {
            return base.SetConfigChannel(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels, i_pxprXProc, i_uiMaxChannelPool);
        }

        /// <summary>
        /// Answers true for every pulse-input channel, whatever its point type.
        /// </summary>
        protected override bool IsChannelPulseInputChannel()
        {
            return true;
        }
    }
}
