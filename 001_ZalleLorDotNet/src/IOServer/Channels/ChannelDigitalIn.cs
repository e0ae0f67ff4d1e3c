/*
 * Computes a digital input channel's state in software from a stored input value and input status.
 * Input arrives through SetChannelValueAndStatus, HandleCANMessage or, for DIN_OTHER_CHANNEL,
 * another channel read in GetOtherChannelValue. ProcessVirtualChannel then derives status,
 * acknowledgement and value, checking sensor fail first, then inhibition, then normal versus
 * alarm. The sensor-fail, after-inhibit and alarm delays register the channel with the data
 * server's process handler while running. Each drops that registration only when the other two are
 * idle or elapsed. SetConfigChannel must run first, since it fixes the point type, normal state,
 * inhibitor and sensor-fail channel.
 */
using System;

using Libs.PraxisCAN.Messages;

using ZalleLor.DotNet.IOServer.Boards;
using ZalleLor.DotNet.IOServer.Global;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public class ChannelDigitalIn : Channel
    {
        /// <summary>
        /// Inhibitor channel number from the setup; 0 means no inhibitor, and this channel's own
        /// number makes it inhibit itself through its own low status bits.
        /// </summary>
        private UInt32 m_uiInHibChannelNr;
        /// <summary>
        /// Separate channel watched by the SEP_CHANNEL sensor-fail modes; set only for those modes.
        /// </summary>
        private UInt32 m_uiSensFailChannelNr;

        /// <summary>
        /// Each timer is 0 when idle, holds a tick count while running, and holds 0xFFFFFFFF once
        /// it has elapsed. The process-handler registration is removed only when the other timers
        /// are not running either (IsTimerIdle).
        /// </summary>
        private UInt32 m_dwInHibitionTimer;
        private UInt32 m_dwSensorFailDetTimer;
        /// <summary>
        /// Alarm delay timer, using the same three states as the other timers.
        /// </summary>
        private UInt32 m_dwTimeToAlarm;        
        /// <summary>
        /// Return-to-normal delay; it only holds 0 or a start tick, is cleared when an alarm
        /// becomes final, and never registers with the process handler.
        /// </summary>
        private UInt32 m_dwTimeToNormal;

        /// <summary>
        /// A timer that is idle (0) or has elapsed (0xFFFFFFFF) is not running.
        /// </summary>
        private static bool IsTimerIdle(UInt32 i_dwTimer)
        {
            return i_dwTimer == 0 || i_dwTimer == 0xFFFFFFFF;
        }

        /// <summary>
        /// Supplies the general sensor-fail switch and the return-to-normal delay in
        /// m_cuChannelItems.ulTimeDelay.
        /// </summary>
        private ChannelUtillities m_pDisplayFlags;
        

        public ChannelDigitalIn()
        {
            m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN;

            m_uiInHibChannelNr = 0;
            m_uiSensFailChannelNr = 0;

            m_dwInHibitionTimer = 0;
            m_dwSensorFailDetTimer = 0;
            m_dwTimeToAlarm = 0;
            m_dwTimeToNormal = 0;

            m_pDisplayFlags = new ChannelUtillities();            
        }

        /// <summary>
        /// Other-channel, mimic and remote-data inputs count as externally driven; the pulse mimic
        /// type does not.
        /// </summary>
        protected override Boolean IsChannelExternalDriven()
        {
            ENUM_DI_POINTTYPE ePointType = (ENUM_DI_POINTTYPE)m_structChConfig.csConfig.nPointType;
            if (ePointType == ENUM_DI_POINTTYPE.DIN_OTHER_CHANNEL || ePointType == ENUM_DI_POINTTYPE.DIN_FROM_MIMIC ||
                ePointType == ENUM_DI_POINTTYPE.DIN_REMOTE_DATA)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The constant 0 and constant 1 point types are treated as FCM channels.
        /// </summary>
        protected override Boolean IsChannelFCMChannel()
        {
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_DI_POINTTYPE.DIN_CONST_0 ||
                m_structChConfig.csConfig.nPointType == (byte)ENUM_DI_POINTTYPE.DIN_CONST_1)
            {                
                return true;
            }
            return false;
        }

        public override bool IsChannelHardwareInputChannel()
        {
            ENUM_DI_POINTTYPE ePointType = (ENUM_DI_POINTTYPE)m_structChConfig.csConfig.nPointType;
            if (ePointType == ENUM_DI_POINTTYPE.DIN_HW_INPUT || 
                ePointType  == ENUM_DI_POINTTYPE.DIN_HW_NPN_INPUT || ePointType == ENUM_DI_POINTTYPE.DIN_HW_PNP_INPUT)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The last alarm is saved only for hardware inputs that are also alarm channels.
        /// </summary>
        public override bool IsChannelSaveLastAlarm()
        {
            return (IsChannelHardwareInputChannel() && IsAlarmChannel());
        }

        public override bool IsMimicPulseChannel()
        {
            return m_structChConfig.csConfig.nPointType == (byte)ENUM_DI_POINTTYPE.DIN_FROM_MIMIC_PULSE;
        }

        /// <summary>
        /// When bNormClosed is non-zero the base path is bypassed: send flags and the long value
        /// are zeroed and io_dblNewValue is left alone. Alarm status is flagged for sending, with
        /// the status reverse translated, when the upper twelve bits differ or the low four bits
        /// are equal; otherwise the flags stay 0. Example: stored 0x0101 and incoming 0x0101 have
        /// equal low bits, so the flag is set; incoming 0x0100 matches neither rule, so nothing is
        /// sent.
        /// </summary>
        public override void SetChannelData(bool i_bConvertStatus, bool i_bConvertValue, ref double io_dblNewValue, ref Int32 o_lNewValue, ref ushort io_usStatus, ref UInt32 o_uiSendFlags)
        {
            if (m_structChConfig.csConfig.u.dipoidef.bNormClosed > 0)
            {
                o_uiSendFlags = 0;

                if (i_bConvertStatus)
                {
                    ConvertDisplayToBoardStatus(io_usStatus, ref io_usStatus);
                }

                o_lNewValue = 0;

                if (((m_structChConfig.cvrChannelValue.usStatus & 0xFFF0) != (io_usStatus & 0xFFF0)) || ((m_structChConfig.cvrChannelValue.usStatus & 0x000F) == (io_usStatus & 0x000F)))
                {
                    o_uiSendFlags |= (uint)SEND_CHANNEL_OBJECTS.SEND_CHANNEL_ALARMSTATUS;

                    io_usStatus = fStatusReverseTranslate(io_usStatus);
                    return;
                }
            }
            else
            {
                base.SetChannelData(i_bConvertStatus, i_bConvertValue, ref io_dblNewValue, ref o_lNewValue, ref io_usStatus, ref o_uiSendFlags);
            }
        }
        

        /// <summary>
        /// Returns false with no further changes when the base configuration fails.
        /// </summary>
        public override bool SetConfigChannel(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels, XProcessor i_pxprXProc = null, uint i_uiMaxChannelPool = 0)
        {
            if (base.SetConfigChannel(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels, i_pxprXProc, i_uiMaxChannelPool))
            {
                GetConfigChannelLinkedItems(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels);

                ref DIGITAL_INPUT_DEF dipoidef = ref m_structChConfig.csConfig.u.dipoidef;
                // Digital inputs use a fixed 0..1 engineering range, stored as 0..1000 in the long
                // form, with the high limit as sort key.
                m_structChConfig.csConfig.nSortLimits = (byte)CHANNEL_SETTING.SORTLIMIT_HIGH;
                m_structChConfig.dblEnginLow = 0.0f;
                m_structChConfig.csConfig.lEnginLow = 0;

                m_structChConfig.dblEnginHigh = 1.0f;
                m_structChConfig.csConfig.lEnginHig = 1000;

                switch ((ENUM_DI_POINTTYPE)m_structChConfig.csConfig.nPointType)
                {
                    case ENUM_DI_POINTTYPE.DIN_OTHER_CHANNEL:
                        // A source number that MakeChannelType rejects makes the point type
                        // DIN_INPUT_INVALID; the retain flag below is still stored and true is
                        // still returned.
                        if (!Channel.MakeChannelType((uint)i_prstSetup.FromChannel, 
                            ref m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel, i_bUseLocalNrs))
                        {
                            String szFmt = String.Format("Channel: {0} illegal From Channel: {1}.",
                                                        i_prstSetup.Number, i_prstSetup.FromChannel);
                            m_structChConfig.csConfig.nPointType = (byte)ENUM_DI_POINTTYPE.DIN_INPUT_INVALID;
                        }

                        m_structChConfig.csConfig.bRetainValue = (byte)(i_prstSetup.RetainValue ? 1 : 0);
                        break;

                    case ENUM_DI_POINTTYPE.DIN_FROM_MIMIC:
                    case ENUM_DI_POINTTYPE.DIN_FROM_MIMIC_PULSE:
                    case ENUM_DI_POINTTYPE.DIN_REMOTE_DATA:
                    case ENUM_DI_POINTTYPE.DIN_IEC_1131:
                    case ENUM_DI_POINTTYPE.DIN_IOB_DRIVEN:
                        m_structChConfig.csConfig.bRetainValue = (byte)(i_prstSetup.RetainValue ? 1 : 0);
                        break;
                    // Hardware input types need no extra settings here.
                    case ENUM_DI_POINTTYPE.DIN_HW_INPUT:
                    case ENUM_DI_POINTTYPE.DIN_HW_NPN_INPUT:
                    case ENUM_DI_POINTTYPE.DIN_HW_PNP_INPUT:
                        {}
                        break;
                    default:
                        // Any point type not listed above becomes DIN_INPUT_INVALID.
                        m_structChConfig.csConfig.nPointType = (byte)ENUM_DI_POINTTYPE.DIN_INPUT_INVALID;
                        break;
                }

                // Normal-Off is active (TRUE), Normal-On is inactive (FALSE).
                dipoidef.bNormClosed = (i_prstSetup.NormClosed ? (byte)0 : (byte)1);

                // Must follow the bNormClosed assignment, since the retain check below compares
                // the retained value with it.
                SetChannelRetainAndFactoryValue(i_prstSetup);
                if (IsChannelRetainChannel())
                {
                    // A retained value whose 0/1 state differs from bNormClosed preloads the input
                    // status with 2. Example: bNormClosed 1 and retain value 0 give 1 != 0, so the
                    // status is set; retain value 5 maps to 1 and leaves it alone.
                    if (m_structChConfig.csConfig.u.dipoidef.bNormClosed != (m_structChConfig.dblRetainValue == 0 ? 0 : 1))
                    {
                        m_structVirtualChannelItems.usVCAlarmStatusIn = 2;
                    }
                }

                // The inhibitor is recorded only when inhibition is enabled and a channel number
                // is given; otherwise the field keeps its value, 0 on a new channel, and while it
                // is 0 IsChannelInHibited returns false.
                if (m_structChConfig.csConfig.bInhibitOn > 0 && i_prstSetup.Inhibitor > 0)
                {
                    m_uiInHibChannelNr = (UInt32)i_prstSetup.Inhibitor;
                }

                // Only the listed sensor-fail modes are kept; any other value becomes
                // SENSORFAIL_NONE, which makes IsChannelInSensorFail return false.
                switch ((ENUM_SENSORFAIL)m_structChConfig.csConfig.nuSensorFail)
                {
                    case ENUM_SENSORFAIL.SENSORFAIL_SEP_CHANNEL_MON:
                    case ENUM_SENSORFAIL.SENSORFAIL_SEP_CHANNEL_SET:
                        m_uiSensFailChannelNr = (uint)i_prstSetup.FailDetectNumber;
                        break;
                    case ENUM_SENSORFAIL.SENSORFAIL_NOT_OUTSIDE:
                        {}
                        break;
                    case ENUM_SENSORFAIL.SENSORFAIL_NOT_ALARM_NOTACK:    
                        {}
                        break;
                    default:
                        m_structChConfig.csConfig.nuSensorFail = (byte)ENUM_SENSORFAIL.SENSORFAIL_NONE;                    
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the fixed 0..1 engineering range as limits together with the display copy of the
        /// value.
        /// </summary>
        public override bool UpdateChannelData(ref CHANUPDATERECORD o_pRecord)
        {
            if (base.UpdateChannelData(ref o_pRecord))
            {
                o_pRecord.dblLimitHigh = m_structChConfig.dblEnginHigh;
                o_pRecord.dblLimitLow = m_structChConfig.dblEnginLow;                

                GetChannelDisplayData(ref o_pRecord.cvrChannelValue);                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides rather than overrides the base method, so only calls made through a
        /// ChannelDigitalIn reference, such as those in this class, use it. The delay item is
        /// rounded via Round_Value_MplBy_N with 3 and multiplied by SECONDS_PER_MINUTE when delays
        /// are in minutes; 0 stays 0, which callers treat as no delay.
        /// </summary>
        new public UInt32 GetAlarmDelay()
        {
            UInt32 uiRetain;

            uiRetain = (UInt32)IOServer_cpp.Round_Value_MplBy_N(GetValueFromItem(ref m_structChConfig.csConfig.ivAlarmDelay), 3);

            if (uiRetain != 0 && IsChannelDelayInMinutes())
            {
                uiRetain *= TIMER_CONSTANTS.SECONDS_PER_MINUTE;
            }
            return uiRetain;
        }

        /// <summary>
        /// Returns the virtual input items, the input value and input status, that this class
        /// maintains.
        /// </summary>
        public override object GetChannelItems()
        {
            return m_structVirtualChannelItems;
        }

        /// <summary>
        /// Recomputes the low four bits of the input status from the input value: any non-zero
        /// value sets eALARM_CH_ALARM, zero leaves them clear, and the upper bits are kept. The
        /// point types differ only in where the value comes from and in the pulse rule.
        /// </summary>
        public void GetOtherChannelValue()
        {
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_DI_POINTTYPE.DIN_OTHER_CHANNEL)
            {
                    Channel pChannel = theApp.m_pDataServer.GetLocationChannel(
                        GetSystemChannelNumber(m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel));
                    // A missing source channel keeps the last input value, which is still
                    // evaluated below.
                    if (pChannel != null)
                    {
                        m_structVirtualChannelItems.dblValueIn = pChannel.m_structChConfig.cvrChannelValue.dblValue;
                    }

                    m_structVirtualChannelItems.usVCAlarmStatusIn &= 0xFFF0;
                    if (m_structVirtualChannelItems.dblValueIn != 0)
                    {
                        m_structVirtualChannelItems.usVCAlarmStatusIn |= (ushort)eALARM_CH_ALARM;
                    }
                }
                else if (m_structChConfig.csConfig.nPointType == (byte)ENUM_DI_POINTTYPE.DIN_FROM_MIMIC_PULSE)
                {
                    m_structVirtualChannelItems.usVCAlarmStatusIn &= 0xFFF0;
                    if (m_structVirtualChannelItems.dblValueIn != 0)
                    {
                        // A pulse raises the alarm only while the channel's own low status bits
                        // are clear; if any are already set, the pulse is consumed by zeroing the
                        // input value.
                        if ((m_structChConfig.cvrChannelValue.usStatus & 0x000F) == 0)
                        {
                            m_structVirtualChannelItems.usVCAlarmStatusIn |= (ushort)eALARM_CH_ALARM;
                        }
                        else
                        {
                            m_structVirtualChannelItems.dblValueIn = 0;
                        }
                    }
                }
                else
                {
                    m_structVirtualChannelItems.usVCAlarmStatusIn &= 0xFFF0;
                    if (m_structVirtualChannelItems.dblValueIn != 0)
                    {
                        // The upper flags kept on the line above stay set.
                        m_structVirtualChannelItems.usVCAlarmStatusIn |= (ushort)eALARM_CH_ALARM;
                    }
                }          
        }

        /// <summary>
        /// Returns true while inhibited or while the after-inhibit delay runs. An active inhibitor
        /// resets the timer and returns true; for another channel this means its limit is active or
        /// inhibited, for this channel any of its own low status bits. Once the inhibitor drops and
        /// the inhibited status bit is still set, a non-zero delay keeps returning true until it
        /// elapses, while a zero delay returns false at once. FCM and retain channels are never
        /// inhibited here.
        /// </summary>
        public bool IsChannelInHibited()
        {
            if (m_uiInHibChannelNr > 0 && !IsChannelFCMorRetainChannel())
            {
                if (m_uiInHibChannelNr != m_structChConfig.uiChannelNr)
                {
                    Channel pChannel = theApp.m_pDataServer.GetLocationChannel(m_uiInHibChannelNr);
                    if (pChannel != null)
                    {
                        if (pChannel.IsChannelStatusLimitActiveOrInhibited())
                        {
                            m_dwInHibitionTimer = 0;
                            return true;
                        }
                    }
                }
                else
                {
                    if ((m_structChConfig.cvrChannelValue.usStatus & 0x000F) > 0)
                    {
                        m_dwInHibitionTimer = 0;
                        return true;
                    }
                }
                if (IsChannelStatusInhibitActive())
                {
                    UInt32 uiDelayTime = (UInt32)IOServer_cpp.Round_Value_MplBy_N(
                                            GetValueFromItem(ref m_structChConfig.csConfig.ivAfterInhDelay), 3);
                    if (IsChannelDelayAfterInhibInMinutes())
                    {
                        uiDelayTime *= TIMER_CONSTANTS.SECONDS_PER_MINUTE;
                    }

                    if (uiDelayTime > 0)
                    {
                        if (m_dwInHibitionTimer == 0)
                        {
                            // Starting the timer registers the channel with the data server's
                            // process handler; the registration is removed when the timer expires
                            // and the other timers are not running.
                            m_dwInHibitionTimer = Generic.GetTickCount();
                            theApp.m_pDataServer.AddToProcessChannelHandler(this);
                        }
                        if (!Generic.IsTimerInmSecElapsed(ref m_dwInHibitionTimer, uiDelayTime))
                        {
                            return true;
                        }
                        else //timer elapsed.
                        {
                            // Keep the registration while the alarm or sensor-fail timer still
                            // needs it.
                            if (IsTimerIdle(m_dwTimeToAlarm) && IsTimerIdle(m_dwSensorFailDetTimer))
                            {
                                theApp.m_pDataServer.RemoveFromProcessChannelHandler(this);
                            }
                            // Marks the delay as elapsed so a later call does not restart it; only
                            // an active inhibitor resets it to 0.
                            m_dwInHibitionTimer = 0xFFFFFFFF;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each mode first checks whether the input is healthy; a healthy result resets the
        /// detection timer and returns false. An unhealthy result falls through to the common
        /// delay: an active sensor-fail status or a zero alarm delay returns true at once,
        /// otherwise false is returned until the timer elapses. Nothing is checked unless a mode is
        /// set and general sensor-fail detection is on.
        /// </summary>
        public bool IsChannelInSensorFail()
        {
            if (m_structChConfig.csConfig.nuSensorFail != (byte)ENUM_SENSORFAIL.SENSORFAIL_NONE && m_pDisplayFlags.IsGeneralSensFailDetectOn())
            {
                switch ((ENUM_SENSORFAIL)m_structChConfig.csConfig.nuSensorFail)
                {
                    case ENUM_SENSORFAIL.SENSORFAIL_CHANNEL_VALUE:
                        if (IsValueWithinEngUnits(m_structVirtualChannelItems.dblValueIn) &&
                            (m_structVirtualChannelItems.usVCAlarmStatusIn & (ushort)eALARM_CH_BOARD_FAIL) == 0)
                        {
                            m_dwSensorFailDetTimer = 0;
                            return false;
                        }
                        break;
                    case ENUM_SENSORFAIL.SENSORFAIL_SEP_CHANNEL_MON:
                        // When another channel is watched, a missing channel counts as a fail;
                        // when it is this channel, its own value range and board-fail bit are
                        // checked.
                        if (m_uiSensFailChannelNr != m_structChConfig.uiChannelNr)
                        {
                            Channel pChannel = theApp.m_pDataServer.GetLocationChannel(m_uiSensFailChannelNr);
                            if (pChannel != null && !pChannel.IsChannelStatusSensorFailActive())
                            {
                                m_dwSensorFailDetTimer = 0;
                                return false;
                            }
                        }
                        else
                        {
                            if (IsValueWithinEngUnits(m_structVirtualChannelItems.dblValueIn) &&
                                (m_structVirtualChannelItems.usVCAlarmStatusIn & (ushort)eALARM_CH_BOARD_FAIL) == 0)
                            {
                                m_dwSensorFailDetTimer = 0;
                                return false;
                            }
                        }
                        break;
                    case ENUM_SENSORFAIL.SENSORFAIL_NOT_OUTSIDE:
                    case ENUM_SENSORFAIL.SENSORFAIL_NOT_ALARM_NOTACK:
                        // These modes only look at the board-fail bit of the input status.
                        if ((m_structVirtualChannelItems.usVCAlarmStatusIn & (ushort)eALARM_CH_BOARD_FAIL) == 0)
                        {
                            m_dwSensorFailDetTimer = 0;
                            return false;
                        }
                        break;
                    case ENUM_SENSORFAIL.SENSORFAIL_SEP_CHANNEL_SET:
                        // Pointing this mode at the channel itself never reports a fail.
                        if (m_uiSensFailChannelNr != m_structChConfig.uiChannelNr)
                        {
                            Channel pChannel = theApp.m_pDataServer.GetLocationChannel(m_uiSensFailChannelNr);
                            if (pChannel != null && !pChannel.IsChannelStatusLimitActiveAndNotInhibited())
                            {
                                m_dwSensorFailDetTimer = 0;
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    default:
                        break;
                }

                if (!IsChannelStatusSensorFailActive())
                {
                    // Sensor-fail detection reuses the alarm delay.
                    uint uiDelayTime = GetAlarmDelay();

                    if (uiDelayTime > 0)
                    {
                        if (m_dwSensorFailDetTimer == 0)
                        {
                            m_dwSensorFailDetTimer = Generic.GetTickCount();
                            theApp.m_pDataServer.AddToProcessChannelHandler(this);
                        }
                        if (Generic.IsTimerInmSecElapsed(ref m_dwSensorFailDetTimer, uiDelayTime))
                        {
                            if (IsTimerIdle(m_dwTimeToAlarm) && IsTimerIdle(m_dwInHibitionTimer))
                            {
                                theApp.m_pDataServer.RemoveFromProcessChannelHandler(this);
                            }
                            // Elapsed marker: the timer is not restarted until a healthy check
                            // resets it to 0.
                            m_dwSensorFailDetTimer = 0xFFFFFFFF;
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only for active, set-up channels, in a fixed order: input refresh, operation bit
        /// copy, sensor fail, inhibition, then normal versus alarm. Status and acknowledgement are
        /// saved first so clients are updated only when these change or when a send is forced.
        /// </summary>
        public override void ProcessVirtualChannel(bool i_bForceSendChannelValue)
        {
            if (IsChannelActiveSetupped())
            {
                ushort usSaveStatus = m_structChConfig.cvrChannelValue.usStatus;
                uint usSaveAck = m_structChConfig.cvrChannelValue.usAck;

                // Clears status bit 0x0100 on every active pass; the inactive branch below sets
                // the status to exactly 0x0100.
                m_structChConfig.cvrChannelValue.usStatus &= 0xFEFF;

                // Must run before the checks below, which all read the refreshed input status and
                // value.
                GetOtherChannelValue();

                if ((m_structVirtualChannelItems.usVCAlarmStatusIn & (ushort)ENUM_STATUS.STATUS_OPERATION) > 0)
                {
                    m_structChConfig.cvrChannelValue.usStatus |= (ushort)ENUM_STATUS.STATUS_OPERATION;
                }
                else
                {
                    m_structChConfig.cvrChannelValue.usStatus &= (ushort)~(ENUM_STATUS.STATUS_OPERATION);
                }

                // A sensor fail takes priority: inhibition and normal/alarm evaluation are skipped
                // for this pass, so the value and the alarm timers are left as they are.
                if (IsChannelInSensorFail())
                {
                    // Applied only on the transition into sensor fail, so acknowledgement is not
                    // cleared again on later passes.
                    if (!IsChannelStatusSensorFailActive())
                    {
                        m_structChConfig.cvrChannelValue.usStatus |= (ushort)eALARM_CH_BOARD_FAIL;
                        if (IsAlarmChannel((uint)STATUS_BITNUMBERS.ST_SENSFA_BIT_NR)) // SensorFail.
                        {
                            m_structChConfig.cvrChannelValue.usAck &= (ushort)~eALARM_CH_BOARD_FAIL;
                        }
                        // Sensor fail replaces the alarm state held in the low four bits.
                        m_structChConfig.cvrChannelValue.usStatus &= 0xFFF0;
                    }                    
                }
                else
                {
                    m_structChConfig.cvrChannelValue.usStatus &= (ushort)~eALARM_CH_BOARD_FAIL;
                    bool bInhibitUnAcked = false;

                    // While inhibited the value is forced to 0, and the normal/alarm evaluation
                    // still runs below; its alarm branch also writes 0 while the inhibited bit is
                    // set.
                    if (IsChannelInHibited())
                    {
                        m_structChConfig.cvrChannelValue.usStatus |= (ushort)eALARM_CH_INHIBITED;

                        if (IsChannelFCMorRetainChannel())
                        {
                            SetChannelFCMorRetainValueVirtual(0);
                        }
                        else
                        {
                            m_structChConfig.cvrChannelValue.dblValue = 0.0f;
                        }
                    }
                    else if (IsChannelStatusInhibitActive())
                    {
                        // Inhibition has just ended; remembering this lets an alarm that becomes
                        // final now be unacknowledged even when not-ack bits are already set.
                        bInhibitUnAcked = true;
                        m_structChConfig.cvrChannelValue.usStatus &= (ushort)~eALARM_CH_INHIBITED;
                    }

                    // The input state maps to 0 when any low input status bit is set and 1
                    // otherwise; a mismatch with bNormClosed means normal, a match means alarm.
                    // Example: bNormClosed 0 and input status 0x0001 give 0 == 0, so the alarm
                    // branch runs.
                    if (((m_structVirtualChannelItems.usVCAlarmStatusIn & 0x000F) > 0 ? 0 : 1) !=
                        m_structChConfig.csConfig.u.dipoidef.bNormClosed)
                    {
                        bool bFinal = false;
                        // A non-zero return-to-normal delay keeps the alarm state until it
                        // elapses; until then nothing changes here.
                        if (m_pDisplayFlags.m_cuChannelItems.ulTimeDelay != 0)
                        {
                            if (m_dwTimeToNormal == 0)
                            {
                                m_dwTimeToNormal = Generic.GetTickCount();
                            }
                            if (Generic.IsTimerInmSecElapsed(ref m_dwTimeToNormal, m_pDisplayFlags.m_cuChannelItems.ulTimeDelay))
                            {
                                bFinal = true;
                            }
                        }
                        else
                        {
                            bFinal = true;
                        }

                        if (bFinal)
                        {
                            m_structChConfig.cvrChannelValue.usStatus &= 0xFFF0;
                            // Clearing the alarm timer lets the next alarm start a fresh delay.
                            m_dwTimeToAlarm = 0;
                            if (IsChannelFCMorRetainChannel())
                            {
                                SetChannelFCMorRetainValueVirtual(0);
                            }
                            else
                            {
                                m_structChConfig.cvrChannelValue.dblValue = 0.0f;
                            }
                        }
                    }
                    else
                    {
                        // All not-ack colour bits are set together when the alarm becomes final.
                        ushort usStatusMask = (ushort)ALARM_ASSCOLOUR.ALARM_COLOUR_NOT_ACK;
                        bool bFinal = false;

                        uint uiDelayTime = GetAlarmDelay();

                        // With a non-zero delay the alarm becomes final only after the timer
                        // elapses; a zero delay makes it final at once.
                        if (uiDelayTime > 0)
                        {
                            if (m_dwTimeToAlarm == 0)
                            {
                                m_dwTimeToAlarm = Generic.GetTickCount();
                                theApp.m_pDataServer.AddToProcessChannelHandler(this);
                            }
                            if (Generic.IsTimerInmSecElapsed(ref m_dwTimeToAlarm, uiDelayTime))
                            {
                                bFinal = true;
                                if (IsTimerIdle(m_dwSensorFailDetTimer) && IsTimerIdle(m_dwInHibitionTimer))
                                {
                                    theApp.m_pDataServer.RemoveFromProcessChannelHandler(this);
                                }
                                m_dwTimeToAlarm = 0xFFFFFFFF;
                            }
                        }
                        else
                        {
                            bFinal = true;
                        }

                        if (bFinal)
                        {
                            // Re-alarm will not be un-ack if the channel is being Inhibited and there is no active un-acked alarm.
                            if (IsChannelToBeUnAckedWhenAlarmBecomesActive() && !IsChannelStatusInhibitActive() &&
                                (((m_structChConfig.cvrChannelValue.usStatus & usStatusMask) == 0) || bInhibitUnAcked))
                            {
                                m_structChConfig.cvrChannelValue.usAck &= (ushort)(~usStatusMask);
                            }
                            m_structChConfig.cvrChannelValue.usStatus |= usStatusMask;
                            // Resets the return-to-normal timer so the next return waits the full
                            // delay.
                            m_dwTimeToNormal = 0;
                        }

                        // The value follows the alarm at once, before any delay elapses, and reads
                        // 0 while the inhibited status bit is set.
                        double dblNewValue = IsChannelStatusInhibitActive() ? 0 : 1;
                        if (IsChannelFCMorRetainChannel())
                        {
                            SetChannelFCMorRetainValueVirtual(dblNewValue);
                        }
                        else
                        {
                            m_structChConfig.cvrChannelValue.dblValue = dblNewValue;
                        }
                    }
                }

                // First check if any modifications have actually occured.  If not, then do
                // not bother sending new values and do not bother updating any clients just 
                // to be safe (just in case this channel does not have a monitoring value).

                if (((usSaveStatus != m_structChConfig.cvrChannelValue.usStatus || usSaveAck != m_structChConfig.cvrChannelValue.usAck)) ||
                    (i_bForceSendChannelValue))
                {
                    // A changed value alone, with status and acknowledgement unchanged, is sent
                    // only when forced.
                    UpdateChannelValue(true);
                }

                // These notifications are raised on every active pass, whether or not anything
                // changed.
                OnPropertyChanged("ChannelUpdated");

                OnPropertiesChanged();                
            }
            else
            {
                // An inactive channel is forced to fixed status and acknowledgement values, which
                // are sent once and sent again only after something changes them.
                if (m_structChConfig.cvrChannelValue.usStatus != 0x100 || m_structChConfig.cvrChannelValue.usAck != 0x7F)
                {
                    //Set channel in limit if the channel is not active
                    m_structChConfig.cvrChannelValue.usStatus = 0x100;
                    m_structChConfig.cvrChannelValue.usAck = 0x7F;

                    UpdateChannelValue(true);
                }
            }
        }

        /// <summary>
        /// Writes a value to both the retained value and the displayed value. A change of the
        /// displayed value marks it as modified for clients. A change of the retained value on a
        /// retain channel is passed to theApp.SaveRetainValueChange, with the pending flag set
        /// around the call so a nested call during the save is not saved again.
        /// </summary>
        public void SetChannelFCMorRetainValueVirtual(double i_cdblNewRetainValue)
        {
            bool bNotify = false;

            string szMsg = string.Empty;

            if (IsChannelValueChanged(ref m_structChConfig.dblRetainValue, ref i_cdblNewRetainValue))
            {
                m_structChConfig.dblRetainValue = i_cdblNewRetainValue;
                bNotify = true;
            }

            if (IsChannelValueChanged(ref m_structChConfig.cvrChannelValue.dblValue, ref i_cdblNewRetainValue))
            {
                m_structChConfig.bRetainValueModifiedClient = true;
                m_structChConfig.cvrChannelValue.dblValue = i_cdblNewRetainValue;
            }

            if (IsChannelRetainChannel() && bNotify && !IsChannelRetainValueUpdatePending())
            {
                m_structChConfig.bRetainValueUpdatePending = true;
                theApp.SaveRetainValueChange(m_structChConfig.uiChannelNr, i_cdblNewRetainValue);                
                m_structChConfig.bRetainValueUpdatePending = false;
            }
        }

        public override void SetChannelStatus(UInt32 i_uiStatusFlags)
        {
            // For IEC 1131 inputs the status flags drive the value instead of the base handling,
            // and the channel is then reprocessed with a forced send.
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_DI_POINTTYPE.DIN_IEC_1131)
            {
                if (i_uiStatusFlags == 0)
                {
                    // Zero flags clear every bit except those in 0x00F8, in both the channel
                    // status and the alarm status; non-zero flags are added to both.
                    m_structChConfig.cvrChannelValue.usStatus &= 0x00F8;
                    m_structChConfig.usAlarmStatus &= 0x00F8;
                }
                else
                {
                    m_structChConfig.cvrChannelValue.usStatus |= (ushort)i_uiStatusFlags;
                    m_structChConfig.usAlarmStatus |= (ushort)i_uiStatusFlags;
                }

                // The alarm bit and the 1131 inhibit bit decide the value: an alarm that 1131 does
                // not inhibit gives 1000.
                UInt16 uiStatus = (UInt16)(m_structChConfig.usAlarmStatus & (0x0001 | 0x0020));
                double dblValue = 0;

                if (uiStatus > 0)
                {
                    // Example: alarm status 0x0001 gives 1000, while 0x0021 and 0x0020 both give
                    // 0.
                    if ((uiStatus &= 0x0020/*INHIBITED BY 1131*/) == 0)
                    {
                        dblValue = 1000;
                    }
                }
                SetChannelValue(dblValue);

                ProcessVirtualChannel(true);
            }
            else
            {
                base.SetChannelStatus(i_uiStatusFlags);
            }
        }

        /// <summary>
        /// Stores the input only when the converted status differs from the stored input status, so
        /// a new value with the same status is ignored. Always returns true and does not process
        /// the channel; ProcessVirtualChannel reads the stored input later.
        /// </summary>
        public override bool SetChannelValueAndStatus(bool i_bConvertStatus, bool i_bConvertValue, ref double i_dblValue, ushort i_usStatus)
        {
            ushort usStatus = i_usStatus;

            if (i_bConvertStatus)
            {
                ConvertDisplayToBoardStatus(i_usStatus, ref usStatus);
            }

            if (m_structVirtualChannelItems.usVCAlarmStatusIn != usStatus)
            {
                m_structVirtualChannelItems.dblValueIn = i_dblValue;
                m_structVirtualChannelItems.usVCAlarmStatusIn = usStatus;
            }
            return true;
        }

        /// <summary>
        /// Only hardware channel and DI value messages are handled: the scaled value replaces the
        /// input value, the input status is left as it is, and the channel is processed with a
        /// forced send. Other parameter IDs are ignored.
        /// </summary>
        public override void HandleCANMessage(PraxisCANIOPointDataSafeMessage iopoint)
        {
            switch ((ParameterID)iopoint.ParameterID)
            {
                case ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE:
                case ParameterID.PARAMETER_ID_HARDWARE_DI_VALUE: // Fieldbus Value
                    this.m_structVirtualChannelItems.dblValueIn = this.ScaleValue((Int32)iopoint.Value);
                    this.ProcessVirtualChannel(true); // Process but force send Value.
                    break;
            }
        }

        #region Commands

        /// <summary>
        /// Raises this channel's property notification after the base acknowledgement.
        /// </summary>
        public override void AcknowledgeChannel(uint i_uiAckIn)
        {
            base.AcknowledgeChannel(i_uiAckIn);

            OnPropertiesChanged();
        }

        #endregion
    }
}
