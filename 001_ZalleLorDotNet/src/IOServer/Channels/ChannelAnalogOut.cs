/*
 * Models an analog output channel on top of the shared Channel base. SetConfigChannel runs the
 * base configuration first, then stores the point type, output type, source channel, retain flag,
 * average channel and fail-safe output. Both UpdateChannelData overloads read that stored
 * configuration. The client record gets double limits, optional average text and a formula or
 * special display value, while the IO record gets long limits. ProcessVirtualChannel copies
 * another channel's value only for AOUT_SWITCH_HIGHLOW and always raises a ChannelUpdated
 * notification.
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
    public class ChannelAnalogOut : Channel
    {
        public ChannelAnalogOut()
        {
            m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT;
        }

        public override ENUM_ALARM_TYPE GetAlarmReportType()
        {
            return ENUM_ALARM_TYPE.AL_ANALOG;
        }

        /// <summary>
        /// Analog outputs never raise alarms of their own, whatever the configuration.
        /// </summary>
        public override bool IsAlarmChannel()
        {
            return false;
        }

        /// <summary>
        /// Only mimic and remote-data sources count as externally driven; a value copied from
        /// another channel does not.
        /// </summary>
        protected override Boolean IsChannelExternalDriven()
        {
            ENUM_AO_POINTTYPE ePointType = (ENUM_AO_POINTTYPE)m_structChConfig.csConfig.nPointType;
            if (ePointType == ENUM_AO_POINTTYPE.AOUT_FROM_MIMIC || ePointType == ENUM_AO_POINTTYPE.AOUT_FROM_REMOTEDATA)
            {
                return true;
            }
            return false;
        }

        protected override Boolean IsChannelFCMChannel()
        {
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_AO_POINTTYPE.ANALOG_OUT_FCM_IN)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns false with nothing further done when the base configuration fails. The point
        /// type is stored before the switch because the switch may replace it with
        /// AOUT_OUTPUT_INVALID.
        /// </summary>
        public override bool SetConfigChannel(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels, XProcessor i_pxprXProc = null, uint i_uiMaxChannelPool = 0)
        {
            if (base.SetConfigChannel(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels, i_pxprXProc, i_uiMaxChannelPool))
            {
                m_structChConfig.csConfig.nPointType = (byte)i_prstSetup.InputType;
                m_structChConfig.csConfig.u.anoutpoidef.nOutputType = (byte)i_prstSetup.OutputType;

                GetConfigChannelLinkedItems(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels);

                switch((ENUM_AO_POINTTYPE)m_structChConfig.csConfig.nPointType)
                {
                    case ENUM_AO_POINTTYPE.AOUT_FROM_CHANNEL:
                        // A source number that MakeChannelType rejects is logged and turns the
                        // channel into AOUT_OUTPUT_INVALID instead of failing the call, so
                        // SetConfigChannel still returns true.
                        if (!Channel.MakeChannelType((uint)i_prstSetup.FromChannel, ref m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel, i_bUseLocalNrs))
                        {
                            Libs.PraxisLogger.PraxisLogger.Instance.Error(string.Format("Channel: {0} illegal From Channel: {1}.", i_prstSetup.Number, i_prstSetup.FromChannel));
                            m_structChConfig.csConfig.nPointType = (byte)ENUM_AO_POINTTYPE.AOUT_OUTPUT_INVALID;
                        }
                        break;
                    case ENUM_AO_POINTTYPE.AOUT_FROM_ANALOG_IN:
                    case ENUM_AO_POINTTYPE.AOUT_FROM_MIMIC:
                    case ENUM_AO_POINTTYPE.AOUT_FROM_REMOTEDATA:
                    case ENUM_AO_POINTTYPE.ANALOG_OUT_FCM_IN:
                        // Only these externally or FCM fed types take the retain flag;
                        // AOUT_FROM_CHANNEL and the default types keep whatever the base set.
                        m_structChConfig.csConfig.bRetainValue = (i_prstSetup.RetainValue ? (byte)1 : (byte)0);
                        break;                    
                    default:
                        break;
                }

                if(!string.IsNullOrEmpty(i_prstSetup.ChannelList))
                {
                    // ChannelList must hold a single unsigned number here, the average channel
                    // that UpdateChannelData reports; text that uint.Parse cannot read throws, and
                    // an empty list leaves uiAvChannel as it was.
                    m_structChConfig.uiAvChannel = uint.Parse(i_prstSetup.ChannelList);
                }

                // Fail Safe for Output
                m_structChConfig.csConfig.u.anoutpoidef.bSetOutputFailSafe = (byte)(i_prstSetup.SetOutputFailSafe ? 1 : 0);
                m_structChConfig.csConfig.u.anoutpoidef.lOutputFailSafeValue = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.OutputFailSafeValue, 3); ;

                // Runs after the point type is final, including any AOUT_OUTPUT_INVALID set above.
                SetChannelRetainAndFactoryValue(i_prstSetup);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the client record only when the base accepts it; the limits come from the double
        /// engineering range, not from the configured limit items that the IO record overload uses.
        /// </summary>
        public override bool UpdateChannelData(ref CHANUPDATERECORD o_pRecord)
        {
            if (base.UpdateChannelData(ref o_pRecord))
            {
                o_pRecord.dblLimitHigh = m_structChConfig.dblEnginHigh;
                o_pRecord.dblLimitLow = m_structChConfig.dblEnginLow;

                GetChannelDisplayData(ref o_pRecord.cvrChannelValue);

                // An average channel of 0 means none, and a number with no matching channel leaves
                // szAvValue untouched.
                if (m_structChConfig.uiAvChannel > 0)
                {
                    Channel pChannel = theApp.m_pDataServer.GetLocationChannel(m_structChConfig.uiAvChannel);
                    if (pChannel != null)
                    {
                        char[] pszAv = new char[16];
                        string pszAverage = string.Empty;

                        string pszFormat = string.Format("%4.{0}f", pChannel.GetValueFromItemToUShort(ref pChannel.GetConfigChannel().csConfig.ivDispScale));
                        pszAverage = pszFormat;
                        pszAverage.ToCharArray();

                        // The average is sent with four integer digits and the average channel's
                        // display scale as decimals, so 12.5 with two decimals becomes "0012.50".
                        pszAverage = pChannel.GetConfigChannel().cvrChannelValue.dblValue.ToString("0000." + new string('0', pChannel.GetValueFromItemToUShort(ref pChannel.GetConfigChannel().csConfig.ivDispScale)), System.Globalization.CultureInfo.InvariantCulture);
                        o_pRecord.szAvValue = pszAverage;
                    }
                }

                // Display value conversion
                if (IsChannelUseDisplayConversion())
                {
                    // szValueFormat holds a formula index here; it is 1-based, so 0 or a number
                    // above the formula count skips conversion and the unconverted values are
                    // sent.
                    int iFormulaIndex = (int.Parse(m_structChConfig.szValueFormat));

                    if (iFormulaIndex > 0 && DataServer.sm_pszDisplayFormulas.Count >= iFormulaIndex)
                    {
                        // Limits and value go through the same formula so they stay on one scale.
                        RecalcWithFormula(iFormulaIndex, ref o_pRecord.dblLimitHigh);
                        RecalcWithFormula(iFormulaIndex, ref o_pRecord.dblLimitLow);

                        RecalcWithFormula(iFormulaIndex, ref o_pRecord.cvrChannelValue.dblValue);
                    }
                }
                else if (IsChannelUseSpecialFormat())
                {
                    // The special text is built from the channel's own stored value rather than
                    // the display copy already placed in the record; the numeric fields are sent
                    // unchanged.
                    String szSpecialVal = GetSpecialValue(ref m_structChConfig.szValueFormat, ref m_structChConfig.cvrChannelValue.dblValue);
                    // At most 17 characters of the special value are kept.
                    o_pRecord.szSpecialValue = szSpecialVal.Substring(0, Math.Min(17, szSpecialVal.Length));
                }

                return true;
            }
            return false;            
        }       

        public override bool UpdateChannelData(ref CHANUPDATERECORDIO o_pRecord)
        {
            if (base.UpdateChannelData(ref o_pRecord))
            {
                // The IO record takes its limits from the configured limit items, rounded through
                // Round_Value_MplBy_N with 3, giving long values unlike the double engineering
                // limits of the client record.
                o_pRecord.lLimitHigh = IOServer_cpp.Round_Value_MplBy_N(GetValueFromItem(ref m_structChConfig.csConfig.u.anpoidef.ivLimitHig), 3);
                o_pRecord.lLimitLow = IOServer_cpp.Round_Value_MplBy_N(GetValueFromItem(ref m_structChConfig.csConfig.u.anpoidef.ivLimitLow), 3);

                GetChannelDisplayData(ref o_pRecord.cvrChannelValue);

                // Display value conversion
                if (IsChannelUseDisplayConversion())
                {
                    int iFormulaIndex = (int.Parse(m_structChConfig.szValueFormat));

                    // Same 1-based formula index check as the client overload, applied to the long
                    // limits and the long value.
                    if (iFormulaIndex > 0 && DataServer.sm_pszDisplayFormulas.Count >= iFormulaIndex)
                    {
                        RecalcWithFormula(iFormulaIndex, ref o_pRecord.lLimitHigh);
                        RecalcWithFormula(iFormulaIndex, ref o_pRecord.lLimitLow);

                        RecalcWithFormula(iFormulaIndex, ref o_pRecord.cvrChannelValue.lValue);
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes of this channel are announced under the single name ChannelValue.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertyChanged("ChannelValue");
        }

        public override void ProcessVirtualChannel(bool i_bForceSendChannelValue)
        {
            // Only AOUT_SWITCH_HIGHLOW copies a value: the source is the channel stored in
            // cuCjcOtherChannel.ctChannel, and a missing source leaves this channel's value
            // unchanged.
            if (m_structChConfig.csConfig.nPointType == (byte)ENUM_AO_POINTTYPE.AOUT_SWITCH_HIGHLOW)
            {
                Channel pChannel = theApp.m_pDataServer.GetLocationChannel(
                    GetSystemChannelNumber(m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel));

                if (pChannel != null)
                {
                    SetChannelValue(pChannel.m_structChConfig.cvrChannelValue.dblValue);
                }
            }

            // Raised for every point type, even when no value was copied.
            base.OnPropertyChanged("ChannelUpdated");
        }
    }
}
