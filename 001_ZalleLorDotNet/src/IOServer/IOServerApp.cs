/*
 * Acts as the process-wide hub between field buses and the data, alarm, group and remote servers
 * it owns. SetConfig must run first for each XProcessor: it creates the four servers on its first
 * call, configures them and resets the queue of mimic pulse channels. Incoming CAN, UDP and
 * fieldbus messages are routed to the addressed channel. Fieldbus data then flows through
 * ProcessChannelUpdate, which pushes the channel's new status into the alarm and group servers and
 * into the channel's alarm type. UDP value updates on mimic pulse channels are queued until
 * OnPrePAL1131Task resets and reprocesses them once per cycle, and the remaining public methods
 * forward reads, acknowledgements and record-message requests to the servers, translating client
 * group selections first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalleLor.DotNet.IOServer.Alarms;
using ZalleLor.DotNet.IOServer.Boards;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.IOServer.Groups;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;
using Libs.PraxisCAN;
using Libs.PraxisCAN.Messages;
using Libs.PraxisLogger;
using Libs.PraxisUDP.Messages;

namespace ZalleLor.DotNet.IOServer
{
    /// <summary>
    /// Instance returns one shared object created on first use, so every field below is state
    /// shared by all callers of that object.
    /// </summary>
    public class IOServerApp : IIOServerApp
    {
        #region Singleton

        /// <summary>
        /// Created lazily by Instance under the mutex, so two threads asking at once still get the
        /// same object.
        /// </summary>
        static IOServerApp instance = null;
        /// <summary>
        /// Shared by Instance and SetConfig, so creating the singleton and configuring it never
        /// overlap. A Mutex is owned by the thread that waits on it and may be re-entered by that
        /// thread, so code running inside SetConfig can read Instance on the same thread without
        /// blocking.
        /// </summary>
        static Mutex mutex = new Mutex();

        /// <summary>
        /// Get the singleton for IOServer
        /// </summary>
        public static IOServerApp Instance
        {
            get
            {
                mutex.WaitOne();
                if(instance == null)
                {
                    instance = new IOServerApp();
                }
                mutex.ReleaseMutex();
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// The four servers are created together by the first SetConfig call; until then they are
        /// null, and the forwarding methods below that dereference them directly throw.
        /// </summary>
        public DataServer m_pDataServer;
        public AlarmServer m_pAlarmServer;
        public GroupServer m_pGroupServer;
        public RemoteServer m_pRemoteServer;

        #region Process channel values in tasks

        /// <summary>
        /// Mimic pulse channels waiting for the next PAL1131 cycle, keyed by channel number so a
        /// channel that pulses several times in one cycle is held once. Filled by
        /// OnUDPBusMessageReceived, drained by OnPrePAL1131Task, read by
        /// PALL1131ChannelRecordMessages and replaced by an empty dictionary on each SetConfig.
        /// </summary>
        private ConcurrentDictionary<uint, Channel> m_pal1131ProcessChannels;

        #endregion

        #region Helper methods

        /// <summary>
        /// Handle channel update based on new status of channel
        /// </summary>
        /// <param name="io_pccChannel"></param>
        /// <param name="i_bSendToPrinters"></param>
        public void ProcessChannelUpdate(Channel io_pccChannel, bool i_bSendToPrinters = false)
        {
            // Null channels and channels not yet set up are ignored, so no alarm or group state is
            // touched for them.
            if (io_pccChannel == null)
            {
                return;
            }

            if (!io_pccChannel.IsChannelSettuped())
            {
                return;
            }

            CHANNELVALUERECORD cvrNewChannelStatus = new CHANNELVALUERECORD();
            CHANNELCONFIG chCurrentChConfig = io_pccChannel.GetConfigChannel();
            // Both 7-entry arrays are indexed like bit i of the status and ack words.
            // ProcessGroupAlarms receives them and can mark entries, and the loop below reads them
            // to decide what is logged.
            byte[] aucChannelChanged = new byte[7];
            byte[] aucAlarmStatusChanged = new byte[7];
            AlarmEntry aeAlarm = new AlarmEntry();

            // Fills the new status, ack word, value and timestamp that every later step compares
            // against the stored config.
            io_pccChannel.GetChannelDisplayData(ref cvrNewChannelStatus);

            // One AlarmEntry is reused for every report below; its alarm type and report type
            // start at index 0 and are overwritten per index before each use.
            aeAlarm.m_ullTimeStamp = cvrNewChannelStatus.ullTimeStamp;
            aeAlarm.m_uiChannel = chCurrentChConfig.uiChannelNr;
            aeAlarm.m_usAlarmReportType = io_pccChannel.GetAlarmReportType(0);
            aeAlarm.m_usAlarm = cvrNewChannelStatus.usStatus;
            aeAlarm.m_usAck = cvrNewChannelStatus.usAck;
            aeAlarm.m_usAlarmType = 0;

            // The skip report is made when bit 0x0100 of the new status differs from the stored
            // alarm status, or whenever bit 0x0400 is set in the stored status; the unavailable
            // report below does the same with bit 0x0080.
            if ((cvrNewChannelStatus.usStatus & 0x0100) != (chCurrentChConfig.usAlarmStatus & 0x0100) || (chCurrentChConfig.usAlarmStatus & 0x0400) > 0)
            {
                m_pAlarmServer.ProcessSkip(aeAlarm);
            }

            if ((cvrNewChannelStatus.usStatus & 0x0080) != (chCurrentChConfig.usAlarmStatus & 0x0080) || (chCurrentChConfig.usAlarmStatus & 0x0400) > 0)
            {
                m_pAlarmServer.ProcessUnavailable(aeAlarm);
            }


            //State of channel has changed, so also the groups must be updated
            m_pGroupServer.ProcessGroupAlarms(io_pccChannel, cvrNewChannelStatus.usAck, cvrNewChannelStatus.usStatus, aucAlarmStatusChanged, aucChannelChanged);

            // These flags carry state across loop iterations: once an unacked set bit is seen,
            // later acked bits can no longer change the alarm type, and bSaveLastAlarmChange keeps
            // SaveLastAlarmChange to at most one call per update.
            bool bNewUnAckedAlarmFound = false;
            bool bNewAckedAlarmFound = false;
            bool bNewLimitAlarmFound = false;
            bool bSaveLastAlarmChange = false;
            bool bMimicAlarmFound = false;

            //Setted for High Low and limit order is only one in the list combine Hlo and Llo 
            if(!io_pccChannel.IsAlarmChannel() && chCurrentChConfig.csConfig.nPrintStatus > 0 && chCurrentChConfig.csConfig.nSortLimits == 0 && io_pccChannel.IsChannelAnalog() && io_pccChannel.IsChannelValueChanged(ref cvrNewChannelStatus.dblValue, ref chCurrentChConfig.dblPrinterValue))
            {
                // Stores the reported value so the next change test compares against it, and marks
                // index 0 as changed so the loop logs it. This happens only for analog non-alarm
                // channels that print status and have nSortLimits 0.
                chCurrentChConfig.dblPrinterValue = cvrNewChannelStatus.dblValue;
                aucChannelChanged[0] = 1;
            }

            // Only indexes 0, 1, 5 and 6 are handled; the mask for each is 1 << i, so i = 5 tests
            // 0x0020.
            for (uint i = 0; i < 7; i++)
            {
                if (i == 2 || i == 3 || i == 4)
                {
                    continue;
                }

                ushort usMask = (ushort)(0x01 << (int)i);

                // Set and ack are read from the words captured at the start, not from the channel,
                // so every index sees the same snapshot.
                bool bCurrentSet = ((aeAlarm.m_usAlarm & usMask) > 0) ? true : false;
                bool bCurrentAck = ((aeAlarm.m_usAck & usMask) > 0) ? true : false;

                // Indexes configured as alarms go to the alarm list and log; other indexes are
                // handled as plain status changes in the else branch.
                if (io_pccChannel.IsAlarmChannel(i))
                {
                    aeAlarm.m_usAlarmType = (ushort)i;
                    aeAlarm.m_usAlarmReportType = io_pccChannel.GetAlarmReportType(i);

                    // A changed alarm state updates the alarm list. When only the alarm state
                    // changed and not the channel, it is logged only when acked and acked reports
                    // are enabled (or the channel is a caution channel), or when unacked and
                    // m_bReportBackToNormalChanges is set.
                    if (aucAlarmStatusChanged[i] > 0)
                    {
                        // A true result makes the channel-change branch below treat this index as
                        // set even when its status bit is clear.
                        bMimicAlarmFound = m_pAlarmServer.UpdateAlarmList(aeAlarm);

                        if (aucChannelChanged[i] <= 0)
                        {
                            if (bCurrentAck && (m_bReportAckedAlarms || io_pccChannel.IsChannelCautionAlarm())
                                    || (!bCurrentAck && m_bReportBackToNormalChanges))
                            {
                                m_pAlarmServer.AddAlarmToLog(aeAlarm, true, ref chCurrentChConfig.giGroups, i_bSendToPrinters);
                            }
                        }
                    }

                    // A channel change for this index is always logged. A set or list-confirmed
                    // unacked alarm may also store the last alarm or sensor-fail change, while a
                    // cleared and acked one restores the alarm type from the alarm list.
                    if (aucChannelChanged[i] > 0)
                    {
                        m_pAlarmServer.AddAlarmToLog(aeAlarm, true, ref chCurrentChConfig.giGroups, i_bSendToPrinters);

                        if ((bCurrentSet || bMimicAlarmFound) && !bCurrentAck)
                        {
                            io_pccChannel.IsChannelWarningAlarm(i);

                            // Index 6 goes to the sensor-fail store and any other index except 5
                            // to the last-alarm store, the latter at most once per update.
                            if (m_bLastAlarmXXX)
                            {
                                if(i == 6)
                                {
                                    if(io_pccChannel.IsChannelSaveLastSensorFail() == true)
                                    {
                                        m_pDataServer.SaveLastSensorFailChange(aeAlarm);
                                    }
                                }
                                else
                                {
                                    if( !bSaveLastAlarmChange && i != 5 && io_pccChannel.IsChannelSaveLastAlarm() == true)
                                    {
                                        m_pDataServer.SaveLastAlarmChange(aeAlarm);
                                        bSaveLastAlarmChange = true;
                                    }
                                }
                            }
                        }
                        else if (!bCurrentSet & bCurrentAck)
                        {
                            // Recomputes the alarm type from what remains in the alarm list, since
                            // this index no longer contributes to it.
                            SetPreviousAlarmType(aeAlarm, chCurrentChConfig);
                        }
                    }
                }
                else
                {
                    // Status change channels, these are not in the alarm lists and need to be reported to the printer and logfile.
                    if (i != 6 && aucChannelChanged[i] > 0)
                    {
                        // Operator precedence reads this as nPrintStatus > 0 && ((nPrintStatus ==
                        // 2) | bCurrentSet): with nPrintStatus 2 every change prints, with 1 only
                        // changes into the set state print. An unprinted change is still logged
                        // when m_bLogAllChangesOfStatusChannelsInLogFile is set.
                        bool bPrint = chCurrentChConfig.csConfig.nPrintStatus > 0 && chCurrentChConfig.csConfig.nPrintStatus == 2 | bCurrentSet;
                        if (bPrint || m_bLogAllChangesOfStatusChannelsInLogFile)
                        {
                            aeAlarm.m_usAlarmType = (ushort)i;
                            m_pAlarmServer.AddAlarmToLog(aeAlarm, bPrint, ref chCurrentChConfig.giGroups, i_bSendToPrinters);
                        }
                    }
                }

                // The rest of the loop picks unAlarmType, which also drives the display colours.
                // Because higher indexes run later, the last qualifying index wins: with unacked
                // bits at 0 and 5 the type ends as 5. With nSortLimits 1, a qualifying set bit at
                // index 0 locks out index 1 but not 5 or 6.
                if (bCurrentSet)
                {
                    if (!bCurrentAck)
                    {
                        // Once true, acked set bits at later indexes can no longer change the
                        // type, and the cleared branch below stops setting it.
                        bNewUnAckedAlarmFound = true;

                        if (!bNewLimitAlarmFound || i >= 5)
                        {
                            chCurrentChConfig.unAlarmType = (byte)i; // Change of Alarmtype, also needed for setting the colors
                            if (chCurrentChConfig.csConfig.nSortLimits == 1 && i == 0)
                            {
                                bNewLimitAlarmFound = true;
                            }
                        }

                        // Digital output channels get HandleDigChannelAck for each unacked index,
                        // whether the bit is set or cleared.
                        if (chCurrentChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT)
                        {
                            m_pDataServer.HandleDigChannelAck(aeAlarm.m_uiChannel);
                        }
                    }
                    else if (!bNewAckedAlarmFound && !bNewUnAckedAlarmFound && (!bNewLimitAlarmFound || i >= 5))
                    {
                        chCurrentChConfig.unAlarmType = (byte)i; // Change of Alarmtype, also needed for setting the colors
                        if (chCurrentChConfig.csConfig.nSortLimits == 1 && i == 0)
                        {
                            bNewLimitAlarmFound = true;
                        }
                    }
                }
                else
                {
                    if (!bCurrentAck)
                    {
                        if (!bNewUnAckedAlarmFound)
                        {
                            // A cleared but unacked index takes the type only when no set unacked
                            // index came before it, and then blocks later acked set bits.
                            bNewAckedAlarmFound = true;
                            chCurrentChConfig.unAlarmType = (byte)i; // Change of Alarmtype, also needed for setting the colors
                        }

                        if (chCurrentChConfig.csConfig.nUtype == (byte)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT)
                        {
                            m_pDataServer.HandleDigChannelAck(aeAlarm.m_uiChannel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the config's alarm type to the type of an alarm still listed for the entry's
        /// channel, or to 0 when none is found.
        /// </summary>
        public void SetPreviousAlarmType(AlarmEntry i_aeNewAlarm, CHANNELCONFIG io_pchChannelConfig)
        {
            ushort usAlarmType = 0;

            //See if there is an alarm for this channel in the alarmlist.
            if (!m_pAlarmServer.FindChannelInAlarmList(i_aeNewAlarm.m_uiChannel, ref usAlarmType)) ////Find a set alarm other then the new just acked one, even if it is the same type and this will avoid a wrong alarm color (case TTR00002457)
            {
                // Forces 0 on a failed lookup, whatever the call wrote into usAlarmType.
                usAlarmType = 0;
            }

            io_pchChannelConfig.unAlarmType = (byte)usAlarmType;
        }

        #endregion

        /// <summary>
        /// Each channel that pulsed since the last cycle is taken out of the set, set back to 0
        /// and reprocessed, so each pulse is seen for exactly one PAL1131 cycle. A channel queued
        /// meanwhile stays in the set for the next cycle.
        /// </summary>
        public void OnPrePAL1131Task()
        {
            PraxisLogger.Instance.Debug("Begin IOServer.OnPrePAL1131Task");
            foreach (KeyValuePair<uint, Channel> entry in m_pal1131ProcessChannels)
            {
                // ConcurrentDictionary allows removal while it is being enumerated, so each entry
                // is taken out here before its channel is reset and reprocessed.
                m_pal1131ProcessChannels.TryRemove(entry.Key, out _);
                entry.Value.SetChannelValue(0);
                entry.Value.ProcessVirtualChannel(true);
            }
            PraxisLogger.Instance.Debug("End IOServer.OnPrePAL1131Task");
        }

        public void OnCANBusMessageReceived(uint xpNumber, uint boardPosition, PraxisCANIOPointDataSafeMessage iopoint)
        {
            // Each step yields null when the processor, board or channel position is unknown, and
            // the message is then dropped.
            var channel = m_pDataServer.GetLocationXProcessor(xpNumber)?.GetLocationBoard(boardPosition)?.GetLocationChannel(iopoint.Number);
            if (channel == null)
            {
                return;
            }
            channel.HandleCANMessage(iopoint);
        }

        public void OnUDPBusMessageReceived(PraxisMessage message)
        {
            // Set only when a value update reaches a mimic pulse channel; the channel is then
            // queued for the next PAL1131 cycle.
            bool addToPal1131 = false;

            // SetType is a bit set: 4 applies an acknowledgement, 2 the status and 1 the value, in
            // that order, so one message can carry all three.
            switch(message.MessageID)
            {
                case PraxisMessageType.ChannelAckStatusValue:
                {
                    var casm = message as ChannelAckStatusValueMessage;

                    var channel = m_pDataServer.GetLocationChannel(casm.Record.mecrChannel.ctChannel);

                    // Builds the channel's currently unacked bits: the ack word is
                    // reverse-translated, inverted within NOACK_BOARD_ALL and cut to a byte.
                    if (channel != null && (casm.SetType & 4) > 0)
                    {
                        // Mask to unAck.
                        var usCurAck = (byte)(Channel.NOACK_BOARD_ALL & ~channel.fAcknowledgeReverseTranslate(channel.m_structChConfig.cvrChannelValue.usAck));
                        // Bits present in AckStatus are removed, for example 0b0110 with AckStatus
                        // 0b0010 leaves 0b0100, which is translated back and applied.
                        usCurAck &= (byte)~casm.AckStatus; // No current acks also for diag and other states
                        var nAck = channel.fAcknowledgeTranslateInLine(usCurAck);
                        channel.AcknowledgeChannel(nAck);
                    }

                    if (channel != null && (casm.SetType & 2) > 0)
                    {
                        channel.SetChannelStatus(casm.Status);
                    }

                    // A value update for an unknown channel is logged and ends the method, while
                    // ack and status parts for an unknown channel are skipped silently.
                    if ((casm.SetType & 1) > 0)
                    {
                        if(channel == null)
                        {
                            PraxisLogger.Instance.ErrorFormat("Channel: {0} not in setup", casm.Record.mecrChannel.ctChannel);
                            return;
                        }

                        var nValue = casm.Value;
                        // The value is compared with the last input rather than the processed
                        // value, so repeating the same input does not reprocess virtual channels.
                        if (channel.IsChannelValueChanged(ref nValue, GetLastInputValue(channel)))
                        {
                            channel.SetChannelValue(casm.Value);
                            channel.ProcessVirtualChannel(true);
                        }

                        // Mimic pulse channels are queued even when the value was unchanged.
                        if (channel.IsMimicPulseChannel())
                        {
                            addToPal1131 = true;
                        }
                    }
                    
                    if(addToPal1131)
                    {
                        // The indexer overwrites by channel number, so repeated messages in one
                        // cycle keep one entry; channel is not null here because a null channel
                        // already returned above.
                        m_pal1131ProcessChannels[channel.GetConfigChannel().uiChannelNr] = channel;
                    }
                    break;
                }
                case PraxisMessageType.ChannelRecord: // Setup
                {
                    break;
                }
                case PraxisMessageType.ChannelData:
                {
                    var cdm = message as ChannelDataMessage;
                    OnNewChanDataFromFieldbus(cdm.Record);
                    break;
                }
            }
        }

        #region Server

        private bool m_bCheckServer = false;
        private bool m_bMCUpdateTime = false;
        private bool m_bMCUpdateTimeZone = false;
        private bool m_bNetworkGroupLogIsOK = false;
        private bool m_bNetworkReplayIsOK = false;
        private bool m_bNewForceServer = false;
        private bool m_bRedNetStarted = false;
        /// <summary>
        /// Read by ProcessChannelUpdate to log alarm-state changes on acked indexes.
        /// </summary>
        private bool m_bReportAckedAlarms = false;
        /// <summary>
        /// Read by ProcessChannelUpdate to log alarm-state changes on unacked indexes.
        /// </summary>
        private bool m_bReportBackToNormalChanges = false;
        private uint m_dwEASUpdateTimer = 0;
        private uint m_dwSwitchDelay = 0;
        private uint m_dwSwitchDelayBothServersActive = 0;
        private uint m_dwSwitchWaitTime = 0;
        private uint m_dwStartOfServerHoldTime = 0;
        private uint m_dwTimeStartOwnInit = 0;
        private uint m_uiActiveServer = 0;
        private uint m_uiThisServer = 0;
        private uint m_uiForceIOServerActiveChannel = 0;
        private uint m_uiNetworkGroupLogTestIPNumber = 0;
        private uint m_uiNetworkReplayTestIPNumber = 0;
        private uint m_uiNewForceServer = 0;
        private uint m_uiTimeOutOwnInitSec = 0;
        public uint m_uiVirtualChannelIntervalTime = 0; // Time between virtual channel processing in msec

        #endregion Server

        #region Config

        private bool m_bCheckConfig = false;
        private bool m_bCheckDBOtherServer = false;
        private bool m_bConfigMdbIsOK = false;
        private bool m_bDecimalPoint = false;
        private bool m_bDisplayLocalTime = false;
        private bool m_bEnableChangesLog = false;
        private bool m_bForceCreateSetupBINFiles = false;
        private bool m_bForceCreateSetupBINFilesFinished = false;
        /// <summary>
        /// When true, OnNewChanDataFromFieldbus drops all fieldbus channel data.
        /// </summary>
        private bool m_bForceIOServerOffLine = false;
        /// <summary>
        /// Set to true by SetConfig.
        /// </summary>
        public bool m_bInitialized = false;
        /// <summary>
        /// Gates SaveLastAlarmChange and SaveLastSensorFailChange in ProcessChannelUpdate.
        /// </summary>
        private bool m_bLastAlarmXXX = false;
        /// <summary>
        /// Makes ProcessChannelUpdate log status-channel changes that are not printed.
        /// </summary>
        private bool m_bLogAllChangesOfStatusChannelsInLogFile = false;
        private bool m_bNoDownloadLocalServer = false;
        private bool m_bNotifyShutDown = false;
        private bool m_bRedNetworkNetworkSwitchPending = false;
        private bool m_bRemoveOldestGroupFilesIfTooMuchSpaceUsed = false;
        private bool m_bReportDiagnostics = false;
        private bool m_bSaveRetainValueChangesDirectly = false;
        private bool m_bServerHoldTimeIsElapsed = false;
        private bool m_bSkipDiagnosticHandling = false;
        private bool m_bSwitchOnNotHealthyRemoteDatas = false;
        private bool m_bSysAutoACK = false;
        private bool m_bTestGroupLogNetwork = false;
        private bool m_bTestReplayNetwork = false;
        private bool m_bUseAltLanguage = false;
        private bool m_bUseCopyProtect = false;
        public bool m_bUseDisplayConversion = false;
        private bool m_bUseHighPriority = false;
        private bool m_bUseLCDAlmRu = false;
        private bool m_bUseShareGroupLog = false;
        private bool m_bUseShareHourCounter = false;

        #endregion Config

        #region Overrides / Interface

        /// <summary>
        /// Raised at the end of SetConfig with the processor number, while the mutex is still held.
        /// </summary>
        public event OnProcessorAdded OnProcessorAddedEvent;

        public void SetConfig(int xpNumber, VxpConfiguration vxpConfig, IPraxisCANChannel canChannel, IPraxisLogger logger)
        {
            // The same mutex as Instance, so configuring cannot overlap creating the singleton or
            // another SetConfig.
            mutex.WaitOne();
            try
            {

            // The servers are created only on the first call; later calls for further XProcessors
            // reuse them and reconfigure the data server.
            if (m_pDataServer == null)
            {
                m_pGroupServer = new GroupServer();
                m_pAlarmServer = new AlarmServer();
                m_pDataServer = new DataServer();
                m_pRemoteServer = new RemoteServer();
            }

            m_pDataServer.SetConfig(vxpConfig, canChannel, logger);

            m_bInitialized = true;
            m_uiVirtualChannelIntervalTime = 500; // Process virtual channels every 0.5 sec

            // Assumes DataServer.SetConfig has made processor xpNumber known; otherwise this
            // dereference throws and the finally block still releases the mutex.
            m_pDataServer.GetLocationXProcessor((uint)xpNumber).ConvertChannelSetup();

            m_pRemoteServer.Initialize(vxpConfig);

            // A fresh dictionary on each call, so channels queued before reconfiguration are
            // dropped.
            m_pal1131ProcessChannels = new ConcurrentDictionary<uint, Channel>();

            // Handlers run on this thread inside the mutex; because the owner may re-enter it,
            // they can use Instance without blocking.
            OnProcessorAddedEvent?.Invoke(xpNumber);
            }
            finally
            {

            mutex.ReleaseMutex();
            }
        }

        public XProcessor GetProcessor(uint xpnumber)
        {
            // Throws before the first SetConfig, as m_pDataServer is still null then.
            return m_pDataServer.GetLocationXProcessor(xpnumber);
        }


        #endregion Overrides

        public void SetChannelData(uint uiChannelNr, CHANUPDATERECORD pcurRecord)
        {
            // Does nothing before the first SetConfig, whereas the ref overload below dereferences
            // the data server directly.
            m_pDataServer?.SetChannelData(uiChannelNr, pcurRecord, true);
        }

        #region DataServer

        public bool GetChannelData(bool i_bUseAltLang, uint uiChannelNr, ref CHANTEXTRECORD pctrRecord)
        {
            return m_pDataServer.GetChannelData(i_bUseAltLang, uiChannelNr, ref pctrRecord);
        }

        public bool UpdateBlockChannelData(uint i_dwLength, uint[] i_aruiAddress, CHANUPDATERECORD[] o_arcurData, ref uint o_pdwLength)
        {
            // DataServer takes the length reference before the output array, so the arguments are
            // reordered here.
            return m_pDataServer.UpdateBlockChannelData(i_dwLength, i_aruiAddress, ref o_pdwLength, o_arcurData);
        }

        public bool GetBlockChannelData(bool i_bUseAltLang, uint i_dwLength, uint[] i_aruiAddress, CHANTEXTRECORD[] o_arctrData, ref uint o_pdwLength)
        {
            return m_pDataServer.GetBlockChannelData(i_bUseAltLang, i_dwLength, i_aruiAddress, ref o_pdwLength, o_arctrData);
        }
        #endregion DataServer

        #region AlarmServer

        /// <summary>
        /// Get alarm xxx list, in active group order
        /// </summary>
        /// <param name="i_uiReportType"></param>
        /// <param name="i_uiStart"></param>
        /// <param name="i_uiNumber"></param>
        /// <param name="i_pgiGroups"></param>
        /// <param name="i_pullBeginAlarm"></param>
        /// <param name="i_pullEndAlarm"></param>
        /// <param name="i_uiLowestChannelNr"></param>
        /// <param name="i_uiHighestChannelNr"></param>
        /// <param name="o_paclrListCount"></param>
        /// <param name="o_aradrAlarm"></param>
        /// <param name="o_pdwLength"></param>
        /// <returns></returns>
        public bool GetAlarmXXXList(uint i_uiReportType, uint i_uiStart, uint i_uiNumber,
                                        ref GROUPS_INUSE i_pgiGroups, ref ulong i_pullBeginAlarm, ref ulong i_pullEndAlarm,
                                         uint i_uiLowestChannelNr, uint i_uiHighestChannelNr, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm, ref uint o_pdwLength)
        {
            // Begin and end stamps are passed on by ref, so the alarm server can update the
            // caller's values.
            return m_pAlarmServer.GetAlarmXXXList(i_uiReportType, i_uiStart, i_uiNumber, ref i_pgiGroups, ref i_pullBeginAlarm, ref i_pullEndAlarm,
                             i_uiLowestChannelNr, i_uiHighestChannelNr, ref o_paclrListCount, ref o_pdwLength, o_aradrAlarm);
        }

        /// <summary>
        /// Get alarm xxx list, in active group order
        /// </summary>
        /// <param name="i_uiReportType"></param>
        /// <param name="i_uiStart"></param>
        /// <param name="i_uiNumber"></param>
        /// <param name="i_pgiGroups"></param>
        /// <param name="i_pullBeginAlarm"></param>
        /// <param name="i_pullEndAlarm"></param>
        /// <param name="i_uiLowestChannelNr"></param>
        /// <param name="i_uiHighestChannelNr"></param>
        /// <param name="o_paclrListCount"></param>
        /// <param name="o_aradrAlarm"></param>
        /// <param name="o_pdwLength"></param>
        /// <returns></returns>
        public bool GetAlarmXXXListCG(uint i_uiReportType, uint i_uiStart, uint i_uiNumber,
                                        ref CAMCLIENT_GROUPS_INUSE i_pgiGroups, ulong i_pullBeginAlarm, ulong i_pullEndAlarm,
                                        uint i_uiLowestChannelNr, uint i_uiHighestChannelNr,
                                        ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm, ref uint o_pdwLength)
        {
            // Client group selections are turned into a fresh GROUPS_INUSE, which then filters the
            // alarm list.
            GROUPS_INUSE giDestGroups = new GROUPS_INUSE();
            GetCAMClientGroupActiveStatus(ref i_pgiGroups, ref giDestGroups);
            // Begin and end are value parameters here, so any change the alarm server makes to
            // them stays local and does not reach the caller.
            return m_pAlarmServer.GetAlarmXXXList(i_uiReportType, i_uiStart, i_uiNumber, ref giDestGroups, ref i_pullBeginAlarm, ref i_pullEndAlarm,
                                        i_uiLowestChannelNr, i_uiHighestChannelNr, ref o_paclrListCount, ref o_pdwLength, o_aradrAlarm);
        }

        #endregion AlarmServer

        #region Groups

        /// <summary>
        /// Each of the MAX_GROUPS entries holds either a select code or, in the default branch, a
        /// channel number. All marks the group active; Empty, Group and ConditionGroup leave it
        /// inactive; a channel number marks it active when that channel exists and its limit status
        /// is active and not inhibited. Bits are only ever set, so callers pass a new GROUPS_INUSE,
        /// and aruiGroups needs at least MAX_GROUPS entries.
        /// </summary>
        private void GetCAMClientGroupActiveStatus(ref CAMCLIENT_GROUPS_INUSE i_pgiGroups, ref GROUPS_INUSE o_giGroups)
        {
            bool bAdd;
            for (uint uiIndex = 0; uiIndex < iGlobal_h.MAX_GROUPS; uiIndex++)
            {
                bAdd = false;

                switch ((ENUM_CAMCLIENT_ALARMSGROUPSELECT)i_pgiGroups.aruiGroups[uiIndex])
                {
                    case ENUM_CAMCLIENT_ALARMSGROUPSELECT.CAMClient_AlarmsGroupSelect_All:
                        {
                            bAdd = true;
                            break;
                        }
                    case ENUM_CAMCLIENT_ALARMSGROUPSELECT.CAMClient_AlarmsGroupSelect_Empty:
                        {
                            break;
                        }
                    case ENUM_CAMCLIENT_ALARMSGROUPSELECT.CAMClient_AlarmsGroupSelect_Group:
                        {
                            break;
                        }
                    case ENUM_CAMCLIENT_ALARMSGROUPSELECT.CAMClient_AlarmsGroupSelect_ConditionGroup:
                        {
                            break;
                        }
                    default:
                        {
                            Channel cchCChannel = m_pDataServer.GetLocationChannel(i_pgiGroups.aruiGroups[uiIndex]);
                            if (cchCChannel != null)
                            {
                                if (cchCChannel.IsChannelStatusLimitActiveAndNotInhibited())
                                {
                                    bAdd = true;
                                }
                            }
                            break;
                        }
                }

                if (bAdd)
                {
                    GroupServer.SetGroupActive((int)uiIndex, ref o_giGroups);
                }
            }
        }

        #endregion Groups

        public bool AcknowledgeChannel(uint i_uiChannelNr, uint i_uiAck, bool i_bResetGEA, bool i_bResetAttended, bool i_bResetDMTimer, ref CAMCLIENT_GROUPS_INUSE i_pgiGroups)
        {
            // Runs before the GEA shortcut below, so it applies to every call.
            HandleChannelAcknowledge(i_bResetGEA, i_bResetAttended, i_bResetDMTimer);

            // A GEA reset with ack 0 on channel 999 or 998 only clears GEA and returns true
            // without acknowledging any channel.
            if (i_bResetGEA && i_uiAck <= 0)
            {
                if (i_uiChannelNr == 999 || i_uiChannelNr == 998)
                {
                    m_pAlarmServer.SetGEA(false);
                    return true;
                }
            }

            GROUPS_INUSE giDestGroups = new GROUPS_INUSE();
            GetCAMClientGroupActiveStatus(ref i_pgiGroups, ref giDestGroups);
            // Otherwise the result is the data server's acknowledgement result under the
            // translated groups.
            if (m_pDataServer.AcknowledgeChannel(i_uiChannelNr, i_uiAck, ref giDestGroups, i_bResetGEA))
            {
                return true;
            }

            return false;
        }

        private void HandleChannelAcknowledge(bool i_bResetGEA, bool i_bResetAttended, bool i_bResetDMTimer)
        {
        }

        public void HandleMimicPulseChannelsPreCycle()
        {
        }

        public bool SetChannelData(uint uiChannelNr, ref CHANUPDATERECORD pcurRecord)
        {
            return m_pDataServer.SetChannelData(uiChannelNr, pcurRecord, true);
        }

        public bool UpdateChannelData(uint i_uiChannelNr, ref CHANUPDATERECORD o_pRecord)
        {
            return m_pDataServer.UpdateChannelData(i_uiChannelNr, ref o_pRecord);
        }

        public Channel GetChannel(uint channelNumber)
        {
            return m_pDataServer?.GetLocationChannel(channelNumber);
        }

        public void AcknowledgeBlockChannel(uint i_dwLength, uint[] i_aruiChannelNr, ushort[] i_arusAck,
                                                bool i_bResetGEA, bool i_bResetAttended, bool i_bResetDMTimer, ref CAMCLIENT_GROUPS_INUSE i_pgiGroups)
        {
            // Groups are translated once and shared by every entry. i_dwLength must not exceed
            // either array's length, and per-channel results are not reported back.
            GROUPS_INUSE giDestGroups = new GROUPS_INUSE();
            GetCAMClientGroupActiveStatus(ref i_pgiGroups, ref giDestGroups);

            for (uint uiIndex = 0; uiIndex < i_dwLength; uiIndex++)
            {
                m_pDataServer.AcknowledgeChannel(i_aruiChannelNr[uiIndex], i_arusAck[uiIndex], ref giDestGroups, i_bResetGEA);
            }

            HandleChannelAcknowledge(i_bResetGEA, i_bResetAttended, i_bResetDMTimer);
        }

        public void SetChannelValue(uint i_uiChannelNr, double value)
        {
            // Unknown channel numbers are ignored.
            Channel chChannel = m_pDataServer.GetLocationChannel(i_uiChannelNr);
            if (chChannel != null)
            {
                // A value equal to the last input is not reapplied, which avoids needless virtual
                // channel processing.
                double tempValue = GetLastInputValue(chChannel);
                if (tempValue != value)
                {
                    chChannel.SetChannelValue(value);
                    chChannel.ProcessVirtualChannel(true);
                }
            }
        }

        /// <summary>
        /// The channel's last input where it keeps one apart from its processed value (for a DI,
        /// its alarm state), else its value. Value commands compare with this.
        /// </summary>
        private static double GetLastInputValue(Channel i_pChannel)
        {
            double dblValue = 0;
            // The processed value is the fallback when the channel items are not virtual channel
            // items.
            i_pChannel.GetChannelValue(ref dblValue);
            if (i_pChannel.GetChannelItems() is VIRTUAL_CHANN_ITEMS vciItems)
            {
                dblValue = vciItems.dblValueIn;
            }
            return dblValue;
        }

        public IEnumerable<ChannelDataMessage> PALL1131ChannelRecordMessages()
        {
            // Select is lazy: messages are built from the dictionary's content at enumeration
            // time, so enumerating after OnPrePAL1131Task sees only channels queued since then.
            return m_pal1131ProcessChannels.Select(c =>
            {
                return c.Value.CreateChannelRecordMessage();
            });
        }

        public ChannelDataMessage ChannelRecordMessage(uint i_uiChannelNr)
        {
            var channel = m_pDataServer.GetLocationChannel(i_uiChannelNr);
            // A channel that is missing or not active and set up yields null here.
            if (channel == null || !channel.IsChannelActiveSetupped())
            {
                return null;
            }

            return channel.CreateChannelRecordMessage();
        }

        public ChannelDataMessage ChannelRecordMessage(uint i_uiChannelNr, int txPriority)
        {
            var channel = m_pDataServer.GetLocationChannel(i_uiChannelNr);
            // Also returns null when the channel's txPriority differs from the requested one.
            if (channel == null || !channel.IsChannelActiveSetupped() || channel.m_structChConfig.txPriority != txPriority)
            {
                return null;
            }

            return channel.CreateChannelRecordMessage();
        }

        public IEnumerable<ChannelDataMessage> ChannelRecordMessages(uint i_uiXPNumber)
        {
            // The processor lookup runs at call time and throws if it yields null; messages are
            // created only as the result is enumerated.
            return m_pDataServer.GetLocationXProcessor(i_uiXPNumber).GetActiveSetuppedChannels().Select(c =>
            {
                return c.CreateChannelRecordMessage();
            });
        }

        public IEnumerable<ChannelDataMessage> ChannelRecordMessages(uint i_uiXPNumber, int txPriority)
        {
            // Same as above, restricted to channels with the given txPriority.
            return m_pDataServer.GetLocationXProcessor(i_uiXPNumber).GetActiveSetuppedChannels(txPriority).Select(c =>
            {
                return c.CreateChannelRecordMessage();
            });
        }

        public IEnumerable<ChannelDataMessage> RetainChannelRecordMessage(uint i_uiXPNumber)
        {
            // Same pattern for the channels GetRetainActiveSetupChannels returns.
            return m_pDataServer.GetLocationXProcessor(i_uiXPNumber).GetRetainActiveSetupChannels().Select(c =>
            {
                return c.CreateChannelRecordMessage();
            });
        }

        public void SaveRetainValueChange(uint i_uiChannelNr, double value)
        {
            m_pDataServer.SaveRetainValueChange(i_uiChannelNr, value);
        }

        private void OnNewChanDataFromFieldbus(MG_ES_CHANNEL_RECORD i_prChanData)
        {
            // A forced-offline server drops all fieldbus channel data.
            if(m_bForceIOServerOffLine == true)
            {
                return;
            }

            var curData = i_prChanData;

            // A processor number not known locally sends the record to the remote server instead.
            var processor = m_pDataServer.GetLocationXProcessor(curData.ctChannel.nXProcNumber);

            if(processor != null)
            {
                // Data for a local processor that currently disallows updates is dropped, as are
                // records for an unknown board or channel.
                if(processor.IsXProcessorChannelUpdateAllowed())
                {
                    CHANNELVALUERECORD stNewChannelStatus = new CHANNELVALUERECORD();
                    // The change timestamp is taken on arrival, before the channel is located.
                    stNewChannelStatus.ullTimeStamp = Channel.GetDateTimeOfChange();

                    var board = processor.GetLocationBoard(curData.ctChannel.nBoardNumber);

                    if(board != null)
                    {
                        var channel = board.GetLocationChannel(curData.ctChannel.nChannelNumber);
                        if(channel != null)
                        {
                            channel.SetChannelFBValue(ref curData,ref stNewChannelStatus);

                            // Boards with skip handling still store the new value but do not
                            // update alarms and groups.
                            if(!board.GetSkipBoardHandling())
                            {
                                ProcessChannelUpdate(channel,false);
                            }                        
                        }
                    }
                }
            }
            else
            {
                // Handle remote
                m_pRemoteServer.ReceivedChannelDataMessage(i_prChanData);
            }
        }

        /// <summary>
        /// Iterator: the processor lookup and every channel lookup run only when the result is
        /// enumerated. An item whose channel is not found yields null, so callers get one element
        /// per TxItems entry.
        /// </summary>
        public IEnumerable<Channel> GetTxChannels(uint xpNumber)
        {
            var xprocessor = m_pDataServer.GetLocationXProcessor(xpNumber);

            foreach (var item in xprocessor.GetVXPConfig().TxItems)
            {
                yield return m_pDataServer.GetLocationChannel(Channel.CombineChannel((uint)item.XProcessorNumber
                                    , (uint)item.Board
                                    , (uint)item.Channel));
            }
        }

        public IEnumerable<SetupChannelPool> GetPoolTable(uint xpNumber)
        {
            var xprocessor = m_pDataServer.GetLocationXProcessor(xpNumber);

            return xprocessor.GetVXPConfig().SetupChannelPools;
        }

        public ushort GetProcessStatusForReference(uint xpNumber, int indexInPool)
        {
            // An index outside the pool table gives null and so status 0.
            var p = m_pDataServer.GetLocationXProcessor(xpNumber).GetVXPConfig().SetupChannelPools.ElementAtOrDefault(indexInPool);
            if (p == null)
            {
                return 0;
            }

            // The pool's channel is looked up locally first, then on the remote server; 0 when
            // neither knows it.
            var channel = m_pDataServer.GetLocationChannel((uint)p.m_Channel);

            if(channel != null)
            {
                CHAN_DATA pData = new CHAN_DATA();
                channel.GetChannelData(ref pData);
                return pData.usChanStatus;
            }
            else
            {
                var remoteChannel = m_pRemoteServer.GetLocationChannel(p.m_Channel);
                if(remoteChannel == null)
                {
                    return 0;
                }
                CHAN_DATA pData = new CHAN_DATA();
                remoteChannel.GetChannelData(ref pData);
                return pData.usChanStatus;
            }
        }

        public bool GetChannelPoolRange(uint xpNumber, uint channelNr, ref int lowRange, ref int number, int maxPoolEntries)
        {
            // Scans the whole table: number counts every entry whose channel number matches, and
            // lowRange is set at the first match only when number was 0 on entry, so callers pass
            // 0 for a fresh result. For channel numbers 5, 7, 7, 9 and channelNr 7 this gives
            // lowRange 1, number 2 and true; matches need not be adjacent.
            var pools = m_pDataServer.GetLocationXProcessor(xpNumber).GetVXPConfig().SetupChannelPools;
            for (int i = 0; i < pools.Count(); i++)
            {
                if (channelNr == pools.ElementAt(i).m_ChannelNumber)
                {
                    if (number == 0)
                    {
                        lowRange = i;
                    }
                    ++number;
                }
            }

            return number > 0;
        }
    }
}
