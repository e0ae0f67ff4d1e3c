/*
 * Holds the state and sending logic shared by the main and standby processors. Create picks the
 * subclass from the configured copy number, and the constructor gathers the distinct transmit
 * multicast groups, the redundancy numbers and one timer per transmit priority. An outside
 * scheduler calls SynchLocalChannels, SyncTxChannels and SynchPAL1131SymbolAlias, which read IO
 * server channel records or controller memory and send them on UDP port 502; the two channel-sync
 * methods return early while UDPListenOnly is true. SyncLifeCheck is the heartbeat loop that
 * subclasses start on their own threads. SendRetainPAL1131Variables and UpdateDataAccessor form a
 * handshake through RequiredRetainVariables and a ManualResetEvent: the first requests a memory
 * snapshot and waits, and the second fills the retain dictionary and signals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Libs.PraxisCAN;
using Libs.PraxisLogger;
using Libs.PraxisUDP;
using Libs.PraxisUDP.Messages;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer;
using WinController.Common.Network;
using ZalleLor.DotNet.Services;
using ZalleLor.DotNet.XPSetup;
using WinController.Extension;
using ProcDCP;

namespace ZalleLor.DotNet.Core
{
    /// <summary>
    /// Processes all information related to a VxProcessor.
    /// </summary>
    public abstract class VXProcessor
    {
        /// <summary>
        /// 1500 ms is three times the 500 ms heartbeat period in SyncLifeCheck, so a peer is
        /// declared inactive only after about three heartbeats are missed.
        /// </summary>
        protected const int LIFE_CHECK_TIMEOUT = 1500;
        /// <summary>
        /// Largest payload of one symbol-alias message; larger variables are split into chunks of
        /// at most this many bytes.
        /// </summary>
        private const ushort MAX_PAYLOAD_SYMBOL_ALIAS_SIZE = 1000;

        protected RedundantNetwork redNetwork;
        protected IXPUdpClient xpUdpClient;
        protected IIOServerApp ioServer;
        protected IICEService iceService;
        public VxpConfiguration Config;

        /// <summary>
        /// Starts true, so a processor sends no periodic channel records until a subclass clears
        /// it.
        /// </summary>
        private bool udpListenOnly;
        /// <summary>
        /// Byte counter carried in each life-check message; in C#'s default unchecked context it
        /// wraps from 255 to 0.
        /// </summary>
        private byte lifeCheckCounter;
        /// <summary>
        /// A ManualResetEvent stays signaled after Set until Reset is called, so
        /// SendRetainPAL1131Variables resets it before asking for a new snapshot.
        /// </summary>
        private ManualResetEvent updateRetainPAL1131VariablesEvent;
       
        protected IPraxisLogger praxisLogger;

        #region public properties

        public MGAddress XPNumber { get; protected set; }
        public MGAddress CopyOfXPNumber { get; protected set; }
        public MGAddress BackupXPNumber { get; protected set; }
        public bool IsLocalXP { get; set; }

        #endregion

        /// <summary>
        /// Distinct transmit groups, computed once in the constructor; SyncTxChannels sends one
        /// message list per group.
        /// </summary>
        List<MGAddress> groups;

        #region Timers

        List<System.Threading.Timer> TXTimer;

        /// <summary>
        /// Contains boolean flag if the timer is passed or stopped.
        /// If index is TX Priority and value is true passed, value is false stopped
        /// </summary>
        List<bool> TXTimerPassed;
        /// <summary>
        /// Timer state object; it carries the owning processor because TickTimer is static.
        /// </summary>
        public struct TXTimerStruct
        {
            public VXProcessor vxprocessor;
            public MulticastGeneral  TXGrp;
        }

        #endregion

        /// <summary>
        /// Retained variable data keyed by memory address, filled by UpdateDataAccessor and read by
        /// SendRetainPAL1131Variables; entries are overwritten but never removed.
        /// </summary>
        Dictionary<uint, byte[]> retainPAL1131Variables;
        Dictionary<uint, byte[]> symbolPAL1131Variables;

        #region Controller Extensions
        public IControllerDataAccessor mDataAccessor { get; set; }

        #endregion

        public static VXProcessor Create(VxpConfiguration config,
                                         IXPUdpClient xpUdpClient,
                                         IPraxisCANChannel praxisCANChannel,
                                         IIOServerApp ioServer,
                                         IICEService iceService,
                                         IPraxisLogger praxisLogger)
        {

            // A non-zero copy number marks the configuration as the standby of another processor;
            // any other configuration becomes a MainVXProcessor.
            if (config.XProcessor.m_CopyOfNr != 0)
            {
                return new RedundantVXProcessor(config, xpUdpClient,praxisCANChannel, ioServer, iceService, praxisLogger);
            }

            return new MainVXProcessor(config, xpUdpClient, praxisCANChannel, ioServer, iceService, praxisLogger);
        }

        public VXProcessor(VxpConfiguration config,
                           IXPUdpClient xpUdpClient,
                           IPraxisCANChannel praxisCANChannel,
                           IIOServerApp ioServer,
                           IICEService iceService,
                           IPraxisLogger praxisLogger)
        {
            Config = config;
            this.xpUdpClient = xpUdpClient;
            this.ioServer = ioServer;
            this.iceService = iceService;
            this.praxisLogger = praxisLogger;

            // Distinct removes repeats, so a group shared by several TX items gets one entry.
            groups =
                Config.TxItems.Select(t => t.GetMulticastGroup())                    
                    .Distinct().ToList();

            udpListenOnly = true;
            lifeCheckCounter = 0;
            updateRetainPAL1131VariablesEvent = new ManualResetEvent(false);

            retainPAL1131Variables =    new Dictionary<uint, byte[]>();

            // Set here because subclass constructor bodies run after this one and test
            // BackupXPNumber and CopyOfXPNumber.
            CopyOfXPNumber = (MGAddress)config.XProcessor.m_CopyOfNr;
            BackupXPNumber = (MGAddress)config.XProcessor.m_BackupProc;
            RequiredRetainVariables = false;

            // Both lists must exist before InitTXTimer, because each timer fires at once and
            // TickTimer indexes TXTimerPassed.
            TXTimer = new List<System.Threading.Timer>();
            TXTimerPassed = new List<bool>();
            InitTXTimer();
        }

        public bool RequiredRetainVariables { get; protected set; }

        protected bool UDPListenOnly
        {
            get { return udpListenOnly; }
            set
            {
                if (udpListenOnly == value)
                    return;

                udpListenOnly = value;

                //Delay time to ensure all message using current udpListenOnly flag
                //has been brought to the Message Queue before setting new value
                //Only when udpListenOnly is letting the MCU Communication on
                if(udpListenOnly)
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Initialize list of Timer
        /// Timers are unique per TXGroup
        /// </summary>
        public void InitTXTimer()
        {
            foreach (var txPriority in Config.MulticastTXPriority)
            {
                // Flag list index follows configuration order, as TickTimer looks it up; the flag
                // is there before the timer first fires.
                TXTimerPassed.Add(false);
                // A due time of 0 fires the first tick immediately; later ticks follow every
                // IntervalTime ms on a thread-pool thread.
                Timer timer = new Timer(
                    new TimerCallback(TickTimer),
                    new TXTimerStruct { vxprocessor = this, TXGrp = txPriority },
                    0,
                    txPriority.IntervalTime);
                TXTimer.Add(timer);
            }
        }

        public void HandlePre1131Tasks()
        {
            
            IEnumerable<ChannelDataMessage> pre1131ChannelRecordMessages = ioServer.PALL1131ChannelRecordMessages();

            // With no pre-1131 records nothing is sent, and OnPrePAL1131Task is not called either.
            if (pre1131ChannelRecordMessages.Count() == 0)
                return;

            // A local processor sends to address 0 and any other one broadcasts, both on port 502.
            if (IsLocalXP)
            {
                xpUdpClient.Send(0, pre1131ChannelRecordMessages, 502);           
            }         
            else
            {
                xpUdpClient.Send(MGAddress.BROADCAST, pre1131ChannelRecordMessages, 502);
            }

            ioServer.OnPrePAL1131Task();
        }

        public void HandlePost1131Tasks()
        {
        }

        /// <summary>
        /// Method Handler when Timer is passed.
        /// </summary>
        /// <param name="state"></param>
        private static void TickTimer(Object state)
        {
            TXTimerStruct s = (TXTimerStruct)state;
            // IndexOf gives the group's position in MulticastTXPriority, which is also the flag's
            // index because InitTXTimer adds flags in that order; with equal entries, the first
            // match is set.
            s.vxprocessor.TXTimerPassed[s.vxprocessor.Config.MulticastTXPriority.IndexOf(s.TXGrp)]
                = true;
        }

        protected virtual void PraxisUDPClient_OnMessageReceived(MGAddress sender, PraxisUDPMessage udpMessage)
        {
            foreach (var praxisMsgGroup in udpMessage.PraxisMessageGroups)
            {
                foreach (PraxisMessage praxisMsg in praxisMsgGroup.PraxisMessages)
                {
                    ioServer.OnUDPBusMessageReceived(praxisMsg);
                }
            }
        }

        public void SynchPAL1131SymbolAlias()
        {
            // Needs a controller data accessor, which AddProcessor assigns after construction.
            if (mDataAccessor == null)
                return;

            List<PAL1131SymbolAliasMessage> messageList = new List<PAL1131SymbolAliasMessage>();
            int xpNumberintValue = 0;
            MGAddressHelpers.GetXPNumberFromAddress(this.XPNumber, ref xpNumberintValue);

            if (Config.PAL1131Symbols == null || Config.PAL1131Symbols.Count() == 0)
                return;

            foreach (var symbol in Config.PAL1131Symbols)
            {
                // Names are built from "XP", the number in two digits, a dot and the symbol; XP 3
                // with symbol Speed gives "XP03.Speed".
                List<Variable> variableList = mDataAccessor.GetVariableInfo("XP" + xpNumberintValue.ToString("D2") + "." + symbol.Symbol);
                
                foreach (var variable in variableList)
                {
                    int reamingVarSize = variable.Size;
                    int currentByteCopy = 0;
                    while (reamingVarSize > 0)
                    {
                        // Splits each variable into chunks of at most 1000 bytes, each addressed
                        // at Address + Size - remaining. For a 2500-byte variable at address 4000,
                        // this gives 1000 bytes at 4000, 1000 at 5000 and 500 at 6000.
                        currentByteCopy = (reamingVarSize > MAX_PAYLOAD_SYMBOL_ALIAS_SIZE) ?
                                                            MAX_PAYLOAD_SYMBOL_ALIAS_SIZE : reamingVarSize;
                        PAL1131SymbolAliasMessage msg = new PAL1131SymbolAliasMessage();
                        msg.Address = (uint)(variable.Address + variable.Size - reamingVarSize);
                        msg.Size = (ushort)currentByteCopy;
                        msg.Payload = mDataAccessor.GetData(msg.Address, msg.Size);
                        reamingVarSize -= currentByteCopy;
                        
                        messageList.Add(msg);
                    }
                }
            }

            if (IsLocalXP)
            {
                xpUdpClient.Send(0, messageList, 502);
            }
            else
            {
                xpUdpClient.Send(MGAddress.BROADCAST, messageList, 502);
            }
        }

        public void UpdateDataAccessor(IControllerDataAccessor dataAccessor)
        {
            // Reads controller memory only when SendRetainPAL1131Variables has asked for it;
            // otherwise the call only signals the event.
            if(RequiredRetainVariables)
            {
                List <ProcDCP.Variable> variables = dataAccessor.GetVariableInfo("{.*}");

                foreach (var variable in variables)
                {
                    // Bit 0 of VFlags marks a retained variable. Only those variables are copied,
                    // keyed by address, so a later snapshot replaces older data.
                    if ((variable.VFlags & 0x01 ) == 1)
                    {
                        retainPAL1131Variables[variable.Address] = dataAccessor.GetData(variable.Address, (uint)variable.Size);
                    }
                }
            }
           
            // Clearing the flag means one snapshot per request. If no call arrives within the
            // sender's wait, the flag stays true and the next call still takes the snapshot.
            RequiredRetainVariables = false;
            updateRetainPAL1131VariablesEvent.Set();
        }

        public double GetChannelValue(int channelNr)
        {
            // Uses the IOServerApp singleton rather than the injected ioServer; an unknown channel
            // yields 0 here, and 0 status below, instead of throwing.
            if (IOServerApp.Instance.m_pDataServer.GetLocationChannel((uint)channelNr) == null)
                return 0f; 

            return IOServerApp.Instance.m_pDataServer.GetLocationChannel((uint)channelNr).m_structChConfig.cvrChannelValue.dblValue;
        }

        public ushort GetChannelStatus(int channelNr)
        {

            if (IOServerApp.Instance.m_pDataServer.GetLocationChannel((uint)channelNr) == null)
                return 0;

            return IOServerApp.Instance.m_pDataServer.GetLocationChannel((uint)channelNr).m_structChConfig.usAlarmStatus;
        }
        

        /// <summary>
        /// Sync all Local channel to local = 0 or 254 only
        /// Sends all local message according to the SIL REC message of the controller.
        /// Channel 1-128 without condition i.e. IDENTICAL, SYMBOLIC, CDNZ_IN
        /// Channel 129-512 without condition if these are part of a ChXT and the condition of the ChXT message is IDENTICAL, SYMBOLIC, CDNZ_IN
        /// </summary>
        public virtual void SynchLocalChannels(int txPriority)
        {
            if (udpListenOnly)
                return;

            int xpNumberIntValue = 0;

            MGAddressHelpers.GetXPNumberFromAddress(XPNumber, ref xpNumberIntValue);

            //Collects all the Local channel for this VXP with the same TX Priority
            IEnumerable<ChannelDataMessage> channelRecordMessages = ioServer.ChannelRecordMessages((uint)xpNumberIntValue, txPriority);


            // Nothing is sent when this processor has no local channel records at this priority.
            if (channelRecordMessages.Count() == 0)
            {
                return;
            }
            
            if (IsLocalXP)
            {
                xpUdpClient.Send(0, channelRecordMessages, 502);
            }
            else
            {
                xpUdpClient.Send(MGAddress.BROADCAST, channelRecordMessages, 502);
            }
        }

        /// <summary>
        /// Send all Remote Channel messages to the Multicast ipaddress belonging to the same VXP.
        /// This is done according to the MultiT TX priority in order to conform EN50159/2 standard.
        /// </summary>
        public void SyncTxChannels(int txPriority)
        {
            if (udpListenOnly)
                return;

            foreach (MGAddress group in groups)
            {
                //get the TX items that are part of this group
                var txItems = Config.TxItems.Where(t => t.GetMulticastGroup() == group);

                List<ChannelDataMessage> msgList = new List<ChannelDataMessage>();

                foreach (var item in txItems)
                {
                    ChannelDataMessage msg = ioServer.ChannelRecordMessage((uint)item.GetLocalChannel(), txPriority);

                    // Channels with no record at this priority return null and are skipped.
                    if (msg != null)
                        msgList.Add(msg);
                }

                if(msgList.Count > 0)
                    xpUdpClient.SendAsync(MGAddress.BROADCAST, msgList, 502);
            }
        }        

        protected void SyncLifeCheck()
        {
            // For a main processor built by Create, the copy number is 0, so a main whose backup
            // is 5 sends to 5.
            MGAddress destAddress = (MGAddress)(Config.XProcessor.m_BackupProc + Config.XProcessor.m_CopyOfNr);

            while (true)
            {
                XPLifeCheckMessage msg = new XPLifeCheckMessage();
                msg.LifeCheckCounter = lifeCheckCounter;

                // Each heartbeat goes both to that peer and to broadcast.
                xpUdpClient.Send(destAddress, msg, 502);

                xpUdpClient.Send(MGAddress.BROADCAST, msg, 502);

                lifeCheckCounter++;

                // With a 500 ms period, the peer's 1500 ms timeout allows three misses.
                Thread.Sleep(500);
            }
        }

        protected void SendRetainChannels(MGAddress sendToAddress)
        {
            int xpNumberintValue = 0;
            MGAddressHelpers.GetXPNumberFromAddress(this.XPNumber, ref xpNumberintValue);
            IEnumerable<ChannelDataMessage> retainChannelDataMessages = ioServer.RetainChannelRecordMessage((uint)xpNumberintValue);

            // Returns without sending when there are no retain channel records.
            if (retainChannelDataMessages.Count() == 0)
            {
                return;
            }

            xpUdpClient.Send(sendToAddress, retainChannelDataMessages, 502);
        }

        protected void SendRetainPAL1131Variables(MGAddress sendToAddress)
        {
            // Reset happens before the flag is raised, so a Set left by an earlier
            // UpdateDataAccessor cannot satisfy this wait.
            updateRetainPAL1131VariablesEvent.Reset();
            RequiredRetainVariables = true;

            // Blocks the caller for up to 2000 ms waiting for UpdateDataAccessor; on timeout
            // nothing is sent and RequiredRetainVariables stays true.
            if(!updateRetainPAL1131VariablesEvent.WaitOne(2000))
            {
                return;
            }

            List<Pal1131RetainVariableMessage> retainPAL1131VariablesMessage = new List<Pal1131RetainVariableMessage>();

            // Sends the whole dictionary, including entries captured by earlier snapshots.
            foreach (KeyValuePair<uint, byte[]> entry in retainPAL1131Variables)
            {
                Pal1131RetainVariableMessage message = new Pal1131RetainVariableMessage();
                message.Address = entry.Key;
                message.DataSize = (ushort)entry.Value.Length;
                message.DataBytes = entry.Value;
                retainPAL1131VariablesMessage.Add(message);
            }

            if (retainPAL1131VariablesMessage.Count <= 0)
            {
                return;
            }

            xpUdpClient.Send(sendToAddress, retainPAL1131VariablesMessage, 502);
        }

        public void SubscribeMulticastGroups(VxpConfiguration config)
        {
            List<MGAddress> groups = new List<MGAddress>();
            // Joins each group from RxItems and RxMemItems once, skipping broadcast, which needs
            // no membership.
            groups.AddRange(config.RxItems.Select(r => MGAddressHelpers.GetGroupNumberToAddress(r.MGNumber)));
            groups.AddRange(config.RxMemItems.Select(r => MGAddressHelpers.GetGroupNumberToAddress(r.MCGroup)));

            foreach (var group in groups.Where(g=>g!=MGAddress.BROADCAST).Distinct())
            {
                xpUdpClient.JoinMulticastGroup(MGAddressHelpers.MgAddressToIp(group), 502);
            }
        }

        public void UnSubscribeMulticastGroups(VxpConfiguration config)
        {
            // Builds the same set as SubscribeMulticastGroups, so the groups joined there are the
            // ones left here.
            List<MGAddress> groups = new List<MGAddress>();
            groups.AddRange(config.RxItems.Select(r => MGAddressHelpers.GetGroupNumberToAddress(r.MGNumber)));
            groups.AddRange(config.RxMemItems.Select(r => MGAddressHelpers.GetGroupNumberToAddress(r.MCGroup)));

            foreach (var group in groups.Where(g => g != MGAddress.BROADCAST).Distinct())
            {
                xpUdpClient.LeaveMulticastGroup(MGAddressHelpers.MgAddressToIp(group), 502);
            }
        }
    }
}
