/*
 * Models a digital output channel. SetConfigChannel turns a ChannelSetting into the channel's
 * configuration record: it keeps or clears the action-condition point type and, for a
 * multiple-channel output, fetches its pool range through UpdateChannelPoolList.
 * ProcessVirtualChannel later reads that configuration. A multiple-channel output scans its pool
 * range, through LimitRangeCheck or the pool references' process status, and sets its value to 1
 * on the first alarm found, else 0. Each active pass then rewrites the on/off status bits and
 * raises notifications, and OnPropertiesChanged maps the value to a LED state.
 */
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using ZalleLor.DotNet.IOServer.Global;


using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public class ChannelDigitalOut : Channel
    {
        /// <summary>
        /// Marks the configuration record as a digital output; base constructors run before this
        /// body, so this type code replaces any set earlier.
        /// </summary>
        public ChannelDigitalOut()
        {
            m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT;
        }


        /// <summary>
        /// Alarms are reported as the digital-output type, matching the nReportType set in
        /// SetConfigChannel, while IsAlarmChannel still answers false for every digital output.
        /// </summary>
        public override ENUM_ALARM_TYPE GetAlarmReportType()
        {
            return ENUM_ALARM_TYPE.ALARM_TYPE_DO;

        }

        public override bool IsAlarmChannel()
        {
            return false;
        }

        /// <summary>
        /// True only for the external-driven, certified-energized and remote-data point types;
        /// every other point type returns false.
        /// </summary>
        protected override bool IsChannelExternalDriven()
        {
            switch ((ENUM_DO_POINTTYPE)m_structChConfig.csConfig.nPointType)
            {
                /* External driven */
                case ENUM_DO_POINTTYPE.DOUT_EXTERNAL_DRIVEN:
                case ENUM_DO_POINTTYPE.DOUT_CERTIFIED_ENERG:
                case ENUM_DO_POINTTYPE.DOUT_FROM_REMOTEDATA:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for the FCM-initialized and gas-module-triggered point types, both of which
        /// SetConfigChannel keeps unchanged.
        /// </summary>
        protected override bool IsChannelFCMChannel()
        {
            switch (m_structChConfig.csConfig.nPointType)
            {
                case (byte)ENUM_DO_POINTTYPE.DOUT_FCM_INITIALIZED_OK:
                case (byte)ENUM_DO_POINTTYPE.DOUT_GAS_MODULE_TRIGGERED:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the mimic-pulse point type counts; a plain mimic output returns false.
        /// </summary>
        public override bool IsMimicPulseChannel()
        {
            if ((byte)ENUM_DO_POINTTYPE.DOUT_FROM_MIMIC_PULSE == m_structChConfig.csConfig.nPointType)
            {
                return true;
            }

            return false;


        }

        /// <summary>
        /// Runs the base setup first and returns false at once when it fails; on success the
        /// digital-output fields below are filled and true is returned.
        /// </summary>
        public override bool SetConfigChannel(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels, XProcessor i_pxprXProc = null, uint i_uiMaxChannelPool = 0)
        {
            if (base.SetConfigChannel(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels, i_pxprXProc, i_uiMaxChannelPool))
            {
                m_structChConfig.nReportType = (byte)ENUM_ALARM_TYPE.ALARM_TYPE_DO;
                m_structChConfig.csConfig.nAlarmPrio = (byte)PRIO_SCANGROUP_ALARMNO.DEFAULT;
                m_structChConfig.csConfig.nSortLimits = (byte)Global.ChannelSignalConfigType.CHANNEL_SIGNAL_CONFIG_AS_IS;
                // The action condition becomes the point type here, before the switch and before
                // UpdateChannelPoolList, which both test it.
                m_structChConfig.csConfig.nPointType = (byte)i_prstSetup.ActCond; //action condition
                m_structChConfig.dblEnginLow = 0;
                m_structChConfig.csConfig.lEnginLow = 0;//LOWEST_IO_VALUE
                m_structChConfig.dblEnginHigh = 1;
                // The engineering range is 0 to 1 as a double and 0 to 1000 as an integer; the
                // CHANUPDATERECORD overload reports the double pair and the CHANUPDATERECORDIO
                // overload the integer pair.
                m_structChConfig.csConfig.lEnginHig = 1000;

                switch ((ENUM_DO_POINTTYPE)m_structChConfig.csConfig.nPointType)
                {
                    // A multiple-channel output gets its pool range and the alarm type that
                    // ProcessVirtualChannel switches on; with NoACKPulse set, alarm priority and
                    // print status drop to 0.
                    case ENUM_DO_POINTTYPE.DOUT_MULTIPLE_CHANNEL:
                        UpdateChannelPoolList((int)i_uiMaxChannelPool);
                        m_structChConfig.csConfig.u.digoutdef.nAlarmType = (byte)i_prstSetup.AlarmType; /* Alarm type */
                        if (i_prstSetup.NoACKPulse == true)
                        {
                            m_structChConfig.csConfig.nAlarmPrio = 0;
                            m_structChConfig.csConfig.nPrintStatus = 0; /* Message */
                        }

                        break;

                    // These types keep their point type and also store RetainValue as a 0/1 byte.
                    case ENUM_DO_POINTTYPE.DOUT_EXTERNAL_DRIVEN:
                    case ENUM_DO_POINTTYPE.DOUT_CERTIFIED_ENERG:
                    case ENUM_DO_POINTTYPE.DOUT_TIME_PULSE:
                    case ENUM_DO_POINTTYPE.DOUT_ALL_SENS_FAILED:
                    case ENUM_DO_POINTTYPE.DOUT_REVERSE_DIRECTION:
                        m_structChConfig.csConfig.bRetainValue = (byte)(i_prstSetup.RetainValue ? 1 : 0);
                        break;
                    case ENUM_DO_POINTTYPE.DOUT_FROM_MIMIC:
                    case ENUM_DO_POINTTYPE.DOUT_FROM_MIMIC_PULSE:
                    case ENUM_DO_POINTTYPE.DOUT_FROM_REMOTEDATA:
                    case ENUM_DO_POINTTYPE.DOUT_FROM_1131:
                    case ENUM_DO_POINTTYPE.DOUT_IOB_DRIVEN:
                    case ENUM_DO_POINTTYPE.DOUT_FCM_INITIALIZED_OK:
                    case ENUM_DO_POINTTYPE.DOUT_GAS_MODULE_TRIGGERED:
                        // Driven from outside, from 1131 or as an FCM output: the point type stays.
                        break;
                    // Unlisted action conditions fall back to point type 0 rather than keeping
                    // their value.
                    default:
                        //Everything else
                        m_structChConfig.csConfig.nPointType = 0;
                        break;
                }

                // The remaining digital-output flags are stored for every point type, each bool as
                // a 0/1 byte; bEnOnSensfail is read again by the LSDETECT scan and by
                // LimitRangeCheck.
                m_structChConfig.csConfig.u.digoutdef.bNormEner = (byte)(i_prstSetup.NormEner ? 1 : 0); /* Output is normally energized */
                //Set output on SensorFail -> Sets the D/O in a failsafe condition
                //A sensor fail in any of the assigned channels will drive this channel
                m_structChConfig.csConfig.u.digoutdef.bEnOnSensfail = (byte)(i_prstSetup.EnOnSensfail ? 1 : 0);
                m_structChConfig.csConfig.u.digoutdef.bEnOnLampTest = (byte)(i_prstSetup.EnOnLampTest ? 1 : 0);
                m_structChConfig.csConfig.u.digoutdef.bSetOutputFailSafe = (byte)(i_prstSetup.SetOutputFailSafe ? 1 : 0);
                m_structChConfig.csConfig.u.digoutdef.lOutputFailSafeValue = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.OutputFailSafeValue, 3);

                //CR561888 - Local retain conf set output notification
                SetChannelRetainAndFactoryValue(i_prstSetup);

                // Runs after SetChannelRetainAndFactoryValue, so a retain channel starts from the
                // retain value held once that call is done.
                if (IsChannelRetainChannel()) m_structChConfig.cvrChannelValue.dblValue = m_structChConfig.dblRetainValue;

                return true;
            }

            return false;

        }

        /// <summary>
        /// The base fills the common record first; only on success are the double limits and the
        /// display value added, otherwise false is returned without them.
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
        /// Same flow as the other overload but with the integer limits, 0 and 1000 after setup.
        /// </summary>
        public override bool UpdateChannelData(ref CHANUPDATERECORDIO o_pRecord)
        {

            if (base.UpdateChannelData(ref o_pRecord))
            {
                o_pRecord.lLimitHigh = m_structChConfig.csConfig.lEnginHig;
                o_pRecord.lLimitLow = m_structChConfig.csConfig.lEnginLow;
                GetChannelDisplayData(ref o_pRecord.cvrChannelValue);
                return true;
            }
            return false;

        }


        /// <summary>
        /// Acts only on multiple-channel outputs. The range from GetChannelPoolRange is stored as a
        /// start index and a count. A failed lookup zeroes both, so the pool scans in
        /// ProcessVirtualChannel make no passes and the output stays 0.
        /// </summary>
        protected override void UpdateChannelPoolList(int i_iMaxPoolEntries)
        {
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_DO_POINTTYPE.DOUT_MULTIPLE_CHANNEL)
            {
                int doIndex = 0;
                int doNumber = 0;
                if (theApp.GetChannelPoolRange(m_structChConfig.uiXProcessor, m_structChConfig.uiChannelNr, ref doIndex, ref doNumber, i_iMaxPoolEntries))
                {
                    m_structChConfig.csConfig.u.digoutdef.usDoIndex = (ushort)doIndex;
                    m_structChConfig.csConfig.u.digoutdef.usDoNumber = (ushort)doNumber;
                }
                else
                {
                    //Reset Pool Index
                    m_structChConfig.csConfig.u.digoutdef.usDoIndex = 0;
                    m_structChConfig.csConfig.u.digoutdef.usDoNumber = 0;
                }
            }
        }


        /// <summary>
        /// Notifies ChannelValue, then maps the value to the LED: exactly 0 is off, exactly 1 is
        /// on, and anything else, such as 0.5 or 2, blinks.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            OnPropertyChanged("ChannelValue");

            //The user set the Value from the Configuration
            switch (m_structChConfig.cvrChannelValue.dblValue)
            {
                case 0:
                    LedStatus = LedStateType.LED_STATE_OFF;
                    break;
                case 1:
                    LedStatus = LedStateType.LED_STATE_ON;
                    break;
                default:
                    LedStatus = LedStateType.LED_STATE_BLINKING;
                    break;
            }


        }

        /// <summary>
        /// Does nothing unless the channel is active and set up. Only multiple-channel outputs
        /// compute their value here; other point types keep the value they hold but still get the
        /// status bits and notifications below.
        /// </summary>
        public override void ProcessVirtualChannel(bool i_bForceSendChannelValue)
        {
            bool bAlarm = false;
            int iPoolOffset = 0;

            if (IsChannelActiveSetupped())
            {
                if ((ENUM_DO_POINTTYPE)m_structChConfig.csConfig.nPointType == ENUM_DO_POINTTYPE.DOUT_MULTIPLE_CHANNEL)
                {
                    bAlarm = false;
                    // pool_entry is the start index stored by UpdateChannelPoolList; both scans
                    // stop at the first alarm or after usDoNumber entries.
                    ushort pool_entry = m_structChConfig.csConfig.u.digoutdef.usDoIndex;
                    int c = 0;
                    switch ((ALARM_TYPE_DO)m_structChConfig.csConfig.u.digoutdef.nAlarmType)
                    {
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_LIMIT:
                            // The limit check reads the usDoNumber pool table entries from
                            // usDoIndex on.
                            iPoolOffset = pool_entry;
                            // Example: usDoIndex 4 and usDoNumber 3 check entries 4, 5 and 6,
                            // stopping early if entry 4 or 5 is in alarm.
                            while (!bAlarm && c < m_structChConfig.csConfig.u.digoutdef.usDoNumber)
                            {
                                bAlarm = LimitRangeCheck(iPoolOffset);

                                ++iPoolOffset;
                                ++c;
                            }
                            break;

                        // iPoolOffset stays 0 in this case, so the references run from pool_entry
                        // up to pool_entry + usDoNumber - 1.
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_LSDETECT:
                            while (!bAlarm && c < m_structChConfig.csConfig.u.digoutdef.usDoNumber)
                            {
                                // Each pass reads the next reference of the pool.
                                ushort usStatus = theApp.GetProcessStatusForReference(m_structChConfig.uiXProcessor, pool_entry + iPoolOffset);
                                // && binds tighter than ||, so status bit 8 alarms on its own
                                // while bit 64 alarms only when bEnOnSensfail is set; status 64
                                // with bEnOnSensfail 0 gives no alarm.
                                bAlarm = ((usStatus & 8) > 0 || (usStatus & 64) > 0 && m_structChConfig.csConfig.u.digoutdef.bEnOnSensfail > 0);

                                ++iPoolOffset;
                                ++c;
                            }
                            break;
                        // These level alarm types do no scan and leave bAlarm false, so the output
                        // is driven to 0.
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_DANGERHIGH:
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_DANGERLOW:
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_TRIPHIGH:
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_TRIPLOW:
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_WARNING_HIGH:
                        case ZalleLor.DotNet.XPSetup.ALARM_TYPE_DO.ALARM_DO_WARNING_LOW:
                            break;

                        default:
                            bAlarm = false;
                            break;

                    }
                    // The pool's alarm drives the output; its status follows below.
                    m_structChConfig.cvrChannelValue.dblValue = bAlarm ? 1 : 0;
                }

                {
                    // 65529 clears the bits worth 2 and 4. Exactly one is set back: 2 for any
                    // value above 0, so a value of 0.5 also gets 2, and 4 otherwise.
                    m_structChConfig.cvrChannelValue.usStatus &= 65529;

                    if (m_structChConfig.cvrChannelValue.dblValue > 0)
                    {
                        m_structChConfig.cvrChannelValue.usStatus |= 2;
                    }
                    else
                    {
                        m_structChConfig.cvrChannelValue.usStatus |= 4;
                    }
                }

                // OnPropertiesChanged updates the LED from the new value before ChannelUpdated is
                // raised.
                OnPropertiesChanged();
                OnPropertyChanged("ChannelUpdated");
            }
        }

        /// <summary>
        /// Decides whether one pool entry is in alarm from its translated process status and the
        /// entry's m_Limit_Bias; the argument indexes both the status lookup and the pool table,
        /// counted from its first element.
        /// </summary>
        public bool LimitRangeCheck(int m_ulDOPoolIndex)
        {
            bool bAlarm = false;
            IEnumerable<SetupChannelPool> t = theApp.GetPoolTable(m_structChConfig.uiXProcessor);

            //access status and bias
            //all necessary references to other channels etc. have already been resolved
            // The check reads the board status byte: the limit level in the low three bits.
            ushort usStatus = fStatusReverseTranslate(theApp.GetProcessStatusForReference(m_structChConfig.uiXProcessor, m_ulDOPoolIndex));
            ushort usBias = (ushort)t.ElementAt((int)m_ulDOPoolIndex).m_Limit_Bias;

            // Bits 32 and 64 take precedence over the bias: then only bit 64 with bEnOnSensfail
            // set alarms, and bit 32 alone never does.
            if ((usStatus & 96) > 0)
            {
                bAlarm = ((usStatus & 64) > 0 && m_structChConfig.csConfig.u.digoutdef.bEnOnSensfail > 0);
            }
            else if (usBias == 0)
            {
                // With no bias, the lowest status bit alone decides.
                bAlarm = ((usStatus & 1) > 0);
            }
            else
            {
                // With a bias, only the low three bits are compared. Bias 3 matches 3 or 1, bias 5
                // matches 5 or 7, and any other bias needs an exact match. For example, status 11
                // becomes 3, which alarms for bias 3 but not for bias 2.
                usStatus &= 7;
                switch (usBias)
                {
                    case 3:
                        bAlarm = (usStatus == 3 || usStatus == 1);
                        break;
                    case 5:
                        bAlarm = (usStatus == 5 || usStatus == 7);
                        break;

                    default:
                        bAlarm = (usStatus == usBias);
                        break;
                }
            }

            return bAlarm;
        }
    }
}
