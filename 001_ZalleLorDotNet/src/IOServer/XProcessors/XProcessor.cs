/*
 * Holds one processor's I/O boards, builds them from a VxpConfiguration and turns each active
 * channel's setup into the index form that its messages carry. SetConfigXProcessor must run first:
 * it fills Boards, copies the settings into m_xpcConfig, clears the channel caches and starts a
 * background loop that sends a keep-alive to the boards every half second. ConvertChannelSetup
 * depends on that state. It resolves each channel reference through MakeChannelIndex,
 * SetChannelIndex and SetItemIndex, either to board*100+channel for a local board or to a
 * receive-pool slot marked with CHANREF_EXT_REFERENCE. CAN messages from the channel given to the
 * constructor go to the board at BoardPosition+1. The Get methods serve boards and channels and
 * cache the active ones by txPriority.
 */
using ZalleLor.DotNet.IOServer.Boards;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;
using Board = ZalleLor.DotNet.IOServer.Boards.Board;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Libs.PraxisCAN;
using Libs.PraxisUDP.Messages;
using Libs.PraxisCAN.Messages;
using Libs.PraxisLogger;
using System.Threading;

namespace ZalleLor.DotNet.IOServer.XProcessors
{
    /// <summary>
    /// One instance exists per processor number. Boards is replaced as a whole on each
    /// SetConfigXProcessor and is read by the CAN handler and the keep-alive task. That task keeps
    /// a reference to the instance because its loop never ends.
    /// </summary>
    public class XProcessor
    {
        /// <summary>
        /// Limit on the size of a PT100 offset. It is compared after scaling by 1000, so a raw
        /// offset beyond 100000 in either direction is cleared for PT100 and NI1000 channels.
        /// </summary>
        public const int MAX_PT100_OFFSET = 100;
        /// <summary>
        /// ConvertChannelSetup writes these point-type codes into nPointType in place of the
        /// configured source type. 13 (EXTERNAL) marks a value taken from another channel. 14, 15,
        /// 17, 18 and 19 replace the mimic, mimic pulse, forced-external, 1131 and IOB source kinds
        /// named in the enum cases that map to them.
        /// </summary>
        public const int PTYPE_EXTERNAL = 13;
        public const int PTYPE_MIMIC = 14;
        public const int PTYPE_MIMIC_PULSE = 15;
        public const int PTYPE_FORCEEXT = 17;
        public const int PTYPE_FORCEDBY1131 = 18;
        public const int PTYPE_FORCEBYIOB = 19;
        /// <summary>
        /// Upper bound of the analog-in point types that fold into PTYPE_FORCEEXT: values above
        /// UIN_ER_FORCED_EXT up to and including 100.
        /// </summary>
        public const int MAX_PTYPE_FORCEEXT = 100;
        /// <summary>
        /// Bit 15 (0x8000). It is ORed into an index to mark a receive-pool slot instead of a local
        /// board*100+channel number, so pool slot 5 becomes 32773. Local indexes stay clear of this
        /// bit only while board*100+channel is below 32768.
        /// </summary>
        public const int CHANREF_EXT_REFERENCE = 32768;

        /// <summary>
        /// Boards of this processor, keyed by the board number given in the configuration. The CAN
        /// handler, the keep-alive loop and every lookup read whichever dictionary this field holds
        /// at that moment.
        /// </summary>
        private Dictionary<int, Board>          Boards;
        /// <summary>
        /// Lazy cache of active channels grouped by txPriority. Null means it has to be rebuilt,
        /// and SetConfigXProcessor sets it back to null each time the boards are replaced.
        /// </summary>
        private Dictionary<int, List<Channel>>  activeSetuppedChannels = null;
        /// <summary>
        /// Lazy cache of the channels that are both active and retain channels. It is reset
        /// together with activeSetuppedChannels.
        /// </summary>
        private List<Channel>                   retainActiveSetuppedChannels = null;
        /// <summary>
        /// Handle of the endless keep-alive task. Once set it is never cleared, so the loop starts
        /// at most once per instance.
        /// </summary>
        private System.Threading.Tasks.Task     keepAliveTask = null;

        /// <summary>
        /// Working configuration shared by all conversion steps. uiXProcessor decides which
        /// references are local, the range fields decide between a single and a multi-processor
        /// setup, and rplRxPoolList supplies the receive-pool slots for remote channels.
        /// </summary>
        public  XPROCCONFIG     m_xpcConfig;
        /// <summary>
        /// The last configuration handed to SetConfigXProcessor, returned as it is by GetVXPConfig;
        /// it is null until the first call.
        /// </summary>
        private VxpConfiguration vxpConfiguration = null;

        // Parameter Language Text
        string          m_strLT1;
        string          m_strLT2;
        string          m_strLT3;
        string          m_strLT4;
        string          m_strLT1Alt;
        string          m_strLT2Alt;
        string          m_strLT3Alt;
        string          m_strLT4Alt;
        protected IPraxisLogger logger;
        protected XProcessorSetting xpSetting;
        /// <summary>
        /// CAN channel passed to each Board and subscribed to in the constructor. It may be null,
        /// and then no messages are routed.
        /// </summary>
        IPraxisCANChannel canChannel;

        /// <summary>
        /// Only stores its arguments and creates empty state. Boards stays empty and m_xpcConfig
        /// holds no settings until SetConfigXProcessor runs, so until then the board lookups return
        /// null or false.
        /// </summary>
        public XProcessor(int xpNumber, IPraxisCANChannel canChannel, IPraxisLogger logger)
        {
            this.logger = logger;

            // Number comes from the caller and never changes. m_xpcConfig.uiXProcessor is taken
            // later from the settings, and every reference comparison in this class uses that
            // field, not Number.
            Number = xpNumber;
            m_xpcConfig = new XPROCCONFIG();
            Boards = new Dictionary<int, Board>();
            this.canChannel = canChannel;

            if (canChannel != null)
            {
                // Messages can arrive before any boards exist; the handler then finds no matching
                // key and drops them.
                canChannel.PraxisCANReceivedMessageEvent += CanChannel_PraxisCANReceivedMessageEvent;
            }
        }
        /// <summary>
        /// Routes an incoming CAN message to the board whose key is BoardPosition+1, so position 0
        /// reaches board 1, position 2 reaches board 3, and board key 0 never receives a message. A
        /// message whose position has no board is dropped without a log entry.
        /// </summary>
        private void CanChannel_PraxisCANReceivedMessageEvent(PraxisCANMessage receivedMessage)
        {
            if (Boards.ContainsKey(receivedMessage.BoardPosition+1))
            {
                Boards[receivedMessage.BoardPosition+1].OnCANMessageReceivedHandle(receivedMessage);
            }
        }

        /// <summary>
        /// Builds the combined channel number from this processor's number and the reference's own
        /// board and channel fields, then resolves it like any other number. A reference that names
        /// a board this processor lacks ends with 0xffff and false.
        /// </summary>
        private bool MakeChannelIndex(ref CHANREF io_crChannel)
        {
            uint uiChannelNr = Channel.CombineChannel(m_xpcConfig.uiXProcessor,
                                                      io_crChannel.Board.unBpNum,
                                                      io_crChannel.Board.unChNum);
            return MakeChannelIndex(uiChannelNr, ref io_crChannel);
        }

        /// <summary>
        /// Resolves a combined channel number into o_crChannel.Proc.usChannel. A local number (this
        /// processor or processor 0) on a known board gives board*100+channel, and a remote number
        /// gives the first receive-pool slot whose source matches, ORed with CHANREF_EXT_REFERENCE.
        /// Every other case writes 0xffff and returns false, including a number that
        /// SplitXPChannelNr rejects.
        /// </summary>
        private bool MakeChannelIndex(uint i_uiChannelNr, ref CHANREF o_crChannel)
        {
            uint uiXProcessor = 0;
            uint uiBoard = 0;
            uint uiChannel = 0;

            if (Channel.SplitXPChannelNr(i_uiChannelNr,
                                         ref uiXProcessor,
                                         ref uiBoard,
                                         ref uiChannel))
            {
                // Processor 0 counts as local, so a number without a processor part resolves
                // against this processor's boards. A local number on an unknown board does not
                // fall back to the pool search.
                if (m_xpcConfig.uiXProcessor == uiXProcessor || uiXProcessor == 0)
                {
                    if (Boards.ContainsKey((int)uiBoard))
                    {
                        // Only the board has to exist; the channel number is not checked, so board
                        // 12 channel 34 gives 1234 whether or not that slot holds a channel.
                        o_crChannel.Proc.usChannel = (ushort)(uiBoard * 100 + uiChannel);

                        return true;
                    }
                }
                else
                {
                    // Only the first usNumPoolIndexesValid entries of the pool table are searched,
                    // in order. The first match wins, so duplicate sources resolve to the lowest
                    // slot.
                    for (uint uiRxPool = 0;
                         uiRxPool < m_xpcConfig.rplRxPoolList.rrhHeader.usNumPoolIndexesValid;
                         uiRxPool++)
                    {
                        RXP_RX_POOL_LIST_RECORD rplPoolTable = m_xpcConfig.rplRxPoolList.arrrplPoolTable[uiRxPool];

                        // A pool entry matches only when processor, board and channel are all
                        // equal.
                        if (rplPoolTable.ctSourceChannel.nXProcNumber == uiXProcessor &&
                            rplPoolTable.ctSourceChannel.nBoardNumber == uiBoard && 
                            rplPoolTable.ctSourceChannel.nChannelNumber == uiChannel)
                        {
                            // Slot 2 becomes 2 | 32768 = 32770. The slot stays in the low 15 bits
                            // only while it is below 32768.
                            o_crChannel.Proc.usChannel = (ushort)(uiRxPool | CHANREF_EXT_REFERENCE);
                            return true;
                        }
                    }
                }
            }
            // Every failure path leaves 0xffff in the reference.
            o_crChannel.Proc.usChannel = 0xffff;
            return false;
        }

        /// <summary>
        /// Wraps the two-argument lookup for ConvertChannelSetup. The returned bool decides whether
        /// an error is logged, and o_strOriginalChannelNr receives the decimal channel number only
        /// on failure. A caller that reuses the string therefore still sees the old text after a
        /// success.
        /// </summary>
        private bool MakeChannelIndex(uint    i_uiChannelNr,
                                      ref CHANREF o_crChannel,
                                      ref string  o_strOriginalChannelNr)
        {
            bool bIsChannel = MakeChannelIndex(i_uiChannelNr,
                                               ref o_crChannel);
            // A channel number of 0 counts as success even if the lookup wrote 0xffff, so a helper
            // input given as 0 logs no error while the reference keeps whatever the lookup wrote.
            bIsChannel = bIsChannel || (i_uiChannelNr == 0);

            if (!bIsChannel)
            {
                o_strOriginalChannelNr = i_uiChannelNr.ToString();
            }

            return bIsChannel;
        }

        /// <summary>
        /// Returns the value last stored by SetConfigXProcessor, or null before the first call.
        /// </summary>
        public VxpConfiguration GetVXPConfig()
        {
            return vxpConfiguration;
        }

        /// <summary>
        /// Builds all boards and their channels first. Then it copies the unit settings into
        /// m_xpcConfig. Boards are added by BoardNumber, so a duplicate board number in the
        /// configuration makes Dictionary.Add throw. A second call replaces the boards.
        /// </summary>
        public bool          SetConfigXProcessor(VxpConfiguration xpConfig)
        {
            // This is stored before any board is built. If building later throws on a duplicate
            // board number, GetVXPConfig already returns the new configuration.
            vxpConfiguration = xpConfig;

            // The boards are built in a new dictionary, which the keep-alive loop sees only once
            // it is complete; channel lists of earlier boards are dropped.
            var newBoards = new Dictionary<int, Board>();

            // Create all boards of the XP
            for (int i = 0; i < xpConfig.Boards.Count(); ++i)
            {
                var boardCfg = xpConfig.Boards.ElementAt(i);
                // Each board receives only the channels whose BoardNumber equals its own, so a
                // channel that names a board missing from xpConfig.Boards is placed on no board.
                var board = new Board(boardCfg, xpConfig.Channels.Where(x => x.BoardNumber == boardCfg.BoardNumber), canChannel); 

                    
                newBoards.Add(boardCfg.BoardNumber, board);
            }
            // The field is assigned only after every board has been added. A throw on a duplicate
            // number therefore leaves the previous boards and caches in place.
            Boards = newBoards;
            // The caches would otherwise keep channels of the replaced boards. Nulling them makes
            // the next Get call rebuild them from the new Boards.
            activeSetuppedChannels = null;
            retainActiveSetuppedChannels = null;

            // Process/Convert XP channel data for all boards
            foreach (var pair in Boards)
            {
                // ProcessAllChannel runs on every board before the settings below are copied into
                // m_xpcConfig.
                pair.Value.ProcessAllChannel();
            }

            // converting the XP settigs
            XProcessorSetting xpSetting = xpConfig.XProcessor;
            string funcname = "CXProcessor::SetConfigXProcessor";

            // Copy Retain Interval and IEC 1131 settings to local

            m_xpcConfig.uiRetainIntervalTime    = (uint)xpSetting.m_RetainIntervalTime;
            // The retain interval and the 1131 cycle time, code size and RAM size are copied on
            // every call, ahead of the early return below, so a change to the IEC 1131 settings
            // alone still updates them. A negative int wraps when cast to uint, for example -1
            // becomes 4294967295.
            m_xpcConfig.l1131_CycleTime         = xpSetting.m_1131_CycleTime;
            m_xpcConfig.ui1131CodeSize          = (uint)xpSetting.m_1131_CodeSize;
            m_xpcConfig.ui1131RAMSize           = (uint)xpSetting.m_1131_RAMSize;

            // When m_bConfigIEC1131Change is set the method returns true here. Processor number,
            // range, flags, protocol count and label texts keep their earlier values, and on a
            // first call the keep-alive task is not started.
            if (xpSetting.m_bConfigIEC1131Change)
            {
                return true;
            }

            bool bConfigRangeChanged = false;
            // Every channel conversion after this compares processor numbers against the
            // uiXProcessor written here. The byte casts keep only the low 8 bits, so a COM port of
            // 258 becomes 2.
            m_xpcConfig.uiXProcessor            = (uint)xpSetting.m_XProcessorNumber;
            m_xpcConfig.uiBackupXProcessor      = (uint)xpSetting.m_BackupProc;
            m_xpcConfig.bMasterClockUpdate      = xpSetting.m_MasterClockUpdate;
            m_xpcConfig.bOrderRecorderInUse     = xpSetting.m_UseOrderPrinter;
            m_xpcConfig.nOrderRecorderCOMPortNr = (byte)xpSetting.m_ComPort;
            m_xpcConfig.bXPUseLocalTime         = xpSetting.m_UseLocalTime;
            m_xpcConfig.bUseLocalChannelNrs     = xpSetting.m_1131_UseLocalNr;
            m_xpcConfig.bVLANMode               = xpSetting.m_VLANMode;
            m_xpcConfig.bUse1131IOSList          = xpSetting.m_Use1131IOSList;
            m_xpcConfig.nStatusTextNr           = (byte)xpSetting.m_StatusTextNr;

            // With a range configured, first and last are copied on every call.
            // bConfigRangeChanged is raised only for an update from PAL where either bound differs
            // from the value held so far. Without a range, the bounds are cleared to 0 only when
            // m_bConfigChange is set; otherwise the previous range stays.
            if (xpSetting.m_UseRange)
            {
                if (xpSetting.m_bUpdateFromPAL)
                {
                    if (m_xpcConfig.nXProcessorRangeFirst != (byte)xpSetting.m_RangeFrom ||
                        m_xpcConfig.nXProcessorRangeLast != (byte)xpSetting.m_RangeTo)
                    {
                        bConfigRangeChanged = true;
                    }
                }
                m_xpcConfig.nXProcessorRangeFirst = (byte)xpSetting.m_RangeFrom;
                m_xpcConfig.nXProcessorRangeLast = (byte)xpSetting.m_RangeTo;
            }
            else
            {
                if (xpSetting.m_bConfigChange)
                {
                    // Without a range, only an update from PAL that clears a first bound other
                    // than 0 counts as a range change.
                    if (xpSetting.m_bUpdateFromPAL && m_xpcConfig.nXProcessorRangeFirst != 0)
                    {
                        bConfigRangeChanged = true;
                    }
                    m_xpcConfig.nXProcessorRangeFirst = 0;
                    m_xpcConfig.nXProcessorRangeLast = 0;
                }
            }

            // nXProcessorSubType is read from m_xpcConfig as it already stands, because this
            // method does not set it. Only the 2E and 4E subtypes may be virtual; every other
            // subtype is forced to non-virtual.
            ENUM_XPROC_TYPE enumXProcType = (ENUM_XPROC_TYPE)(m_xpcConfig.nXProcessorSubType);
            if (enumXProcType == ENUM_XPROC_TYPE.SUB_TYPE_XPROC_2E_XP || enumXProcType == ENUM_XPROC_TYPE.SUB_TYPE_XPROC_4E_XP)
            {
                m_xpcConfig.bXPIsVirtual = xpSetting.m_VirtualXP;
            }
            else
            {
                m_xpcConfig.bXPIsVirtual = false;
            }

            // The body runs once and ends in break. m_TypeProtocol values up to 4 are taken as
            // they are, and anything larger is stored as 4 and logged. For example, 6 logs "...
            // Plugins: 6, Maximum is:04." and 4 is kept.
            for (int uProtocol = 0;
                 uProtocol < 1;
                 uProtocol++)
            {
                var cProtocolList = xpSetting.m_ProtocolList;

                if (xpSetting.m_TypeProtocol <= 4)
                {
                    m_xpcConfig.uiProtocolsOnXProcessor = (uint)xpSetting.m_TypeProtocol;
                }
                else
                {
                    m_xpcConfig.uiProtocolsOnXProcessor = 4;
                    string strBuffer = string.Format("IOBoard: {0} Incorrect Plugin Set-up Nr of Set-upped Plugins: {1}, Maximum is:{2:00}.",
                                                     xpSetting.m_Number,
                                                     xpSetting.m_TypeProtocol,
                                                     4);
                    logger.ErrorFormat("{0}: {1}", funcname, strBuffer);
                }
                break;
            } // for (int uProtocol = 0;


            // The label texts are copied only on a full settings change, because they come after
            // the IEC 1131 early return.
            m_strLT1 = xpSetting.m_LabelText1;
            m_strLT2 = xpSetting.m_LabelText2;
            m_strLT3 = xpSetting.m_LabelText3;
            m_strLT4 = xpSetting.m_LabelText4;
            m_strLT1Alt = xpSetting.m_LabelText1_Alt;
            m_strLT2Alt = xpSetting.m_LabelText2_Alt;
            m_strLT3Alt = xpSetting.m_LabelText3_Alt;
            m_strLT4Alt = xpSetting.m_LabelText4_Alt;

            // The keep-alive loop never returns, so it runs on a thread pool task and
            // SetConfigXProcessor can return. Only the first call that gets this far starts it;
            // it reads the boards anew on each pass.
            if (keepAliveTask == null)
            keepAliveTask = System.Threading.Tasks.Task.Run(() =>
            {

                SendKeepAlive();

            });


            // Every path returns true. Problems show up either as exceptions, such as a duplicate
            // board number, or as log entries.
            return true;
        }



        /// <summary>
        /// True when no range is configured (first is 0) or the range covers a single processor,
        /// such as 3..3. A range of 2..5 counts as a multi-processor setup, which makes
        /// SetChannelIndex stamp local references with processor 0xff.
        /// </summary>
        bool IsSingleXProcessorSetup()
        {
            return (m_xpcConfig.nXProcessorRangeFirst == 0 || m_xpcConfig.nXProcessorRangeFirst == m_xpcConfig.nXProcessorRangeLast);
        }

        /// <summary>
        /// Resolves one parameter item in place. Literal values (FROM_VALUE) are accepted
        /// unchanged. A FROM_CHANNEL item on this processor with a known board gets
        /// board*100+channel in ulItemNr, and an item on another processor gets the first matching
        /// receive-pool slot ORed with CHANREF_EXT_REFERENCE. Any other source, and any reference
        /// that cannot be resolved, is turned into the literal value 0 and described in
        /// o_strOriginalChannelNr.
        /// </summary>
        private bool SetItemIndex(ref ITEM_VALUE              io_pivItem,
                                  ref string                  o_strOriginalChannelNr)
        {
            bool         bIsIndexSet = false;

            // Any source other than FROM_VALUE and FROM_CHANNEL reaches default and is reported as
            // unresolved.
            switch ((ENUM_DATASOURCE)io_pivItem.nenumSource)
            {
                case ENUM_DATASOURCE.FROM_VALUE :
                    bIsIndexSet = true;
                    break;
                case ENUM_DATASOURCE.FROM_CHANNEL :      
                    // Unlike MakeChannelIndex and SetChannelIndex, this check does not treat
                    // processor 0 as local, so such an item goes to the pool search whenever this
                    // processor's number is not 0.
                    if(io_pivItem.uItem.ctItemNr.nXProcNumber == m_xpcConfig.uiXProcessor)
                    {
                        if (Boards.ContainsKey(io_pivItem.uItem.ctItemNr.nBoardNumber))
                        {
                            io_pivItem.uItem.ulItemNr = (uint)(io_pivItem.uItem.ctItemNr.nBoardNumber * 100 + io_pivItem.uItem.ctItemNr.nChannelNumber);
                            bIsIndexSet = true;
                        }
                    }
                    else
                    {
                        for (uint uiRxPool = 0;
                            uiRxPool < m_xpcConfig.rplRxPoolList.rrhHeader.usNumPoolIndexesValid;
                            uiRxPool++)
                        {
                            if (Channel.CompareChannel(io_pivItem.uItem.ctItemNr,
                                                       m_xpcConfig.rplRxPoolList.arrrplPoolTable[uiRxPool].ctSourceChannel))
                            {
                                io_pivItem.uItem.ulItemNr = uiRxPool | CHANREF_EXT_REFERENCE;
                                bIsIndexSet = true;
                                break;
                            }

                        }


                    }





                    break;
                default :
                    break;
            }

            if (!bIsIndexSet)
            {
                // The text lists this processor, the source number and the referenced processor,
                // board and channel. For processor 1, source 2 and reference 3/4/5 it reads "On
                // XP: 01 ITem: 2 PPBCC: 03405".
                o_strOriginalChannelNr = string.Format("On XP: {0:D2} ITem: {1:D} PPBCC: {2:D2}{3:D}{4:D2}",
                                                       m_xpcConfig.uiXProcessor,
                                                       io_pivItem.nenumSource,
                                                       io_pivItem.uItem.ctItemNr.nXProcNumber,
                                                       io_pivItem.uItem.ctItemNr.nBoardNumber,
                                                       io_pivItem.uItem.ctItemNr.nChannelNumber);
                // With the item turned into the literal 0, the channel still converts and this
                // parameter reads as 0 instead of holding an unresolved index.
                io_pivItem.nenumSource = (int)ENUM_DATASOURCE.FROM_VALUE;
                io_pivItem.uItem.lValue = 0;
            }
            return bIsIndexSet;
        }

        /// <summary>
        /// Converts the channel setup of every board in dictionary order, into the board's copy;
        /// the channels keep their own setup.
        /// </summary>
        public void          ConvertChannelSetup()
        {
            foreach (var pair in Boards)
            {
                ConvertChannelSetup(pair.Value, pair.Value.m_arcsConvertedSetup);
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Compute per board all converted INTERNAL channel indexes, which
        // are reference in the communication messages
        //////////////////////////////////////////////////////////////////////
        private void ConvertChannelSetup(Board                i_pcbBoard,
                                         CHANNEL_SET[]        io_arcsChannelSetup)
        {
            string strFunction = "CXProcessor::ConvertChannelSetup";
            string       strMessage;
            string       strOriginalChannelNr = string.Empty;

            // Slots 0 to 99 are scanned, in line with the board*100+channel index scheme, so
            // io_arcsChannelSetup must hold at least 100 entries. Slots of empty or inactive
            // channels are left as they were.
            for (uint uiChannel = 0;
                 uiChannel < 100;
                 uiChannel++)
            {
                // GetLocationChannel can return null for an empty slot. That slot is skipped here
                // in the same way as an inactive channel.
                Channel ch = i_pcbBoard.GetLocationChannel(uiChannel);
                if (ch != null && ch.IsChannelActiveSetupped())
                {
                    // Copy() keeps the edits below away from the channel's own configuration; all
                    // of them are made on cscCurChannel.
                    CHANNEL_SET cscCurChannel = io_arcsChannelSetup[uiChannel] = i_pcbBoard.GetLocationChannel(uiChannel).GetConfigChannel().csConfig.Copy();

                    // strMessage is rebuilt here for each channel. Each failure below puts the
                    // function name in front of the current strMessage, so a second failure on the
                    // same channel logs a text that contains the first one.
                    strMessage = string.Format("Error Converting Channel: {0}{1}{2}, ",
                                               m_xpcConfig.uiXProcessor,
                                               i_pcbBoard.BoardConfig.uiBoardNr,
                                               uiChannel);

                    // An inhibition reference that cannot be resolved switches inhibition off for
                    // this channel, so no invalid index is left behind.
                    if (cscCurChannel.bInhibitOn > 0 &&
                        !SetChannelIndex(cscCurChannel.cuInhibition,
                                         ref strOriginalChannelNr))
                    {
                        strMessage = string.Format("{0}: {1}Inhibition: {2} Inhibition is Disabled!",
                                                   strFunction,
                                                   strMessage,
                                                   strOriginalChannelNr);
                        logger.Error(strMessage);
                        cscCurChannel.bInhibitOn = 0;
                    }
                    // Fail and fault channels need a wire-fail reference that resolves; otherwise
                    // sensor fail is set to SENSFAIL_FAIL_IS_DISABLED. A user-defined DC fail is
                    // kept only on a digital input of point type UIN_U_0_5 on a HW_RACK_IN_USER_5V
                    // board. Anywhere else it falls back to FAULT_CHANNEL without a reference
                    // check. Other values pass unchanged.
                    switch ((ENUM_SENSORFAIL)(cscCurChannel.nuSensorFail))
                    {
                        case ENUM_SENSORFAIL.FAIL_CHANNEL:
                        case ENUM_SENSORFAIL.FAULT_CHANNEL :
                        {
                            if (!SetChannelIndex(cscCurChannel.cuWireFail,
                                                 ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}SensFail: {2} Sensfail is Disabled!",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                                cscCurChannel.nuSensorFail = (byte)ENUM_SENSORFAIL.SENSFAIL_FAIL_IS_DISABLED;
                            }
                            break;
                        }
                        case ENUM_SENSORFAIL.NO_FAULT:
                            break;
                        case ENUM_SENSORFAIL.USER_DEFINED_DC:
                        {
                            if (cscCurChannel.nUtype != (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN      ||
                                cscCurChannel.nPointType != (byte)ENUM_IOBOARD_ANTYPE.UIN_U_0_5  ||
                                i_pcbBoard.BoardConfig.bcpBoardConfig.unHardwareType != (byte)ENUM_IOBOARD_IOTYPE.HW_RACK_IN_USER_5V)
                            {
                                cscCurChannel.nuSensorFail = (byte)ENUM_SENSORFAIL.FAULT_CHANNEL;
                            }
                            break;
                        }
                    }

                    switch ((ENUM_CHANNEL_TYPES)cscCurChannel.nUtype)
                    {
                        // Each pulse type resolves only its own helper inputs. A failed lookup is
                        // logged and leaves 0xffff in that reference, but the channel stays
                        // scanned.
                        case ENUM_CHANNEL_TYPES.CHAN_PULSEIN :
                            switch ((ENUM_PULSE_TYPE)cscCurChannel.nPointType)
                            {
                                case ENUM_PULSE_TYPE.PULSE_PULSE_COUNTER :
                                    // GetPulseInputChannel supplies the combined channel number of
                                    // each helper input. The three-argument MakeChannelIndex
                                    // writes the resolved index into the copied setup.
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_START),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crStartChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = strFunction + ": " + strMessage + "Start Channel: " + strOriginalChannelNr;
                                        logger.Error(strMessage);
                                    }
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_STOP),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crStopChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}Stop Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_RESET),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crResetChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}Reset Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_COUNTER_DIRECTION),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.pulse.crDirectionChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}Direction Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    break;
                                case ENUM_PULSE_TYPE.PULSE_RPM_ASYNCH_MEASUREMENT :
                                case ENUM_PULSE_TYPE.PULSE_RPM_MEASUREMENT :
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_RPM_DIRECTION),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRPM.crAheadAsternChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}AheadAstern Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_RPM_OVERSPEED),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRPM.crOverSpeedChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}OverSpeed Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    break;
                                case ENUM_PULSE_TYPE.PULSE_REV_COUNTER :
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_REV_START),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRevCnt.crStartChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}Start Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_REV_STOP),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRevCnt.crStopChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}Stop Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    if (!MakeChannelIndex(ch.GetPulseInputChannel(ENUM_PULSE_HANDLE_ITEM.PULSE_TYPE_REV_RESET),
                                                          ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.adddata.PulseRevCnt.crResetChannel,
                                                          ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}Reset Channel: {2}",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                    }
                                    break;
                            }
                            // The divisor and both limits are resolved for every pulse channel,
                            // including pulse types not listed in the switch above.
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.AnOrPulse.Pulse.ivDivFact,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}Nr of Teeth: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.ivLimitLow,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}LimitLow: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.ivLimitHig,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}LimitHigh: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }
                            break;

                        case ENUM_CHANNEL_TYPES.CHAN_ANALOGIN :

                            // Analog inputs resolve both limits first, so the limits are set even
                            // when the PT100 step below ends the case early.
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.ivLimitLow,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}LimitLow: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.ivLimitHig,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}LimitHigh: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }

                            // When two-wire PT100 is off, or the offset is larger than 100000
                            // (MAX_PT100_OFFSET * 1000) in either direction, a PT100 or NI1000
                            // channel gets offset 0 and leaves the analog-in case through this
                            // break, so none of the point-type mapping below runs for it. For
                            // example, with two-wire on, an offset of -120000 is cleared, while
                            // 40000 is kept and the channel continues below.
                            if (!m_xpcConfig.bTwoWirePT100 ||
                                Math.Abs(cscCurChannel.CjcOrPt100.lPt100Offset) > (MAX_PT100_OFFSET * 1000))
                            {
                                if (cscCurChannel.nPointType == (byte)ENUM_IOBOARD_IOTYPE.PER_PT100_RTD ||
                                    cscCurChannel.nPointType == (byte)ENUM_IOBOARD_IOTYPE.PER_NI1000_RTD)
                                {
                                    cscCurChannel.CjcOrPt100.lPt100Offset = 0;
                                    break;
                                }
                            }
                            
                            // The order of this chain matters. Every point type below
                            // HW_RACK_IN_PT100_1000 only has its CJC reference resolved and keeps
                            // its value; only higher values reach the source-type tests.
                            if (cscCurChannel.nPointType < (byte)ENUM_IOBOARD_IOTYPE.HW_RACK_IN_PT100_1000)
                            {
                                if (!SetChannelIndex(cscCurChannel.CjcOrPt100.cuCjcOtherChannel,
                                                     ref strOriginalChannelNr))
                                {
                                    strMessage = string.Format("{0}: {1}CJC Input: {2}",
                                                               strFunction,
                                                               strMessage,
                                                               strOriginalChannelNr);
                                    logger.Error(strMessage);
                                }
                            }
                            else if (cscCurChannel.nPointType == (byte)ENUM_IOBOARD_ANTYPE.UIN_ER_MIMIC)
                            {
                                // Source-type codes are replaced by the PTYPE constants, for
                                // example UIN_ER_MIMIC becomes 14 and UIN_ER_MIMIC_PULSE becomes
                                // 15.
                                cscCurChannel.nPointType = PTYPE_MIMIC;
                            }
                            else if (cscCurChannel.nPointType == (byte)ENUM_IOBOARD_ANTYPE.UIN_ER_MIMIC_PULSE)
                            {
                                cscCurChannel.nPointType = PTYPE_MIMIC_PULSE;
                            }
                            else if (cscCurChannel.nPointType == (byte)ENUM_IOBOARD_ANTYPE.UIN_ER_EXT)
                            {        
                                cscCurChannel.nPointType = PTYPE_EXTERNAL;
                                // A value copied from another channel has nothing to copy without
                                // its source, so a source that cannot be resolved turns scanning
                                // off for this channel.
                                if (!SetChannelIndex(cscCurChannel.CjcOrPt100.cuCjcOtherChannel,
                                                     ref strOriginalChannelNr))
                                {
                                    strMessage = string.Format("{0}: {1}From Channel: {2} Channel is SKipped!",
                                                               strFunction,
                                                               strMessage,
                                                               strOriginalChannelNr);
                                    logger.Error(strMessage);
                                    cscCurChannel.bScanOn = false;
                                }
                            }
                            else if (cscCurChannel.nPointType == (byte)ENUM_IOBOARD_ANTYPE.UIN_ER_FORCED_1131)
                            {
                                cscCurChannel.nPointType = PTYPE_FORCEDBY1131;
                            }
                            else if (cscCurChannel.nPointType == (byte)ENUM_IOBOARD_ANTYPE.UIN_ER_FORCED_IOB)
                            {
                                cscCurChannel.nPointType = PTYPE_FORCEBYIOB;
                            }
                            else if (cscCurChannel.nPointType > (int)ENUM_IOBOARD_ANTYPE.UIN_ER_FORCED_EXT &&
                                     cscCurChannel.nPointType <= MAX_PTYPE_FORCEEXT)
                            {
                                // Every point type above UIN_ER_FORCED_EXT up to 100 that did not
                                // match an earlier test folds into the single code 17.
                                cscCurChannel.nPointType = PTYPE_FORCEEXT;
                            }
                            else if (cscCurChannel.nPointType == 0xff)
                            {
                                // For point type 0xff the potmeter item is resolved; if it cannot
                                // be resolved, scanning stops for this channel.
                                if (!SetItemIndex(ref cscCurChannel.CjcOrPt100.ivPotmeterValue,
                                                  ref strOriginalChannelNr))
                                {
                                    strMessage = string.Format("{0}: {1}Potmeter Channel: {2} Channel is SKipped!",
                                                               strFunction,
                                                               strMessage,
                                                               strOriginalChannelNr);
                                    logger.Error(strMessage);
                                    cscCurChannel.bScanOn = false;
                                }
                            }
                            break;
                        case ENUM_CHANNEL_TYPES.CHAN_AFASSENSOR :
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.ivLimitLow,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}LimitLow: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }
                            if (!SetItemIndex(ref cscCurChannel.u.anpoidef.ivLimitHig,
                                              ref strOriginalChannelNr))
                            {
                                strMessage = string.Format("{0}: {1}LimitHigh: {2}",
                                                           strFunction,
                                                           strMessage,
                                                           strOriginalChannelNr);
                                logger.Error(strMessage);
                            }

                            // Only the three listed source types are remapped; every other AFAS
                            // point type keeps its value.
                            switch ((ENUM_FASSENSOR_POINTTYPE)(cscCurChannel.nPointType))
                            {
                                case ENUM_FASSENSOR_POINTTYPE.AFAS_FROM_MIMIC :
                                    cscCurChannel.nPointType = PTYPE_MIMIC;
                                    break;
                                case ENUM_FASSENSOR_POINTTYPE.AFAS_FROM_1131 :
                                    cscCurChannel.nPointType = PTYPE_FORCEDBY1131;
                                    break;
                                case  ENUM_FASSENSOR_POINTTYPE.AFAS_IOB_DRIVEN :
                                    cscCurChannel.nPointType = PTYPE_FORCEBYIOB;
                                    break;
                                default :
                                   break;
                               
                            }
                            break;
                        case ENUM_CHANNEL_TYPES.CHAN_DIGITALIN :
                            // Display Threshold
                            cscCurChannel.usShowThreshold = 1000;

                            // Hardware input types depend on the board. On HW_RACK_LOOP_IN_24V
                            // boards, and the variant ending in _SAFE, plain, NPN and PNP inputs
                            // become DIN_LOOP, DIN_NPN and DIN_PNP. On every other board type all
                            // three become DIN_24V.
                            switch ((ENUM_DI_POINTTYPE)cscCurChannel.nPointType)
                            {
                                case ENUM_DI_POINTTYPE.DIN_HW_INPUT :
                                case ENUM_DI_POINTTYPE.DIN_HW_NPN_INPUT :
                                case ENUM_DI_POINTTYPE.DIN_HW_PNP_INPUT :
                                {
                                    switch ((ENUM_IOBOARD_IOTYPE)i_pcbBoard.BoardConfig.bcpBoardConfig.unHardwareType)
                                    {
                                        case ENUM_IOBOARD_IOTYPE.HW_RACK_LOOP_IN_24V_SAFE :
                                        case ENUM_IOBOARD_IOTYPE.HW_RACK_LOOP_IN_24V :
                                        {
                                            switch ((ENUM_DI_POINTTYPE)cscCurChannel.nPointType)
                                            {
                                                case ENUM_DI_POINTTYPE.DIN_HW_INPUT :
                                                   cscCurChannel.nPointType = (byte)ENUM_IOBOARD_DITYPE.DIN_LOOP;
                                                   break;
                                                case ENUM_DI_POINTTYPE.DIN_HW_NPN_INPUT :
                                                   cscCurChannel.nPointType = (byte)ENUM_IOBOARD_DITYPE.DIN_NPN;
                                                   // NPN inputs invert the normally-closed flag: 0
                                                   // becomes 1 and 1 becomes 0.
                                                   cscCurChannel.u.dipoidef.bNormClosed = (byte)(1 - cscCurChannel.u.dipoidef.bNormClosed);
                                                   break;
                                                case ENUM_DI_POINTTYPE.DIN_HW_PNP_INPUT :
                                                   cscCurChannel.nPointType = (byte)ENUM_IOBOARD_DITYPE.DIN_PNP;
                                                   break;
                                                default :
                                                   break;
                                            } 
                                            break;
                                        }
                                        default :
                                            cscCurChannel.nPointType = (byte)ENUM_IOBOARD_DITYPE.DIN_24V;
                                            break;
                                    }       
                                    break;
                                }
                                case ENUM_DI_POINTTYPE.DIN_OTHER_CHANNEL  :
                                {
                                    cscCurChannel.nPointType = PTYPE_EXTERNAL;
                                    if (!SetChannelIndex(cscCurChannel.CjcOrPt100.cuCjcOtherChannel,
                                                         ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}From Channel: {2} Channel is SKipped!",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                        cscCurChannel.bScanOn = false;
                                    }
                                    break;
                                }
                                case ENUM_DI_POINTTYPE.DIN_FROM_MIMIC :
                                {
                                    // Mimic sources switch inhibition off after it was resolved
                                    // above, so a mimic channel never keeps an active inhibition.
                                    cscCurChannel.nPointType = PTYPE_MIMIC;
                                    cscCurChannel.bInhibitOn = 0;
                                    break;
                                }
                                case ENUM_DI_POINTTYPE.DIN_FROM_MIMIC_PULSE :
                                {
                                    cscCurChannel.nPointType = PTYPE_MIMIC_PULSE;
                                    cscCurChannel.bInhibitOn = 0;
                                    break;
                                }
                                case ENUM_DI_POINTTYPE.DIN_IEC_1131 :
                                {
                                    cscCurChannel.nPointType = PTYPE_FORCEDBY1131;
                                    break;
                                }
                                case ENUM_DI_POINTTYPE.DIN_IOB_DRIVEN :
                                {
                                    cscCurChannel.nPointType = PTYPE_FORCEBYIOB;
                                    break;
                                }
                                default :
                                {
                                    // Every digital-input point type not named above becomes
                                    // PTYPE_FORCEEXT.
                                    cscCurChannel.nPointType = PTYPE_FORCEEXT;
                                    break;
                                }
                            }
                            break;

                        case ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT :
                            // Display Threshold
                            cscCurChannel.usShowThreshold = 1000;

                            switch ((ENUM_DO_POINTTYPE)cscCurChannel.nPointType)
                            {
                                case ENUM_DO_POINTTYPE.DOUT_MULTIPLE_CHANNEL :
                                    cscCurChannel.nPointType =  PTYPE_EXTERNAL;
                                    break;
                                case ENUM_DO_POINTTYPE.DOUT_FROM_MIMIC :
                                    cscCurChannel.nPointType = PTYPE_MIMIC;
                                    break;
                                case ENUM_DO_POINTTYPE.DOUT_FROM_MIMIC_PULSE :
                                    cscCurChannel.nPointType = PTYPE_MIMIC_PULSE;
                                    break;
                                case ENUM_DO_POINTTYPE.DOUT_FROM_1131 :
                                    cscCurChannel.nPointType = PTYPE_FORCEDBY1131;
                                    break;
                                case ENUM_DO_POINTTYPE.DOUT_IOB_DRIVEN :
                                    cscCurChannel.nPointType = PTYPE_FORCEBYIOB;
                                    break;
                                default :
                                {
                                    // Unlisted digital-output types below DOUT_EXTERN keep their
                                    // value; from DOUT_EXTERN upward they become PTYPE_FORCEEXT.
                                    if (cscCurChannel.nPointType >= (int)ENUM_IOBOARD_DOTYPE.DOUT_EXTERN)
                                    {
                                        cscCurChannel.nPointType = PTYPE_FORCEEXT;
                                    }
                                    break;
                                }
                            }
                            break;

                        case ENUM_CHANNEL_TYPES.CHAN_ANALOGOUT :
                            // AOUT_NOT_INSTALLED keeps its value, and any unlisted analog-output
                            // type becomes PTYPE_FORCEEXT.
                            switch ((ENUM_AO_POINTTYPE)cscCurChannel.nPointType)
                            {
                                case ENUM_AO_POINTTYPE.AOUT_NOT_INSTALLED :
                                    break;
                                case ENUM_AO_POINTTYPE.AOUT_FROM_CHANNEL :
                                    cscCurChannel.nPointType = PTYPE_EXTERNAL;
                                    if (!SetChannelIndex(cscCurChannel.CjcOrPt100.cuCjcOtherChannel,
                                                         ref strOriginalChannelNr))
                                    {
                                        strMessage = string.Format("{0}: {1}From Channel: {2} Channel is SKipped!",
                                                                   strFunction,
                                                                   strMessage,
                                                                   strOriginalChannelNr);
                                        logger.Error(strMessage);
                                        cscCurChannel.bScanOn = false;
                                    }
                                    break;
                                case ENUM_AO_POINTTYPE.AOUT_FROM_MIMIC :
                                    cscCurChannel.nPointType = PTYPE_MIMIC;
                                    break;
                                case ENUM_AO_POINTTYPE.AOUT_FROM_1131 :
                                    cscCurChannel.nPointType = PTYPE_FORCEDBY1131;
                                    break;
                                case ENUM_AO_POINTTYPE.AOUT_IOB_DRIVEN :
                                    cscCurChannel.nPointType = PTYPE_FORCEBYIOB;
                                    break;
                                default :
                                    cscCurChannel.nPointType = PTYPE_FORCEEXT;
                                    break;
                            }
                            break;
                        default :
                            break;
                    }
                    // Alarm delay, after-inhibition delay and display scale are resolved for every
                    // active channel of any type. This includes PT100 and NI1000 channels that
                    // left the analog-in case early. An item that cannot be resolved becomes the
                    // literal 0.
                    if (!SetItemIndex(ref cscCurChannel.ivAlarmDelay,
                                      ref strOriginalChannelNr))
                    {
                        strMessage = string.Format("{0}: {1}Alarm Delay: {2}",
                                                   strFunction,
                                                   strMessage,
                                                   strOriginalChannelNr);
                        logger.Error(strMessage);
                    }
                    if (!SetItemIndex(ref cscCurChannel.ivAfterInhDelay,
                                      ref strOriginalChannelNr))
                    {
                        strMessage = string.Format("{0}: {1}After Inhib Delay: {2}",
                                                   strFunction,
                                                   strMessage,
                                                   strOriginalChannelNr);
                        logger.Error(strMessage);
                    }
                    if (!SetItemIndex(ref cscCurChannel.ivDispScale,
                                      ref strOriginalChannelNr))
                    {
                        strMessage = string.Format("{0}: {1}Display Scale: {2}",
                                                   strFunction,
                                                   strMessage,
                                                   strOriginalChannelNr);
                        logger.Error(strMessage);
                    }
                }
            } // for (uiChannel = 0;	   
        }
        /// <summary>
        /// Resolves a channel union reference. Processor 0 or this processor counts as local: the
        /// reference is stamped with this processor's number in a single setup, or with 0xff in a
        /// multi-processor range, and on a known board usExtIndex becomes board*100+channel. A
        /// reference to another processor is accepted at once with nXProcOrExtFlag set to 0 and no
        /// pool lookup. On failure usExtIndex becomes 0xffff and the text ends in two-digit board
        /// and channel fields, so board 12 channel 5 ends in "1205".
        /// </summary>
        bool SetChannelIndex(CHANNEL_UNION i_cuChannel,
                             ref string    o_strOriginalChannelNr)
        {
            bool bIsIndexSet = false;
            CHANNEL_UNION io_cuChannel = i_cuChannel;

            if (io_cuChannel.ctChannel.nXProcNumber == 0 ||
                io_cuChannel.ctChannel.nXProcNumber == m_xpcConfig.uiXProcessor)
            {
                if (IsSingleXProcessorSetup())
                {
                    io_cuChannel.ctChannel.nXProcNumber = (byte)m_xpcConfig.uiXProcessor;
                }
                else
                {
                    io_cuChannel.ctChannel.nXProcNumber = 0xff;
                }
                if (Boards.ContainsKey(io_cuChannel.ctChannel.nBoardNumber))
                {
                    io_cuChannel.ceChannel.usExtIndex = (ushort)(io_cuChannel.ctChannel.nBoardNumber * 100 + io_cuChannel.ctChannel.nChannelNumber);
                    bIsIndexSet = true;
                }
            }
            else
            {
                bIsIndexSet = true;
                io_cuChannel.ceChannel.nXProcOrExtFlag = 0;
            }
            if (!bIsIndexSet)
            {
                o_strOriginalChannelNr = string.Format("{0:00}{1:00}{2:00}",
                                                       i_cuChannel.ctChannel.nXProcNumber,
                                                       i_cuChannel.ctChannel.nBoardNumber,
                                                       i_cuChannel.ctChannel.nChannelNumber);
                io_cuChannel.ceChannel.usExtIndex = 0xffff;
            }
            return bIsIndexSet;
        }

        /// <summary>
        /// Returns null when the board is missing. Otherwise it returns whatever the board gives
        /// for that slot, which may itself be null.
        /// </summary>
        public Channel GetLocationChannel(uint i_uiBoard, uint i_uiChannel)
        {
            Board pcbBoard = GetLocationBoard(i_uiBoard);

            if (pcbBoard != null)
            {
                return pcbBoard.GetLocationChannel(i_uiChannel);
            }

            return null;
        }

        /// <summary>
        /// Goes through IsNumberOfBoardValid, so a missing key yields null instead of a
        /// KeyNotFoundException.
        /// </summary>
        public Board GetLocationBoard(uint i_uiBoard)
        {
            if (IsNumberOfBoardValid(i_uiBoard))
            { 
                return Boards[(int)i_uiBoard];
            }
            return null;
        }

        public int Number {get; private set;}

        /// <summary>
        /// Builds a new list on every call from all boards in the dictionary's enumeration order
        /// and leaves out empty slots. Unlike the two active-channel views, it is not cached.
        /// </summary>
        public IEnumerable<Channel> GetChannels()
        {
            List<Channel> channels = new List<Channel>();

            foreach(var pair in Boards)
            {
                channels.AddRange(pair.Value.GetChannels().Where(c => c != null));
            }

            return channels;
        }

        /// <summary>
        /// An iterator: the cache is built on the first MoveNext, not when the method is called.
        /// Channels come out grouped by txPriority in the order the dictionary enumerates its keys,
        /// and within a group in GetChannels order.
        /// </summary>
        public IEnumerable<Channel> GetActiveSetuppedChannels()
        {
            if (activeSetuppedChannels == null)
            {
                activeSetuppedChannels = new Dictionary<int, List<Channel>>();

                // ToList runs the filter once over a fresh GetChannels list before the grouping
                // loop fills the cache.
                var setuppedChannels = GetChannels().Where(x => x.IsChannelActiveSetupped()).ToList();
                foreach (var channel in setuppedChannels)
                {
                    if (activeSetuppedChannels.ContainsKey(channel.m_structChConfig.txPriority))
                    {
                        activeSetuppedChannels[channel.m_structChConfig.txPriority].Add(channel);
                    }
                    else
                    {
                        activeSetuppedChannels[channel.m_structChConfig.txPriority] = new List<Channel> { channel };
                    }
                }
            }
            foreach (var keyValuePair in activeSetuppedChannels)
            {
                foreach (var channel in keyValuePair.Value)
                {
                    yield return channel;
                }
            }
        }

        /// <summary>
        /// Builds the same cache as the iterator if needed, then returns the cached list for that
        /// priority itself. A caller that casts it back to a list and changes it therefore changes
        /// the cache. An unknown priority gets a fresh empty list.
        /// </summary>
        public IEnumerable<Channel> GetActiveSetuppedChannels(int txPirority)
        {
            if (activeSetuppedChannels == null)
            {
                activeSetuppedChannels = new Dictionary<int, List<Channel>>();

                var setuppedChannels = GetChannels().Where(x => x.IsChannelActiveSetupped()).ToList();
                foreach (var channel in setuppedChannels)
                {
                    if (activeSetuppedChannels.ContainsKey(channel.m_structChConfig.txPriority))
                    {
                        activeSetuppedChannels[channel.m_structChConfig.txPriority].Add(channel);
                    }
                    else
                    {
                        activeSetuppedChannels[channel.m_structChConfig.txPriority] = new List<Channel> { channel };
                    }
                }
            }

            if (activeSetuppedChannels.ContainsKey(txPirority))
            {
                return activeSetuppedChannels[txPirority];
            }

            return new List<Channel>();
        }

        /// <summary>
        /// Filled once from GetChannels and kept until SetConfigXProcessor resets it. A channel
        /// whose active or retain state changes later is not picked up before then.
        /// </summary>
        public IEnumerable<Channel> GetRetainActiveSetupChannels()
        {
            if (retainActiveSetuppedChannels == null)
            {
                retainActiveSetuppedChannels = GetChannels().Where(x => x.IsChannelActiveSetupped() && x.IsChannelRetainChannel()).ToList();
            }

            return retainActiveSetuppedChannels;
        }

        /// <summary>
        /// The uint is cast to int, so values above int.MaxValue become negative keys and give
        /// false. A key mapped to null also gives false.
        /// </summary>
        public bool IsNumberOfBoardValid(uint i_uiBoardPos)
        {
            if (Boards.ContainsKey((int)i_uiBoardPos) && Boards[(int)i_uiBoardPos] != null)
            {
                return true;
            }

            return false;
        }

        
        /// <summary>
        /// Every call returns true; no condition is checked.
        /// </summary>
        public bool IsXProcessorChannelUpdateAllowed()
        {
            return true;
        }

        /// <summary>
        /// Runs forever and sends a keep-alive to the boards every 500 ms; board number 0 has no
        /// CAN module.
        /// </summary>
        void SendKeepAlive()
        {
            while (true)
            {
                foreach (var pair in this.Boards.Where(b => b.Key != 0))
                {
                    pair.Value.SendKeepAlive();
                }
               // The sleep comes after all boards have been sent to. The gap between two
               // keep-alives to the same board is therefore 500 ms plus the time the sends take.
               Thread.Sleep(500);
            }
            
        }
    }
}
