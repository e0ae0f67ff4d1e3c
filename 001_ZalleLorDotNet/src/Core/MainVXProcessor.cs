/*
 * Runs the primary side of a processor pair: it forwards bus traffic to the IO server and, when a
 * backup processor number is configured, exchanges life checks with that backup and hands it
 * retained state. The constructor wires the IO server, the UDP message handler and multicast
 * membership. Only when a backup is configured does it start two endless background loops:
 * SyncLifeCheck sends this side's heartbeat, and RedundantXPListening watches for the backup's.
 * Life checks arriving from the backup set a shared AutoResetEvent that the listening loop waits
 * on. When the backup is heard again after a silence, its retain channels and PAL1131 retain
 * variables are sent to it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Libs.PraxisCAN;
using Libs.PraxisLogger;
using Libs.PraxisUDP;
using Libs.PraxisUDP.Messages;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.Services;
using ZalleLor.DotNet.XPSetup;
using WinController.Common.Network;
using WinController.Extension;

namespace ZalleLor.DotNet.Core
{
    public class MainVXProcessor : VXProcessor
    {
        /// <summary>
        /// Created only when a backup is configured and null otherwise; messages reach the backup
        /// handler that sets it only when BackupXPNumber is non-zero.
        /// </summary>
        private AutoResetEvent redundantXPLifeCheckEvent;
        public RedundantNetwork redNetwork = RedundantNetwork.Instance;

        public MainVXProcessor(VxpConfiguration config,
                              IXPUdpClient xpUdpClient,
                              IPraxisCANChannel praxisCANChannel,
                              IIOServerApp ioServer,
                              IICEService iceService,
                              IPraxisLogger praxisLogger) : base(config, xpUdpClient,praxisCANChannel, ioServer, iceService, praxisLogger)
        {
            praxisLogger.Info($"MainVXProcessor {config.Address} is created");
            redNetwork.OnRedNetworkChanged += RedNetwork_OnRedNetworkChanged;

            XPNumber = config.Address;

            this.ioServer.SetConfig((int)XPNumber, Config, praxisCANChannel, praxisLogger);
            xpUdpClient.OnMessageReceived += PraxisUDPClient_OnMessageReceived;

            SubscribeMulticastGroups(config);

            if (BackupXPNumber != 0)
            {
                redundantXPLifeCheckEvent = new AutoResetEvent(false);
                // Both loops run forever on pool threads. SyncLifeCheck sends to m_BackupProc +
                // m_CopyOfNr, which is the backup number here, because Create and AddProcessor
                // build this class only when the copy number is 0.
                Task.Run(() => { SyncLifeCheck();});
                Task.Run(() => { RedundantXPListening(); });
            }

            UDPListenOnly = false;
            // Set through the field, not the property, so no retain data is sent at start-up. The
            // hand-over happens only after the backup has been silent for a timeout and then
            // reports again.
            redundantXPState = ProcessorState.Active;
        }

        ProcessorState redundantXPState;
        private ProcessorState RedundantXPState
        {
            get
            {
                return redundantXPState;
            }
            set
            {
                // Repeated reports of the same state do nothing, so the retain send fires once per
                // inactive-to-active transition, not on every life check.
                if (redundantXPState == value)
                    return;

                redundantXPState = value;

                if (redundantXPState == ProcessorState.Active)
                {
                    OnRedundantXPActive();
                }
            }
        }

        protected override void PraxisUDPClient_OnMessageReceived(MGAddress sender, PraxisUDPMessage udpMessage)
        {
            foreach (var praxisMsgGroup in udpMessage.PraxisMessageGroups)
            {
                foreach (PraxisMessage praxisMsg in praxisMsgGroup.PraxisMessages)
                {
                    if (praxisMsg.MessageID == (uint)MessageCommands.ALIVE)
                    {
                        continue;
                    }

                    // From the backup, only XPLIFECHECK and DATACHANNELDATA are acted on; any
                    // other message type from it is dropped instead of reaching the IO server.
                    if (BackupXPNumber != 0 && BackupXPNumber == sender)
                    {
                        HandlerMessageFromBackupProcessor(praxisMsg);
                        continue;
                    }

                    ioServer.OnUDPBusMessageReceived(praxisMsg);
                }
            }
        }

        private void HandlerMessageFromBackupProcessor(PraxisMessage praxisMsg)
        {
            switch (praxisMsg.Type)
            {
                case PraxisMessageType.XPLIFECHECK: redundantXPLifeCheckEvent.Set(); break;

                case PraxisMessageType.DATACHANNELDATA:
                    ioServer.OnUDPBusMessageReceived(praxisMsg);
                    break;
            }
        }

        private void RedundantXPListening()
        {
            while (true)
            {
                // Waits up to LIFE_CHECK_TIMEOUT (1500 ms), about three missed 500 ms heartbeats,
                // before marking the backup inactive. The state change runs on this thread,
                // including the retain send with its wait of up to 2000 ms, so no life checks are
                // awaited meanwhile.
                if (redundantXPLifeCheckEvent.WaitOne(LIFE_CHECK_TIMEOUT))
                {
                    RedundantXPState = ProcessorState.Active;
                }
                else
                {
                    RedundantXPState = ProcessorState.InActive;
                }
            }
        }

        /// <summary>
        /// The backup has come up: it gets this processor's retain channels and PAL1131 retain
        /// variables.
        /// </summary>
        private void OnRedundantXPActive()
        {
            praxisLogger.Info("OnMainXPActive");
            SendRetainChannels(BackupXPNumber);
            SendRetainPAL1131Variables(BackupXPNumber);
        }

        private void RedNetwork_OnRedNetworkChanged(object sender, RedNetworkChangedEventArgs e)
        {          
            // When both flags are set, the groups are first left and then joined again.
            if (e.bActiveInterface)
                UnSubscribeMulticastGroups(Config);
            if (e.ActiveNICFound)
                SubscribeMulticastGroups(Config);
        }
    }
}
