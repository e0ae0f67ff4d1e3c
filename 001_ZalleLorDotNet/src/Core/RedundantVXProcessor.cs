/*
 * Runs the standby side of a processor pair: it takes the main processor's number, listens to the
 * bus, and stays silent until the main processor's life checks stop. MainXPListening waits on an
 * AutoResetEvent that HandlerMessageFromMainProcessor sets for each life check from the copied
 * processor. A 1500 ms timeout marks the main inactive, which clears UDPListenOnly so the base
 * class send methods start transmitting. When life checks resume, the main is marked active again
 * and this side goes back to listen-only. SyncLifeCheck runs alongside and announces this
 * processor's own heartbeat.
 */
using System;
using System.Threading.Tasks;
using Libs.PraxisCAN;
using Libs.PraxisLogger;
using Libs.PraxisUDP;
using Libs.PraxisUDP.Messages;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.Services;
using ZalleLor.DotNet.XPSetup;
using System.Threading;
using WinController.Extension;

namespace ZalleLor.DotNet.Core
{
    public class RedundantVXProcessor : VXProcessor
    {
        private AutoResetEvent mainXPLifeCheckEvent;

        public RedundantVXProcessor(VxpConfiguration config,
                                    IXPUdpClient xpUdpClient,
                                    IPraxisCANChannel praxisCANChannel,
                                    IIOServerApp ioServer,
                                    IICEService iceService,
                                    IPraxisLogger praxisLogger) :
                                        base(config, xpUdpClient,praxisCANChannel, ioServer, iceService, praxisLogger)
        {
            praxisLogger.Info("RedundantVXProcessor is created");
            mainXPLifeCheckEvent = new AutoResetEvent(false);
            mainXPState = ProcessorState.Active;

            // Takes the main processor's number as its own identity, so the IO server config and
            // the channel records are built for the processor it stands in for.
            XPNumber = (MGAddress)config.XProcessor.m_CopyOfNr;

            ioServer.SetConfig((int)XPNumber, Config, praxisCANChannel, praxisLogger);
           
            xpUdpClient.OnMessageReceived += PraxisUDPClient_OnMessageReceived;

            SubscribeMulticastGroups(config);

            // The base constructor already set this to true, so this assignment changes nothing
            // and skips the 100 ms setter delay.
            UDPListenOnly = true;
            // The event and the initial Active state exist before this loop starts, so the first
            // 1500 ms without a life check is treated as a transition to inactive.
            Task.Run(() => MainXPListening());
            Task.Run(() => SyncLifeCheck());
        }

        ProcessorState mainXPState;

        public ProcessorState MainXPState
        {
            get
            {
                return mainXPState;
            }
            set
            {
                if (mainXPState == value)
                    return;

                mainXPState = value;

                if (mainXPState == ProcessorState.InActive)
                {
                    // With the main gone, this side stops being listen-only and the base send
                    // methods begin to transmit.
                    UDPListenOnly = false;                  
                    return;
                }
              
                if(mainXPState == ProcessorState.Active)
                {                 
                    // Setting true sleeps 100 ms inside the setter, on the listening thread,
                    // before OnMainXPActive runs.
                    UDPListenOnly = true;
                    OnMainXPActive();
                }
            }
        }


        private void MainXPListening()
        {
            while (true)
            {
              
                if (mainXPLifeCheckEvent.WaitOne(LIFE_CHECK_TIMEOUT))
                {
                    if (MainXPState != ProcessorState.Active)
                    {
                        praxisLogger.Info("MAIN VXP active, switching to inactive state");
                        MainXPState = ProcessorState.Active;
                    }    
                }
                else
                {
                    if(MainXPState != ProcessorState.InActive)
                    {
                        praxisLogger.Info("MAIN VXP inactive, switching to active state");
                        MainXPState = ProcessorState.InActive;
                    }
                }
            }
        }

        protected override void PraxisUDPClient_OnMessageReceived(MGAddress sender, PraxisUDPMessage udpMessage)
        {
            foreach (var praxisMsgGroup in udpMessage.PraxisMessageGroups)
            {
                foreach (PraxisMessage praxisMsg in praxisMsgGroup.PraxisMessages)
                {
                    if(praxisMsg.MessageID == (uint)MessageCommands.ALIVE)
                    {
                        continue;
                    }

                    // CopyOfXPNumber is the main's number, so only the main's life checks and
                    // channel data take the handler path; other message types from the main are
                    // dropped.
                    if (CopyOfXPNumber == sender)
                    {
                        HandlerMessageFromMainProcessor(praxisMsg);
                        continue;
                    }

                    ioServer.OnUDPBusMessageReceived(praxisMsg);
                }
            }
        }

        public override void SynchLocalChannels(int txPriority)
        {
            // Local channels are sent only while the main is inactive; the base method also
            // returns while this side is listen-only.
            if (MainXPState == ProcessorState.InActive)
                base.SynchLocalChannels(txPriority);
        }

        private void HandlerMessageFromMainProcessor(PraxisMessage praxisMsg)
        {
            switch (praxisMsg.Type)
            {
                case PraxisMessageType.XPLIFECHECK: mainXPLifeCheckEvent.Set(); break;
                case PraxisMessageType.DATACHANNELDATA:
                    ioServer.OnUDPBusMessageReceived(praxisMsg);
                    break;
            }
        }

        private void OnMainXPActive()
        {
            praxisLogger.Info("OnMainXPActive");
           
        }
    }
}
