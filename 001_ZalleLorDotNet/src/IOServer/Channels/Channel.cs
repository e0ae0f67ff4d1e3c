/*
 * Keeps one channel's setup and live value in the shared m_structChConfig record and translates it
 * between three forms: the board byte format, the internal status and ack words, and the two-bit
 * display form. Incoming board or fieldbus records pass through ConvertIOValueToChannelValue or
 * ConvertFBValueToChannelValue (ScaleValue, fStatusTranslate, fAcknowledgeTranslateInLine).
 * Outgoing ones go through GetChannelValue, GetChannelDisplayData and fStatusReverseTranslate.
 * SetConfigChannel must run first, because it fixes nNrDecs, the sort-limit scheme, the report
 * type and the show threshold that every later conversion reads. Retain channels route value
 * changes through SetChannelFCMorRetainValue, which decides when to persist, and static helpers
 * build channel numbers and the status, value, limit and delay texts for clients.
 */
using ZalleLor.DotNet.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer.Global;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using Libs.PraxisUDP.Messages;
using ZalleLor.DotNet.IOServer.Boards;

namespace ZalleLor.DotNet.IOServer.Channels
{
    public abstract partial class Channel : INotifyPropertyChanged
    {
        /// <summary>
        /// Named values assigned to the boolean pending and modified flags, for example
        /// bLongUpdatePending in SetChannelLongUpdate.
        /// </summary>
        public const bool FALSE = false;
        public const bool TRUE = true;

        #region NOACK_BOARD

        /// <summary>
        /// Board acknowledge byte flags, where a set bit means the condition is still
        /// unacknowledged. This is why fAcknowledgeTranslateInLine inverts the byte before mapping,
        /// and why GetChannelValue masks the complement of fAcknowledgeReverseTranslate.
        /// </summary>
        public const int NOACK_BOARD_VLOW = 0x02;
        public const int NOACK_BOARD_LOW = 0x04;
        public const int NOACK_BOARD_AVERAGE = 0x08;
        public const int NOACK_BOARD_RATE = 0x10;
        public const int NOACK_BOARD_HIGH = 0x20;
        public const int NOACK_BOARD_VHIGH = 0x40;
        public const int NOACK_BOARD_SENSFA = 0x80;
        /// <summary>
        /// Every not-acknowledged flag except NOACK_BOARD_RATE. Masking with it means bits 0x01 and
        /// 0x10 of a board ack byte are never produced by GetChannelValue or GetChannelDisplayData.
        /// </summary>
        public const int NOACK_BOARD_ALL = (NOACK_BOARD_VLOW |
                                                NOACK_BOARD_LOW |
                                                NOACK_BOARD_AVERAGE |
                                                NOACK_BOARD_HIGH |
                                                NOACK_BOARD_VHIGH |
                                                NOACK_BOARD_SENSFA);
        #endregion

        #region ST_BOARD_correct status = current status + 4 directly from PAL

        /// <summary>
        /// The low three bits form one encoded level selected by ST_BOARD_STATUS_MASK, so VLOW,
        /// LOW, HIGH and VHIGH are compared by value. The bits from 0x08 upward are independent
        /// flags that fStatusTranslate maps one by one.
        /// </summary>
        public const int ST_BOARD_NORMAL = 0x00;              /* Normal Status         000 */
        public const int ST_BOARD_VLOW = 0x01;		/* Status Very Low       001 in BP below Low */
        public const int ST_BOARD_LOW = 0x03;			/* Status Low            011 velocity and noise*/
        public const int ST_BOARD_HIGH = 0x05;		/* Status High           101 velocity and noise*/
        public const int ST_BOARD_VHIGH = 0x07;		/* Status Very High      111 */
        public const int ST_BOARD_AVERAGE = 0x08;		/* Status Average        (Ave,Rate,Diff) */
        public const int ST_BOARD_NOTAVAIL = 0x10;	/* Not Avail */
        public const int ST_BOARD_INHIB = 0x20;		/* Inhib */
        public const int ST_BOARD_SENSFA = 0x40;		/* Sensor failure Check */
        public const int ST_BOARD_SKIP = 0x80;              /* SCAN in BP? */
        /// <summary>
        /// Selects the encoded level that the switch in fStatusTranslate compares against the
        /// ST_BOARD level values.
        /// </summary>
        public const int ST_BOARD_STATUS_MASK = 0x07;
        #endregion
        /// <summary>
        /// Whole per-channel state: setup, scaling, report type and the live cvrChannelValue
        /// (value, internal status word, internal ack word, timestamp). It is public, and other
        /// channel instances read it directly; for example GetValueFromItem reads another channel's
        /// cvrChannelValue.dblValue.
        /// </summary>
        public CHANNELCONFIG m_structChConfig;

        /* This member used for storing channel's value in string form for fca.    */
        /* (future concept which is not implemented with initial fca' release yet)*/
        protected string m_strTextValue;

        /// <summary>
        /// English and alternative-language intended response texts. SetConfigChannel fills them,
        /// and GetChannelData copies them into CHANTEXTRECORD according to the language flag.
        /// </summary>
        protected CHANNEL_INTENDED_RESPONSE cirIntRespEng;
        protected CHANNEL_INTENDED_RESPONSE cirIntRespAlt;

        protected IOServerApp theApp;
        /// <summary>
        /// dblValueIn is set alongside the current value wherever this class writes the value, so
        /// virtual channel processing sees the same number.
        /// </summary>
        protected VIRTUAL_CHANN_ITEMS m_structVirtualChannelItems;

        /// <summary>
        /// A single instance reused by CreateChannelRecordMessage; every call overwrites and
        /// returns this same object.
        /// </summary>
        protected ChannelDataMessage channelDataRecord;

        /// <summary>
        /// Backing field of LedStatus, derived from the ack and status words in
        /// OnPropertiesChanged.
        /// </summary>
        protected LedStateType ledStatus;

        /// <summary>
        /// Constructor
        /// </summary>

        public Channel()
        {
            m_structChConfig = new CHANNELCONFIG();
            theApp = IOServerApp.Instance;
            m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_NONE;
            m_structChConfig.usAckStatus = 0x73; /* 01110011 */
            m_structChConfig.usAlarmStatus = 0x480;
            // Status starts with 0x80 and 0x100 set, the bits fStatusTranslate uses for board
            // not-available and skip. A fresh channel therefore shows neither a value nor a status
            // text until SetConfigChannel clears both with 0xFE7F.
            m_structChConfig.cvrChannelValue.usStatus = 0x180;
            // 0x7F is the fully acknowledged word; OnPropertiesChanged treats exactly 127 as
            // nothing pending.
            m_structChConfig.cvrChannelValue.usAck = 0x7f; /* 0000 0000 0111 1111 */
            m_structVirtualChannelItems = new VIRTUAL_CHANN_ITEMS();

            channelDataRecord = new ChannelDataMessage();
        }

        /// <summary>
        /// Set the channel acknowledge state from fca acknowledged state.
        /// </summary>
        /// <param name="i_uiAckIn"></param>
        public virtual void AcknowledgeChannel(uint i_uiAckIn)
        {
            // The display ack bits are ORed into the stored ack word, so this can only add
            // acknowledgements. The channel is then pushed through ProcessChannelUpdate without a
            // new timestamp, and listeners get an "Acknowledge" notification.
            ConvertDisplayToBoardAck(i_uiAckIn, ref m_structChConfig.cvrChannelValue.usAck);
            UpdateChannelValue(false);
            NotifyPropertyChanged("Acknowledge");
        }

        /// <summary>
        /// Set the channel UnAcknowledge state.
        /// </summary>
        /// <param name="i_uiAckIn"></param>
        public void UnAcknowledgeChannel(uint i_uiAckIn)
        {
            // Builds the same per-scheme bit mask as ConvertDisplayToBoardAck, with display bit 0
            // for low, bit 1 for high and bits above 0x0F passed through. It then clears every bit
            // of that mask from the stored ack word instead of setting it.
            bool bAckLow = ((i_uiAckIn & 0x01) == 0x01);
            bool bAckHigh = ((i_uiAckIn & 0x02) == 0x02);

            ushort usAckTemp = (ushort)(i_uiAckIn & ~0x0Fu);
            switch (m_structChConfig.csConfig.nSortLimits)
            {
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_MAINHIGH:
                    usAckTemp |= 0x0F;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH:
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) + (bAckHigh ? 1 : 0) * 2);
                    usAckTemp |= 0x0C;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_VERYLOW:
                    usAckTemp |= 0x0D;
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) * 2);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINHIGH_VERYHIGH:
                    usAckTemp |= 0x0B;
                    usAckTemp |= (ushort)((bAckHigh ? 1 : 0) * 4);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH:
                case (byte)fca_SortLimitEntries.ACCORD_WATT_STANDARD:
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) * 2 + (bAckHigh ? 1 : 0) * 4);
                    usAckTemp |= 0x09;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH:
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) * 4 + (bAckHigh ? 1 : 0) * 8);
                    usAckTemp |= 0x03;
                    break;
            }

            // on clear ack set corrsponding alarm bit, maye be not set
            m_structChConfig.cvrChannelValue.usAck = (ushort)((UInt16)m_structChConfig.cvrChannelValue.usAck & ~usAckTemp);

            UpdateChannelValue(false);
            NotifyPropertyChanged("Acknowledge");
        }

        /// <summary>
        /// Local numbers (those SplitXPChannelNr puts on cross processor 0) are accepted whenever
        /// they are non-zero, e.g. 250 or 123456. Numbers from 1000 to 99899 must split cleanly,
        /// e.g. 7215 passes as processor 7, board 2, channel 15.
        /// </summary>
        public static bool CheckChannelNr(uint i_uiChannelNr)
        {
            uint uiXprocessor = 0, uiBoard = 0, uiChannel = 0;
            if (SplitXPChannelNr(i_uiChannelNr, ref uiXprocessor, ref uiBoard, ref uiChannel))
            {
                if (uiXprocessor == 0)
                {
                    return (i_uiChannelNr != 0);
                }
                else
                {
                    if ((uiXprocessor <= 99) && (uiBoard <= 9) && (uiChannel < 100)) //0 - 99 / 1 - 9 / 0 - 99
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the channel from the alarm server's list when the new priority maps, through
        /// GetReportType, to a different type than the stored nReportType. Priorities that map
        /// alike, such as ALARM and ALARM_AND_ACK both giving AT_ALARM, keep it listed.
        /// </summary>
        public virtual void CheckIfChannelReportTypeIsChanged(int i_lReportType)
        {
            if (m_structChConfig.nReportType != GetReportType(i_lReportType))
            {
                theApp.m_pAlarmServer.RemoveChannelInList(m_structChConfig.uiChannelNr);
            }
        }

        /// <summary>
        /// Combine cross processor number, board number and channel number
        /// to one channel number.
        /// </summary>
        /// <param name="i_uiXProcessor"></param>
        /// <param name="i_uiBoard"></param>
        /// <param name="i_uiChannel"></param>
        /// <returns></returns>
        public static uint CombineChannel(uint i_uiXProcessor, uint i_uiBoard, uint i_uiChannel)
        {
            // Decimal packing: the processor sits in the thousands, the board in the hundreds and
            // the channel in the last two digits, e.g. (7, 2, 15) gives 7215. A board above 9 or a
            // channel above 99 spills into the neighbouring field.
            uint m_uiChannelNr = 0;
            m_uiChannelNr = i_uiXProcessor * 1000 + i_uiBoard * 100 + i_uiChannel; // board is 0-9 channel is 0-99  
            return m_uiChannelNr;
        }

        public static bool CompareChannel(CHANNEL_TYPE i_ctChannel1, CHANNEL_TYPE i_ctChannel2)
        {
            return
                (i_ctChannel1.nXProcNumber == i_ctChannel2.nXProcNumber &&
                 i_ctChannel1.nBoardNumber == i_ctChannel2.nBoardNumber &&
                 i_ctChannel1.nChannelNumber == i_ctChannel2.nChannelNumber);
        }

        /// <summary>
        /// Display ack uses bit 0 for the low limit and bit 1 for the high limit. The sort-limit
        /// scheme decides which internal ack bits these land on (0x01 very low, 0x02 low, 0x04
        /// high, 0x08 very high, as fAcknowledgeReverseTranslate reads them). Positions a scheme
        /// does not use are forced to 1, so they always count as acknowledged, and bits from 0x10
        /// up pass through.
        /// </summary>
        public virtual void ConvertDisplayToBoardAck(uint i_uiAckIn, ref ushort o_usAckOut)
        {
            Boolean bAckLow = ((i_uiAckIn & 0x01) == 0x01);
            Boolean bAckHigh = ((i_uiAckIn & 0x02) == 0x02);

            // Example with the ACCORD_WOODWARD scheme and input 0x03: low gives 0x04 and high
            // gives 0x08, plus the forced 0x03, so the mask is 0x0F.
            ushort usAckTemp = (ushort)(i_uiAckIn & ~0x0Fu);
            switch (m_structChConfig.csConfig.nSortLimits)
            {
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_MAINHIGH:
                    usAckTemp |= 0x0F;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH:
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) + (bAckHigh ? 1 : 0) * 2);
                    usAckTemp |= 0x0C;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_VERYLOW:
                    usAckTemp |= 0x0D;
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) * 2);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINHIGH_VERYHIGH:
                    usAckTemp |= 0x0B;
                    usAckTemp |= (ushort)((bAckHigh ? 1 : 0) * 4);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH:
                case (byte)fca_SortLimitEntries.ACCORD_WATT_STANDARD:
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) * 2 + (bAckHigh ? 1 : 0) * 4);
                    usAckTemp |= 0x09;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH:
                    usAckTemp |= (ushort)((bAckLow ? 1 : 0) * 4 + (bAckHigh ? 1 : 0) * 8);
                    usAckTemp |= 0x03;
                    break;
            }

            // The result is the stored ack word ORed with the mask. An unknown scheme adds only
            // the passed-through upper bits.
            o_usAckOut = (ushort)(m_structChConfig.cvrChannelValue.usAck | usAckTemp);
        }

        public virtual void ConvertIOValueToChannelValue(ref CHANNELVALUERECORDIO i_cvrioChanData, ref CHANNELVALUERECORD io_cvrChannelValue)
        {
            // A board record carries the value as an integer scaled by nNrDecs, one status byte
            // and one not-acknowledged byte, and each part is converted on its own. The output
            // record's timestamp is left as the caller set it.
            io_cvrChannelValue.dblValue = ScaleValue(i_cvrioChanData.lValue);
            io_cvrChannelValue.usStatus = fStatusTranslate(i_cvrioChanData.unStatus);
            io_cvrChannelValue.usAck = fAcknowledgeTranslateInLine(i_cvrioChanData.unAck);
        }

        public virtual byte fAcknowledgeReverseTranslate(UInt16 usAck)
        {
            // Returns a byte with a flag set for each acknowledged condition; callers mask its
            // complement with NOACK_BOARD_ALL to get the board's not-acknowledged byte. Ack bit
            // 0x10 has no board counterpart and is dropped. Example: 0x7F maps to 0xEE, so the
            // board byte becomes 0.
            byte nAckVLow = (byte)(((usAck & 0x01) == 0x01 ? 1 : 0) * NOACK_BOARD_VLOW);
            byte nAckLow = (byte)(((usAck & 0x02) == 0x02 ? 1 : 0) * NOACK_BOARD_LOW);
            byte nAckHigh = (byte)(((usAck & 0x04) == 0x04 ? 1 : 0) * NOACK_BOARD_HIGH);
            byte nAckVHigh = (byte)(((usAck & 0x08) == 0x08 ? 1 : 0) * NOACK_BOARD_VHIGH);
            byte nAckAverage = (byte)(((usAck & 0x20) == 0x20 ? 1 : 0) * NOACK_BOARD_AVERAGE);
            byte nAckSensFail = (byte)(((usAck & 0x40) == 0x40 ? 1 : 0) * NOACK_BOARD_SENSFA);

            return (byte)(nAckVLow | nAckLow | nAckHigh | nAckVHigh | nAckAverage | nAckSensFail);
        }

        public virtual ENUM_ALARM_TYPE GetAlarmReportType()
        {
            return (ENUM_ALARM_TYPE)m_structChConfig.nReportType;
        }

        /// <summary>
        /// Per-bit override of the stored report type. Display bits 0 and 1 become AT_ALARM while
        /// bNotifyWarningAsAlarm is set. Bits 5 and 6 become AT_ALARM when IsAlarmChannel reports
        /// them: uiAvChannel is non-zero for bit 5, and sensor failure is not configured as status
        /// for bit 6. Any other bit keeps the stored type.
        /// </summary>
        public virtual UInt16 GetAlarmReportType(uint i_uiStatusBitnr)
        {
            ENUM_ALARM_TYPE eatAlarmType = (ENUM_ALARM_TYPE)m_structChConfig.nReportType;

            switch (i_uiStatusBitnr)
            {
                case 0:
                case 1:
                    if (m_structChConfig.bNotifyWarningAsAlarm == true)
                    {
                        eatAlarmType = (ENUM_ALARM_TYPE.ALARMTYPE_ALARM);
                    }
                    break;
                case 5:
                case 6:
                    if (IsAlarmChannel(i_uiStatusBitnr))
                    {
                        eatAlarmType = (ENUM_ALARM_TYPE.ALARMTYPE_ALARM);
                    }
                    break;
            }
            return (ushort)eatAlarmType;
        }

        /// <summary>
        /// Delays above 9.9 print as three integer digits, e.g. 12.4 gives "012". Smaller delays
        /// keep one decimal, e.g. 2.5 gives "002.5", and the '.' is then swapped for
        /// i_strReplDecimal unless i_bNoDecReplace is set.
        /// </summary>
        public static void GetAlarmDelayText(ref CHANUPDATERECORD i_pcrcurData,
                                                        bool i_bNoDecReplace,
                                                        ref string i_strReplDecimal,
                                                        ref string o_strDelayTime)
        {
            if (i_pcrcurData.dblAlarmDelay > 9.9) // two digits only XX.
            {
                o_strDelayTime = String.Format("{0:000}", i_pcrcurData.dblAlarmDelay);
            }
            else
            {
                o_strDelayTime = String.Format("{0:000.0}", i_pcrcurData.dblAlarmDelay);
                if (i_bNoDecReplace == false)
                {
                    if (o_strDelayTime.IndexOf('.') >= 0)
                    {
                        o_strDelayTime = o_strDelayTime.Replace(".", i_strReplDecimal);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the raw internal value, status and ack words without conversion. A channel with
        /// nPointType 0 leaves the record untouched and returns false.
        /// </summary>
        public virtual bool GetChannelData(ref CHAN_DATA o_pRecord)
        {
            if (IsChannelSettuped())
            {
                o_pRecord.usChanStatus = m_structChConfig.cvrChannelValue.usStatus;
                o_pRecord.dblChanValue = m_structChConfig.cvrChannelValue.dblValue;
                o_pRecord.usAck = m_structChConfig.cvrChannelValue.usAck;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the static text record clients use for display: value format, description and
        /// units in the chosen language, type and scheme, engineering range, status texts and
        /// intended responses. Returns false without touching the record while nPointType is 0.
        /// </summary>
        public virtual bool GetChannelData(bool i_bUseAltLang, ref CHANTEXTRECORD o_pRecord, DATASERVERCONFIG i_pdscConfig)
        {
            if (IsChannelSettuped())
            {
                // ivDispScale holds the decimal count as a raw literal, set by
                // SetConfigChannelLinkedItems and capped at nNrDecs. The unscaled ushort read is
                // therefore the count itself, e.g. 2 gives the pattern "%4.2f".
                uint unDecimalPlaces = GetValueFromItemToUShort(ref m_structChConfig.csConfig.ivDispScale);

                o_pRecord.szValue = string.Format("%4.{0}f", unDecimalPlaces);
                if (i_bUseAltLang == false)
                {
                    o_pRecord.szDesc = m_structChConfig.szDesc;
                }
                else
                {
                    o_pRecord.szDesc = m_structChConfig.szDescAlt;
                }

                o_pRecord.szTag = m_structChConfig.szTag;

                o_pRecord.nTypeLimit = (sbyte)m_structChConfig.csConfig.nSortLimits;

                o_pRecord.unChannelType = m_structChConfig.csConfig.nUtype;

                o_pRecord.unPointType = m_structChConfig.csConfig.nPointType;

                o_pRecord.dblEnginHigh = m_structChConfig.dblEnginHigh;
                o_pRecord.dblEnginLow = m_structChConfig.dblEnginLow;

                if (IsChannelAnalog())
                {
                    bool bAnalogLimits = true;
                    if (!i_bUseAltLang)
                    {
                        o_pRecord.szUnits = m_structChConfig.szUnits;
                    }
                    else
                    {
                        o_pRecord.szUnits = m_structChConfig.szUnitsAlt;
                    }

                    double dLimitHigh = 0.0;
                    double dLimitLow = 0.0;

                    byte unChannelType = m_structChConfig.csConfig.nUtype;

                    // Analog outputs and averages take their engineering range as limits. Other
                    // analog types read their limit items, which may refer to another channel's
                    // live value.
                    if (unChannelType == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT || unChannelType == (byte)ENUM_CHANNEL_TYPES.CHAN_AVERAGE)
                    {
                        dLimitHigh = m_structChConfig.dblEnginHigh;
                        dLimitLow = m_structChConfig.dblEnginLow;
                    }
                    else
                    {
                        dLimitHigh = GetValueFromItemI(ref m_structChConfig.csConfig.u.anpoidef.ivLimitHig);
                        dLimitLow = GetValueFromItemI(ref m_structChConfig.csConfig.u.anpoidef.ivLimitLow);
                    }

                    o_pRecord.unNrDecimals = (byte)unDecimalPlaces;

                    // With display conversion on, szValueFormat holds the 1-based formula index,
                    // and the limits and engineering range are converted with the same formula as
                    // the value. An index beyond sm_pszDisplayFormulas leaves them unconverted.
                    if (IsChannelUseDisplayConversion())
                    {
                        // SetConfigChannel sets bUseSpecialConversion only after int.Parse of the
                        // same string succeeded. This parse relies on szValueFormat keeping that
                        // value.
                        int lUnitsTextIndex = int.Parse(m_structChConfig.szValueFormat);
                        if (lUnitsTextIndex > 0 && DataServer.sm_pszDisplayFormulas.Count >= lUnitsTextIndex)
                        {
                            RecalcWithFormula(lUnitsTextIndex, ref dLimitHigh);
                            RecalcWithFormula(lUnitsTextIndex, ref dLimitLow);
                            RecalcWithFormula(lUnitsTextIndex, ref o_pRecord.dblEnginHigh);
                            RecalcWithFormula(lUnitsTextIndex, ref o_pRecord.dblEnginLow);
                        }
                    }
                    else
                    {
                        if (IsChannelUseSpecialFormat())
                        {
                            o_pRecord.bUseSpecialFormat = 1;
                        }
                    }

                    string szLimits = string.Empty;
                    string szLimitsAlt = string.Empty;

                    // Only the single-limit scheme and unknown schemes turn limit text off. For
                    // the single-limit scheme, a recognised time or date pattern replaces the
                    // numeric format and marks the value as special, so GetValueText returns
                    // szSpecialValue instead of formatting a number.
                    switch (m_structChConfig.csConfig.nSortLimits)
                    {
                        case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_MAINHIGH:
                            if ((m_structChConfig.szValueFormat == "%d:%02d:%02d") ||
                              (m_structChConfig.szValueFormat == "%d:%02d") ||
                              (m_structChConfig.szValueFormat == "%d") ||
                              (m_structChConfig.szValueFormat == "%02d-%02d-%04d") ||
                              (m_structChConfig.szValueFormat == "%04d-%02d-%02d") ||
                              (m_structChConfig.szValueFormat == "%02d/%02d/%04d"))
                            {
                                o_pRecord.szValue = m_structChConfig.szValueFormat;
                                o_pRecord.bUseSpecialFormat = 1;
                            }
                            bAnalogLimits = false;
                            break;
                        case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH:
                            break;
                        case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_VERYLOW:
                            break;
                        case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINHIGH_VERYHIGH:
                            break;
                        case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH:
                            break;
                        case (byte)fca_SortLimitEntries.ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH:
                            break;
                        default:
                            bAnalogLimits = false;
                            break;
                    }

                    if (bAnalogLimits)
                    {
                        if (!i_bUseAltLang)
                        {
                            o_pRecord.szLimits = szLimits;
                        }
                        else
                        {
                            o_pRecord.szLimits = szLimitsAlt;
                        }
                    }
                }

                if (IsChannelDelayInMinutes())
                {
                    o_pRecord.bAlarmDelayUnitMinutes = 1;
                }

                // Status texts come from the alarm or status table, analog or digital, at the
                // configured status text index. An index of 16 or more, or a null config, leaves
                // structStatus untouched.
                GetStatusText(i_bUseAltLang,
                                    IsAlarmChannel(),
                                    IsChannelAnalog(),
                                    m_structChConfig.cstConfigTxt.nStatIndex,
                                    i_pdscConfig,
                                    ref o_pRecord.structStatus);

                // Intended responses go into fixed slots: 0 for low, 1 for high, 2 for sensor
                // failure.
                if (!i_bUseAltLang)
                {
                    o_pRecord.structIntResponse.szIntendedResp[0] = cirIntRespEng.strIntRespLow;
                    o_pRecord.structIntResponse.szIntendedResp[1] = cirIntRespEng.strIntRespHigh;
                    o_pRecord.structIntResponse.szIntendedResp[2] = cirIntRespEng.strIntRespSensorFail;
                }
                else
                {
                    o_pRecord.structIntResponse.szIntendedResp[0] = cirIntRespAlt.strIntRespLow;
                    o_pRecord.structIntResponse.szIntendedResp[1] = cirIntRespAlt.strIntRespHigh;
                    o_pRecord.structIntResponse.szIntendedResp[2] = cirIntRespAlt.strIntRespSensorFail;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the two-bit display form for clients. The four internal limit bits are cleared
        /// and replaced by one low bit (0x01) and one high bit (0x02), read from the positions the
        /// sort-limit scheme uses, while the upper flag bits are kept.
        /// </summary>
        public virtual void GetChannelDisplayData(ref CHANNELVALUERECORD o_cvrChanValue)
        {
            o_cvrChanValue = m_structChConfig.cvrChannelValue;
            o_cvrChanValue.usStatus &= 0xFFF0;
            o_cvrChanValue.usAck &= 0xFFF0;

            uint stLow, stHigh, ackLow, ackHigh;
            // Each case reads back the positions that ConvertDisplayToBoardAck and
            // ConvertDisplayToBoardStatus write for the same scheme. A scheme without a low or
            // high limit reports that status as 0 and its ack as 1. Example, ACCORD_WATT_STANDARD
            // with status 0x04 and ack 0x7B: stHigh is 1, ackLow 1 and ackHigh 0, giving status
            // 0x02 and ack 0x71.
            switch (m_structChConfig.csConfig.nSortLimits)
            {
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_MAINHIGH:
                    stLow = 0;
                    stHigh = 0;
                    ackLow = 1;
                    ackHigh = 1;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH:
                    stLow = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x01) == 0x01 ? 1 : 0);
                    stHigh = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x02) == 0x02 ? 1 : 0);
                    ackLow = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x01) == 0x01 ? 1 : 0);
                    ackHigh = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x02) == 0x02 ? 1 : 0);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_VERYLOW:
                    stLow = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x02) == 0x02 ? 1 : 0);
                    stHigh = 0;
                    ackLow = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x02) == 0x02 ? 1 : 0);
                    ackHigh = 1;
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINHIGH_VERYHIGH:
                    stLow = 0;
                    stHigh = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x04) == 0x04 ? 1 : 0);
                    ackLow = 1;
                    ackHigh = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x04) == 0x04 ? 1 : 0);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH:
                case (byte)fca_SortLimitEntries.ACCORD_WATT_STANDARD:
                    stLow = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x02) == 0x02 ? 1 : 0);
                    stHigh = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x04) == 0x04 ? 1 : 0);
                    ackLow = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x02) == 0x02 ? 1 : 0);
                    ackHigh = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x04) == 0x04 ? 1 : 0);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH:
                    stLow = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x04) == 0x04 ? 1 : 0);
                    stHigh = (uint)((m_structChConfig.cvrChannelValue.usStatus & 0x08) == 0x08 ? 1 : 0);
                    ackLow = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x04) == 0x04 ? 1 : 0);
                    ackHigh = (uint)((m_structChConfig.cvrChannelValue.usAck & 0x08) == 0x08 ? 1 : 0);
                    break;
                // An unknown scheme reports both limits as active and unacknowledged.
                default:
                    stLow = 1;
                    stHigh = 1;
                    ackLow = 0;
                    ackHigh = 0;
                    break;
            }

            o_cvrChanValue.usStatus |= (ushort)(stLow + (stHigh * 2));
            o_cvrChanValue.usAck |= (ushort)(ackLow + (ackHigh * 2));

            if (m_structChConfig.uiChannel == 20)
            {
                Console.WriteLine("Channel {0} value {1} status {2}", 7020, o_cvrChanValue.dblValue, o_cvrChanValue.usStatus);
            }
        }

        /// <summary>
        /// Get the channel value record.
        /// </summary>
        public virtual void GetChannelValue(ref CHANNELVALUERECORD o_rcvsChanValue)
        {
            o_rcvsChanValue = m_structChConfig.cvrChannelValue;
        }
        /// <summary>
        /// Get the channel value record in board representation.
        /// </summary>
        public virtual void GetChannelValue(ref CHANNELVALUERECORDIO o_rcvsChanValue)
        {
            // Board form of the current value: an integer with nNrDecs decimals, the status byte
            // from fStatusReverseTranslate, and the not-acknowledged byte from masking the
            // complement of the acknowledged flags with NOACK_BOARD_ALL.
            o_rcvsChanValue.lValue = IOServer_cpp.Round_Value_MplBy_N(m_structChConfig.cvrChannelValue.dblValue, m_structChConfig.nNrDecs);
            o_rcvsChanValue.unStatus = fStatusReverseTranslate(m_structChConfig.cvrChannelValue.usStatus);
            o_rcvsChanValue.unAck = (byte)(NOACK_BOARD_ALL & ~fAcknowledgeReverseTranslate(m_structChConfig.cvrChannelValue.usAck));
        }

        public void GetChannelTextValue(ref string o_pstrValue)
        {
            o_pstrValue = m_strTextValue;
        }

        public CHANNELCONFIG GetConfigChannel()
        {
            return m_structChConfig;
        }

        public virtual object GetChannelItems()
        {
            return null;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC; the cast truncates the fraction.
        /// </summary>
        public static ulong GetDateTimeOfChange()
        {
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (ulong)(DateTime.UtcNow - d).TotalSeconds;
        }

        /// <summary>
        /// Limit text applies to analog channels other than type 5, or to alarm type 6 of any
        /// channel. Within that, only alarm types below 4 copy szLimits, and other types leave the
        /// output as it was. Outside the condition the output is cleared.
        /// </summary>
        public static void GetLimitText(bool i_bUseAltLang,
                                        ref CHANUPDATERECORD i_pcrcurData,
                                        ref CHANTEXTRECORD i_pcrctrData,
                                        bool i_bNoDecReplace,
                                        ref string i_strReplDecimal,
                                        ref string o_strChannelLimit)
        {

            if ((IsChannelAnalog(i_pcrctrData)) && (i_pcrctrData.unChannelType != (byte)ENUM_CHANNEL_TYPES.CHAN_AVERAGE) ||
                            (i_pcrcurData.unAlarmType == 6))
            {
                if (i_pcrcurData.unAlarmType != 5)
                {
                    if (i_pcrcurData.unAlarmType != 6)
                    {
                        if (i_pcrcurData.unAlarmType < 4)
                        {
                            o_strChannelLimit = i_pcrctrData.szLimits.ToString();
                        }
                    }
                }

            }
            else
            {
                o_strChannelLimit = string.Empty;
            }
        }

        /// <summary>
        /// The stored 32-bit settings are cast to 16 bits here and in GetMenuPrintLogDeviation.
        /// </summary>
        public virtual UInt16 GetMenuMinEventTimeout()
        {
            return (UInt16)m_structChConfig.lMinEventTimeout;
        }

        public virtual UInt16 GetMenuPrintLogDeviation()
        {
            return (UInt16)m_structChConfig.lPrintLogDeviation;
        }

        public virtual uint GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM i_enPulseHandle)
        {
            return 0; // no pulse input channel
        }

        /// <summary>
        /// Maps a configured report priority to the stored alarm type, and unknown priorities fall
        /// back to AT_ALARM. WARNING and NO_ALARM return the raw values 1 and 3, and 3 is the value
        /// IsChannelWarningAlarm and WarningChannelIsWarningChannel test for.
        /// </summary>
        public virtual byte GetReportType(int i_lAlarmPrio)
        {
            switch (i_lAlarmPrio)
            {
                case (byte)ReportType.ALARM_NO_PRINTING:
                    return (byte)ENUM_ALARM_TYPE.ALARMTYPE_STATUS;
                case (byte)ReportType.ALARM:
                    return (byte)ENUM_ALARM_TYPE.ALARMTYPE_ALARM;
                case (byte)ReportType.ALARM_AND_ACK:
                    return (byte)ENUM_ALARM_TYPE.ALARMTYPE_ALARM;
                case (byte)ReportType.WARNING:
                    return 1;
                case (byte)ReportType.NO_ALARM:
                    return 3;
                case (byte)ReportType.CAUTION_ALARM:
                    return (byte)ENUM_ALARM_TYPE.ALARMTYPE_CAUTION;
                default:
                    return (byte)ENUM_ALARM_TYPE.ALARMTYPE_ALARM;
            }
        }

        /// <summary>
        /// Packs the three address parts back into one decimal number with CombineChannel.
        /// </summary>
        public static uint GetSystemChannelNumber(CHANNEL_TYPE i_ctChannel)
        {
            return Channel.CombineChannel(i_ctChannel.nXProcNumber, i_ctChannel.nBoardNumber, i_ctChannel.nChannelNumber);
        }

        public static void GetStatusText(bool i_bUseAltLang,
                                                ref CHANUPDATERECORD i_pcrcurData,
                                                ref CHANTEXTRECORD i_pcrctrData,
                                                ref string o_strChannelStatus)
        {
            // unAlarmType is a bit number in the status word, and the alarm counts as active when
            // that bit is set. Example: status 0x04 with unAlarmType 2 is active.
            bool bAlarmActive = (((i_pcrcurData.cvrChannelValue.usStatus >> (int)(i_pcrcurData.unAlarmType)) & 1) > 0 ? true : false);

            // Nothing is written while the channel is not available (0x80), while it is skipped
            // (0x100), or while an active alarm other than type 6 is inhibited (0x200). In these
            // cases the caller's previous text stays.
            if ((i_pcrcurData.cvrChannelValue.usStatus & 0x80) > 0)
            {
                return;
            }

            if  (((i_pcrcurData.cvrChannelValue.usStatus & 0x200) > 0) &&
                    bAlarmActive &&
                    i_pcrcurData.unAlarmType != 6)
            {
                return;
            }
            if ((i_pcrcurData.cvrChannelValue.usStatus & 0x100) > 0)
            {
                return;
            }

            // Index into the four texts GetStatusText fills, in the order normal, low, high, fail.
            // Type 6 maps to fail, and any other active type t uses t + 1, so 0 gives low, 1 high
            // and 2 fail. Types from 3 up give 4 or more and write nothing.
            uint uiStatusTextIndex;
            if (bAlarmActive)
            {
                if (i_pcrcurData.unAlarmType == 6)
                {
                    uiStatusTextIndex = 3;
                }
                else
                {
                    uiStatusTextIndex = (uint)(i_pcrcurData.unAlarmType + 1);
                }
            }
            else
            {
               uiStatusTextIndex = 0;
            }
        
		    if (uiStatusTextIndex < 4)
            {
                o_strChannelStatus = i_pcrctrData.structStatus.szStatus[uiStatusTextIndex];
            }
        }

        public static void GetValueText(ref CHANUPDATERECORD i_pcrcurData,
                                        ref CHANTEXTRECORD i_pcrctrData,
                                        bool i_bNoDecReplace,
                                        ref string i_strReplDecimal,
                                        ref string o_strChannelValue)
        {
            // Only analog channels get a value text; digital channels get an empty string.
            if (IsChannelAnalog(i_pcrctrData))
            {
                // "----" replaces the value when the channel is not available, or when sensor
                // failure is active on a channel whose bChannelHandle is 1.
                if ((i_pcrcurData.cvrChannelValue.usStatus & 0x80) > 0 ||
                    (i_pcrctrData.bChannelHandle == 1) && ((i_pcrcurData.cvrChannelValue.usStatus & 0x40)) > 0)
                {
                    o_strChannelValue = "----";
                    return;
                }
                if (i_pcrctrData.bUseSpecialFormat > 0)
                {
                    o_strChannelValue = i_pcrcurData.szSpecialValue.ToString();
                    return;
                }

                // Only the four patterns with 0 to 3 decimals that GetChannelData produces are
                // accepted; any other pattern gives "Format Err.".
                if ((i_pcrctrData.szValue.ToString() == "%4.0f") || (i_pcrctrData.szValue.ToString() == "%4.1f") ||
                        (i_pcrctrData.szValue.ToString() == "%4.2f") || (i_pcrctrData.szValue.ToString() == "%4.3f"))
                {
                    // The C pattern "%4.Nf": N decimals, at least 4 characters wide.
                    o_strChannelValue = i_pcrcurData.cvrChannelValue.dblValue.ToString("F" + i_pcrctrData.szValue.ToString()[3], System.Globalization.CultureInfo.InvariantCulture).PadLeft(4);
                }
                else
                {
                    o_strChannelValue = "Format Err.";
                }
                // Decimal separator replacement applies to any result containing '.'.
                if (i_bNoDecReplace == false)
                {
                    if (o_strChannelValue.IndexOf('.') >= 0)
                    {
                        o_strChannelValue = o_strChannelValue.Replace(".", i_strReplDecimal);
                    }
                }


            }
            else
            {
                o_strChannelValue = string.Empty;
            }
        }

        /// <summary>
        /// Resolves a configurable item to a number. A board channel reference (by CHANNEL_TYPE) or
        /// an IO server channel (by number) gives that channel's live value, or 0 when the channel
        /// is not found. A literal is stored with three fixed decimals, e.g. 2500 gives 2.5.
        /// Unknown source types give 0.
        /// </summary>
        public virtual double GetValueFromItem(ref ITEM_VALUE i_ivItem)
        {
            switch ((ENUM_DATASOURCE)i_ivItem.nenumSource)
            {
                case ENUM_DATASOURCE.FROM_CHANNEL:
                    {
                        /* Channel from Board Processor */
                        Channel chan = theApp.m_pDataServer.GetLocationChannel(i_ivItem.uItem.ctItemNr);
                        if (chan != null)
                        {
                            return chan.m_structChConfig.cvrChannelValue.dblValue;
                        }
                    }
                    break;
                case ENUM_DATASOURCE.FROM_SERVERCHANNEL:
                    {
                        /* Channel from IOSERVER */
                        Channel chan = theApp.m_pDataServer.GetLocationChannel(i_ivItem.uItem.ulItemNr);
                        if (chan != null)
                        {
                            return chan.m_structChConfig.cvrChannelValue.dblValue;
                        }
                    }
                    break;
                case ENUM_DATASOURCE.FROM_VALUE:
                    /* Literal of integer values are to be multiplied by 1000 */
                    return (i_ivItem.uItem.lValue / 1000.0);
            }
            return 0;
        }
        /// <summary>
        /// Resolves items like GetValueFromItem, but rounds channel values to whole numbers and
        /// returns literals raw, e.g. 2500 stays 2500. It serves counts such as the decimal count
        /// in ivDispScale.
        /// </summary>
        public virtual UInt16 GetValueFromItemToUShort(ref ITEM_VALUE i_ivItem)
        {
            switch ((ENUM_DATASOURCE)i_ivItem.nenumSource)
            {
                case ENUM_DATASOURCE.FROM_CHANNEL:
                    {
                        /* Channel from Board Processor */
                        Channel chan = theApp.m_pDataServer.GetLocationChannel(i_ivItem.uItem.ctItemNr);
                        if (chan != null)
                        {
                            return (UInt16)(IOServer_cpp.Round_Value(chan.m_structChConfig.cvrChannelValue.dblValue));
                         }
                    }
                    break;
                case ENUM_DATASOURCE.FROM_SERVERCHANNEL:
                    {
                        /* Channel from IOSERVER */
                        Channel chan = theApp.m_pDataServer.GetLocationChannel(i_ivItem.uItem.ulItemNr);
                        if (chan != null)
                        {
                            return (UInt16)(IOServer_cpp.Round_Value(chan.m_structChConfig.cvrChannelValue.dblValue));
                        }
                    }
                    break;
                case ENUM_DATASOURCE.FROM_VALUE:
                    return ((ushort)(i_ivItem.uItem.lValue));
            }
            return 0;
        }
        /// <summary>
        /// Every report type except AT_DISABLED counts as an alarm channel, AT_CAUTION included.
        /// </summary>
        public virtual bool IsAlarmChannel()
        {
            return ((ENUM_ALARM_TYPE)(m_structChConfig.nReportType) != ENUM_ALARM_TYPE.ALARMTYPE_STATUS);
        }

        public virtual bool IsMimicPulseChannel()
        {
            return false; 
        }

        /// <summary>
        /// Takes display bit numbers. Bits 0 and 1 follow the report type, bit 5 counts only when
        /// uiAvChannel is non-zero, and bit 6 counts only when bSensFailIsStatus is 0. Any other
        /// bit is false.
        /// </summary>
        public virtual bool IsAlarmChannel(uint i_uiDisplayBitToTest)
        {
            switch (i_uiDisplayBitToTest)
            {
                case 0:
                case 1:
                    return IsAlarmChannel();
                case 5:
                    return m_structChConfig.uiAvChannel == 0 ? false : true;
                case 6:
                    return m_structChConfig.csConfig.bSensFailIsStatus == 0 ? true : false;
                default:
                    return false;

            }
        }

        /// <summary>
        /// Active means configured (non-zero point type) and scanning, i.e. the setup's Skip was
        /// not set.
        /// </summary>
        public virtual bool IsChannelActiveSetupped()
        {
            return (IsChannelSettuped() && m_structChConfig.csConfig.bScanOn);
        }

        public virtual bool IsChannelAnalog()
        {
            return fIsChannelAnalog(m_structChConfig.csConfig.nUtype);
        }

        public static bool IsChannelAnalog(CHANTEXTRECORD i_pctrData)
        {
            return fIsChannelAnalog(i_pctrData.unChannelType);
        }

        public virtual bool IsChannelCautionAlarm()
        {
            return ((ENUM_ALARM_TYPE)(m_structChConfig.nReportType) == ENUM_ALARM_TYPE.ALARMTYPE_CAUTION);
        }
        public virtual bool IsChannelDelayInMinutes()
        {
            return m_structChConfig.bAlarmDelayMinutes;
        }
        public virtual bool IsChannelHardwareInputChannel()
        {
            return false;
        }

        public virtual bool IsChannelLongUpdate()
        {
            return (m_structChConfig.bLongUpdatePending == TRUE ? true : false);
        }

        public virtual bool IsChannelOfIOBoard(uint i_uiXprocessor, uint i_uiBoard)
        {
            return IsChannelOfXProcessor(i_uiXprocessor) && i_uiBoard == m_structChConfig.uiBoard;
        }

        public virtual bool IsChannelOfXProcessor(uint i_uiXprocessor)
        {
            return i_uiXprocessor == m_structChConfig.uiXProcessor;
        }

        public virtual bool IsChannelRetainValueModified()
        {
            return (m_structChConfig.bRetainValueModifiedClient == TRUE ? true : false);
        }

        public virtual bool IsChannelRetainValueUpdatePending()
        {
            return (m_structChConfig.bRetainValueUpdatePending == TRUE ? true : false);
        }

        public virtual bool IsChannelSaveLastAlarm()
        {
            return IsAlarmChannel();
        }
        public virtual bool IsChannelSaveLastSensorFail()
        {
            return IsAlarmChannel((uint)STATUS_BITNUMBERS.ST_SENSFA_BIT_NR);
        }

        public virtual bool IsChannelSensorFailEnabled()
        {
            return (m_structChConfig.csConfig.nuSensorFail != 0);
        }
        /// <summary>
        /// Setup is recognised by a non-zero point type, which SetConfigChannel copies from the
        /// setup's Sensor value. A setup with Sensor 0 stays unconfigured for GetChannelData and
        /// UpdateChannelData.
        /// </summary>
        public virtual bool IsChannelSettuped()
        {
            return (m_structChConfig.csConfig.nPointType != 0);
        }
        /// <summary>
        /// Internal status flags as fStatusTranslate sets them: 0x200 inhibit, 0x100 skip, 0x80 not
        /// available, 0x40 sensor failure, 0x20 average, and 0x01 to 0x08 the four limits tested
        /// with mask 0x0F below.
        /// </summary>
        public virtual bool IsChannelStatusInhibitActive()
        {
            return (m_structChConfig.cvrChannelValue.usStatus & 0x200) > 0;
        }
        public virtual bool IsChannelStatusLimitActive()
        {
            return (m_structChConfig.cvrChannelValue.usStatus & 0x0F) != 0;
        }
        public virtual bool IsChannelStatusLimitActiveAndNotInhibited()
        {
            return (((m_structChConfig.cvrChannelValue.usStatus & 0x0F) != 0)
                    && !((m_structChConfig.cvrChannelValue.usStatus & 0x200) > 0));
        }
        public virtual bool IsChannelStatusLimitActiveOrInhibited()
        {
            return (m_structChConfig.cvrChannelValue.usStatus & (0x0F | 0x200)) != 0;
        }
        public virtual bool IsChannelStatusSensorFailActive()
        {
            return (m_structChConfig.cvrChannelValue.usStatus & 0x40) != 0;
        }
        public virtual bool IsChannelStatusSkipActive()
        {
            return (m_structChConfig.cvrChannelValue.usStatus & 0x100) != 0;
        }
        public virtual bool IsChannelSystemDiagnostic()
        {
            // CHAN_DIAGNOSTIC is the marker that SetChannelSystemDiagnostic sets and
            // ResetChannelSystemDiagnostic replaces with the configured type.
            return m_structChConfig.nChannelType == (byte)ENUM_CHANNEL_TYPES.CHAN_DIAGNOSTIC;
        }
        /// <summary>
        /// Caution and disabled channels are not reset to unacknowledged when an alarm starts;
        /// every other report type is.
        /// </summary>
        public virtual bool IsChannelToBeUnAckedWhenAlarmBecomesActive()
        {
            return ((m_structChConfig.nReportType != (byte)ENUM_ALARM_TYPE.ALARMTYPE_STATUS) &&
                    (m_structChConfig.nReportType != (byte)ENUM_ALARM_TYPE.ALARMTYPE_CAUTION));
        }
        public virtual bool IsChannelUseDisplayConversion()
        {
            return m_structChConfig.bUseSpecialConversion;
        }
        public virtual bool IsChannelUseSpecialFormat()
        {
            return m_structChConfig.bUseSpecialFormat;
        }
        /// <summary>
        /// True only for display bits 0 and 1, on a channel stored with the raw report type 3,
        /// while bNotifyWarningAsAlarm is off.
        /// </summary>
        public virtual bool IsChannelWarningAlarm(uint i_uiDisplayBitToTest)
        {
            return ((i_uiDisplayBitToTest <= 1) &&
                    (m_structChConfig.bNotifyWarningAsAlarm == false) &&
                    (m_structChConfig.nReportType == 3));
        }
        public bool IsFromItemValue(ref ITEM_VALUE i_ivItem)
        {
            // Only a literal is a fixed value; channel references are resolved each time they are
            // read.
            return i_ivItem.nenumSource == (short)ENUM_DATASOURCE.FROM_VALUE;
        }
        /// <summary>
        /// Compares both values as integers with nNrDecs decimals and reports a change once the
        /// difference reaches usShowThreshold. On a change with a threshold above 1, the new value
        /// is snapped to the nearest multiple of the threshold and written back in scaled form.
        /// Example with 3 decimals and threshold 5: 1.234 becomes 1234, is snapped to (1234 + 2) /
        /// 5 * 5 = 1235, and is returned as 1.235.
        /// </summary>
        public bool IsChannelValueChanged(ref double io_dblNewChannelValue, ref double i_dblPrevValue)
        {
            int lOldValue = IOServer_cpp.Round_Value_MplBy_N(i_dblPrevValue, m_structChConfig.nNrDecs);
            int lNewValue = IOServer_cpp.Round_Value_MplBy_N(io_dblNewChannelValue, m_structChConfig.nNrDecs);

            if (Math.Abs(lNewValue - lOldValue) >= m_structChConfig.csConfig.usShowThreshold)
            {
                if (m_structChConfig.csConfig.usShowThreshold > 1)
                {
                    if (lNewValue >= 0)
                    {
                        lNewValue = ((lNewValue + (m_structChConfig.csConfig.usShowThreshold / 2)) / m_structChConfig.csConfig.usShowThreshold) * m_structChConfig.csConfig.usShowThreshold;
                    }
                    else
                    {
                        // Negative values are rounded away from zero the same way, because integer
                        // division truncates toward zero: -1234 gives (-1236) / 5 * 5 = -1235.
                        lNewValue = ((lNewValue - (m_structChConfig.csConfig.usShowThreshold / 2)) / m_structChConfig.csConfig.usShowThreshold) * m_structChConfig.csConfig.usShowThreshold;
                    }
                }
                io_dblNewChannelValue = ScaleValue(lNewValue);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits a channel number into a CHANNEL_TYPE. For a local number (processor 0) with
        /// i_bUseLocalChannelNr false, the tens of the board part become the processor: 105320
        /// splits into board 1053 and channel 20, then processor 105 and board 3. All parts are
        /// cast to byte.
        /// </summary>
        public static bool MakeChannelType(uint i_uiChannelNr, ref CHANNEL_TYPE o_ctChannel, bool i_bUseLocalChannelNr)
        {
            uint uiXprocessor = 0, uiBoard = 0, uiChannel = 0;
            if (SplitXPChannelNr(i_uiChannelNr, ref uiXprocessor, ref uiBoard, ref uiChannel))
            {
                if (uiXprocessor == 0 && i_bUseLocalChannelNr == false)
                {
                    uiXprocessor = uiBoard / 10;
                    uiBoard = uiBoard % 10;
                }
                o_ctChannel.nXProcNumber = (byte)uiXprocessor;
                o_ctChannel.nBoardNumber = (byte)uiBoard;
                o_ctChannel.nChannelNumber = (byte)uiChannel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts a number that belongs to i_uiXprocessor or is local. For example, 7215 with
        /// processor 7 gives board 2 and channel 15, while with processor 3 it returns false and
        /// leaves the reference unchanged.
        /// </summary>
        public static bool MakeChannelType(uint i_uiChannelNr, uint i_uiXprocessor, ref CHANREF o_crChannel)
        {
            uint uiXprocessor = 0, uiBoard = 0, uiChannel = 0;
            if (SplitXPChannelNr(i_uiChannelNr, ref uiXprocessor, ref uiBoard, ref uiChannel))
            {
                if (i_uiXprocessor == uiXprocessor || uiXprocessor == 0)
                {
                    o_crChannel.Board.unBpNum = (byte)uiBoard;
                    o_crChannel.Board.unChNum = (byte)uiChannel;
                    return true;
                }
            }
            return false;
        }

        public static bool MakeChannelType(uint i_uiXprocessor, uint i_uiBoard, uint i_uiChannel, ref CHANNEL_TYPE o_ctChannel)
        {
            o_ctChannel.nXProcNumber = (byte)i_uiXprocessor;
            o_ctChannel.nBoardNumber = (byte)i_uiBoard;
            o_ctChannel.nChannelNumber = (byte)i_uiChannel;
            return true;
        }

        public virtual void ProcessVirtualChannel(bool i_bForceSendChannelValue)
        {
            // nothing to do here
        }

        public virtual IEnumerable<IOPoint> GetIOPointProperties()
        {
            return null;
        }

        public virtual void ResetChannelLongUpdate()
        {
            m_structChConfig.bLongUpdatePending = FALSE;
        }

        /// <summary>
        /// Clears the processed alarm type and restores the ack-status value the constructor set.
        /// </summary>
        public virtual void ResetChannelProcessedStatus()
        {
            m_structChConfig.unAlarmType = 0;
            m_structChConfig.usAckStatus = 0x73; /* 01110011 */
        }

        /// <summary>
        /// Clears the given bits from the status word; unlike SetChannelStatus, it leaves
        /// usAlarmStatus alone.
        /// </summary>
        public virtual void RetChannelStatus(uint i_uiStatusFlags)
        {
            m_structChConfig.cvrChannelValue.usStatus &= (ushort)(~i_uiStatusFlags);
        }

        /// <summary>
        /// Converts a value and status written by a client into board form and reports what must be
        /// sent: flag 0x01 when the value moved by at least the show threshold, 0x02 when the
        /// status differs from the stored word. The steps run in order: reverse display formula,
        /// scaling to nNrDecs decimals, status position mapping, threshold check with snapping, the
        /// optional inverse of the analog linear formula, and translation of a changed status into
        /// the board byte.
        /// </summary>
        public virtual void SetChannelData(bool i_bConvertStatus,
                                                bool i_bConvertValue,
                                                ref double io_dblNewValue,
                                                ref int o_lNewValue,
                                                ref UInt16 io_usStatus,
                                                ref uint o_uiSendFlags)
        {
            o_uiSendFlags = 0;
            if (i_bConvertValue == true && IsChannelUseDisplayConversion() == true)
            {
                // nRevDisplayConversion is the 1-based formula that converts display units back,
                // found by SetConfigChannel. When it is 0, the value stays in display units.
                if (m_structChConfig.nRevDisplayConversion > 0)
                {
                    RecalcWithFormula((int)m_structChConfig.nRevDisplayConversion, ref io_dblNewValue);
                }
            }

            o_lNewValue = IOServer_cpp.Round_Value_MplBy_N(io_dblNewValue, m_structChConfig.nNrDecs);
            if (i_bConvertStatus == true)
            {
                ConvertDisplayToBoardStatus(io_usStatus, ref io_usStatus);
            }

            // Compares against the stored value; the snapped integer replaces o_lNewValue.
            if (IsChannelValueChanged(ref o_lNewValue))
            {
                switch (m_structChConfig.csConfig.nUtype)
                {
                    case 1:
                    case 6:
                        // For types 1 and 6 with a formula, solves value = raw * A / 1000 + B /
                        // 1000 for raw, working from io_dblNewValue rather than the snapped
                        // integer. Example: A 2000, B 500 and value 10.5 give (10.5 - 0.5) / 2 =
                        // 5, which is then scaled to nNrDecs decimals.
                        if ((m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.bUseFormula > 0) &&
                            (i_bConvertValue == true))
                        {
                            o_lNewValue = IOServer_cpp.Round_Value_MplBy_N((io_dblNewValue - m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.lFactorB / 1000.0)
                                / (m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.lFactorA / 1000.0), m_structChConfig.nNrDecs);
                        }
                        break;
                }
                o_uiSendFlags |= 0x01;
            }

            // When the status changed, io_usStatus comes back as the board status byte; otherwise
            // it stays in internal word form.
            if (m_structChConfig.cvrChannelValue.usStatus != io_usStatus)
            {
                o_uiSendFlags |= 0x02;
                io_usStatus = fStatusReverseTranslate(io_usStatus);
            }
        }

        /// <summary>
        /// Retain and FCM channels that are not skipped take a new value only through
        /// SetChannelFCMorRetainValue, and only inside the engineering range, while timestamp,
        /// status and ack are always copied. Any other channel, or a skipped one, takes the whole
        /// converted record, value included.
        /// </summary>
        public virtual void SetChannelFBValue(ref MG_ES_CHANNEL_RECORD i_pmecrChanData, ref CHANNELVALUERECORD io_cvrChannelValue)
        {
            this.ConvertFBValueToChannelValue(ref i_pmecrChanData, ref io_cvrChannelValue);
            if (IsChannelFCMorRetainChannel() && ((io_cvrChannelValue.usStatus & 0x100) != 0x100))
            {
                if (IsValueWithinEngUnits(io_cvrChannelValue.dblValue))
                {
                    this.SetChannelFCMorRetainValue(io_cvrChannelValue.dblValue, ENUM_SOURCE_RETAINVAL.RETAIN_SOURCE_XPROCESSOR);
                }

                m_structChConfig.cvrChannelValue.ullTimeStamp = io_cvrChannelValue.ullTimeStamp;
                m_structChConfig.cvrChannelValue.usStatus = io_cvrChannelValue.usStatus;
                m_structChConfig.cvrChannelValue.usAck = io_cvrChannelValue.usAck;
            }
            else
            {
                m_structChConfig.cvrChannelValue = io_cvrChannelValue;
            }
        }

        public virtual void SetChannelLongUpdate()
        {
            m_structChConfig.bLongUpdatePending = TRUE;
        }

        /// <summary>
        /// Does nothing unless bRetainValue is 1, and SetConfigChannel resets that flag to 0, so
        /// this must run after the flag is set again. The value stored in SQLite wins over the
        /// setup's ValueRetain and is copied back into the setup, so both agree afterwards.
        /// </summary>
        public virtual void SetChannelRetainAndFactoryValue(ChannelSetting i_prstSetup)
        {
            if (IsChannelRetainChannel())
            {
                // The factory default is kept as a scaled integer, e.g. 12.5 with 3 decimals gives
                // 12500, for GetChannelRetainData.
                m_structChConfig.lFactoryDefault = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.ValueDefault, m_structChConfig.nNrDecs);
                if (i_prstSetup.RetainValue)
                {
                    double dblValue = 0.0;
                    if (SqliteService.GetChannelValue(m_structChConfig.uiChannelNr, ref dblValue))
                    {
                        m_structChConfig.dblRetainValue = dblValue;
                        i_prstSetup.ValueRetain = dblValue;
                        m_structVirtualChannelItems.dblValueIn = dblValue;
                        m_structChConfig.cvrChannelValue.dblValue = dblValue;
                    }
                    else
                    {
                        m_structChConfig.dblRetainValue = i_prstSetup.ValueRetain;
                        m_structChConfig.cvrChannelValue.dblValue = i_prstSetup.ValueRetain;
                        m_structVirtualChannelItems.dblValueIn = i_prstSetup.ValueRetain;
                    }
                }
                // A digital retain channel restored to a non-zero value starts with status 0x02,
                // the bit fStatusTranslate sets for ST_BOARD_LOW. This replaces the whole status
                // word.
                if (IsChannelAnalog() == false && m_structChConfig.cvrChannelValue.dblValue != 0.0)
                {
                    m_structChConfig.cvrChannelValue.usStatus = 0x02;
                }
            }
        }

        /// <summary>
        /// Sets the bits in both the live status word and usAlarmStatus.
        /// </summary>
        public virtual void SetChannelStatus(uint i_uiStatusFlags)
        {
            m_structChConfig.cvrChannelValue.usStatus |= (ushort)i_uiStatusFlags;
            m_structChConfig.usAlarmStatus |= (ushort)i_uiStatusFlags;
        }

        public void SetChannelTextValue(ref string i_strValue)
        {
            m_strTextValue = i_strValue;
        }

        public virtual void SetChannelValue(ref CHANNELVALUERECORD i_cvrioChanData)
        {
            m_structChConfig.cvrChannelValue = i_cvrioChanData;
        }

        /// <summary>
        /// Board counterpart of SetChannelFBValue. It passes the source RETAIN_SOURCE_PAL, for
        /// which SetChannelFCMorRetainValue updates the retain value without requesting a save.
        /// </summary>
        public virtual void SetChannelValue(ref CHANNELVALUERECORDIO i_cvrioChanData, ref CHANNELVALUERECORD io_cvrChannelValue)
        {
            this.ConvertIOValueToChannelValue(ref i_cvrioChanData, ref io_cvrChannelValue);
            if (IsChannelFCMorRetainChannel() && ((io_cvrChannelValue.usStatus & 0x100) != 0x100))
            {
                if (IsValueWithinEngUnits(io_cvrChannelValue.dblValue))
                {
                    this.SetChannelFCMorRetainValue(io_cvrChannelValue.dblValue, ENUM_SOURCE_RETAINVAL.RETAIN_SOURCE_PAL);
                }

                m_structChConfig.cvrChannelValue.ullTimeStamp = io_cvrChannelValue.ullTimeStamp;
                m_structChConfig.cvrChannelValue.usStatus = io_cvrChannelValue.usStatus;
                m_structChConfig.cvrChannelValue.usAck = io_cvrChannelValue.usAck;
            }
            else
            {
                m_structChConfig.cvrChannelValue = io_cvrChannelValue;
            }
        }

        public virtual void GetChannelValue(ref double dblValue)
        {
            dblValue = m_structChConfig.cvrChannelValue.dblValue;
        }

        /// <summary>
        /// Handles a value written by the IO server itself. Retain and FCM channels go through
        /// SetChannelFCMorRetainValue with RETAIN_SOURCE_IOSERVER, which requests a save when the
        /// retain value changes, and they ignore values outside the engineering range. Other
        /// channels take the value directly, and the LED state is recomputed in both cases.
        /// </summary>
        public virtual void SetChannelValue(double i_dblValue)
        {
            if (IsChannelFCMorRetainChannel())
            {
                if (IsValueWithinEngUnits(i_dblValue))
                {
                    SetChannelFCMorRetainValue(i_dblValue, ENUM_SOURCE_RETAINVAL.RETAIN_SOURCE_IOSERVER);
                }
            }
            else
            {
                m_structChConfig.cvrChannelValue.dblValue = i_dblValue;
                m_structVirtualChannelItems.dblValueIn = i_dblValue;
            }
            OnPropertiesChanged();
        }

        /// <summary>
        /// Scales the nNrDecs-decimal integer first, e.g. 1234 with 2 decimals gives 12.34.
        /// </summary>
        public virtual void SetChannelValue(int i_lValue)
        {
            SetChannelValue(ScaleValue(i_lValue));
        }

        public virtual void SetChannelValueAndStatus(ref ALARMDATARECORDEXT i_adrAlarm)
        {
            // Replaces the whole value record from the alarm record, status and ack included.
            m_structChConfig.cvrChannelValue = i_adrAlarm.cvrChannelValue;
            OnPropertiesChanged();
        }

        public virtual bool SetChannelValueAndStatus(bool i_bConvertStatus, bool i_bConvertValue, ref double i_dblValue, UInt16 i_usStatus)
        {
            return false;
        }

        /// <summary>
        /// Loads one setup row into m_structChConfig. Fields that later conversions read are reset
        /// first, so a reload does not keep settings from an earlier setup. The alarm block runs
        /// only for the channel kinds tested below, and the method returns true for any non-null
        /// setup.
        /// </summary>
        public virtual bool SetConfigChannel(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels, XProcessors.XProcessor i_pxprXProc = null, uint i_uiMaxChannelPool = 0)
        {
            if (i_prstSetup == null)
                return false;

            string szTemp = string.Empty;

            m_structChConfig.txPriority = i_prstSetup.TxPriority;
            m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.bUseFormula = 0;
            m_structChConfig.nRevDisplayConversion = 0;
            m_structChConfig.bUseSpecialFormat = false;
            m_structChConfig.bUseSpecialConversion = false;
            m_structChConfig.csConfig.bRetainValue = 0;
            m_structChConfig.uiXProcessor = (uint)i_prstSetup.XProcessorNumber;
            m_structChConfig.uiBoard = (uint)i_prstSetup.BoardNumber;
            m_structChConfig.uiChannel = (uint)i_prstSetup.ChannelNumber;
            m_structChConfig.uiChannelNr = (uint)i_prstSetup.Number;
            // A channel loaded for a specific cross processor takes that processor's number, and
            // its channel number is rebuilt. For example, setup 3/2/15 loaded for processor 7
            // becomes 7215.
            if (i_pxprXProc != null && m_structChConfig.uiXProcessor != i_pxprXProc.m_xpcConfig.uiXProcessor)
            {
                m_structChConfig.uiXProcessor = i_pxprXProc.m_xpcConfig.uiXProcessor;
                m_structChConfig.uiChannelNr = CombineChannel(m_structChConfig.uiXProcessor, m_structChConfig.uiBoard, m_structChConfig.uiChannel);
            }

            // A PWM output is stored as an analog output in both type fields, so every type test
            // here and in fIsChannelAnalog treats it as one.
            if (i_prstSetup.ChannelType == (int)ENUM_CHANNEL_TYPES.CHAN_PWMOUT)
            {
                m_structChConfig.csConfig.nUtype = (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT;
                m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT;
            }
            else
            {
                m_structChConfig.nChannelType = (byte)i_prstSetup.ChannelType;
                m_structChConfig.csConfig.nUtype = (byte)i_prstSetup.ChannelType;
            }

            m_structChConfig.szTag = i_prstSetup.TagName;

            m_structChConfig.szDesc = szTemp;

            m_structChConfig.szUnits = i_prstSetup.EngUnits;
            m_structChConfig.szTag = i_prstSetup.TagName;
            m_structChConfig.szDesc = i_prstSetup.Description;
            m_structChConfig.szUnits = i_prstSetup.EngUnits;

            /* When English language only, prepare data as if alt!=eng. */
            string pszDescAlt = i_prstSetup.Description_Alt;
            string pszUnitsAlt = i_prstSetup.EngUnits_Alt;

            // An empty alternative description falls back to szTemp, which is still empty at this
            // point. Empty alternative units fall back to the main units.
            if (string.IsNullOrEmpty(pszDescAlt))
            {
                pszDescAlt = szTemp;
            }

            m_structChConfig.szDescAlt = pszDescAlt;

            if (string.IsNullOrEmpty(pszUnitsAlt) == false)
            {
                m_structChConfig.szUnitsAlt = pszUnitsAlt;
            }
            else
            {
                m_structChConfig.szUnitsAlt = m_structChConfig.szUnits;
            }

            m_structChConfig.szValueFormat = i_prstSetup.DisplayFormat;

            m_structChConfig.cstConfigTxt.nStatIndex = (byte)i_prstSetup.StatusText;
            m_structChConfig.cstaConfigTxt.usStatIndex = (UInt16)i_prstSetup.StatusText;

            m_structChConfig.cstaConfigTxt.szChannTag = i_prstSetup.TagName;

            m_structChConfig.dblEnginLow = i_prstSetup.EnginLow;
            m_structChConfig.dblEnginHigh = i_prstSetup.EnginHig;

            // Group membership is rebuilt from scratch. Group 0 is always set, and the eight
            // configured groups are added later only inside the alarm block.
            m_structChConfig.giGroups = new GROUPS_INUSE();
            SetGroupActive(0);

            m_structChConfig.csConfig.bScanOn = !i_prstSetup.Skip;
            m_structChConfig.csConfig.nPointType = (byte)i_prstSetup.Sensor;
            // Three decimals is the default scaling, and only plain numeric formats can lower it
            // below. Time and date patterns keep 3 decimals, and "%d-%02d-%04d" is rewritten to
            // the zero-padded date form.
            m_structChConfig.nNrDecs = 0x03;

            if (m_structChConfig.szValueFormat != "%d:%02d:%02d" &&
                        m_structChConfig.szValueFormat != "%d:%02d" &&
                        m_structChConfig.szValueFormat != "%d" &&
                        m_structChConfig.szValueFormat != "%02d-%02d-%04d" &&
                        m_structChConfig.szValueFormat != "%04d-%02d-%02d" &&
                        m_structChConfig.szValueFormat != "%02d/%02d/%04d")
            {
                if (m_structChConfig.szValueFormat == "%d-%02d-%04d")
                {
                    m_structChConfig.szValueFormat = "%02d-%02d-%04d";
                }
                else
                {
                    if (m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_PULSEIN && m_structChConfig.csConfig.nPointType == (byte)ENUM_HIGH_SPEED_COUNTER_MODES.HSCM_RPM)
                    {
                        m_structChConfig.nNrDecs = 0;
                    }
                    else
                    {
                        // Large analog ranges on channel numbers 100000 to 108999 drop decimals,
                        // so that EnginHig with nNrDecs decimals still fits an Int32 (maximum
                        // 2147483647). Above 2147483 they use 2 decimals, above 21474836 they use
                        // 1, and above 214748364 they use 0. Example: EnginHig 5000000 gets 2
                        // decimals, giving a raw 500000000.
                        if ((m_structChConfig.uiChannelNr >= 100000 &&
                            m_structChConfig.uiChannelNr <= 108999) &&
                            (m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN) &&
                            i_prstSetup.EnginHig > 2147483.0)
                        {
                            if (i_prstSetup.EnginHig > 21474836.0)
                            {
                                if (i_prstSetup.EnginHig > 214748364.0)
                                {
                                    m_structChConfig.nNrDecs = 0;
                                }
                                else
                                {
                                    m_structChConfig.nNrDecs = 1;
                                }

                            }
                            else
                            {
                                m_structChConfig.nNrDecs = 2;
                            }

                        }
                    }
                }
            }

            // The show threshold is in raw units. A deviation that rounds to 0, e.g. 0.0004 with 3
            // decimals, is stored as 1, so any single raw step counts as a change.
            m_structChConfig.csConfig.usShowThreshold = (ushort)IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.Deviation, m_structChConfig.nNrDecs);
            if (m_structChConfig.csConfig.usShowThreshold == 0)
            {
                m_structChConfig.csConfig.usShowThreshold = 0x01;
            }
            m_structChConfig.lPrintLogDeviation = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.PrintLogDeviation, m_structChConfig.nNrDecs);
            if (m_structChConfig.lPrintLogDeviation == 0)
                m_structChConfig.lPrintLogDeviation = 0x01;
            m_structChConfig.lMinEventTimeout = i_prstSetup.MinEventTimeout;

            m_structChConfig.csConfig.bSensFailIsStatus = (byte)(i_prstSetup.FailDetectAsStatus ? 0x01 : 0);

            // Alarm setup applies to configured channels and to types 2, 3 and 5 even without a
            // point type. Excluded are type 3 with BLINK_ON_ACTIVATE and type 2 used as
            // DI_FIRE_ALARM; those keep the report type, scheme and groups they had before.
            if ((IsChannelSettuped() || m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_AVERAGE ||
                m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT ||
                m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT) &&
                !(m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT && i_prstSetup.ActCond == (int)ENUM_BLINK_COND.BLINK_ON_ACTIVATE) &&
                !(m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT && i_prstSetup.InputType == (int)ENUM_DI_INPUT_TYPE.DI_FIRE_ALARM))
            {
                // Clears 0x80 and 0x100, the not-available and skip bits the constructor set, so
                // the channel can show its value and status text.
                m_structChConfig.cvrChannelValue.usStatus &= 0xFE7F;

                m_structChConfig.nReportType = GetReportType(i_prstSetup.Report);
                // nAlarmPrio code for each report priority; for ALARM_NO_PRINTING, the print
                // status selects 0xfe or 0xff.
                switch (i_prstSetup.Report)
                {
                    case (int)ReportType.ALARM_NO_PRINTING:
                        {
                            if (i_prstSetup.PrintStatus == 0x01)
                            {
                                m_structChConfig.csConfig.nAlarmPrio = 0xfe;
                            }
                            else
                            {
                                m_structChConfig.csConfig.nAlarmPrio = 0xff;
                            }
                        }
                        break;
                    case (int)ReportType.ALARM:
                        m_structChConfig.csConfig.nAlarmPrio = 0x02;
                        break;
                    case (int)ReportType.ALARM_AND_ACK:
                        m_structChConfig.csConfig.nAlarmPrio = 0x80;
                        break;
                    case (int)ReportType.WARNING:
                        m_structChConfig.csConfig.nAlarmPrio = 0x01;
                        break;
                    case (int)ReportType.NO_ALARM:
                        m_structChConfig.csConfig.nAlarmPrio = 0x03;
                        break;
                    case (int)ReportType.CAUTION_ALARM:
                        m_structChConfig.csConfig.nAlarmPrio = 0x04;
                        break;
                    default:
                        m_structChConfig.csConfig.nAlarmPrio = 0x02;
                        break;
                }

                m_structChConfig.csConfig.nPrintStatus = (byte)i_prstSetup.PrintStatus;
                m_structChConfig.csConfig.nSortLimits = (byte)i_prstSetup.TypeLimit;
                m_structChConfig.csConfig.bInhibitOn = 0x00;
                // Once the application is initialised, the previous inhibitor link is removed from
                // the alarm server. It is re-added only when the new inhibitor number parses and
                // the channel is configured and scanning; a failed parse leaves bInhibitOn at 0.
                if (theApp.m_bInitialized)
                {
                    theApp.m_pAlarmServer.RemoveInhibitorSetup(m_structChConfig.uiChannelNr);
                }
                if (i_prstSetup.Inhibitor > 0)
                {
                    if (MakeChannelType((uint)i_prstSetup.Inhibitor, ref m_structChConfig.csConfig.cuInhibition.ctChannel, i_bUseLocalNrs))
                    {
                        m_structChConfig.csConfig.bInhibitOn = 0x01;
                        if (IsChannelActiveSetupped())
                        {
                            theApp.m_pAlarmServer.AddInhibitorSetup(m_structChConfig.uiChannelNr, (uint)i_prstSetup.Inhibitor);
                        }
                    }
                }
                // Only these setup types take the sensor failure mode; other types keep their
                // earlier nuSensorFail.
                switch (i_prstSetup.ChannelType)
                {
                    case 0:
                    case 1:
                    case 3:
                    case 4:
                    case 6:
                        m_structChConfig.csConfig.nuSensorFail = (byte)i_prstSetup.FailDetect;
                        break;
                }
                SetGroupActive(i_prstSetup.Groups1);
                SetGroupActive(i_prstSetup.Groups2);
                SetGroupActive(i_prstSetup.Groups3);
                SetGroupActive(i_prstSetup.Groups4);
                SetGroupActive(i_prstSetup.Groups5);
                SetGroupActive(i_prstSetup.Groups6);
                SetGroupActive(i_prstSetup.Groups7);
                SetGroupActive(i_prstSetup.Groups8);

                // Wire and noise detection need a reference channel, and if its number does not
                // parse, detection is switched off.
                if (m_structChConfig.csConfig.nuSensorFail == (byte)ENUM_FAIL_DETECT.FD_ON_WIRE ||
                    m_structChConfig.csConfig.nuSensorFail == (byte)ENUM_FAIL_DETECT.FD_ON_NOISE)
                {
                    if (!MakeChannelType((uint)i_prstSetup.FailDetectNumber, ref m_structChConfig.csConfig.cuWireFail.ctChannel,i_bUseLocalNrs))
                    {
                        m_structChConfig.csConfig.nuSensorFail = 0x00;
                    }
                }

                m_structChConfig.cstConfigTxt.szEnginUnit = i_prstSetup.EngUnits;

                // Marks a long update, so the next UpdateChannelData reports bLongUpdate once.
                SetChannelLongUpdate();

                if (string.IsNullOrEmpty(i_prstSetup.DisplayFormat) == false)
                {
                    if (m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN ||
                        m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT ||
                        m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_AVERAGE)
                    {
                        // A format containing 'x' or 'X' is a digit pattern for GetSpecialValue.
                        // Otherwise, when the application enables display conversion, a decimal
                        // integer format is a formula index; any other format, such as a time
                        // pattern, converts nothing.
                        if (i_prstSetup.DisplayFormat.IndexOf('x') >= 0 || i_prstSetup.DisplayFormat.IndexOf("X") >= 0)
                        {
                            m_structChConfig.bUseSpecialFormat = true;
                        }
                        else if (theApp.m_bUseDisplayConversion == true)
                        {
                            /* If user wants special conversion */
                            int.TryParse(i_prstSetup.DisplayFormat, out int lIndex);
                            if (lIndex > 0)
                            {
                                /* special conversion with sm_pszDisplayUnits */
                                m_structChConfig.bUseSpecialConversion = true;
                                // The index is 1-based: index 3 reads sm_pszDisplayUnit2 entry 2
                                // as the new display units.
                                if (DataServer.sm_pszDisplayUnit2.Count >= lIndex)
                                {
                                    if (!string.IsNullOrEmpty(DataServer.sm_pszDisplayUnit2.ElementAtOrDefault(lIndex - 1)))
                                    {
                                        string pszUnits = DataServer.sm_pszDisplayUnit2.ElementAt(lIndex - 1);

                                        /* look for reverse conversion index (used when values are writing) */
                                        for (int i = 0; i < DataServer.sm_pszDisplayFormulas.Count; i++)
                                        {
                                            // Reverse formula search: the first entry whose Unit1
                                            // matches the new display units and whose Unit2
                                            // matches the engineering units is stored 1-based in
                                            // nRevDisplayConversion, for SetChannelData.
                                            if ((string.Compare(pszUnits.ToUpper(), DataServer.sm_pszDisplayUnit1.ElementAt(i).ToUpper()) == 0) &&
                                                (string.Compare(i_prstSetup.EngUnits.ToUpper(), DataServer.sm_pszDisplayUnit2.ElementAt(i).ToUpper()) == 0))
                                            {
                                                m_structChConfig.nRevDisplayConversion = (byte)(i + 1);
                                                break;
                                            }
                                        }

                                        // The display units replace szUnits only after the search,
                                        // which compares against the setup's EngUnits.
                                        m_structChConfig.szUnits = pszUnits;
                                    }
                                }

                                if (DataServer.sm_pszDisplayUnit2Alt.Count >= lIndex)
                                {
                                    if (!string.IsNullOrEmpty(DataServer.sm_pszDisplayUnit2Alt.ElementAt(lIndex - 1)))
                                    {
                                        m_structChConfig.szUnitsAlt = DataServer.sm_pszDisplayUnit2Alt.ElementAt(lIndex - 1);
                                    }
                                }
                            }
                        }
                    }
                }

                m_structChConfig.cstConfigTxt.szChannTag = i_prstSetup.TagName;

                // Engineering range in raw units with the final nNrDecs, e.g. 250.0 with 3
                // decimals gives 250000.
                m_structChConfig.csConfig.lEnginLow = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.EnginLow, m_structChConfig.nNrDecs);
                m_structChConfig.csConfig.lEnginHig = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.EnginHig, m_structChConfig.nNrDecs);

                cirIntRespEng.strIntRespLow = i_prstSetup.IntendRespLow;
                cirIntRespEng.strIntRespHigh = i_prstSetup.IntendRespHigh;
                cirIntRespEng.strIntRespSensorFail = i_prstSetup.IntendedRespSF;

                cirIntRespAlt.strIntRespLow = i_prstSetup.IntendRespLow_Alt;
                cirIntRespAlt.strIntRespHigh = i_prstSetup.IntendRespHigh_Alt;
                cirIntRespAlt.strIntRespSensorFail = i_prstSetup.IntendedRespSF_Alt;
            }
            return true;
        }

        /// <summary>
        /// Builds an ITEM_VALUE from a setup type and number, and a literal keeps i_lOrigValue cast
        /// to int. A board channel reference becomes an IO server reference by number when
        /// i_bUseIOServerChannels is set, and a parsed CHANNEL_TYPE otherwise. A number that does
        /// not parse, or any other source type, becomes literal 0.
        /// </summary>
        public static void SetItemInfo(uint i_ulType, uint i_ulItemNr, long i_lOrigValue, ref ITEM_VALUE o_ivItem, bool i_bUseLocalChannelNr, bool i_bUseIOServerChannels)
        {
            ENUM_DATASOURCE eds = (ENUM_DATASOURCE)i_ulType;
            switch (eds)
            {
                case ENUM_DATASOURCE.FROM_VALUE:
                    o_ivItem.nenumSource = (byte)ENUM_DATASOURCE.FROM_VALUE;
                    o_ivItem.uItem.lValue = (int)i_lOrigValue;
                    break;
                case ENUM_DATASOURCE.FROM_CHANNEL:
                    if (i_bUseIOServerChannels)
                    {
                        o_ivItem.nenumSource = (byte)ENUM_DATASOURCE.FROM_SERVERCHANNEL;
                        o_ivItem.uItem.ulItemNr = i_ulItemNr;
                    }
                    else if (MakeChannelType(i_ulItemNr, ref o_ivItem.uItem.ctItemNr, i_bUseLocalChannelNr))
                    {
                        o_ivItem.nenumSource = (byte)ENUM_DATASOURCE.FROM_CHANNEL;
                    }
                    else
                    {
                        o_ivItem.uItem.lValue = 0;
                        o_ivItem.nenumSource = (byte)ENUM_DATASOURCE.FROM_VALUE;
                    }
                    break;
                default:
                    o_ivItem.uItem.lValue = 0;
                    o_ivItem.nenumSource = (byte)ENUM_DATASOURCE.FROM_VALUE;
                    break;
            }
        }

        public virtual void SetItemInfo(ref ITEM_VALUE i_ivItemTypeAndNr, long i_lOrigValue, ref ITEM_VALUE o_ivItem, bool i_bUseLocalChannelNr, bool i_bUseIOServerChannels)
        {
            // Only the source type and ulItemNr are read from the linked setup entry.
            SetItemInfo((uint)i_ivItemTypeAndNr.nenumSource, i_ivItemTypeAndNr.uItem.ulItemNr, i_lOrigValue, ref o_ivItem, i_bUseLocalChannelNr, i_bUseIOServerChannels);
        }

        /// <summary>
        /// Numbers from 1000 to 99899 split into processor (thousands), board (hundreds) and
        /// channel (two digits), e.g. 7215 gives 7/2/15; they fail when the board digit is 9 or
        /// more. Any other non-zero number is local: processor 0, board = number / 100, channel =
        /// number % 100. For example, 250 gives 0/2/50 and 123456 gives 0/1234/56. Zero fails, and
        /// on a failed split the field that failed is set to 0xffff.
        /// </summary>
        public static bool SplitXPChannelNr(uint i_uiChannelNr, ref uint o_uiXprocessor, ref uint o_uiBoard, ref uint o_uiChannel)
        {
            if (i_uiChannelNr != 0)
            {
                if (i_uiChannelNr >= 1000 && i_uiChannelNr <= 99899)
                {
                    o_uiXprocessor = i_uiChannelNr / 1000;
                    if (o_uiXprocessor > 99)
                    {
                        o_uiXprocessor = 0xffff;
                        return false;
                    }

                    o_uiBoard = (i_uiChannelNr % 1000) / 100;
                    if (o_uiBoard >= 9)
                    {
                        o_uiBoard = 0xffff;
                        return false;
                    }

                    o_uiChannel = i_uiChannelNr % 100;
                    if (o_uiChannel >= 100)
                    {
                        o_uiChannel = 0xffff;
                        return false;
                    }
                }
                else
                {
                    o_uiXprocessor = 0;
                    o_uiBoard = i_uiChannelNr / 100;
                    o_uiChannel = (i_uiChannelNr % 100);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The long-update flag is reported once and then reset; later calls leave bLongUpdate in
        /// the record as the caller set it. The alarm delay is read from its item, so a literal
        /// stored with three decimals comes back unchanged, e.g. 5000 gives 5.
        /// </summary>
        public virtual bool UpdateChannelData(ref CHANUPDATERECORD o_pRecord)
        {
            if (IsChannelSettuped())
            {
                if (IsChannelLongUpdate())
                {
                    o_pRecord.bLongUpdate = 1;
                    ResetChannelLongUpdate();
                }
                o_pRecord.unAlarmType = m_structChConfig.unAlarmType;
                o_pRecord.dblAlarmDelay = GetValueFromItem(ref m_structChConfig.csConfig.ivAlarmDelay);
                return true;
            }
            return false;
        }

        public virtual bool UpdateChannelData(ref CHANUPDATERECORDIO o_pRecord)
        {
            return false;
        }

        public virtual void WarningChannelIsAlarmChannel()
        {
            m_structChConfig.bNotifyWarningAsAlarm = true;
        }

        /// <summary>
        /// Clears the warning-as-alarm override for report type 3 once no limit is active without
        /// inhibit and all four limit acks (0x0F) are set, or always when forced. For the
        /// four-limit schemes, the alarm server then rechecks its list.
        /// </summary>
        public virtual void WarningChannelIsWarningChannel(bool i_bForceUpdate = false)
        {
            if ((m_structChConfig.nReportType == 3 &&
                    (IsChannelStatusLimitActiveAndNotInhibited() == false &&
                    ((m_structChConfig.cvrChannelValue.usAck & 0x0F) == 0x0F))) ||
                    i_bForceUpdate)
            {
                m_structChConfig.bNotifyWarningAsAlarm = false;
                switch (m_structChConfig.csConfig.nSortLimits)
                {
                    case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH:
                    case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH:
                    case (byte)fca_SortLimitEntries.ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH:
                        theApp.m_pAlarmServer.CheckForDeletedChannelsInAlarmList();
                        break;
                }
            }
        }

        /// <summary>
        /// Convert display status to board status.
        /// </summary>
        /// <param name="i_uiStatusIn"></param>
        protected virtual void ConvertDisplayToBoardStatus(uint i_uiStatusIn, ref ushort o_usStatusOut)
        {
            // Status counterpart of ConvertDisplayToBoardAck: display bits 0 and 1 move to the
            // scheme's positions and bits from 0x10 up pass through. Positions a scheme does not
            // use stay 0, and the single-limit scheme drops both bits. Example,
            // ACCORD_WATT_STANDARD with input 0x03: 0x02 + 0x04 gives 0x06.
            bool bStatusDelayAct = ((i_uiStatusIn & 0x01) == 0x01);
            bool bStatusSkipAct = ((i_uiStatusIn & 0x02) == 0x02);

            o_usStatusOut = (ushort)(i_uiStatusIn & ~0x0Fu);
            switch (m_structChConfig.csConfig.nSortLimits)
            {
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_MAINHIGH: //ONLY_FIRST_IN
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH:
                    o_usStatusOut |= (ushort)((bStatusDelayAct ? 1 : 0) + (bStatusSkipAct ? 1 : 0) * 2);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINLOW_VERYLOW:
                case (byte)fca_SortLimitEntries.ACCORD_ONFI_MAINHIGH_VERYHIGH:
                case (byte)fca_SortLimitEntries.ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH:
                case (byte)fca_SortLimitEntries.ACCORD_WATT_STANDARD:
                    o_usStatusOut |= (ushort)((bStatusDelayAct ? 1 : 0) * 2 + (bStatusSkipAct ? 1 : 0) * 4);
                    break;
                case (byte)fca_SortLimitEntries.ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH:
                    o_usStatusOut |= (ushort)((bStatusDelayAct ? 1 : 0) * 4 + (bStatusSkipAct ? 1 : 0) * 8);
                    break;
            }
        }

        protected virtual void ConvertFBValueToChannelValue(ref MG_ES_CHANNEL_RECORD i_pmecrChanData, ref CHANNELVALUERECORD io_cvrChannelValue)
        {
            // Fieldbus record counterpart of ConvertIOValueToChannelValue, with the same scaling
            // and translations.
            io_cvrChannelValue.dblValue = ScaleValue(i_pmecrChanData.lValue);
            io_cvrChannelValue.usStatus = fStatusTranslate(i_pmecrChanData.unStatus);
            io_cvrChannelValue.usAck = fAcknowledgeTranslateInLine(i_pmecrChanData.unAckStatus);
        }

        /// <summary>
        /// Resets the processed alarm state on every call. Value, ack and status are cleared only
        /// for channels that do not retain their value, and only when i_bSetValueToZeroOnFail is
        /// set. The channel then ends fully acknowledged (0x7F) with status 0, which
        /// OnPropertiesChanged shows as LED off.
        /// </summary>
        public virtual void ForceZeroValue(bool i_bSetValueToZeroOnFail)
        {
            m_structChConfig.usAckStatus = 0x73;
            m_structChConfig.usAlarmStatus = 0x400;
            m_structChConfig.unAlarmType = 0;

            if (!(IsChannelFCMorRetainChannel()) && i_bSetValueToZeroOnFail)
            {
                m_structChConfig.cvrChannelValue.dblValue = 0;
                m_structVirtualChannelItems.dblValueIn = 0;
                m_structChConfig.cvrChannelValue.usAck = 0x7F;
                m_structChConfig.cvrChannelValue.usStatus = 0x80;
                m_structChConfig.cvrChannelValue.usStatus = 0;
                OnPropertiesChanged();
            }
        }

        /// <summary>
        /// Converts the internal status word back to the board byte. A set very-low bit (0x01)
        /// yields ST_BOARD_VLOW and suppresses LOW, so fStatusTranslate's 0x03 returns to 0x01.
        /// High and very high are ORed, so 0x0C gives 0x05 | 0x07 = 0x07, and the flags map one to
        /// one.
        /// </summary>
        protected virtual byte fStatusReverseTranslate(UInt16 usStatus)
        {
            int lVeryLow = ((usStatus & 0x01) == 0x01 ? 1 : 0);
            uint stLow = 0;
            if (lVeryLow > 0)
            {
                stLow = 0;
            }
            else
            {
                stLow = (uint)(((usStatus & 0x02) == 0x02 ? 1 : 0) * ST_BOARD_LOW);
            }

            uint stHigh = (uint)(((usStatus & 0x04) == 0x04 ? 1 : 0) * ST_BOARD_HIGH);
            uint stVHigh = (uint)(((usStatus & 0x08) == 0x08 ? 1 : 0) * ST_BOARD_VHIGH);
            uint stAve = (uint)(((usStatus & 0x20) == 0x20 ? 1 : 0) * ST_BOARD_AVERAGE);
            uint stNOTA = (uint)(((usStatus & 0x80) == 0x80 ? 1 : 0) * ST_BOARD_NOTAVAIL);
            uint stInh = (uint)(((usStatus & 0x200) == 0x200 ? 1 : 0) * ST_BOARD_INHIB);
            uint stSENF = (uint)(((usStatus & 0x40) == 0x40 ? 1 : 0) * ST_BOARD_SENSFA);
            uint stSkip = (uint)(((usStatus & 0x100) == 0x100 ? 1 : 0) * ST_BOARD_SKIP);

            return (byte)(lVeryLow | stLow | stHigh | stVHigh | stAve | stNOTA | stInh | stSENF | stSkip);
        }

        /// <summary>
        /// Board-form conversion used by CreateChannelRecordMessage; it matches the public
        /// GetChannelValue overload for CHANNELVALUERECORDIO.
        /// </summary>
        protected virtual void GetChannelDisplayData(ref CHANNELVALUERECORDIO o_cvrChanValue)
        {
            o_cvrChanValue.lValue = IOServer_cpp.Round_Value_MplBy_N(m_structChConfig.cvrChannelValue.dblValue, m_structChConfig.nNrDecs);
            o_cvrChanValue.unStatus = fStatusReverseTranslate(m_structChConfig.cvrChannelValue.usStatus);
            o_cvrChanValue.unAck = (byte)(NOACK_BOARD_ALL & ~fAcknowledgeReverseTranslate(m_structChConfig.cvrChannelValue.usAck));
        }

        /// <summary>
        /// Returns either the live value with only the level bits of the board status (&amp; 0x07),
        /// or the factory default with the status left untouched. The address is filled in both
        /// cases.
        /// </summary>
        protected virtual void GetChannelRetainData(ref CHANNELRETAINVALUE o_crvChanValue, bool i_bGetRetain = true)
        {
            o_crvChanValue.ctReference.nXProcNumber = (byte)m_structChConfig.uiXProcessor;
            o_crvChanValue.ctReference.nBoardNumber = (byte)m_structChConfig.uiBoard;
            o_crvChanValue.ctReference.nChannelNumber = (byte)m_structChConfig.uiChannel;

            if (i_bGetRetain)
            {
                o_crvChanValue.cvrRetainValueStatus.lValue = IOServer_cpp.Round_Value_MplBy_N(m_structChConfig.cvrChannelValue.dblValue, m_structChConfig.nNrDecs);
                o_crvChanValue.cvrRetainValueStatus.unStatus = (byte)(fStatusReverseTranslate(m_structChConfig.cvrChannelValue.usStatus) & 0x07);
            }
            else
            {
                o_crvChanValue.cvrRetainValueStatus.lValue = m_structChConfig.lFactoryDefault;
            }
        }

        protected virtual void GetConfigChannelLinkedItems(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels)
        {
            // Without a linked channel entry, SetConfigChannelLinkedItems stores the delays and
            // the decimal count as literals.
            ES_SETUP_LINKEDCHANNEL linkedChannel = i_prstSetup.GetLinkedChannel();
            if (linkedChannel != null)
            {
                this.SetConfigChannelLinkedItems(i_prstSetup, linkedChannel, i_bUseLocalNrs, i_bUseIOServerChannels);
            }
            else
            {
                this.SetConfigChannelLinkedItems(i_prstSetup, null, i_bUseLocalNrs, i_bUseIOServerChannels);
            }
        }

        /// <summary>
        /// Perform interpretation of ZalleLor special value format.
        /// XZZZ_sssss.sssss_mmmmm_hh_mm_XZZZ_sssss.sssss_DD_MM_YYYY_XZZZ_sssss.sssss_MM_DD_YYYY. 
        /// If won’t match perform listing as is.
        /// First character of each alternative format entry should start from “x” character, so if 
        /// scheduling format is “xx:xx:xx” next works will not correct as it could start with “-“ or 
        /// “+” signs.
        /// </summary>
        /// <param name="i_strFormat"></param>
        /// <param name="i_dblInputValue"></param>
        /// <returns></returns>
        protected virtual string GetSpecialValue(ref string i_strFormat, ref double i_dblInputValue)
        {
            // Renders the value's thousandths through a digit pattern read from right to left. 'x'
            // prints a digit but stops once the value is used up, 'X' always prints a digit, 'Z'
            // drops a digit and remembers it for rounding, "SS.sss" prints seconds, and other
            // characters are copied. If digits remain afterwards, the plain value with 3 decimals
            // is returned instead.
            string strOutput = string.Empty;

            bool bNegateConversion = false;

            bool bRoundOffSeconds = false;

            long lFormatIndex = i_strFormat.Length - 1;

            // Works in thousandths, rounded half away from zero and clamped to the long range,
            // e.g. 0.0426 gives 43.
            double dValue = i_dblInputValue * 1000;

            long lTimeValue;
            if (dValue >= 0)
            {
                dValue += 0.5;
                if (dValue > long.MaxValue)
                {
                    lTimeValue = long.MaxValue;
                }
                else
                {
                    lTimeValue = (long)dValue;
                }
            }
            else
            {
                dValue -= 0.5;
                if (dValue < long.MinValue)
                {
                    lTimeValue = long.MinValue;
                }
                else
                {
                    lTimeValue = (long)dValue;
                }
            }

            // Formats of five or more characters end in a four-character sign section such as
            // "+p-n". The character after the sign matching the value's sign goes out first, and
            // then the section is skipped. Example: "xX+p-n" gives "42p" for 0.042 and "42n" for
            // -0.042. For 4.2 (4200), the two digit positions cannot hold the value, so "0004.200"
            // is returned.
            if (lFormatIndex >= 0)
            {
                if (lFormatIndex >= 4)
                {
                    /* ignore + or - sign character */
                    byte ucSign;
                    if (lTimeValue < 0)
                    {
                        ucSign = 0x2D;
                    }
                    else
                    {
                        ucSign = 0x2B;
                    }
                    if (ucSign == i_strFormat[(int)lFormatIndex - 1])
                    {
                        strOutput = i_strFormat[(int)lFormatIndex].ToString();
                    }
                    else if (ucSign == i_strFormat[(int)lFormatIndex - 3])
                    {
                        strOutput = i_strFormat[(int)lFormatIndex - 2].ToString();
                    }
                    lFormatIndex -= 4;
                    lTimeValue = Math.Abs(lTimeValue);
                }
                // Shorter formats have no sign section; they keep the sign aside and prepend '-'
                // when the value is used up.
                if (lTimeValue < 0) //time can't be negative
                {
                    bNegateConversion = true;
                    lTimeValue = -lTimeValue;
                }

                do
                {
                    switch (i_strFormat[(int)lFormatIndex])
                    {
                        // 'x' is a suppressible digit: once nothing is left, it ends the output
                        // early, so leading positions stay blank.
                        case 'x':
                            if (bRoundOffSeconds)
                            {
                                lTimeValue += 1;
                                bRoundOffSeconds = false;
                            }
                            if (lTimeValue == 0)
                            {    /* last digit - prepend sign if any */
                                if (bNegateConversion)
                                {
                                    strOutput = strOutput.Insert(0, "-");
                                }
                                return strOutput;
                            }
                            if (bRoundOffSeconds)
                            {
                                lTimeValue += 1;
                                bRoundOffSeconds = false;
                            }
                            String sz = string.Format("{0}", (lTimeValue % 10));
                            strOutput = strOutput.Insert(0, sz);
                            lTimeValue /= 10;
                            break;
                        case 'X':
                            if (bRoundOffSeconds)
                            {
                                lTimeValue += 1;
                                bRoundOffSeconds = false;
                            }
                            sz = string.Format("{0}", (lTimeValue % 10));
                            strOutput = strOutput.Insert(0, sz);
                            lTimeValue /= 10;
                            break;
                        // 'Z' removes the lowest remaining digit. Only the last 'Z' read (the
                        // leftmost) decides the pending round-up, which the next 'x', 'X' or
                        // seconds group adds.
                        case 'Z':
                            if ((lTimeValue % 10L) >= 5)
                            {
                                bRoundOffSeconds = true;
                            }
                            else
                            {
                                bRoundOffSeconds = false;
                            }
                            lTimeValue /= 10;
                            break;
                        // A seconds group is an 's' preceded by "SS.ss", i.e. the pattern
                        // "SS.sss". The lowest five digits are taken as a fraction of 100000 and
                        // printed as seconds, e.g. 50000 gives 30 as "000030.000". An 's' without
                        // that prefix prints nothing.
                        case 's':
                            if ((i_strFormat[(int)lFormatIndex - 1] == 's') &&
                                      (i_strFormat[(int)lFormatIndex - 2] == 's') &&
                                      (i_strFormat[(int)lFormatIndex - 3] == '.') &&
                                      (i_strFormat[(int)lFormatIndex - 4] == 'S') &&
                                      (i_strFormat[(int)lFormatIndex - 5] == 'S'))
                            {
                                if (bRoundOffSeconds)
                                {
                                    lTimeValue += 1;
                                    bRoundOffSeconds = false;                                
                                }
                                double dblTemp = (lTimeValue % 100000);
                                dblTemp /= 100000.0;
                                dblTemp *= 60.0;
                                string szTemp = string.Format("{0:000000.000}", dblTemp);
                                strOutput = strOutput.Insert(0, szTemp);
                                lTimeValue /= 100000L;
                                lFormatIndex -= 5;
                            }
                            break;
                        default:
                            strOutput = strOutput.Insert(0, i_strFormat[(int)lFormatIndex].ToString());
                            break;
                    }
                } while (--lFormatIndex >= 0);

                if (lTimeValue == 0) /* completely done */
                {
                    if (bNegateConversion)
                    {
                        strOutput = strOutput.Insert(0, "-");
                    }
                    return strOutput;
                }
            }
            // Fallback used when the pattern cannot hold all digits or the format is empty.
            strOutput = string.Format("{0:0000.000}", i_dblInputValue);
            return strOutput;
        }

        /// <summary>
        /// Picks one of four status text tables (alarm or status, analog or digital) at the
        /// channel's status index. It copies the four texts in slot order normal, low, high, fail
        /// in the requested language, together with their colour indices.
        /// </summary>
        protected virtual void GetStatusText(bool i_bUseAltLang,
                                            bool i_bAlarm,
                                            bool i_bIsAnalog,
                                            uint i_uiStatusIndex,
                                            DATASERVERCONFIG i_pdscConfig,
                                            ref STATUSTEXTCLRECORD o_strStatText)
        {
            if ((i_uiStatusIndex < 16) && (i_pdscConfig != null))
            {
                STATUSTEXTRECORD refstrStatusText;

                if (i_bAlarm)
                {
                    if (i_bIsAnalog)
                    {
                        refstrStatusText = i_pdscConfig.arstxrAnalogAlarm[(int)i_uiStatusIndex];
                    }
                    else
                    {
                        refstrStatusText = i_pdscConfig.arstxrDigitalAlarm[(int)i_uiStatusIndex];
                    }
                }
                else
                {
                    if (i_bIsAnalog)
                    {
                        refstrStatusText = i_pdscConfig.arstxrAnalogStatus[(int)i_uiStatusIndex];
                    }
                    else
                    {
                        refstrStatusText = i_pdscConfig.arstxrDigitalStatus[(int)i_uiStatusIndex];
                    }
                }
                if (!i_bUseAltLang)
                {
                    o_strStatText.szStatus[0] = refstrStatusText.szNormal;
                    o_strStatText.szStatus[1] = refstrStatusText.szLow;
                    o_strStatText.szStatus[2] = refstrStatusText.szHigh;
                    o_strStatText.szStatus[3] = refstrStatusText.szFail;
                }
                else
                {
                    o_strStatText.szStatus[0] = refstrStatusText.szNormalAlt;
                    o_strStatText.szStatus[1] = refstrStatusText.szLowAlt;
                    o_strStatText.szStatus[2] = refstrStatusText.szHighAlt;
                    o_strStatText.szStatus[3] = refstrStatusText.szFailAlt;
                }
                o_strStatText.arunStatusColorIndex[0] = refstrStatusText.unClrNormalIndex;
                o_strStatText.arunStatusColorIndex[1] = refstrStatusText.unClrLowIndex;
                o_strStatText.arunStatusColorIndex[2] = refstrStatusText.unClrHighIndex;
                o_strStatText.arunStatusColorIndex[3] = refstrStatusText.unClrFailIndex;
            }
        }
        /// <summary>
        /// IO-record variant with the same table choice, except that colours are stored as packed
        /// RGB values from TranslateColor.
        /// </summary>
        protected virtual void GetStatusText(bool i_bUseAltLang,
                                            bool i_bAlarm,
                                            bool i_bIsAnalog,
                                            uint i_uiStatusIndex,
                                            DATASERVERCONFIG i_pdscConfig,
                                            ref STATUSTEXTCLRECORDIO o_strStatText)
        {
            if ((i_uiStatusIndex < 16) && (i_pdscConfig != null))
            {
                STATUSTEXTRECORD refstrStatusText;

                if (i_bAlarm)
                {
                    if (i_bIsAnalog)
                    {
                        refstrStatusText = i_pdscConfig.arstxrAnalogAlarm[(int)i_uiStatusIndex];
                    }
                    else
                    {
                        refstrStatusText = i_pdscConfig.arstxrDigitalAlarm[(int)i_uiStatusIndex];
                    }
                }
                else
                {
                    if (i_bIsAnalog)
                    {
                        refstrStatusText = i_pdscConfig.arstxrAnalogStatus[(int)i_uiStatusIndex];
                    }
                    else
                    {
                        refstrStatusText = i_pdscConfig.arstxrDigitalStatus[(int)i_uiStatusIndex];
                    }
                }
                if (!i_bUseAltLang)
                {
                    o_strStatText.szStatus[0] = refstrStatusText.szNormal;
                    o_strStatText.szStatus[1] = refstrStatusText.szLow;
                    o_strStatText.szStatus[2] = refstrStatusText.szHigh;
                    o_strStatText.szStatus[3] = refstrStatusText.szFail;
                }
                else
                {
                    o_strStatText.szStatus[0] = refstrStatusText.szNormalAlt;
                    o_strStatText.szStatus[1] = refstrStatusText.szLowAlt;
                    o_strStatText.szStatus[2] = refstrStatusText.szHighAlt;
                    o_strStatText.szStatus[3] = refstrStatusText.szFailAlt;
                }
                o_strStatText.uiStatusColor[0] = (uint)TranslateColor(refstrStatusText.unClrNormalIndex);
                o_strStatText.uiStatusColor[1] = (uint)TranslateColor(refstrStatusText.unClrLowIndex);
                o_strStatText.uiStatusColor[2] = (uint)TranslateColor(refstrStatusText.unClrHighIndex);
                o_strStatText.uiStatusColor[3] = (uint)TranslateColor(refstrStatusText.unClrFailIndex);
            }
        }

        /// <summary>
        /// Resolves items like GetValueFromItem, except that literals are scaled with this
        /// channel's nNrDecs, e.g. 2500 with 2 decimals gives 25.0; it serves the limit items.
        /// </summary>
        protected virtual double GetValueFromItemI(ref ITEM_VALUE i_ivItem)
        {
            switch ((ENUM_DATASOURCE)i_ivItem.nenumSource)
            {
                case ENUM_DATASOURCE.FROM_CHANNEL:
                    {
                        /* Channel from Board Processor */
                        Channel chan = theApp.m_pDataServer.GetLocationChannel(i_ivItem.uItem.ctItemNr);
                        if (chan != null)
                        {
                            return (chan.m_structChConfig.cvrChannelValue.dblValue);
                        }
                    }
                    break;
                case ENUM_DATASOURCE.FROM_SERVERCHANNEL:
                    {
                        /* Channel from IOSERVER */
                        Channel chan = theApp.m_pDataServer.GetLocationChannel(i_ivItem.uItem.ulItemNr);
                        if (chan != null)
                        {
                            return (chan.m_structChConfig.cvrChannelValue.dblValue);
                        }
                    }
                    break;
                case ENUM_DATASOURCE.FROM_VALUE:
                    return ScaleValue(i_ivItem.uItem.lValue);
            }
            return 0.0;
        }

        protected virtual bool IsChannelFCMChannel()
        {
            return false;
        }
        /// <summary>
        /// Returns the retain flag unless IsChannelFCMChannel is overridden, since the base class
        /// answers false there.
        /// </summary>
        protected virtual bool IsChannelFCMorRetainChannel()
        {
            return (IsChannelRetainChannel() || IsChannelFCMChannel());
        }

        protected virtual bool IsChannelDelayAfterInhibInMinutes()
        {
            return m_structChConfig.bAfterInhDelayMinutes;
        }
        protected virtual bool IsChannelExternalDriven()
        {
            return false;
        }
        protected virtual bool IsChannelPulseInputChannel()
        {
            return false;
        }
        public virtual bool IsChannelRetainChannel()
        {
            // Retain means bRetainValue is exactly 1.
            return (m_structChConfig.csConfig.bRetainValue == 1 ? true : false);
        }
        /// <summary>
        /// Integer form used by SetChannelData. It compares with the stored value scaled to nNrDecs
        /// and snaps io_lNewChannelValue to the threshold grid like the double overload, but leaves
        /// it as a raw integer.
        /// </summary>
        public virtual bool IsChannelValueChanged(ref int io_lNewChannelValue)
        {
            return IsChannelValueChanged(ref io_lNewChannelValue, m_structChConfig.cvrChannelValue.dblValue);
        }

        /// <summary>
        /// The same comparison against i_dblPrevValue, such as an input's last value.
        /// </summary>
        public bool IsChannelValueChanged(ref int io_lNewChannelValue, double i_dblPrevValue)
        {
            long lOldValue = IOServer_cpp.Round_Value_MplBy_N(i_dblPrevValue, m_structChConfig.nNrDecs);

            if (Math.Abs((double)io_lNewChannelValue - lOldValue) >= m_structChConfig.csConfig.usShowThreshold)
            {
                if (m_structChConfig.csConfig.usShowThreshold > 1)
                {
                    if (io_lNewChannelValue >= 0)
                    {
                        io_lNewChannelValue = ((io_lNewChannelValue + (m_structChConfig.csConfig.usShowThreshold / 2)) / m_structChConfig.csConfig.usShowThreshold) * m_structChConfig.csConfig.usShowThreshold;
                    }
                    else
                    {
                        // Negative values are rounded away from zero, e.g. -1234 with threshold 5
                        // gives -1235.
                        io_lNewChannelValue = ((io_lNewChannelValue - (m_structChConfig.csConfig.usShowThreshold / 2)) / m_structChConfig.csConfig.usShowThreshold) * m_structChConfig.csConfig.usShowThreshold;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive check against the configured engineering low and high; a NaN value fails both
        /// comparisons.
        /// </summary>
        public virtual bool IsValueWithinEngUnits(double i_dblCheckValue)
        {
            return ((i_dblCheckValue >= m_structChConfig.dblEnginLow) && (i_dblCheckValue <= m_structChConfig.dblEnginHigh));
        }

        /// <summary>
        /// Evaluates a display formula left to right with the current value written in for "Unit1"
        /// to three decimals. Operands go into a first and a second slot, and each operator sets
        /// the pending operation. A pair is computed as soon as brackets are balanced and the next
        /// character is an operator, a ')' or the end, and the result becomes the new first
        /// operand. Example: "Unit1*1.8+32" with 20 gives 20 * 1.8 = 36, then 36 + 32 = 68.
        /// </summary>
        protected virtual void RecalcWithFormula(int i_iIndex, ref double io_rdblUnitValue)
        {
            string strTemp, strMathVal1, strMathVal2;

            string gpsz = DataServer.sm_pszDisplayFormulas.ElementAt(i_iIndex - 1);

            // An empty formula leaves the value unchanged.
            if (string.IsNullOrEmpty(gpsz))
            {
                return;
            }

            strTemp = io_rdblUnitValue.ToString("F3");
            gpsz = gpsz.Replace("Unit1", strTemp);
            strMathVal1 = string.Empty;
            strMathVal2 = string.Empty;
            char gMathSign = '$';
            bool gbOpenB = false;
            bool gbCloseB = false;
            bool gbBracket = false;
            bool gbFirstNumber = true;
            bool gbCloseCalc = false;
            bool gbUseResult2 = false;
            double result1 = 0;
            double result2 = 0;
            int iIndex = gpsz.Length;
            int iTemp = 0;
            char gChar = '$';
            char gNegateChar = '$';

            for (int i = 0; i < iIndex; i++)
            {
                gChar = gpsz.ElementAt(i);
                /* If it's neagative sign (not minus) than add to number*/
                if (gChar == '-')
                {
                    // A minus that follows the start, a space, a bracket or an operator is a sign.
                    // It is appended to the operand being built and the loop moves to the next
                    // character, so it never becomes a subtraction.
                    if (i - 1 >= 0)
                    {
                        iTemp = gpsz.ElementAt(i - 1);
                    }
                    else
                        iTemp = ' ';
                    if (iTemp == ' ' || iTemp == '(' || iTemp == ')' || iTemp == '/' || iTemp == '+' || iTemp == '-' || iTemp == '*')
                    {
                        if (gbFirstNumber)
                        {
                            strMathVal1 += gChar;
                        }
                        else
                        {
                            strMathVal2 += gChar;
                        }
                        i++;
                        if (i >= iIndex)
                            break;
                        gChar = gpsz.ElementAt(i);
                    }
                }

                /* look forward to see if we have the closing parentheses to end of string */
                if (i + 1 < iIndex)
                {
                    iTemp = gpsz.ElementAt(i + 1);
                    if ((iTemp == '/' || iTemp == '+' || iTemp == '-' || iTemp == '*') && gbBracket && strMathVal1 != string.Empty && (strMathVal2 != string.Empty || (gChar >= '0' && gChar <= '9')))
                    {
                        gbCloseCalc = true;
                    }
                }
                else
                {
                    gbCloseCalc = true;
                }

                if (gChar == '/' || gChar == '+' || gChar == '-' || gChar == '*') //signs are also numbers (negative)
                {
                    gMathSign = gChar;
                    gbBracket = true;
                    gbFirstNumber = false;
                }
                if (gChar == '(')
                {
                    gbOpenB = true;  /* indicate that brackets are active */
                }
                if (gChar == ')')
                {
                    gbCloseB = true;   /* close brackets */
                    gbCloseCalc = true; /* if there is only one extra number after ')' a mathmatic operation should be done */
                }
                if ((gChar >= '0' && gChar <= '9') || gChar == '.')                 //signs are also numbers (negative)
                {
                    if (gbFirstNumber)
                    {
                        strMathVal1 += gChar;
                    }
                    else
                    {
                        strMathVal2 += gChar;
                    }
                }
                // Operands are combined only with brackets balanced. A result followed by another
                // '(' is parked in result2 together with the operator in front of that bracket,
                // and is combined as result2 op result1 once the bracket's own pair is computed.
                if ((gbOpenB == gbCloseB) && gMathSign != '$' && strMathVal1 != string.Empty && strMathVal2 != string.Empty && gbCloseCalc)
                {
                    double value1 = double.Parse(strMathVal1 == string.Empty ? "0.0" : strMathVal1);
                    double value2 = double.Parse(strMathVal2 == string.Empty ? "0.0" : strMathVal2);

                    switch (gMathSign)
                    {
                        case '-':
                            result1 = value1 - value2;
                            break;
                        case '+':
                            result1 = value1 + value2;
                            break;
                        case '*':
                            result1 = value1 * value2;
                            break;
                        case '/':
                            // Division by zero skips the operation and keeps the previous result1.
                            if (value2 != 0)
                            {
                                result1 = value1 / value2;
                            }
                            break;
                    }
                    gMathSign = '$';
                    strMathVal2 = string.Empty;

                    if (gbUseResult2)
                    {
                        switch (gNegateChar)
                        {
                            case '-':
                                result1 = result2 - result1;
                                break;
                            case '+':
                                result1 = result2 + result1;
                                break;
                            case '*':
                                result1 = result2 * result1;
                                break;
                            case '/':
                                result1 = result2 / result1;
                                break;
                        }
                    }

                    strMathVal1 = result1.ToString();
                    if (gpsz.IndexOf("(", i) > 0)
                    {
                        strMathVal1 = string.Empty;
                        gbFirstNumber = true;
                        result2 = result1;
                        gbUseResult2 = true;
                        i = gpsz.IndexOf("(", i);
                        gNegateChar = gpsz.ElementAt(i - 1);
                        i--;
                    }
                    else
                    {
                        gbUseResult2 = false;
                    }
                    gbBracket = false;
                    gbOpenB = false;
                    gbCloseB = false;
                    gbCloseCalc = false;
                }
                else if (gbCloseCalc == true)
                {
                    // A closing point without a complete pair ends evaluation and leaves the value
                    // unchanged.
                    return;
                }
            }
            io_rdblUnitValue = result1;
        }

        /// <summary>
        /// Integer variant for values with three fixed decimals: 12345 is evaluated as 12.345 and
        /// stored back with 3 decimals.
        /// </summary>
        protected virtual void RecalcWithFormula(int i_iIndex, ref int io_rlUnitValue)
        {
            double dblValue = io_rlUnitValue / 1000.0;
            RecalcWithFormula(i_iIndex, ref dblValue);
            io_rlUnitValue = IOServer_cpp.Round_Value_MplBy_N(dblValue, 3);
        }

        /// <summary>
        /// Restores nChannelType from the configured type, replacing the diagnostic marker 9.
        /// </summary>
        public virtual void ResetChannelSystemDiagnostic()
        {
            m_structChConfig.nChannelType = m_structChConfig.csConfig.nUtype;
        }

        /// <summary>
        /// This function is used to convert from display unit with decimal conversion
        /// defined during configuration (nNrDecs) to display unit with 3 decimals.  
        /// </summary>
        /// <param name="i_lInputValue"></param>
        /// <returns></returns>
        protected virtual double ScaleValue(int i_lInputValue)
        {
            // Every decimal count above 2 divides by 1000. For example, 1234 gives 1234, 123.4,
            // 12.34 or 1.234 for 0, 1, 2 or 3 decimals.
            switch (m_structChConfig.nNrDecs)
            {
                case 0:
                    return (i_lInputValue);
                case 1:
                    return (i_lInputValue / 10.0);
                case 2:
                    return (i_lInputValue / 100.0);
                default:
                    return (i_lInputValue / 1000.0);
            }
        }

        /// <summary>
        /// Inverse of ScaleValue that truncates toward zero instead of rounding, e.g. 1.2349 with 3
        /// decimals gives 1234.
        /// </summary>
        protected virtual int ReverseScaleValue(double i_dInputValue)
        {
            switch (m_structChConfig.nNrDecs)
            {
                case 0:
                    return ((int)i_dInputValue);
                case 1:
                    return ((int)(i_dInputValue * 10.0));
                case 2:
                    return ((int)(i_dInputValue * 100.0));
                default:
                    return ((int)(i_dInputValue * 1000.0));
            }
        }

        /// <summary>
        /// Fills the alarm delay, delay after inhibit and decimal-count items. Delays are stored
        /// with three fixed decimals so that GetValueFromItem returns them unchanged, e.g. 5 gives
        /// 5000. The decimal count is capped at nNrDecs, e.g. NrOfDec 4 with 3 gives 3.
        /// </summary>
        protected virtual void SetConfigChannelLinkedItems(ChannelSetting i_prstSetup, ES_SETUP_LINKEDCHANNEL i_peslcSetupLinked, bool i_bUseLocalNrs, bool i_bUseIOServerChannels)
        {
            if (i_prstSetup != null)
            {
                int lTemp = i_prstSetup.NrOfDec;

                if (lTemp > m_structChConfig.nNrDecs)
                {
                    lTemp = m_structChConfig.nNrDecs;
                }

                if (i_peslcSetupLinked != null)
                {
                    SetItemInfo(ref i_peslcSetupLinked.m_ivConAlarmDelay,
                                IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.AlarmDelay, 3),
                                ref m_structChConfig.csConfig.ivAlarmDelay,
                                i_bUseLocalNrs,
                                i_bUseIOServerChannels);

                    // With a linked entry, the minute flag is set only when the item stayed a
                    // literal and the unit text is "MIN"; without one, the unit text alone
                    // decides.
                    if ((IsFromItemValue(ref m_structChConfig.csConfig.ivAlarmDelay)) && (i_prstSetup.AlarmDelayUnit.ToUpper().CompareTo("MIN") == 0))
                    {
                        m_structChConfig.bAlarmDelayMinutes = true;
                    }
                    else
                    {
                        m_structChConfig.bAlarmDelayMinutes = false;
                    }

                    SetItemInfo(ref i_peslcSetupLinked.m_ivConInhibitDelay, 
                                IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.AfterInhibitor, 3),
                                ref m_structChConfig.csConfig.ivAfterInhDelay, 
                                i_bUseLocalNrs, 
                                i_bUseIOServerChannels);

                    if ((IsFromItemValue(ref m_structChConfig.csConfig.ivAfterInhDelay)) && (i_prstSetup.AfterInhibitorUnit.ToUpper().CompareTo("MIN") == 0))
                    {
                        m_structChConfig.bAfterInhDelayMinutes = true;
                    }
                    else
                    {
                        m_structChConfig.bAfterInhDelayMinutes = false;
                    }

                    this.SetItemInfo(ref i_peslcSetupLinked.m_ivConNrOfDec, lTemp, ref m_structChConfig.csConfig.ivDispScale, i_bUseLocalNrs, i_bUseIOServerChannels);
                }
                else
                {
                    SetItemInfoLocal(IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.AlarmDelay, 3), ref m_structChConfig.csConfig.ivAlarmDelay);
                    if (i_prstSetup.AlarmDelayUnit.ToUpper().CompareTo("MIN") == 0)
                    {
                        m_structChConfig.bAlarmDelayMinutes = true;
                    }
                    else
                    {
                        m_structChConfig.bAlarmDelayMinutes = false;
                    }

                    SetItemInfoLocal(IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.AfterInhibitor, 3), ref m_structChConfig.csConfig.ivAfterInhDelay);
                    if (i_prstSetup.AfterInhibitorUnit.ToUpper().CompareTo("MIN") == 0)
                    {
                        m_structChConfig.bAfterInhDelayMinutes = true;
                    }
                    else
                    {
                        m_structChConfig.bAfterInhDelayMinutes = false;
                    }

                    SetItemInfoLocal(lTemp, ref m_structChConfig.csConfig.ivDispScale);
                }
            }
        }

        protected virtual void SetGroupActive(int iGroupNumber)
        {
            // The group server updates giGroups in place through the ref argument.
            Groups.GroupServer.SetGroupActive(iGroupNumber, ref m_structChConfig.giGroups);
        }

        /// <summary>
        /// Keeps the live value and the retain value in step for retain and FCM channels, and
        /// decides when to ask the application to store the retain value. Every comparison goes
        /// through IsChannelValueChanged, so changes below the show threshold are ignored and
        /// accepted values are snapped.
        /// </summary>
        public virtual void SetChannelFCMorRetainValue(double i_cdblNewRetainValue, ENUM_SOURCE_RETAINVAL i_cbSourceIndex)
        {
            bool bSave = false;
            double dblNewValue = i_cdblNewRetainValue;

            // From the cross processor, a change is accepted unless a client has modified the
            // value and the channel is driven externally; in that case the cached value is forced
            // back out. Accepting after a client change also requests a save and clears the
            // modified flag, while an unchanged value only clears the flag.
            if (i_cbSourceIndex == ENUM_SOURCE_RETAINVAL.RETAIN_SOURCE_XPROCESSOR)
            {
                if (IsChannelValueChanged(ref dblNewValue, ref m_structChConfig.cvrChannelValue.dblValue))
                {
                    if (IsChannelRetainValueModified() == false)
                    {
                        m_structChConfig.cvrChannelValue.dblValue = dblNewValue;
                        m_structVirtualChannelItems.dblValueIn = dblNewValue;
                    }
                    else if (IsChannelExternalDriven() == false)
                    {
                        m_structChConfig.cvrChannelValue.dblValue = dblNewValue;
                        m_structVirtualChannelItems.dblValueIn = dblNewValue;
                        bSave = true;
                        m_structChConfig.bRetainValueModifiedClient = false;
                    }
                    else
                    {
                        // Externaly driven, reset value to last current value due to PLC FG
                        // Force value back to current server cached value that will be updated to 
                        // PLC during processing later.
                        ForceData(ref m_structChConfig.cvrChannelValue.dblValue);
                    }
                }
                else
                {
                    m_structChConfig.bRetainValueModifiedClient = false;
                }

                // The retain copy follows the processor value only while no client change is
                // pending.
                if ((IsChannelRetainValueModified()) == false && IsChannelValueChanged(ref dblNewValue, ref m_structChConfig.dblRetainValue))
                {
                    m_structChConfig.dblRetainValue = dblNewValue;
                    bSave = true; // That is updated in the loop for each board on first secont
                }
            }
            else
            {
                // From any other source, the retain value is updated first, and every source
                // except PAL requests a save. Any change to the live value marks it as modified by
                // a client.
                if (IsChannelValueChanged(ref dblNewValue, ref m_structChConfig.dblRetainValue) == true)
                {
                    m_structChConfig.dblRetainValue = dblNewValue;
                    if (i_cbSourceIndex != ENUM_SOURCE_RETAINVAL.RETAIN_SOURCE_PAL)
                    {
                        bSave = true; // That is updated in the loop for each board on first seconds
                    }
                }

                if (IsChannelValueChanged(ref dblNewValue, ref m_structChConfig.cvrChannelValue.dblValue))
                {
                    m_structChConfig.bRetainValueModifiedClient = true;
                    m_structChConfig.cvrChannelValue.dblValue = dblNewValue;
                    m_structVirtualChannelItems.dblValueIn = dblNewValue;
                }
            }

            if (IsChannelRetainChannel() & bSave && !IsChannelRetainValueUpdatePending())
            {
                /* This variable stores information that RetainValue is in process to be stored into SQLite DB.
                 * During this process we have 100%CPU usage of IOServer and recursion of Function call before SQLite DB closed.
                 * Some channels buffer has to be handled properly, otherwise function recursion will crash IOServer.
                 * This is temporary solution until SQLite call will be time-shared or additional thread will be added.
                 * */
                m_structChConfig.bRetainValueUpdatePending = true;
                // Request of RetainValue change - informs IOServer to save to DB, so triggers GUI to change color
                theApp.SaveRetainValueChange(m_structChConfig.uiChannelNr, m_structChConfig.cvrChannelValue.dblValue);
                m_structChConfig.bRetainValueUpdatePending = false;
            }
        }

        public virtual void SetChannelSystemDiagnostic()
        {
            m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_DIAGNOSTIC;
        }

        protected void SetItemInfoLocal(int i_lOrigValue, ref ITEM_VALUE o_ivItem)
        {
            o_ivItem.nenumSource = (byte)ENUM_DATASOURCE.FROM_VALUE;
            o_ivItem.uItem.lValue = i_lOrigValue;
        }

        /// <summary>
        /// Packs red, green and blue into the low, middle and high bytes, e.g. index 3 (255, 255,
        /// 0) gives 0x00FFFF. Unknown indices give black, 0.
        /// </summary>
        protected virtual int TranslateColor(int lColorIndex)
        {
            Func<byte, byte, byte, int> d = (r, g, b) => r | (g << 8) | (b << 16);

            switch (lColorIndex)
            {
                case 1:
                    return d(255, 0, 0);
                case 2:
                    return d(0, 255, 0);
                case 3:
                    return d(255, 255, 0);
                case 4:
                    return d(0, 0, 255);
                case 5:
                    return d(255, 0, 255);
                case 6:
                    return d(0, 255, 255);
                case 7:
                    return d(255, 255, 255);
                default:
                    return d(0, 0, 0);
            }
        }

        /// <summary>
        /// The timestamp is refreshed only for a new alarm; the update is passed to the application
        /// in both cases.
        /// </summary>
        protected virtual void UpdateChannelValue(bool i_bNewAlarm)
        {
            if (i_bNewAlarm)
            {
                m_structChConfig.cvrChannelValue.ullTimeStamp = GetDateTimeOfChange();
            }
            theApp.ProcessChannelUpdate(this, false);
        }

        /// <summary>
        /// Converts a board status byte to the internal status word. Flag bits map one to one, and
        /// the encoded level in the low three bits becomes limit bits. Very low sets both 0x01 and
        /// 0x02, and very high sets both 0x04 and 0x08; level codes 0, 2, 4 and 6 set none.
        /// Example: 0x47 gives 0x40 | 0x0C = 0x4C.
        /// </summary>
        private UInt16 fStatusTranslate(byte i_nStatus)
        {
            UInt16 usStatus = 0;

            byte nTempStatus = i_nStatus;

            if ((i_nStatus & (byte)ST_BOARD_AVERAGE) > 0)
            {
                usStatus |= 0x20;
            }
            if ((nTempStatus & (byte)ST_BOARD_NOTAVAIL) > 0)
            {
                usStatus |= 0x80;
            }
            if ((nTempStatus & (byte)ST_BOARD_INHIB) > 0)
            {
                usStatus |= 0x200;
            }
            if ((nTempStatus & (byte)ST_BOARD_SENSFA) > 0)
            {
                usStatus |= 0x40;
            }
            if ((nTempStatus & (byte)ST_BOARD_SKIP) > 0)
            {
                usStatus |= 0x100;
            }

            switch (nTempStatus & (byte)ST_BOARD_STATUS_MASK)
            {
                case ST_BOARD_VLOW:
                    usStatus |= 0x03;
                    break;
                case ST_BOARD_LOW:
                    usStatus |= 0x02;
                    break;
                case ST_BOARD_HIGH:
                    usStatus |= 0x04;
                    break;
                case ST_BOARD_VHIGH:
                    usStatus |= 0x0C;
                    break;
            }
            return usStatus;
        }

        /// <summary>
        /// The board byte lists unacknowledged conditions, so it is inverted before mapping, and a
        /// cleared NOACK bit sets the matching ack bit. Bit 0x10 is always set. Example: 0x04 (low
        /// unacknowledged) gives 0x7D, every ack bit except 0x02.
        /// </summary>
        public UInt16 fAcknowledgeTranslateInLine(byte nAck)
        {
            int nAckVLow = ((((byte)~nAck) & NOACK_BOARD_VLOW) == NOACK_BOARD_VLOW ? 1 : 0);
            uint nAckLow = (uint)(((((byte)~nAck) & NOACK_BOARD_LOW) == NOACK_BOARD_LOW ? 1 : 0) * 0x02);
            uint nAckAverage = (uint)(((((byte)~nAck) & NOACK_BOARD_AVERAGE) == NOACK_BOARD_AVERAGE ? 1 : 0) * 0x20);
            uint nAckHigh = (uint)(((((byte)~nAck) & NOACK_BOARD_HIGH) == NOACK_BOARD_HIGH ? 1 : 0) * 0x04);
            uint nAckVHigh = (uint)(((((byte)~nAck) & NOACK_BOARD_VHIGH) == NOACK_BOARD_VHIGH ? 1 : 0) * 0x08);
            uint nAckSensFail = (uint)(((((byte)~nAck) & NOACK_BOARD_SENSFA) == NOACK_BOARD_SENSFA ? 1 : 0) * 0x40);

            return (ushort)(nAckVLow | nAckLow | nAckHigh | nAckVHigh | nAckAverage | 0x10 | nAckSensFail);
        }

        /// <summary>
        /// Types 1, 2, 4, 5 and 6 count as analog, including type 2, which setup type 7 is stored
        /// as.
        /// </summary>
        private static bool fIsChannelAnalog(byte i_unChannelType)
        {
            switch (i_unChannelType)
            {
                case 1:
                case 2:
                case 4:
                case 5:
                case 6:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Derives the LED state from the ack word and status. Exactly 0x7F means fully
        /// acknowledged, giving off with status 0 and steady on otherwise; any other ack word
        /// blinks.
        /// </summary>
        protected virtual void OnPropertiesChanged()
        {
            if (m_structChConfig.cvrChannelValue.usAck == 127 && m_structChConfig.cvrChannelValue.usStatus == 0)
            {
                LedStatus = LedStateType.LED_STATE_OFF;
            }
            else if (m_structChConfig.cvrChannelValue.usAck == 127 && m_structChConfig.cvrChannelValue.usStatus != 0)
            {
                LedStatus = LedStateType.LED_STATE_ON;
            }
            else if (m_structChConfig.cvrChannelValue.usAck != 127)
            {
                LedStatus = LedStateType.LED_STATE_BLINKING;
            }
        }

        public virtual void HandleCANMessage(Libs.PraxisCAN.Messages.PraxisCANIOPointDataSafeMessage iopoint)
        {

        }

        /// <summary>
        /// Setting the value always raises PropertyChanged, even when it is unchanged.
        /// </summary>
        public LedStateType LedStatus
        {
            get
            {
                return ledStatus;
            }
            set
            {
                this.ledStatus = value;
                NotifyPropertyChanged("LedStatus");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one event per name, checking for subscribers each time.
        /// </summary>
        protected void NotifyPropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnPropertyChanged(string propertyName )
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Refills the shared record's address bytes and its board-form value, status and
        /// not-acknowledged byte on every call. A caller keeping an earlier result sees it change.
        /// </summary>
        public ChannelDataMessage CreateChannelRecordMessage()
        {
            channelDataRecord.BoardNumber = (byte)m_structChConfig.uiBoard;
            channelDataRecord.ChannelNumber  = (byte)m_structChConfig.uiChannel;
            channelDataRecord.ProcessorNumber = (byte)m_structChConfig.uiXProcessor;

            CHANNELVALUERECORDIO channelvaluerecordio = new CHANNELVALUERECORDIO();
            GetChannelDisplayData(ref channelvaluerecordio);
            
            channelDataRecord.Value = channelvaluerecordio.lValue;
            channelDataRecord.Status = channelvaluerecordio.unStatus;
            channelDataRecord.AckStatus = channelvaluerecordio.unAck;
            
            return channelDataRecord;
        }

        public virtual void OnRemoteChannelChanged(string propertyName)
        {
            // Only the "ChannelUpdated" notification reprocesses the virtual channel, and it does
            // so without forcing a send.
            if (propertyName == "ChannelUpdated")
            {
                ProcessVirtualChannel(false);
            }
        }

        /// <summary>
        /// Adds one parameter entry numbered with this channel's local channel number, cast to 16
        /// bits.
        /// </summary>
        protected void AddIOPointProperties(List<IOPoint> iopoints, ParameterID parameterID, uint value)
        {
            iopoints.Add(
                new IOPoint()
                {
                    Number = (UInt16)m_structChConfig.uiChannel,
                    ParameterID = (UInt16)parameterID,
                    Value = value
                });
        }
    }

}
