/*
 * Models one IO board on a CAN bus. It keeps up to 100 channel slots built from channel settings,
 * watches the board's keep-alive messages to move it between Starting, Good and Down, and on
 * reaching Good runs a background task that downloads per-point configuration to the IO module in
 * stages. Channel value and LED changes reach the board through each channel's PropertyChanged
 * event, but only once the download has finished. CAN handlers and the download task share
 * DownloadInfo.State: the handlers reset it to the start when the board goes down, and the task's
 * loop then begins again from the version check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libs.PraxisCAN;
using Libs.PraxisCAN.Messages;
using ZalleLor.DotNet.IOServer.Alarms;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;
using static ZalleLor.DotNet.IOServer.IOServerApp;

namespace ZalleLor.DotNet.IOServer.Boards
{
    public partial class Board
    {
        /// <summary>
        /// Board type codes compared against BoardSetting.BoardType in ConvertPALtoIOBoardType;
        /// BoardConfig.uiBoardType keeps the raw code and the hardware type byte is derived from
        /// it.
        /// </summary>
        public const int BOARD_NONE = 0;
        public const int BOARD6030800 = 6030800;
        public const int BOARD6030801 = 6030801;
        public const int BOARD6030802 = 6030802;
        public const int BOARD6030803 = 6030803;
        public const int BOARD6030804 = 6030804;
        public const int BOARD6030805 = 6030805;
        public const int BOARD6032800 = 6032800;
        public const int BOARD6034800 = 6034800;
        public const int BOARD6034801 = 6034801;
        public const int BOARD6034802 = 6034802;
        public const int BOARD6034804 = 6034804;
        public const int BOARD6034805 = 6034805;
        public const int BOARD6049800 = 6049800;
        public const int BOARDXP_4E = 6010811;
        public const int BOARDTFT1PANEL = 6022640;
        public const int BOARDTFT2PANEL = 930980;
        public const int BOARDTFT3PANEL = 6020681;
        public const int BOARDTFT4PANEL = 919009;
        public const int BOARDXPTCP = 6010810;
        public const int BOARD930920 = 930920;
        public const int BOARD930930 = 930930;
        public const int BOARD930940 = 930940;
        public const int BOARD930950 = 930950;
        public const int BOARD930960 = 930960;
        public const int BOARD930970 = 930970;
        public const int BOARDLCD_4E = 930962;

        /// <summary>
        /// A board in Starting or Good whose last keep-alive is more than 4 * 1000 ticks of
        /// Generic.GetTickCount old is taken down by SendKeepAlive.
        /// </summary>
        public const int KEEPALIVE_TIMEOUT = 4 * 1000;
        /// <summary>
        /// Used both as the reply timeout for each SendPropertyToIOPoint request and as the initial
        /// sleep in ConfigureBoard, so it is in milliseconds.
        /// </summary>
        public const int REPLY_TIMEOUT = 1 * 1000;

        public const int MAX_DOWNLOAD_IOM_36DIO_CHANNELS_PER_STAGE = 9;
        private const int MAX_DOWNLOAD_IOM_24AI_CHANNELS_PER_STAGE = 6;
        private const int MAX_DOWNLOAD_IOM_24MIX_CHANNELS_PER_STAGE = 6;
        /// <summary>
        /// Stage width of Download_36DI_IOModule: 12 points per pass, with the last pass capped at
        /// point 41.
        /// </summary>
        private const int MAX_DOWNLOAD_IOM_36DI_CHANNELS_PER_STAGE = 12;

        #region protected vars (as FileMemberAccessType_Protected)
        /// <summary>
        /// Slots are indexed by ChannelSetting.ChannelNumber, and the downloads use the same index
        /// as the IO point number. A null slot means no channel, which every loop here skips.
        /// </summary>
        protected Channel[] ChannelCollection = new Channel[100];
        /// <summary>
        /// Holds the board number, XProcessor number, raw board type, fail flag and the plugin
        /// settings (hardware type, software type, skip flag) that the rest of the class reads.
        /// </summary>
        public BOARDCONFIG BoardConfig;
        #endregion

        /// <summary>
        /// One bit per channel type code, used to build the channelTypeMask arguments: a type code
        /// of 3 gives 1 &lt;&lt; 3 = 8, and OR-ing two codes 1 and 3 gives 10.
        /// </summary>
        private int RANGE_MASK(int _Type)
        {
            return 1 << _Type;
        }

        /// <summary>
        /// Board settings are applied first so the board number and hardware type are known when
        /// the channels are built. Channels are configured without local numbers, XProcessor or
        /// channel pool.
        /// </summary>
        public Board(BoardSetting boardConfig, IEnumerable<ChannelSetting> channelsConfig, IPraxisCANChannel canChannel = null)
        {
            SetConfigBoard(boardConfig);
            // Assigned before the channel loop because SetConfigChannel uses it for the alarm
            // server on its failure paths and for ProcessChannelUpdate.
            ioServerApp = IOServerApp.Instance;
            keepAliveMessage = new PraxisCANKeepAliveMessage();

            foreach (ChannelSetting c in channelsConfig)
            {
                SetConfigChannel(c, false, null, 0);
            }

            // Board number 0 has no CAN link: canChannel stays null, so every Transmit and
            // CancelRequests call below is skipped by the null-conditional.
            if (BoardConfig.uiBoardNr != 0)
            {
                this.canChannel = canChannel;
                BoardState = BoardState.Starting;
                // Both times start now, so the keep-alive timeout in SendKeepAlive counts from
                // construction while the board is Starting.
                startOfUptimeMilliseconds = Generic.GetTickCount();
                lastKeepaliveReceiveTime = startOfUptimeMilliseconds;
                DownloadInfo = new BoardDownloadInfo();
            }
            else
            {
                // DownloadInfo is created and marked finished before BoardState is set, because
                // setting Good goes through the property setter, which can start ConfigureBoard on
                // another thread that reads DownloadInfo.
                DownloadInfo = new BoardDownloadInfo();
                DownloadInfo.State = BoardDownloadState.DOWNLOAD_FINISHED;
                BoardState = BoardState.Good;
            }
        }

        #region public member functions (as FileMemberAccessType_Global)
        /// <summary>
        /// Runs each present channel's virtual processing with argument true; empty slots are
        /// skipped.
        /// </summary>
        public void ProcessAllChannel()
        {
            foreach (var channel in ChannelCollection)
            {
                channel?.ProcessVirtualChannel(true);
            }
        }

        /// <summary>
        /// Returns null both for an index of 100 or more and for an empty slot, so callers such as
        /// ConfigureBoardChannelRange treat both as "no channel".
        /// </summary>
        public virtual Channel GetLocationChannel(uint i_uiChannel)
        {
            if (i_uiChannel < ChannelCollection.Length)
            {
                return ChannelCollection.ElementAt((int)i_uiChannel);
            }

            return null;
        }

        /// <summary>
        /// The flag is 1 when the board setting is Disable, as written by SetConfigBoard.
        /// </summary>
        public virtual bool GetSkipBoardHandling()
        {
            return BoardConfig.bcpBoardConfig.bSkipBoardHandling == 1;
        }
        #endregion

        #region protected member functions (as FileMemberAccessType_Protected)

        /// <summary>
        /// Maps the configured board type code to the hardware type byte. Several types also copy
        /// SwID into the software type; type 255 becomes a virtual board, and unknown codes take
        /// HwID and SwID straight from the settings.
        /// </summary>
        protected virtual void ConvertPALtoIOBoardType(BoardSetting i_prstBoardSetup)
        {
            BoardConfig.uiBoardType = (uint)i_prstBoardSetup.BoardType;

            switch (i_prstBoardSetup.BoardType)
            {
                case 255:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.IT_VIRT_BOARD;
                    break;
                case BOARD6030800:
                case BOARD6030801:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_SSDO;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARD6030802:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_WIPER;
                    break;
                case BOARD6030803:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_18_DI_18_DO;
                    break;
                case BOARD6030804:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_SSDO_ID;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARD6030805:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_BNWAS;
                    break;
                case BOARD6032800:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_36_DI;
                    break;
                case BOARD6034800:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_AI;
                    break;
                case BOARD6034801:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED;
                    break;
                case BOARD6034802:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_PMS;
                    break;
                case BOARD6034804:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_AFAS;
                    break;
                case BOARD6034805:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_CFAS;
                    break;
                case BOARD6049800:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_XP_2E;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARD930920:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_16_ALM_PANEL;
                    break;
                case BOARD930930:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_NAVL_PANEL;
                    break;
                case BOARD930940:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_FIREALM_PANEL;
                    break;
                case BOARD930950:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_WINW_PANEL;
                    break;
                case BOARD930960:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_LCDOP_PANEL;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARD930970:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_BNWAS_PANEL;
                    break;
                case BOARDTFT1PANEL:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_TFT1_PANEL;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARDTFT2PANEL:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_TFT2_PANEL;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARDTFT3PANEL:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_TFT3_PANEL;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARDTFT4PANEL:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_TFT4_PANEL;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARDXPTCP:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_XPTCP;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARDXP_4E:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_XP_4E;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                case BOARDLCD_4E:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)ENUM_IOBOARD_IOTYPE.EN_IT_LCDOP_4E_PANEL;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
                // Any code not listed keeps the setting's own hardware and software IDs, truncated
                // to a byte by the casts.
                default:
                    BoardConfig.bcpBoardConfig.unHardwareType = (byte)i_prstBoardSetup.HwID;
                    BoardConfig.bcpBoardConfig.unSoftwareType = (byte)i_prstBoardSetup.SwID;
                    break;
            }
        }

        /// <summary>
        /// Passes the flag through to each present channel's ForceZeroValue; empty slots are
        /// skipped.
        /// </summary>
        protected virtual void ForceZeroValues(bool i_bSetValueToZeroOnFail)
        {
            for (int i = 0; i < ChannelCollection.Length; i++)
            {
                Channel l_cChannel = ChannelCollection[i];
                if (l_cChannel != null)
                {
                    l_cChannel.ForceZeroValue(i_bSetValueToZeroOnFail);
                }
            }
        }

        /// <summary>
        /// Hands out the plugin part of BoardConfig through the ref parameter; the incoming value
        /// is ignored.
        /// </summary>
        protected virtual void GetBoardDLLItems(ref BOARDCONFIGPLUGIN o_bcpConfig)
        {
            o_bcpConfig = BoardConfig.bcpBoardConfig;
        }

        /// <summary>
        /// A skipped board never reports failure, whatever bFail holds; otherwise only the
        /// BOARD_IS_FAIL value counts.
        /// </summary>
        protected virtual bool GetBoardFailStatus()
        {
            return BoardConfig.bcpBoardConfig.bSkipBoardHandling <= 0 && BoardConfig.bFail == (int)FAIL_TYPE.BOARD_IS_FAIL;
        }

        /// <summary>
        /// Stops at the first channel that is active and set up; an all-empty collection gives
        /// false.
        /// </summary>
        protected virtual bool HasActiveChannels()
        {
            for (int i = 0; i < ChannelCollection.Length; i++)
            {
                Channel l_cChannel = ChannelCollection.ElementAt(i);
                if (l_cChannel != null && l_cChannel.IsChannelActiveSetupped())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both the range and the slot are checked: 100 gives false, and so does 5 when slot 5 is
        /// empty.
        /// </summary>
        protected virtual bool IsNumberOfChannelValid(uint uiChannelNr)
        {
            if (uiChannelNr < ChannelCollection.Length && ChannelCollection[uiChannelNr] != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the system diagnostic on each present channel.
        /// </summary>
        protected virtual void ResetChannelSystemDiagnosics()
        {
            for (int i = 0; i < ChannelCollection.Length; i++)
            {
                Channel l_cChannel = ChannelCollection[i];
                if (l_cChannel != null)
                {
                    l_cChannel.ResetChannelSystemDiagnostic();
                }
            }
        }

        /// <summary>
        /// Ignored while board handling is skipped. Only a failure with the report flag set zeroes
        /// the values and reports the active channels as unavailable; a board that is OK again
        /// makes its channels available.
        /// </summary>
        protected virtual void SetBoardFailStatus(bool i_bFail, bool i_bReportChannelsNotAvailable, bool i_bSetValueToZeroOnFail)
        {
            if (BoardConfig.bcpBoardConfig.bSkipBoardHandling <= 0)
            {
                // The flag is written as a byte; callers read it back through GetBoardFailStatus.
                BoardConfig.bFail = (byte)(i_bFail ? FAIL_TYPE.BOARD_IS_FAIL : FAIL_TYPE.BOARD_IS_OK);
                if (i_bFail)
                {
                    if (i_bReportChannelsNotAvailable)
                    {
                        ForceZeroValues(i_bSetValueToZeroOnFail);
                        UpdateUnavailableList();
                    }
                }
                else
                {
                    // Every present channel gets the unavailable status passed to
                    // RetChannelStatus, not only the active ones that UpdateUnavailableList
                    // reported.
                    foreach (Channel l_cChannel in ChannelCollection)
                    {
                        l_cChannel?.RetChannelStatus((uint)ENUM_GENERAL_STATUS.GENERAL_STATUS_CHANNEL_UNAVAILABLE);
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range or empty slots and skipped boards are ignored.
        /// </summary>
        protected virtual void SetChannelSystemDiagnostic(uint i_uiChannel)
        {
            if (IsNumberOfChannelValid(i_uiChannel) && !GetSkipBoardHandling())
            {
                ChannelCollection[i_uiChannel].SetChannelSystemDiagnostic();
            }
        }

        /// <summary>
        /// Always returns true. With Disable set the skip flag becomes 1, which mutes fail
        /// handling, diagnostics and unavailable reporting.
        /// </summary>
        protected virtual bool SetConfigBoard(BoardSetting i_prstBoardSetup)
        {
            BoardConfig.bcpBoardConfig.bSkipBoardHandling = (byte)(i_prstBoardSetup.Disable ? 1 : 0);
            BoardConfig.uiXProcessor = (uint)i_prstBoardSetup.XProcessorNumber;
            BoardConfig.uiBoardNr = (uint)i_prstBoardSetup.BoardNumber;
            ConvertPALtoIOBoardType(i_prstBoardSetup);

            return true;
        }

        /// <summary>
        /// Builds or rebuilds the channel at ChannelNumber. A slot whose type stays the same, or an
        /// analog output receiving IUC_MA, is reconfigured in place. Otherwise the old channel's
        /// alarm status, ack, alarm type, report type and values are saved, the old channel is
        /// deleted, a new one of the configured type is created and configured, and the saved alarm
        /// state is carried over when the report type did not rise. Returns false when the type is
        /// unknown or configuration fails.
        /// </summary>
        protected virtual bool SetConfigChannel(ChannelSetting i_prstChannelSetup, bool i_bUseLocalNrs, ZalleLor.DotNet.IOServer.XProcessors.XProcessor i_pxprXProc, uint i_uiMaxChannelPool)
        {
            int iLocationNr = (int)i_prstChannelSetup.ChannelNumber;
            ushort unAlarmStatus = 0;
            // These defaults are only read when currentReportType was taken from an existing
            // channel, which also overwrites all three, so they never reach a new channel.
            ushort unAckStatus = 115;
            byte alarmType = 0;
            // -1 means no channel was replaced; any value of 0 or more comes from the previous
            // channel and enables the restore step at the end.
            int currentReportType = -1;
            CHANNELVALUERECORD precStoreValues = new CHANNELVALUERECORD();
            CHANNELCONFIG l_structConfig;

            // Only an occupied slot takes this path; an empty slot goes straight to creating the
            // channel.
            if (IsNumberOfChannelValid((uint)iLocationNr))
            {
                Channel pChannel = ChannelCollection[iLocationNr];
                l_structConfig = pChannel.GetConfigChannel();

                //If PALType has not changed, only update the channel with the new setup.
                if ((l_structConfig.csConfig.nUtype == (byte)i_prstChannelSetup.ChannelType) ||
                    //And check if previous type is a hardware output, because PALtype IUC_MA is handled as a hardware output
                    (l_structConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT && (byte)i_prstChannelSetup.ChannelType == (byte)ENUM_CHANNEL_TYPES.IUC_MA))
                {
                    // The channel compares the new report type with its current one itself.
                    pChannel.CheckIfChannelReportTypeIsChanged(i_prstChannelSetup.Report);
                    if (i_prstChannelSetup.RetainValue)
                    {
                        double dblRetainValue = i_prstChannelSetup.ValueRetain;
                        // Reads as !retain || (withinUnits && changed): a channel that is not yet
                        // a retain channel always takes the value, while an existing retain
                        // channel takes it only if it lies within its engineering units and
                        // differs from the stored retain value.
                        if (!pChannel.IsChannelRetainChannel() || pChannel.IsValueWithinEngUnits(i_prstChannelSetup.ValueRetain) && pChannel.IsChannelValueChanged(ref dblRetainValue, ref l_structConfig.dblRetainValue))
                        {
                            if (!pChannel.IsChannelRetainChannel())
                            {
                                l_structConfig.csConfig.bRetainValue = 1;
                            }
                            // The value passed is dblRetainValue, which IsChannelValueChanged
                            // received by ref, with PAL as the retain source.
                            pChannel.SetChannelFCMorRetainValue(dblRetainValue, ENUM_SOURCE_RETAINVAL.RETAIN_SOURCE_PAL);
                        }
                    }
                    // On failure the channel is taken out of the alarm server's list by its
                    // Number, not by its slot.
                    if (!pChannel.SetConfigChannel(i_prstChannelSetup, i_bUseLocalNrs, false, i_pxprXProc, i_uiMaxChannelPool))
                    {
                        ioServerApp.m_pAlarmServer.RemoveChannelInList((uint)i_prstChannelSetup.Number);
                        string err = string.Format("Can not configure channel: {0} at position {1}", i_prstChannelSetup.TagName, i_prstChannelSetup.Number);
                        return false;
                    }
                    return true;
                }

                // Saved before the old channel is deleted so they can be carried over to the
                // replacement below.
                unAlarmStatus = l_structConfig.usAlarmStatus;
                unAckStatus = l_structConfig.usAckStatus;
                alarmType = l_structConfig.unAlarmType;
                currentReportType = l_structConfig.nReportType;

                //Get the Channel values in case we need to update.
                pChannel.GetChannelValue(ref precStoreValues);
                ChannelCollection[iLocationNr].PropertyChanged -= (sender, e) => OnChannelPropertyChanged(sender as Channel, e.PropertyName); 
                // The slot is cleared before Delete and refilled by the switch below.
                ChannelCollection[iLocationNr] = null;
                pChannel.Delete();
            }

            // One channel class per type; a replaced slot gets a new object even when only the
            // type changed.
            switch ((ENUM_CHANNEL_TYPES)i_prstChannelSetup.ChannelType)
            {
                case ENUM_CHANNEL_TYPES.CHAN_DIGITALIN:
                    ChannelCollection[iLocationNr] = new ChannelDigitalIn();
                    break;
                case ENUM_CHANNEL_TYPES.CHAN_ANALOGIN:
                    ChannelCollection[iLocationNr] = new ChannelAnalogIn();
                    break;
                case ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT:
                // IUC_MA is built as an analog output, matching the in-place rule above that
                // treats a previous analog output as the same type.
                case ENUM_CHANNEL_TYPES.IUC_MA:
                    ChannelCollection[iLocationNr] = new ChannelAnalogOut();
                    break;
                case ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT:
                    ChannelCollection[iLocationNr] = new ChannelDigitalOut();
                    break;
                case ENUM_CHANNEL_TYPES.CHAN_PULSEIN:
                    ChannelCollection[iLocationNr] = new ChannelPulseIn();
                    break;
                case ENUM_CHANNEL_TYPES.CHAN_AVERAGE:
                    ChannelCollection[iLocationNr] = new ChannelAverage();
                    break;
                case ENUM_CHANNEL_TYPES.CHAN_AFASSENSOR:
                    ChannelCollection[iLocationNr] = new ChannelAFASSensor();
                    break;
                // An unknown type removes the channel from the alarm list and leaves the slot
                // empty, even if a channel was just deleted from it.
                default:
                    ioServerApp.m_pAlarmServer.RemoveChannelInList((uint)i_prstChannelSetup.Number);
                    string err = string.Format("Channel {0} uiChannelType: {1} unknown.", i_prstChannelSetup.Number, i_prstChannelSetup.ChannelType);
                    return false;
            }

            Channel l_pChannel = ChannelCollection[iLocationNr];
            if (l_pChannel == null || !l_pChannel.SetConfigChannel(i_prstChannelSetup, i_bUseLocalNrs, false, i_pxprXProc, i_uiMaxChannelPool))
            {
                string err = string.Format("Can not configure channel: {0} at position {1}", i_prstChannelSetup.TagName, i_prstChannelSetup.Number);
                return false;
            }

            // From here on, value and LED changes of this channel are sent to the board by
            // OnChannelPropertyChanged.
            l_pChannel.PropertyChanged += (sender, e) => OnChannelPropertyChanged(sender as Channel, e.PropertyName);

            // Read again from the new channel so its report type can be compared with the replaced
            // one.
            l_structConfig = l_pChannel.GetConfigChannel();
            // Example: replacing a channel whose report type was 2 with one of type 1 restores the
            // alarm state and values; going from 1 to 2 asks the server for a fresh channel update
            // instead.
            if (currentReportType >= 0)
            {
                if (currentReportType >= l_structConfig.nReportType)
                {
                    // The saved alarm status is restored with the configured bit added, so the
                    // restored state is marked configured.
                    l_structConfig.usAlarmStatus = (ushort)(unAlarmStatus | (ushort)ENUM_CHANNEL_STATUS.CHANNEL_IS_CONFIGURED);
                    l_structConfig.usAckStatus = unAckStatus;
                    l_structConfig.unAlarmType = alarmType;
                    l_pChannel.SetChannelValue(ref precStoreValues);
                }
                else
                {
                    // A higher report type skips the restore and asks the server to process the
                    // new channel.
                    ioServerApp.ProcessChannelUpdate(l_pChannel, false);
                }
            }

            return true;
        }

        /// <summary>
        /// Short-circuits: SetCopyConfigChannel is only called on the slot after configuration
        /// succeeded and the slot holds a channel.
        /// </summary>
        protected virtual bool SetCopyConfigChannel(ChannelSetting i_prstChannelSetup, bool i_bUseLocalNrs, ZalleLor.DotNet.IOServer.XProcessors.XProcessor i_pxprXProc, uint i_uiMaxChannelPool)
        {
            return SetConfigChannel(i_prstChannelSetup, i_bUseLocalNrs, i_pxprXProc, i_uiMaxChannelPool) &&
                IsNumberOfChannelValid((uint)i_prstChannelSetup.ChannelNumber) && ChannelCollection[i_prstChannelSetup.ChannelNumber].SetCopyConfigChannel();
        }

        /// <summary>
        /// Marks each present channel for a long update.
        /// </summary>
        protected virtual void SetDownload()
        {
            for (int i = 0; i < ChannelCollection.Length; i++)
            {
                Channel pChannel = ChannelCollection[i];
                if (pChannel != null)
                {
                    pChannel.SetChannelLongUpdate();
                }
            }
        }

        /// <summary>
        /// Reports each active channel as unavailable to the alarm server. Skipped boards report
        /// nothing.
        /// </summary>
        protected virtual void UpdateUnavailableList()
        {
            if (BoardConfig.bcpBoardConfig.bSkipBoardHandling <= 0)
            {
                // One entry, with one timestamp and alarm type 0, serves the whole pass; its
                // channel-specific fields are overwritten before each ProcessUnavailable call.
                AlarmEntry l_cAlarmEntry = new AlarmEntry();
                CHANNELVALUERECORD l_cChannelValueRecord = default(CHANNELVALUERECORD);
                l_cAlarmEntry.m_ullTimeStamp = Channel.GetDateTimeOfChange();
                l_cAlarmEntry.m_usAlarmType = 0;
                // Count() walks all 100 slots, the same as Length.
                for (int i = 0; i < ChannelCollection.Count(); i++)
                {
                    Channel l_cChannel = ChannelCollection[i];
                    if (l_cChannel != null && (l_cChannel.IsChannelActiveSetupped()))
                    {
                        l_cChannel.SetChannelStatus((uint)ENUM_GENERAL_STATUS.GENERAL_STATUS_CHANNEL_UNAVAILABLE);
                        l_cChannel.GetChannelDisplayData(ref l_cChannelValueRecord);
                        l_cAlarmEntry.m_uiChannel = l_cChannel.GetConfigChannel().uiChannelNr;
                        l_cAlarmEntry.m_usAlarmReportType = (ushort)l_cChannel.GetAlarmReportType();
                        l_cAlarmEntry.m_usAlarm = l_cChannelValueRecord.usStatus;
                        l_cAlarmEntry.m_usAck = l_cChannelValueRecord.usAck;

                        // Status and ack come from the display data read after the unavailable
                        // status was set.
                        ioServerApp.m_pAlarmServer.ProcessUnavailable(l_cAlarmEntry);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared between the CAN handlers, which reset State to DOWNLOAD_START when the board goes
        /// down, and the ConfigureBoard task, which steps it forward.
        /// </summary>
        public BoardDownloadInfo DownloadInfo { get; private set; }

        /// <summary>
        /// Null for board number 0; every use goes through ?. so that board never transmits.
        /// </summary>
        private Libs.PraxisCAN.IPraxisCANChannel canChannel;
        private PraxisCANKeepAliveMessage keepAliveMessage;
        /// <summary>
        /// Taken from IOServerApp.Instance in the constructor; used for the alarm server and
        /// channel updates.
        /// </summary>
        private IOServerApp ioServerApp;

        /// <summary>
        /// Backing field; DownloadIOModule reads it directly, bypassing the setter.
        /// </summary>
        private BoardState boardState;
        /// <summary>
        /// The last started configuration task; a new one starts only when this one is null or
        /// completed.
        /// </summary>
        private Task configureBoardTask;
        public BoardState BoardState
        {
            get
            {
                return boardState;
            }
            set
            {
                // Equal assignments return here, so OnBoardGood on an already Good board neither
                // restarts nor re-checks the task.
                if (boardState == value) return;

                boardState = value;

                // The task runs concurrently with the CAN handlers, which also change
                // DownloadInfo.State. One that still runs is not started twice: the download
                // start that OnBoardDown wrote makes it begin again.
                if (boardState == BoardState.Good && (configureBoardTask == null || configureBoardTask.IsCompleted)) configureBoardTask = Task.Run(() => ConfigureBoard());
            }
        }
        /// <summary>
        /// Filled from zero-point requests in HandleRequestMessage. FirmwareVersion 0 makes
        /// DownloadIOModule wait in the version check, and values above 2330 change the digital
        /// input scan rate.
        /// </summary>
        public uint BoardVersion { get; set; }
        public uint ConfigVersion { get; set; }
        public uint PAL1131Version { get; set; }
        public uint FirmwareVersion { get; set; }

        /// <summary>
        /// Tick time of the last keep-alive, compared against KEEPALIVE_TIMEOUT in SendKeepAlive.
        /// </summary>
        private long lastKeepaliveReceiveTime;
        /// <summary>
        /// Last keep-alive received. Its bootloader flag and safe-IO flag gate
        /// SendPropertyToIOPoint, and an uptime of 0 is read as "no earlier message" by
        /// HandleKeepAliveMessage.
        /// </summary>
        private PraxisCANKeepAliveMessage lastKeepAlive = new PraxisCANKeepAliveMessage();
        /// <summary>
        /// Set at construction and whenever OnBoardDown resets the uptime.
        /// </summary>
        private long startOfUptimeMilliseconds;

        #region Channel values

        /// <summary>
        /// Translates a channel property change into a board message. Values are sent scaled by
        /// 1000 and cast to uint, so 2.7 becomes 2700; other property names are ignored.
        /// </summary>
        private void OnChannelPropertyChanged(Channel channel, string propertyName)
        {
            switch (propertyName)
            {
                case "ChannelValue":
                    // The point number is the channel's own uiChannel, not its slot.
                    SetChannelValue(channel.m_structChConfig.uiChannel, (uint)(channel.m_structChConfig.cvrChannelValue.dblValue * 1000));
                    break;
                case "LedStatus":
                    SetChannelLED(channel.m_structChConfig.uiChannel, channel.LedStatus);
                    break;
            }
        }

        /// <summary>
        /// Returns the slot array itself, empty slots included as nulls.
        /// </summary>
        public IEnumerable<Channel> GetChannels()
        {
            return ChannelCollection;
        }

        /// <summary>
        /// Values for board 0 or before the download finished are dropped here, not queued.
        /// </summary>
        public void SetChannelValue(uint channelNr, uint value)
        {
            if (BoardConfig.uiBoardNr != 0 && DownloadInfo.State == BoardDownloadState.DOWNLOAD_FINISHED)
            {
                SendPropertyToIOPoint(channelNr, ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE, value);
            }
        }

        /// <summary>
        /// Same gate as SetChannelValue: board 0 and boards whose download has not finished send
        /// nothing.
        /// </summary>
        public void SetChannelLED(uint channelNr, LedStateType status)
        {
            if (BoardConfig.uiBoardNr != 0 && DownloadInfo.State == BoardDownloadState.DOWNLOAD_FINISHED)
            {
                SendPropertyToIOPoint(channelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)status);
            }
        }

        #endregion

        /// <summary>
        /// Runs on a thread-pool task started by the BoardState setter. The step method is picked
        /// from the hardware type, and each returned state is stored and fed back in until
        /// DOWNLOAD_FINISHED. Example for a 24AI board with known firmware: START, general
        /// settings, points 1-6, 7-12, 13-18 and 19-24, then FINISHED, followed by the final call
        /// below.
        /// </summary>
        public void ConfigureBoard()
        {
            Func<BoardDownloadState> downloadStep = null;
            // Gives the board one reply timeout before the first request is sent.
            Thread.Sleep(REPLY_TIMEOUT);

            do
            {
                // Re-read each pass; hardware types without a download step end the task at once.
                switch ((ENUM_IOBOARD_IOTYPE)BoardConfig.bcpBoardConfig.unHardwareType)
                {
                    case ENUM_IOBOARD_IOTYPE.EN_IT_18_DI_18_DO:
                        downloadStep = Download_36DIO_IOModule;
                        break;
                    case ENUM_IOBOARD_IOTYPE.EN_IT_36_DI:
                        downloadStep = Download_36DI_IOModule;
                        break;
                    case ENUM_IOBOARD_IOTYPE.IOBOARD_TYPE_ANALOGINPUTBOARDHIGH:
                        downloadStep = Download_24AI_IOModule;
                        break;
                    case ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED:
                        downloadStep = Download_24MIX_IOModule;
                        break;
                }

                // Types such as virtual boards and panels have no download, so the task ends here
                // and DownloadInfo.State is left as it was.
                if (downloadStep == null) return;

                // The handlers can overwrite DownloadInfo.State between passes; a reset to
                // DOWNLOAD_START sends the loop back to the version check.
                DownloadInfo.State = downloadStep();

                // The version check waits for the board: one try per 100 ms.
                if (DownloadInfo.State == BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION)
                {
                    Thread.Sleep(100);
                }
            } while (DownloadInfo.State != BoardDownloadState.DOWNLOAD_FINISHED);

            // The last call sees DOWNLOAD_FINISHED and runs DownloadIOModule's finish branch,
            // which clears the try counter and processes each channel's virtual part. A cancelled
            // download also ends here: the step functions map CANCELLED to FINISHED on the next
            // pass.
            downloadStep();
        }

        /// <summary>
        /// Checks the keep-alive timeout, then transmits this board's own keep-alive.
        /// </summary>
        public void SendKeepAlive()
        {
            if (BoardState == BoardState.Starting || BoardState == BoardState.Good)
            {
                // Only Starting and Good are checked, so a board already Down is not taken down
                // again while silent. Example: last keep-alive at tick 10000, now 14001, gives
                // 4001 > 4000 and the board goes down with its uptime reset.
                if (Generic.GetTickCount() - lastKeepaliveReceiveTime > KEEPALIVE_TIMEOUT)
                {
                    OnBoardDown(true);
                }
            }

            // Board number 3 is sent as position 2. Board 0 would wrap to 255, but it has no CAN
            // channel and transmits nothing.
            keepAliveMessage.BoardPosition = (byte)(BoardConfig.uiBoardNr - 1);
            keepAliveMessage.BoardType = (byte)BoardConfig.uiBoardType;
            keepAliveMessage.BootloaderMode = false;
            keepAliveMessage.IsRequest = false;
            keepAliveMessage.Parameters = 0;
            keepAliveMessage.ProcessorUsage = 0;
            keepAliveMessage.SafeIOPoints = true;
            keepAliveMessage.UpTimeHundredsOfMilliseconds = 0;
            // Sent even right after a timeout took the board down.
            canChannel?.Transmit(keepAliveMessage, int.MaxValue);
        }

        /// <summary>
        /// Entry point for CAN messages addressed to this board. Keep-alives are always handled,
        /// RESET is ignored, and all other messages are processed only while the board is Good.
        /// </summary>
        public void OnCANMessageReceivedHandle(PraxisCANMessage receivedMessage)
        {
            switch (receivedMessage.MessageType)
            {
                case CANMessageType.KEEP_ALIVE:
                    HandleKeepAliveMessage(receivedMessage as PraxisCANKeepAliveMessage);
                    break;
                // RESET messages are accepted and discarded.
                case CANMessageType.RESET:
                    break;
                default:
                    // Messages arriving in Starting or Down are dropped without a reply.
                    if (BoardState == BoardState.Good)
                    {
                        if (receivedMessage.IsRequest)
                        {
                            // process and respond to the request
                            var status = HandleRequestMessage(receivedMessage);
                            // The reply carries the status from HandleRequestMessage, cast to its
                            // ushort code.
                            var reply = receivedMessage.CreateReply((ushort)status);
                            canChannel?.Transmit(reply, int.MaxValue);
                        }
                        else
                        {
                            // process the reply/response
                            HandleIOPointReceived(receivedMessage as PraxisCANIOPointDataMessage);
                        }
                    }
                    break;
            }
        }
        
        #region Message Handlers

        /// <summary>
        /// Only IO_POINT_DATA_SAFE requests are processed; any other request type is answered with
        /// STATUS_DUMMY. On zero points the version parameters are stored and the reset counter is
        /// acknowledged, and any other parameter goes through HandleIOPointSafeReceived, which
        /// ignores zero points.
        /// </summary>
        private ReplyStatus HandleRequestMessage(PraxisCANMessage request)
        {
            // Reached only through OnCANMessageReceivedHandle after its own IsRequest check.
            if (!request.IsRequest)
                return ReplyStatus.STATUS_REPLY_NOT_REQUESTED_FOR_THIS_COMMAND;

            // Stays the answer for every request type other than IO_POINT_DATA_SAFE.
            var status = ReplyStatus.STATUS_DUMMY;

            if (request.MessageType == CANMessageType.IO_POINT_DATA_SAFE)
            {
                var iopn = request as PraxisCANIOPointDataSafeMessage;
                // check special IO Points
                if (iopn.IsZeroPoint)
                {
                    // The four version parameters are stored on the board, where DownloadIOModule
                    // waits for FirmwareVersion to be non-zero.
                    switch (iopn.ParameterID)
                    {
                        case (ushort)IOPointZeroParameterID.IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_BOOTLOADER_VERSION_NUMBER:
                            BoardVersion = iopn.Value;
                            status = ReplyStatus.STATUS_SUCCESS;
                            break;
                        case (ushort)IOPointZeroParameterID.IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_CONFIG_VERSION_NUMBER:
                            ConfigVersion = iopn.Value;
                            status = ReplyStatus.STATUS_SUCCESS;
                            break;
                        case (ushort)IOPointZeroParameterID.IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_PAL1131_VERSION_NUMBER:
                            PAL1131Version = iopn.Value;
                            status = ReplyStatus.STATUS_SUCCESS;
                            break;
                        case (ushort)IOPointZeroParameterID.IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_FIRMWARE_VERSION:
                            FirmwareVersion = iopn.Value;
                            status = ReplyStatus.STATUS_SUCCESS;
                            break;
                        // Acknowledged without storing anything.
                        case (ushort)IOPointZeroParameterID.IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_RESETCOUNTER:
                            status = ReplyStatus.STATUS_SUCCESS;
                            break;
                        // Unknown zero-point parameters still get success, because
                        // HandleIOPointSafeReceived does nothing for zero points.
                        default:
                            status = HandleIOPointSafeReceived(request as PraxisCANIOPointDataSafeMessage);
                            break;
                    }
                }
                else
                {
                    // process other safe IO Points
                    status = HandleIOPointSafeReceived(request as PraxisCANIOPointDataSafeMessage);
                }
            }

            return status;
        }

        /// <summary>
        /// Forwards a safe IO point to the server. Zero points and parameter IDs with bit 0x8000
        /// set are acknowledged but not forwarded; the answer is always success.
        /// </summary>
        ReplyStatus HandleIOPointSafeReceived(PraxisCANIOPointDataSafeMessage iopn)
        {
            // Example: parameter 0x8001 is not forwarded, while 0x0001 on point 5 is.
            if (!iopn.IsZeroPoint && (iopn.ParameterID & (0x8000)) <= 0)
            {
                // The board number is rebuilt from the position: position 2 is passed as board 3.
                IOServerApp.Instance.OnCANBusMessageReceived(BoardConfig.uiXProcessor, iopn.BoardPosition + 1u, iopn);
            }

            return ReplyStatus.STATUS_SUCCESS;
        }

        /// <summary>
        /// Updates the keep-alive time, detects a board reboot and drives the state changes. A Good
        /// board counts as rebooted when it sends a positive uptime after none was stored, when its
        /// uptime goes down, or when the bootloader flag flips in any state.
        /// </summary>
        void HandleKeepAliveMessage(PraxisCANKeepAliveMessage keepAlive)
        {
            bool rebootDetected = false;
            // Example: stored uptime 500, new uptime 20 means a reboot; a new uptime of 0 is never
            // treated as a reboot here.
            if (BoardState == BoardState.Good && keepAlive.UpTimeHundredsOfMilliseconds > 0)
            {
                if (lastKeepAlive.UpTimeHundredsOfMilliseconds == 0)
                {
                    // first time receiving keep alive message
                    rebootDetected = true;
                }
                else
                {
                    // reset/reboot detected
                    if (keepAlive.UpTimeHundredsOfMilliseconds < lastKeepAlive.UpTimeHundredsOfMilliseconds)
                    {
                        rebootDetected = true;
                    }
                }
            }

            // boot loader mode state detected
            if (lastKeepAlive.BootloaderMode != keepAlive.BootloaderMode)
            {
                // The bootloader flag is compared in every state, so a Good board entering or
                // leaving bootloader mode is restarted.
                rebootDetected = true;
            }

            // Stored before the switch, so the first keep-alive in Starting becomes the baseline.
            // If its uptime is 0, the next positive uptime while Good counts as a first contact
            // and restarts the board once.
            lastKeepAlive = keepAlive;
            lastKeepaliveReceiveTime = Generic.GetTickCount();


            // Any keep-alive brings a Starting or Down board to Good, which starts the download,
            // and is answered at once.
            switch (BoardState)
            {
                case BoardState.Starting:
                case BoardState.Down:
                    OnBoardGood();
                    SendKeepAlive();
                    break;

                // A reboot takes the board Down (download reset, requests cancelled) and straight
                // back to Good, without clearing the stored keep-alive.
                case BoardState.Good:
                    if (rebootDetected)
                    {
                        OnBoardDown(false);
                        OnBoardGood();
                        SendKeepAlive();
                    }
                    break;
            }
        }

        public void SendPropertyToIOPoint(uint pointNumber, ParameterID parameterID, uint value)
        {
            // While the board reports bootloader mode, every property send is silently dropped,
            // including the download stages.
            if (lastKeepAlive.BootloaderMode) return;

            // Only safe IO points are supported: with SafeIOPoints false the call throws, which
            // also ends a running ConfigureBoard task.
            if (lastKeepAlive.SafeIOPoints)
            {
                var iopn = new PraxisCANIOPointDataSafeMessage();
                iopn.BoardPosition = (byte)(BoardConfig.uiBoardNr - 1);
                iopn.Direction = CANMessageDirection.DIR_FROM_XP;
                iopn.IsRequest = true;
                iopn.Number = (ushort)pointNumber;
                iopn.ParameterID = (ushort)parameterID;
                iopn.Value = value;

                // Sent as a request with an empty reply callback; the call does not wait, so
                // download stages follow each other without waiting for replies.
                canChannel?.TransmitAsync(iopn, (sender) =>
                {
                }, REPLY_TIMEOUT);
            }
            else
            {
                // NotFiniteNumberException is thrown for every call when the last keep-alive
                // reported SafeIOPoints false.
                throw new NotFiniteNumberException();
            }
        }

        #endregion

        #region BoardState Handlers

        /// <summary>
        /// Setting Down marks the board failed, so its channels show unavailable, resets the
        /// download to its start and cancels outstanding requests for this board position. With resetUptimeCounter set, the stored keep-alive is also cleared, so
        /// the next one counts as a first contact.
        /// </summary>
        void OnBoardDown(bool resetUptimeCounter)
        {
            // Down is not Good, so the setter starts no task; setting the state first makes
            // OnCANMessageReceivedHandle drop further non-keep-alive messages.
            BoardState = BoardState.Down;
            SetBoardFailStatus(true, true, true);

            // A running ConfigureBoard loop reads this on its next pass and goes back to the
            // version check.
            DownloadInfo.State = BoardDownloadState.DOWNLOAD_START;

            // Only the timeout path resets the stored keep-alive; the reboot path keeps it.
            if (resetUptimeCounter)
            {
                startOfUptimeMilliseconds = Generic.GetTickCount();
                lastKeepAlive = new PraxisCANKeepAliveMessage();
            }

            // Outstanding requests for this board's position (board number minus 1) are dropped.
            canChannel?.CancelRequests((int)(BoardConfig.uiBoardNr - 1));
        }

        /// <summary>
        /// Channel availability is restored before the state becomes Good, so channels are
        /// available when the setter starts the download task.
        /// </summary>
        void OnBoardGood()
        {
            // The channels are set back to available before the state changes.
            SetBoardFailStatus(false, true, true);
            BoardState = BoardState.Good;
        }
        #endregion

        #region IO Module Configuration and Download

        /// <summary>
        /// Shared first and last step of the board downloads. In the start or version-check state
        /// it waits for the board's firmware version; in the cancelled or finished state it clears
        /// the try counter and processes each channel; any other state gives FINISHED.
        /// </summary>
        private BoardDownloadState DownloadIOModule()
        {
            BoardDownloadState IOModuleDownloadState = DownloadInfo.State;

            switch (IOModuleDownloadState)
            {
                case BoardDownloadState.DOWNLOAD_START:
                case BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION:
                    // Checked on each pass, so a board that goes down during the wait stops the
                    // try count.
                    if (boardState == BoardState.Good)
                    {
                        if (FirmwareVersion == 0)
                        {
                            // ConfigureBoard sleeps 100 ms per try, so 600 tries is about a minute
                            // without a firmware version before the download is cancelled and the
                            // counter reset.
                            if (DownloadInfo.BoardTries >= 600)
                            {
                                DownloadInfo.BoardTries = 0;
                                return BoardDownloadState.DOWNLOAD_CANCELLED;

                            }

                            DownloadInfo.BoardTries++;
                            return BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION;
                        }

                        return BoardDownloadState.DOWNLOAD_IOM_GENERAL_SETTINGS;
                    }

                    // When the board is not Good, the state stays in the version check without
                    // counting a try, so the loop in ConfigureBoard keeps waiting until the board
                    // comes back.
                    return BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION;

                // Both end states return FINISHED, so a cancelled download ends the ConfigureBoard
                // loop with no point configuration sent.
                case BoardDownloadState.DOWNLOAD_CANCELLED:
                case BoardDownloadState.DOWNLOAD_FINISHED:
                    DownloadInfo.BoardTries = 0;
                    foreach (var channel in ChannelCollection)
                    {
                        channel?.ProcessVirtualChannel(true);
                    }
                    break;

                // States such as the stage states never reach here through the step functions,
                // which handle them themselves.
                default:
                    return BoardDownloadState.DOWNLOAD_FINISHED;
            }

            return BoardDownloadState.DOWNLOAD_FINISHED;
        }

        /// <summary>
        /// Sends the same two board-wide settings before the point stages of each download type.
        /// </summary>
        private void ConfigureBoardGeneral()
        {
            // General Config:           
            ushort pointNumber = 100; //general config pointNumber - Because every IO Module has this PointNumber this enables Broadcasting to all IO Boards at once

            // Value 0 is sent for the two-wire PT100 parameter and 1 for the rejection mode.
            SendPropertyToIOPoint(pointNumber, ParameterID.PARAMETER_ID_ENABLE_TWO_WIRE_PT100, 0);

            SendPropertyToIOPoint(pointNumber, ParameterID.PARAMETER_ID_REJECTION_MODE, 1);
        }

        /// <summary>
        /// Sends the configuration for every point from firstPoint to lastPoint inclusive. A point
        /// is configured fully only when its channel type's bit is set in channelTypeMask;
        /// otherwise, and for an empty slot, it is sent as uninstalled.
        /// </summary>
        private void ConfigureBoardChannelRange(int firstPoint, int lastPoint, int channelTypeMask)
        {
            for (int i = firstPoint; i <= lastPoint; i++)
            {
                // Missing or empty slots are still sent as uninstalled, so every point in the
                // range gets a definite setup.
                Channel channel = GetLocationChannel((uint)i);
                if (channel == null)
                {
                    SendUninstalledProperties(i);
                    continue;
                }
                // Switches on the channel's own type, while the Send... methods test the type from
                // GetConvertedSetup; a mismatch there leads to their not-configured branches.
                switch ((ENUM_CHANNEL_TYPES)channel.m_structChConfig.csConfig.nUtype)
                {
                    case ENUM_CHANNEL_TYPES.CHAN_DIGITALIN:
                        // Example: in the 36DIO stage 10-18 the mask holds only the digital output
                        // bit, so a digital input at point 12 is sent as uninstalled.
                        if ((channelTypeMask & RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN)) > 0)
                            SendDigitalInputProperties(channel);
                        else
                            SendUninstalledProperties(i);
                        break;
                    case ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT:
                        if ((channelTypeMask & RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT)) > 0)
                            SendDigitalOutputProperties(channel);
                        else
                            SendUninstalledProperties(i);
                        break;
                    case ENUM_CHANNEL_TYPES.CHAN_ANALOGIN:
                        if ((channelTypeMask & RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN)) > 0)
                            SendAnalogInputProperties(channel);
                        else
                            SendUninstalledProperties(i);
                        break;
                    case ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT:
                        if ((channelTypeMask & RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT)) > 0)
                            SendAnalogOutputProperties(channel);
                        else
                            SendUninstalledProperties(i);
                        break;
                    case ENUM_CHANNEL_TYPES.CHAN_PULSEIN:
                        if ((channelTypeMask & RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN)) > 0)
                            SendPulseInProperties(channel);
                        else
                            SendUninstalledProperties(i);
                        break;
                    // Other types, for example average or AFAS sensor channels, have no hardware
                    // point and are always sent as uninstalled.
                    default:
                        SendUninstalledProperties(i);
                        break;
                }
            }
        }

        #region sub Send..
        /// <summary>
        /// Sends a digital output point. An active output gets type, sensor type and LED off; a
        /// point whose converted type is not a digital output gets only a yellow LED; an inactive
        /// digital output is sent with type 255 and LED off.
        /// </summary>
        private void SendDigitalOutputProperties(Channel channel)
        {
            CHANNEL_SET csTmpSet = GetConvertedSetup(channel);
            uint uiChannelNr = channel.m_structChConfig.uiChannel;

            // The type test uses the converted setup, not m_structChConfig.
            if (channel.IsChannelActiveSetupped() && csTmpSet.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT)
            {
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, csTmpSet.nUtype);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, (uint)ENUM_SENSOR.SENSOR_DIGITAL_OUTPUT);     // Hardwarepoint is Digital Output Point
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
            }
            else if (csTmpSet.nUtype != (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT)
            {
                // No type or sensor is sent in this branch, only the LED.
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_YELLOW);    // Channel not configured, give it the not in use status
            }
            else
            {
                // Channel type 255 is the same value SendUninstalledProperties uses.
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, 255);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
            }
        }

        /// <summary>
        /// Sends a digital input point: type, sensor type, scan rate, normally-closed flag and
        /// failure source. Anything not an active digital input is sent only as type digital input
        /// with LED off.
        /// </summary>
        private void SendDigitalInputProperties(Channel channel)
        {
            CHANNEL_SET channelConfig = GetConvertedSetup(channel);
            uint uiChannelNr = channel.m_structChConfig.uiChannel;

            if (channel.IsChannelActiveSetupped() && channelConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN)
            {
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, channelConfig.nUtype);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, channelConfig.nPointType);
                // Example: firmware 2331 on a 36DI board gets scan rate 10; firmware 2330 or
                // below, or an ANALOGINPUTBOARDLOW board, gets 100.
                if (FirmwareVersion > 2330)
                {
                    if (BoardConfig.bcpBoardConfig.unHardwareType == (byte)ENUM_IOBOARD_IOTYPE.IOBOARD_TYPE_ANALOGINPUTBOARDLOW)
                    {
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SCAN_RATE, 100);
                    }
                    else
                    {
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SCAN_RATE, 10);
                    }
                }
                else
                {
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SCAN_RATE, 100);
                }

                // The normally-closed flag is passed as stored in the digital input definition.
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_DI_SET_NC, channelConfig.u.dipoidef.bNormClosed);

                // Circuit alarm and any unlisted mode send sensor fail; A-and-not-B sends its own
                // source.
                switch ((ENUM_SENSORFAIL)channelConfig.nuSensorFail)
                {
                    case ENUM_SENSORFAIL.COM_CIRCUITALARM:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SENSOR_FAIL);
                        break;
                    case ENUM_SENSORFAIL.COM_A_AND_NOT_B_SENS:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_A_AND_NOT_B);
                        break;
                    case ENUM_SENSORFAIL.COM_FASTCHANGESENS:
                        // Fast-change detection becomes scan fail only on a 24 mixed board with a
                        // fast digital input sensor; everywhere else it falls back to sensor fail.
                        if (BoardConfig.bcpBoardConfig.unHardwareType == (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED && channelConfig.nPointType == (byte)ENUM_SENSOR.SENSOR_FASTDIGITALINPUT)
                        {
                            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SCANFAIL);
                        }
                        else
                        {
                            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SENSOR_FAIL);
                        }
                        break;
                    case ENUM_SENSORFAIL.COM_PULSERATIOSENS:
                    case ENUM_SENSORFAIL.COM_EQUATIONALARM:
                    case ENUM_SENSORFAIL.COM_PROGRAMALARM:
                    default:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SENSOR_FAIL);
                        break;
                }
            }
            else
            {
                // Inactive inputs and mismatched types both end here, so no yellow LED is used for
                // digital inputs.
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
            }
        }

        /// <summary>
        /// Sends an analog output point. An active output gets type, output type, engineering range
        /// and LED off. Otherwise it is sent as an analog output, marked not installed on 24 mixed
        /// and ANALOGINPUTBOARDHIGH boards, with a yellow LED if its type is not an analog output.
        /// </summary>
        private void SendAnalogOutputProperties(Channel channel)
        {
            CHANNEL_SET channelConfig = GetConvertedSetup(channel);
            uint uiChannelNr = channel.m_structChConfig.uiChannel;

            // Engineering limits are cast to uint as they are sent.
            if (channel.IsChannelActiveSetupped() && channelConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT)
            {
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, channelConfig.nUtype);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, channelConfig.u.anoutpoidef.nOutputType);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_HIGH, (uint)channelConfig.lEnginHig);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_LOW, (uint)channelConfig.lEnginLow);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
            }
            else
            {
                // Only these two board types get the not-installed sensor type before the channel
                // type; the rest get the channel type alone.
                switch (BoardConfig.bcpBoardConfig.unHardwareType)
                {
                    case (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, (uint)HardwarePointType.HW_TYPE_NOT_INSTALLED);
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT);
                        break;
                    case (byte)ENUM_IOBOARD_IOTYPE.IOBOARD_TYPE_ANALOGINPUTBOARDHIGH:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, (uint)HardwarePointType.HW_TYPE_NOT_INSTALLED);
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT);
                        break;
                    default:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT);
                        break;
                }

                // Yellow marks a point whose converted type differs; an inactive analog output
                // gets LED off.
                if (channelConfig.nUtype != (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT)
                {
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_YELLOW);    // Channel not configured, give it the not in use status
                }
                else
                {
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
                }
            }
        }

        /// <summary>
        /// Sends an analog input point. Unlike the other Send methods, the active and type tests
        /// use m_structChConfig, while sensor, failure, range and ROC values come from the
        /// converted setup.
        /// </summary>
        private void SendAnalogInputProperties(Channel channel)
        {
            CHANNEL_SET channelConfig = GetConvertedSetup(channel);
            uint uiChannelNr = channel.m_structChConfig.uiChannel;

            // The sent channel type is also taken from m_structChConfig.
            if (channel.IsChannelActiveSetupped() && channel.m_structChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN)
            {
                LedStateType ledStateType = LedStateType.LED_STATE_OFF;

                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, channel.m_structChConfig.csConfig.nUtype);

                // Sensor types 1-12, 254 and 255 are sent; anything else, such as 13, is sent as
                // 0.
                if ((channelConfig.nPointType >= 1 && channelConfig.nPointType <= 12) || (channelConfig.nPointType >= 254 && channelConfig.nPointType <= 255))
                {
                    // Example: sensor 255 on a 24AI board is sent as not installed, while on a 24
                    // mixed board it is sent as 255.
                    if (BoardConfig.bcpBoardConfig.unHardwareType != (byte)ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED && channelConfig.nPointType == 255)
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, (uint)HardwarePointType.HW_TYPE_NOT_INSTALLED);// 255 == AI_QUICK is only available on the mixed IO Module
                    else
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, channelConfig.nPointType);
                }
                else
                {
                    // Out-of-range sensor types are sent as 0.
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, 0);
                }

                // The default label sits with circuit alarm, so every mode except FCM sends sensor
                // fail.
                switch ((ENUM_SENSORFAIL)channelConfig.nuSensorFail)
                {
                    default:
                    case ENUM_SENSORFAIL.AnF_CIRCUITALARM:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SENSOR_FAIL);
                        break;
                    case ENUM_SENSORFAIL.AnF_FCM:
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_FAST_CHANGE_DETECTION);
                        break;
                }

                // The engineering range is sent only when no conversion table is set (table number
                // 0 or less).
                if (channelConfig.u.anpoidef.AnOrPulse.Analog.nTableNum <= 0)
                {
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_HIGH, (uint)channelConfig.lEnginHig);
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_LOW, (uint)channelConfig.lEnginLow);
                }

                // ROC channel index and LED off are sent for every active analog input, with or
                // without a table.
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ROC_CHANNEL_INDEX, channelConfig.u.anpoidef.AnOrPulse.Analog.unROCChannel);
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)ledStateType);
            }
            else if (channel.m_structChConfig.csConfig.nUtype != (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN)
            {
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_YELLOW);
            }
            else
            {
                SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
            }
        }

        /// <summary>
        /// Sends a pulse input point. Points outside the board's range and inactive or mismatched
        /// channels are sent as uninstalled; otherwise type, sensor and hardware input go first,
        /// then the parameters of the configured pulse type, and finally the LED.
        /// </summary>
        private void SendPulseInProperties(Channel channel)
        {
            CHANNEL_SET channelConfig = GetConvertedSetup(channel);
            uint uiChannelNr = channel.m_structChConfig.uiChannel;
            uint nNumberOfIOPoints = 0;
            // 0xFFFF keeps the extra range out of reach for board types without pulse points,
            // where nNumberOfIOPoints stays 0.
            int nSlowRevCounterPointLowLimit = 0xFFFF;
            int nSlowRevCounterPointHighLimit = 0xFFFF;

            //Check if the pointnumbers can be processed for the board
            switch ((ENUM_IOBOARD_IOTYPE)BoardConfig.bcpBoardConfig.unHardwareType)
            {
                // Example: on a 24 mixed board, points 1-24 and 25-28 pass, so 26 is configured
                // and 30 is sent as uninstalled; on 36DI and 18DI18DO boards the extra points are
                // 38-41, so 37 is uninstalled.
                case ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED:
                    nNumberOfIOPoints = 24;
                    nSlowRevCounterPointLowLimit = 25;
                    nSlowRevCounterPointHighLimit = 28;
                    break;
                case ENUM_IOBOARD_IOTYPE.EN_IT_36_DI:
                    nNumberOfIOPoints = 36;
                    nSlowRevCounterPointLowLimit = 38;
                    nSlowRevCounterPointHighLimit = 41;
                    break;
                case ENUM_IOBOARD_IOTYPE.EN_IT_18_DI_18_DO:
                    nNumberOfIOPoints = 36;
                    nSlowRevCounterPointLowLimit = 38;
                    nSlowRevCounterPointHighLimit = 41;
                    break;
                default:
                    nNumberOfIOPoints = 0;
                    break;
            }

            //Only the points of the board or the special points for the specific modules are configured
            if ((uiChannelNr < 1 || uiChannelNr > nNumberOfIOPoints) &&
                (uiChannelNr < nSlowRevCounterPointLowLimit || uiChannelNr > nSlowRevCounterPointHighLimit))
            {
                // The check is an AND of "outside the board points" and "outside the extra range",
                // so a point passes if it lies in either.
                SendUninstalledPiPropertiesToIoModule(channel);
                return;
            }

            // An inactive channel or a converted type other than pulse input is also sent as
            // uninstalled and skips the final LED message.
            if (!channel.IsChannelActiveSetupped() || channelConfig.nUtype != (byte)ENUM_CHANNEL_TYPES.CHAN_PULSEIN)
            {
                SendUninstalledPiPropertiesToIoModule(channel);
                return;
            }

            // Always off. It is sent after the switch, so for the types that call
            // SendUninstalledPiPropertiesToIoModule it follows that method's own LED message and
            // the point ends with LED off.
            LedStateType ledStateType = LedStateType.LED_STATE_OFF;

            // Send User config to IO Module point
            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, channelConfig.nUtype);
            // The sensor type is the pulse type that the switch below reads.
            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, channelConfig.nPointType);
            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CONNECT_TO_HW_INPUT, channelConfig.u.anpoidef.AnOrPulse.Pulse.unConnectToHWInput);

            // The counter types work on any point; RPM and revolution counters need a fast digital
            // input.
            switch ((ENUM_PULSE_TYPE)channelConfig.nPointType)
            {
                // Frequency and pulse counters send divisor, scan rate, ranges, failure source,
                // start/stop/reset sources and limits.
                case ENUM_PULSE_TYPE.PULSE_FREQ_COUNTER:
                case ENUM_PULSE_TYPE.PULSE_PULSE_COUNTER:
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_PULSES_PER_SCAN, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.AnOrPulse.Pulse.ivDivFact));
                    // The scan rate setting is multiplied by 100 before sending: 5 is sent as 500.
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SCAN_RATE, channelConfig.u.anpoidef.usScanRate * 100u);
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_HIGH, (uint)channelConfig.lEnginHig);
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_LOW, (uint)channelConfig.lEnginLow);
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_CONVERSION_RANGE, (uint)channelConfig.CjcOrPt100.lConversionRange);

                    if (channelConfig.nuSensorFail == (int)ENUM_SENSORFAIL.AnF_FCM)
                    {
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_FAST_CHANGE_DETECTION);
                    }
                    else
                    {
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SENSOR_FAIL);
                    }

                    // Start, stop and reset references are limited to this board's points; the
                    // position is board number minus 1.
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_START_COUNT_SOURCE, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crStartChannel, nNumberOfIOPoints));
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_STOP_COUNT_SOURCE, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crStopChannel, nNumberOfIOPoints));
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_RESET_COUNT_SOURCE, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crResetChannel, nNumberOfIOPoints));
                    // The direction reference allows up to 99 points instead of the board's point
                    // count.
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_DIRECTION_CHANNEL_INDEX, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crDirectionChannel, 99));
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LIMIT_LOW, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.ivLimitLow));
                    SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LIMIT_HIGH, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.ivLimitHig));
                    break;

                // RPM types use the divisor as tooth count, the low limit as overspeed tooth count
                // and the high limit as overspeed limit.
                case ENUM_PULSE_TYPE.PULSE_RPM_ASYNCH_MEASUREMENT:
                case ENUM_PULSE_TYPE.PULSE_RPM_MEASUREMENT:
                    // On board types other than 36DI and 24 mixed this test is false, so RPM
                    // points there are always uninstalled.
                    if (!TestIfIOpointIsFastDI(channel))
                    {
                        SendUninstalledPiPropertiesToIoModule(channel);
                    }
                    else
                    {
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_NR_TEETH, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.AnOrPulse.Pulse.ivDivFact));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_ENG_RANGE_HIGH, (uint)channelConfig.lEnginHig);
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SEND_DEVIATION, channelConfig.usShowThreshold);
                        if (channelConfig.nuSensorFail == (int)ENUM_SENSORFAIL.AnF_FCM)
                        {
                            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_FAST_CHANGE_DETECTION);
                        }
                        else
                        {
                            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_SENSOR_FAILURE_SOURCE, (uint)FailSourceType.FAIL_SOURCE_SENSOR_FAIL);
                        }
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_DIRECTION_CHANNEL_INDEX, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRPM.crAheadAsternChannel, 99));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_OVERSPEED_OUTPUT_INDEX, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRPM.crOverSpeedChannel, 99));
                        // Overspeed tooth count comes from the low limit item, overspeed limit
                        // from the high limit item.
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_NR_OVERSPEED_TEETH, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.ivLimitLow));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_OVERSPEED_LIMIT, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.ivLimitHig));
                    }
                    break;

                // Revolution counters also need a fast input and finish with the channel's current
                // value.
                case ENUM_PULSE_TYPE.PULSE_REV_COUNTER:
                    // As for RPM, a point that is not a fast digital input is sent as uninstalled.
                    if (!TestIfIOpointIsFastDI(channel))
                    {
                        SendUninstalledPiPropertiesToIoModule(channel);
                    }
                    else
                    {
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_PULSES_PER_SCAN, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.AnOrPulse.Pulse.ivDivFact));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_START_COUNT_SOURCE, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRevCnt.crStartChannel, nNumberOfIOPoints));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_STOP_COUNT_SOURCE, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRevCnt.crStopChannel, nNumberOfIOPoints));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_RESET_COUNT_SOURCE, (uint)ConvertCHANREFToIOModuleRef(BoardConfig.uiBoardNr - 1, channelConfig.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRevCnt.crResetChannel, nNumberOfIOPoints));
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LIMIT_HIGH, (uint)channel.GetValueFromItem(ref channelConfig.u.anpoidef.ivLimitHig));
                        // Scaled first, as in OnChannelPropertyChanged: 2.7 is sent as 2700.
                        SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE, (uint)(channel.m_structChConfig.cvrChannelValue.dblValue * 1000));
                    }
                    break;

                // Not-installed and unknown pulse types are sent as uninstalled, followed by the
                // final LED off.
                case ENUM_PULSE_TYPE.PULSE_NOT_INSTALLED:
                default:
                    SendUninstalledPiPropertiesToIoModule(channel);
                    break;
            }

            // Always send last
            SendPropertyToIOPoint(uiChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)ledStateType);
        }
        #endregion

        /// <summary>
        /// Converts a global channel number into a point on the module at i_cdwModulePosition. The
        /// valid range is above (position + 1) * 100 up to that plus i_cdwMaxIOPoint. Example:
        /// position 1 with 36 points accepts 201-236, so 205 gives 5; 200 and 240 give 0x186A0.
        /// </summary>
        private int ConvertChShortIndexToIOModuleRef(uint i_cdwModulePosition, ushort i_cwChRef, uint i_cdwMaxIOPoint)
        {
            uint l_ulMinimalRange = (i_cdwModulePosition + 1) * 100;
            uint l_ulMaximalRange = (i_cdwModulePosition + 1) * 100 + i_cdwMaxIOPoint;

            // The lower bound is exclusive, so the hundreds value itself never maps to point 0.
            if (i_cwChRef > l_ulMinimalRange)
            {
                if (i_cwChRef <= l_ulMaximalRange)
                {
                    return (i_cwChRef - (int)l_ulMinimalRange);
                }
                else
                {
                    // References above the module's range get the same 0x186A0 result as those
                    // below it.
                    return 0x186A0;
                }
            }

            return 0x186A0;
        }

        /// <summary>
        /// A reference of 0xFFFF gives 0; any reference with bit 0x8000 set, such as 0x8005, gives
        /// 0x186A0; all others go through ConvertChShortIndexToIOModuleRef.
        /// </summary>
        private int ConvertCHANREFToIOModuleRef(uint i_cdwModulePosition, CHANREF i_pcChRef, uint i_cdwMaxIOPoint)
        {
            int l_swChRef = 0;

            // 0 is returned for the 0xFFFF reference, before the 0x8000 bit test that would also
            // match it.
            if (i_pcChRef.Proc.usChannel == 0xffff)
            {
                return l_swChRef;
            }

            // References with the high bit set get 0x186A0 without a range check.
            if ((i_pcChRef.Proc.usChannel & 0x8000) > 0)
            {
                return 0x186A0;
            }

            l_swChRef = ConvertChShortIndexToIOModuleRef(i_cdwModulePosition, i_pcChRef.Proc.usChannel, (uint)i_cdwMaxIOPoint);

            return l_swChRef;
        }

        /// <summary>
        /// Decides whether a pulse point sits on a fast digital input. Points within the board's
        /// range are tested by their own number, and the extra pulse points above it by the
        /// hardware input they connect to.
        /// </summary>
        private bool TestIfIOpointIsFastDI(Channel channel)
        {
            uint uiChannelNr = channel.m_structChConfig.uiChannel;
            int internalChannelNr = channel.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Pulse.unConnectToHWInput;

            // Only 36DI and 24 mixed boards have fast inputs here; every other type gives false.
            switch ((ENUM_IOBOARD_IOTYPE)BoardConfig.bcpBoardConfig.unHardwareType)
            {
                case ENUM_IOBOARD_IOTYPE.EN_IT_36_DI:
                    // Example: 36DI point 25 is fast, point 30 is not.
                    if (uiChannelNr <= 36)
                        return (uiChannelNr >= 25 && uiChannelNr <= 26) || (uiChannelNr >= 33 && uiChannelNr <= 34);
                    // Point 39 connected to hardware input 33 is fast; connected to input 30 it is
                    // not.
                    return (internalChannelNr >= 25 && internalChannelNr <= 26) || (internalChannelNr >= 33 && internalChannelNr <= 34);

                case ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED:
                    if (uiChannelNr <= 24)
                        return (uiChannelNr >= 2 && uiChannelNr <= 3) || (uiChannelNr >= 14 && uiChannelNr <= 15);
                    return (internalChannelNr >= 2 && internalChannelNr <= 3) || (internalChannelNr >= 14 && internalChannelNr <= 15);

                // On 18DI18DO boards this is always false, so RPM and revolution counters there
                // are always sent as uninstalled.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends a pulse point as uninstalled: a not-installed sensor type on 36DI and 24 mixed
        /// boards, the pulse-input channel type everywhere, and a yellow LED when the converted
        /// type is not a pulse input.
        /// </summary>
        private void SendUninstalledPiPropertiesToIoModule(Channel channel)
        {
            uint uChannelNr = channel.m_structChConfig.uiChannel;
            CHANNEL_SET channelConfig = GetConvertedSetup(channel);

            // The channel type is sent as pulse input even for points being marked uninstalled.
            switch ((ENUM_IOBOARD_IOTYPE)BoardConfig.bcpBoardConfig.unHardwareType)
            {
                case ENUM_IOBOARD_IOTYPE.EN_IT_36_DI:
                    SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, (uint)HardwarePointType.HW_TYPE_NOT_INSTALLED);
                    SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);
                    break;
                case ENUM_IOBOARD_IOTYPE.EN_IT_24_MIXED:
                    SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, (uint)HardwarePointType.HW_TYPE_NOT_INSTALLED);
                    SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);
                    break;
                default:
                    SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, (uint)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);
                    break;
            }

            // An inactive pulse input gets LED off; any other converted type gets yellow.
            if (channelConfig.nUtype != (byte)ENUM_CHANNEL_TYPES.CHAN_PULSEIN)
            {
                SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_YELLOW);    // Channel not configured, give it the not in use status
            }
            else
            {
                SendPropertyToIOPoint(uChannelNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
            }
        }

        /// <summary>
        /// Used for empty slots, masked-out types and types without a hardware point; the same
        /// three parameters go to every such point.
        /// </summary>
        private void SendUninstalledProperties(int pointNr)
        {
            SendPropertyToIOPoint((uint)pointNr, ParameterID.PARAMETER_ID_CHANNEL_TYPE, 255); // preperty value for not installed channels
            SendPropertyToIOPoint((uint)pointNr, ParameterID.PARAMETER_ID_SENSOR_TYPE, 0);
            SendPropertyToIOPoint((uint)pointNr, ParameterID.PARAMETER_ID_LED_STATE, (uint)LedStateType.LED_STATE_OFF);
        }

        /// <summary>
        /// Sends the fail-safe output value only for output and logic-status channels whose type
        /// bit is in channelTypeMask and whose fail-safe flag is set. This runs after all points
        /// have their type, so the modules already know the points are outputs. An empty slot has
        /// no fail-safe value.
        /// </summary>
        private void SendAllLogicalOutputs(int firstPoint, int lastPoint, uint channelTypeMask)
        {
            // Empty slots are skipped; an analog output sends lOutputFailSafeValue from its own
            // definition, a digital output from the digital output definition.
            for (int i = firstPoint; i <= lastPoint; i++)
            {
                Channel channel = GetLocationChannel((uint)i);
                if (channel == null)
                {
                    continue;
                }
                CHANNEL_SET channelConfig = channel.m_structChConfig.csConfig;

                // Types outside the mask are skipped; a type whose bit is set but is an input or
                // pulse type is skipped by the switch.
                if (((1 << channelConfig.nUtype) & channelTypeMask) > 0)
                {
                    switch ((ENUM_CHANNEL_TYPES)channelConfig.nUtype)
                    {
                        // Inputs and pulse inputs have no fail-safe value even when the mask
                        // includes them.
                        case ENUM_CHANNEL_TYPES.CHAN_DIGITALIN:
                        case ENUM_CHANNEL_TYPES.CHAN_ANALOGIN:
                            continue;
                        case ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT:
                            {
                                // The analog output keeps its fail-safe value in its own member.
                                if (channelConfig.u.anoutpoidef.bSetOutputFailSafe > 0)
                                {
                                    // The long fail-safe value is cast to uint when sent.
                                    SendPropertyToIOPoint((uint)i, ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE, (uint)channelConfig.u.anoutpoidef.lOutputFailSafeValue);
                                }

                                break;
                            }
                        case ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT:
                            {
                                // A digital output without the fail-safe flag sends nothing and
                                // keeps the value it has.
                                if (channelConfig.u.digoutdef.bSetOutputFailSafe > 0)    //Only if the Failsafe state is set in the BSP
                                {
                                    int value = channelConfig.u.digoutdef.lOutputFailSafeValue;
                                    SendPropertyToIOPoint((uint)i, ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE, (uint)value);
                                }

                                break;
                            }
                        case ENUM_CHANNEL_TYPES.CHAN_PULSEIN:
                            continue;
                        default:
                            continue;
                    }
                }
            }
        }
        #endregion

        #region Board

        #region Board 36DIO
        /// <summary>
        /// Download steps for the 18DI/18DO board. Each stage entry sends a fixed point block
        /// picked by FirstChannelFilter: inputs and pulses at 1-9 and 19-27, outputs at 10-18 and
        /// 28-36, pulse-only at 38-41, and finally the fail-safe outputs.
        /// </summary>
        public BoardDownloadState Download_36DIO_IOModule()
        {
            switch (DownloadInfo.State)
            {
                case BoardDownloadState.DOWNLOAD_START: return DownloadIOModule();
                case BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION: return DownloadIOModule();
                // The filters start the stage loop at the block of points 1-9.
                case BoardDownloadState.DOWNLOAD_IOM_GENERAL_SETTINGS:
                    ConfigureBoardGeneral();
                    DownloadInfo.FirstChannelFilter = 1;
                    DownloadInfo.LastChannelFilter = 9;
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES;

                /* WARNING: never change the configuration order of IO-Points, if there is a must for this,
                 * then expand the configuration order with a configuration pass (a new switch-case) that must be called last */
                case BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES:
                    // Trace: filters go 1/9, 10/18, 19/27, 28/36, 37/45, then 46/54, which reaches
                    // the default branch. The entry for 37 configures points 38-41, so point 37
                    // itself is not sent.
                    switch (DownloadInfo.FirstChannelFilter)
                    {
                        case 1:
                            ConfigureBoardChannelRange(1, 9, RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN));
                            break;
                        case 10:
                            ConfigureBoardChannelRange(10, 18, RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT));
                            break;
                        case 19:
                            ConfigureBoardChannelRange(19, 27, RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN));
                            break;
                        case 28:
                            ConfigureBoardChannelRange(28, 36, RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT));
                            break;
                        // First 37 selects the pulse-only block 38-41.
                        case 37:
                            ConfigureBoardChannelRange(38, 41, RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN)); // Pulse only
                            break;
                        // The filters are left at 46/54 here; the output step does not read them.
                        default:
                            return BoardDownloadState.DOWNLOAD_IOPOINTS_SET_OUTPUTS; // Align to next Stage

                    }
                    // Each pass moves both filters by 9.
                    DownloadInfo.FirstChannelFilter = DownloadInfo.LastChannelFilter + 1;
                    DownloadInfo.LastChannelFilter += 9;
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES; // Stay in Stage Loop

                // Configure outputs at the end
                case BoardDownloadState.DOWNLOAD_IOPOINTS_SET_OUTPUTS:
                    // Fail-safe values go out after all points have been typed.
                    SendAllLogicalOutputs_18DI18DO();
                    return BoardDownloadState.DOWNLOAD_FINISHED;

                // Reached on ConfigureBoard's final call, which runs the finish branch of
                // DownloadIOModule.
                case BoardDownloadState.DOWNLOAD_FINISHED: return DownloadIOModule();
                default: return BoardDownloadState.DOWNLOAD_FINISHED;
            }
        }

        /*send outputs for 36DIO board*/
        private void SendAllLogicalOutputs_18DI18DO()
        {
            // Configure outputs at the end
            SendAllLogicalOutputs(10, 18, (uint)RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT));
            // The second output block; inputs at 1-9 and 19-27 have no fail-safe value to send.
            SendAllLogicalOutputs(28, 36, (uint)RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT));
        }
        #endregion

        #region Board 24AI
        /// <summary>
        /// Download steps for the 24 analog input board: general settings, then four stages of six
        /// points with digital and analog inputs, and no output stage.
        /// </summary>
        private BoardDownloadState Download_24AI_IOModule()
        {
            switch (DownloadInfo.State)
            {
                case BoardDownloadState.DOWNLOAD_START: return DownloadIOModule();
                case BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION: return DownloadIOModule();
                case BoardDownloadState.DOWNLOAD_IOM_GENERAL_SETTINGS:
                    ConfigureBoardGeneral();
                    DownloadInfo.FirstChannelFilter = 1;
                    DownloadInfo.LastChannelFilter = 6;
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES;

                /* WARNING: never change the configuration order of IO-Points, if there is a must for this,
                 * then expand the configuration order with a configuration pass (a new switch-case) that must be called last */
                case BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES:
                    // Types outside the mask, including any outputs or pulse inputs, are sent as
                    // uninstalled.
                    ConfigureBoardChannelRange(DownloadInfo.FirstChannelFilter, DownloadInfo.LastChannelFilter, RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN));
                    DownloadInfo.FirstChannelFilter = DownloadInfo.LastChannelFilter + 1;
                    DownloadInfo.LastChannelFilter += 6;
                    // Six divides 24 evenly, so the cap is only a guard; filters go 1/6, 7/12,
                    // 13/18, 19/24.
                    if (DownloadInfo.LastChannelFilter > 24)    // Limit max IO on module
                    {
                        DownloadInfo.LastChannelFilter = 24;
                    }
                    // After points 19-24 FirstChannelFilter is 25, which ends the download.
                    if (DownloadInfo.FirstChannelFilter > 24)
                    {
                        return BoardDownloadState.DOWNLOAD_FINISHED;
                    }
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES; // Stay in Stage Loop

                case BoardDownloadState.DOWNLOAD_FINISHED: return DownloadIOModule();
                default: return BoardDownloadState.DOWNLOAD_FINISHED;
            }
        }
        #endregion

        #region Board 24MIX
        /// <summary>
        /// Download steps for the 24 mixed board: six-point stages up to point 28, with all five
        /// hardware types on 1-24 and pulse inputs only on 25-28, then the fail-safe outputs on
        /// points 1-24.
        /// </summary>
        private BoardDownloadState Download_24MIX_IOModule()
        {
            switch (DownloadInfo.State)
            {
                case BoardDownloadState.DOWNLOAD_START:
                case BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION:
                    return DownloadIOModule();

                case BoardDownloadState.DOWNLOAD_IOM_GENERAL_SETTINGS:
                    ConfigureBoardGeneral();
                    DownloadInfo.FirstChannelFilter = 1;
                    DownloadInfo.LastChannelFilter = 6;
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES;

                /* WARNING: never change the configuration order of IO-Points, if there is a must for this,
                 * then expand the configuration order with a configuration pass (a new switch-case) that must be called last */
                case BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES:
                    int channelTypeMask;
                    // The mask switches when the stage starts above 24, so 25-28 configure pulse
                    // inputs only.
                    if (DownloadInfo.FirstChannelFilter > 24)
                        channelTypeMask = RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);
                    else
                        channelTypeMask = RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);

                    ConfigureBoardChannelRange(DownloadInfo.FirstChannelFilter, DownloadInfo.LastChannelFilter, channelTypeMask);

                    DownloadInfo.FirstChannelFilter = DownloadInfo.LastChannelFilter + 1;
                    DownloadInfo.LastChannelFilter += 6;
                    // Trace: 1-6, 7-12, 13-18, 19-24, then 25-30 capped to 25-28.
                    if (DownloadInfo.LastChannelFilter > 28)    // Limit max IO on module
                    {
                        DownloadInfo.LastChannelFilter = 28;
                    }
                    // After 25-28 FirstChannelFilter is 29, which moves on to the output stage.
                    if (DownloadInfo.FirstChannelFilter > 28)
                    {
                        return BoardDownloadState.DOWNLOAD_IOPOINTS_SET_OUTPUTS;
                    }
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES; // Stay in Stage Loop

                // Configure outputs at the end
                case BoardDownloadState.DOWNLOAD_IOPOINTS_SET_OUTPUTS:
                    // Both digital and analog outputs on points 1-24 get their fail-safe values;
                    // points 25-28 hold only pulse inputs.
                    SendAllLogicalOutputs(1, 24, (uint)(RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT)));
                    return BoardDownloadState.DOWNLOAD_FINISHED;

                case BoardDownloadState.DOWNLOAD_FINISHED: return DownloadIOModule();
                default: return BoardDownloadState.DOWNLOAD_FINISHED;
            }
        }

        #endregion

        #region Board 36DI
        /// <summary>
        /// Download steps for the 36 digital input board: general settings, then twelve-point
        /// stages 1-12, 13-24 and 25-36 with digital and pulse inputs, then 37-41 with pulse inputs
        /// only.
        /// </summary>
        private BoardDownloadState Download_36DI_IOModule()
        {
            switch (DownloadInfo.State)
            {
                case BoardDownloadState.DOWNLOAD_START:
                case BoardDownloadState.DOWNLOAD_CHECK_IOM_APPVERSION:
                    return DownloadIOModule();

                case BoardDownloadState.DOWNLOAD_IOM_GENERAL_SETTINGS:
                    ConfigureBoardGeneral();
                    DownloadInfo.FirstChannelFilter = 1;
                    DownloadInfo.LastChannelFilter = MAX_DOWNLOAD_IOM_36DI_CHANNELS_PER_STAGE;
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES;

                /* WARNING: never change the configuration order of IO-Points, if there is a must for this,
                 * then expand the configuration order with a configuration pass (a new switch-case) that must be called last */
                case BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES:
                    int channelTypeMask;
                    // Unlike the 24 mixed board, the mask tests the stage's last point: 25-36
                    // still allows digital inputs, and the capped stage 37-41 allows pulses only.
                    if (DownloadInfo.LastChannelFilter > 36)
                        channelTypeMask = RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);
                    else
                        channelTypeMask = RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN) | RANGE_MASK((int)ENUM_CHANNEL_TYPES.CHAN_PULSEIN);

                    ConfigureBoardChannelRange(DownloadInfo.FirstChannelFilter, DownloadInfo.LastChannelFilter, channelTypeMask);

                    DownloadInfo.FirstChannelFilter = DownloadInfo.LastChannelFilter + 1;
                    DownloadInfo.LastChannelFilter += MAX_DOWNLOAD_IOM_36DI_CHANNELS_PER_STAGE;
                    // 36 + 12 = 48 is capped to 41 for the last stage.
                    if (DownloadInfo.LastChannelFilter > 41)    // Limit max IO on module
                    {
                        DownloadInfo.LastChannelFilter = 41;
                    }
                    // After 37-41 FirstChannelFilter is 42, which ends the download without an
                    // output stage.
                    if (DownloadInfo.FirstChannelFilter > 41)
                    {
                        return BoardDownloadState.DOWNLOAD_FINISHED;
                    }
                    return BoardDownloadState.DOWNLOAD_IOPOINTS_IN_STAGES; // Stay in Stage Loop

                case BoardDownloadState.DOWNLOAD_FINISHED: return DownloadIOModule();
                default: return BoardDownloadState.DOWNLOAD_FINISHED;
            }
        }
        #endregion
        #endregion
    }
}
