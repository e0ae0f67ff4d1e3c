/*
 * Owns all processors of this node and drives their periodic sending from one background loop.
 * AddProcessor builds a processor with its own CAN channel and UDP client, stores it by address,
 * and registers a TxPriorityTime for each transmit priority that has channel records. Every 50 ms
 * the loop checks each registered priority timer and, when one has elapsed, has every processor
 * sync its local and TX channels at that priority; a fixed 500 ms timer drives the symbol alias
 * sync. A shared Mutex keeps AddProcessor from changing the dictionaries while the loop enumerates
 * them. TxPriorityTime is a tick-count interval timer whose elapsed check also restarts it.
 */
using ZalleLor.DotNet.Core;
using ZalleLor.Global;
using Libs.PraxisCAN;
using Libs.PraxisLogger;
using Libs.PraxisUDP;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.Services;
using ZalleLor.DotNet.XPSetup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WinController.Extension;
using System.Threading.Tasks;

namespace ZalleLor.DotNet.IO
{
    public class VXProcessorController
    {
        /// <summary>
        /// One interval timer per priority, shared by all processors; the first processor to
        /// register a priority sets its interval.
        /// </summary>
        Dictionary<int, TxPriorityTime> multicastTXPriority;
        public Dictionary<MGAddress, VXProcessor> Processors { get; private set; }
        /// <summary>
        /// Taken by both the loop and AddProcessor, so Processors and multicastTXPriority are never
        /// changed while being enumerated.
        /// </summary>
        private Mutex mutex = new Mutex();
		
        private const int PAL1131_SYMBOL_INTERVAL = 500;
        public VXProcessorController()
        {
            Processors = new Dictionary<MGAddress, VXProcessor>();
            multicastTXPriority = new Dictionary<int, TxPriorityTime>();

            Task.Run(() =>
            {
                // Local to the loop thread, so it needs no locking.
                TxPriorityTime pal1131SymbolTimer = new TxPriorityTime(PAL1131_SYMBOL_INTERVAL);
                while (true)
                {
                    mutex.WaitOne();
                    try
                    {
                    // A priority appears here only if some added processor had channel records for
                    // it, and when it elapses every processor is asked to sync at that priority.
                    foreach (KeyValuePair<int, TxPriorityTime> elem in multicastTXPriority)
                    {

                        if (elem.Value.IsTimerElapsed)
                        {
                            foreach(var vxp in Processors)
                            {
                                vxp.Value.SynchLocalChannels(elem.Key);
                                vxp.Value.SyncTxChannels(elem.Key);
                            }
                        }
                    }

                    if (pal1131SymbolTimer.IsTimerElapsed)
                    {
                        foreach (var vxp in Processors)
                        {
                            vxp.Value.SynchPAL1131SymbolAlias();
                        }
                    }
                    }
                    finally
                    {
                            mutex.ReleaseMutex();
                    }
                    // Sleeps outside the mutex so AddProcessor can run between passes; timer
                    // checks therefore have a resolution of about 50 ms.
                    Thread.Sleep(50);
                }
                            
               
            });
        }

        public void AddProcessor(VxpConfiguration config,IControllerDataAccessor dataAccessor ,bool isLocalXP = false)
        {
            IPraxisCANChannel praxisCANChannel = new PraxisCANChannel((byte)config.Address);
            IXPUdpClient xpUdpClient = new XPUdpClient((byte)config.Address, 502);
            IICEService iceService = null;
            IIOServerApp ioServer = IOServerApp.Instance;
            IPraxisLogger praxisLogger = PraxisLogger.Instance;

            mutex.WaitOne();
            try
            {
            // Same choice as VXProcessor.Create; the indexer replaces any processor already stored
            // at this address.
            if (config.XProcessor.m_CopyOfNr != 0)
            {
                Processors[config.Address] = new RedundantVXProcessor(config, xpUdpClient, praxisCANChannel, ioServer, iceService, praxisLogger);
                // Assigned while the mutex is still held, so the loop never sees the new processor
                // without its accessor.
                Processors[config.Address].mDataAccessor = dataAccessor;
            }
            else
            {
                Processors[config.Address] = new MainVXProcessor(config, xpUdpClient, praxisCANChannel, ioServer, iceService, praxisLogger);
                Processors[config.Address].mDataAccessor = dataAccessor;
            }
            Processors[config.Address].IsLocalXP = isLocalXP;
                       
            foreach(var txPriority in config.MulticastTXPriority)
            {
                // Registers a priority only when this processor has channel records for it; an
                // entry that already exists keeps its original interval.
                if(ioServer.ChannelRecordMessages((uint)Processors[config.Address].XPNumber, txPriority.Priority).Count()>0 && !multicastTXPriority.ContainsKey(txPriority.Priority))
                {
                    multicastTXPriority.Add(txPriority.Priority, new TxPriorityTime(txPriority.IntervalTime));
                }
            }
            }
            finally
            {
            mutex.ReleaseMutex();
            }
        }
    }

    public class TxPriorityTime
    {
        /// <summary>
        /// Tick count of the last read that reported elapsed, 0 at start.
        /// </summary>
        private uint timeToTransfer;
        private int delayTime;
        public TxPriorityTime(int intervalTime)
        {
            delayTime = intervalTime;
            TimeToTransfer = 0;
        }

        public int Delaytime
        {
            get
            {
                return delayTime;
            }
        }

        public uint TimeToTransfer
        {
            get
            {
                return timeToTransfer;
            }
            set
            {
                timeToTransfer = value;
            }
        }

        public bool IsTimerElapsed
        {
            get
            {
                // Reading this property has a side effect: a true result restarts the interval
                // from the current tick count, so each elapsed period is reported once.
                if (IOServer.Generic.IsTimerInmSecElapsed(ref timeToTransfer, (uint)delayTime))
                {
                    TimeToTransfer = IOServer.Generic.GetTickCount();
                    return true;
                }
                            
                return false;
            }
        }
    }
}
