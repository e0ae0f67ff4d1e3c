/*
 * Keeps local copies of channels that live on other processors, fills them from incoming channel
 * records, and notifies the local channels that depend on them. RemoteServer's constructor starts
 * a background task that waits on a manual-reset event. ReceivedChannelDataMessage queues records
 * under a mutex and sets that event. The task then drains the queue under the same mutex, turns
 * each record into a combined channel number and passes it to the matching ChannelRemote, which
 * raises PropertyChanged when something changed. Initialize builds the table of ChannelRemote
 * entries and wires each dependent channel's OnRemoteChannelChanged either to a remote entry or
 * straight to a local source channel.
 */
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace ZalleLor.DotNet.IOServer.XProcessors
{
    /// <summary>
    /// Channel holding only the value, ack and status received from elsewhere for one combined
    /// channel number; it starts with an empty CHANNELCONFIG.
    /// </summary>
    public class ChannelRemote : Channel
    {
        /// <summary>
        /// Combined XProcessor/board/channel number, taken as given or packed by CombineChannel.
        /// </summary>
        private int               channelNumber;

        /// <summary>
        /// The number is taken as already combined, which is the form RemoteServer passes from its
        /// dictionary keys and from pool and binding channel numbers.
        /// </summary>
        public ChannelRemote(int channelNumber)
        {
            this.channelNumber = channelNumber;
            // A fresh CHANNELCONFIG gives UpdateChannelRecord a stored value, ack and status to
            // compare against before the first record arrives.
            this.m_structChConfig = new CHANNELCONFIG();
        }

        public ChannelRemote(CHANNEL_TYPE channelType)
        {
            // Packs the three parts into one int, the same form RemoteServer uses as its
            // dictionary key.
            this.channelNumber = (int) Channel.CombineChannel(channelType.nXProcNumber, channelType.nBoardNumber, channelType.nChannelNumber);
            this.m_structChConfig = new CHANNELCONFIG();
        }

        /// <summary>
        /// Returns early when value, ack and status all match the stored copy, so a repeated record
        /// does not trigger dependent processing. Otherwise it stores the value divided by 1000 and
        /// tells the subscribers that the channel was updated.
        /// </summary>
        public void UpdateChannelRecord(MG_ES_CHANNEL_RECORD i_prChanData)
        {
            // The incoming integer is scaled by 1000 here and again when it is stored, so an
            // unchanged lValue compares exactly equal. For example, lValue 12345 is stored as
            // 12.345, and a second record with 12345 and the same ack and status returns here.
            if (m_structChConfig.cvrChannelValue.dblValue == i_prChanData.lValue / 1000.0
                && m_structChConfig.cvrChannelValue.usAck == i_prChanData.unAckStatus 
                && m_structChConfig.cvrChannelValue.usStatus == i_prChanData.unStatus
                )
                return;

            this.m_structChConfig.cvrChannelValue.dblValue = i_prChanData.lValue / 1000.0;
            this.m_structChConfig.cvrChannelValue.usAck = i_prChanData.unAckStatus;
            this.m_structChConfig.cvrChannelValue.usStatus = i_prChanData.unStatus;

            // Subscribers to PropertyChanged, the channels that depend on this one, see the new
            // value.
            OnPropertyChanged("ChannelUpdated");
        }
    }

    /// <summary>
    /// Owns the remote channel table and the record queue; its handler task loops without exit for
    /// the life of the process.
    /// </summary>
    public class RemoteServer 
    {
        /// <summary>
        /// Keyed by combined channel number; filled by Initialize and read by the handler task and
        /// GetLocationChannel.
        /// </summary>
        private Dictionary<int, ChannelRemote>      remoteChannels;
        /// <summary>
        /// Guards messageList and the event's set/reset between producers and the handler task.
        /// </summary>
        private Mutex                               channelDataMutex = new Mutex();
        private Task                                channelDataHandleThread;
        private List<MG_ES_CHANNEL_RECORD>          messageList;
        /// <summary>
        /// Set on every enqueue and reset only by the handler after a drain, both under
        /// channelDataMutex, so a signal for an undrained record cannot be cleared.
        /// </summary>
        private ManualResetEvent                    haveReceivedMessageEvent;
        private IOServerApp                         m_theApp;

        public RemoteServer()
        {
            remoteChannels = new Dictionary<int, ChannelRemote>();
            messageList = new List<MG_ES_CHANNEL_RECORD>();

            this.haveReceivedMessageEvent = new ManualResetEvent(false);
            
            // Singleton used by Initialize to look up local channels, boards and processors.
            m_theApp = IOServerApp.Instance;

            // The task starts before Initialize runs. Any record drained earlier finds no entry
            // and is cleared from the queue with the rest.
            this.channelDataHandleThread = Task.Run(() => { ChannelDataHandler(); });
        }

        public void Initialize(VxpConfiguration xpConfig)
        {
            foreach (SetupChannelPool pool in xpConfig.SetupChannelPools)
            {
                // m_ChannelNumber is the dependent target and m_Channel the source; a null result
                // means the channel is not held by this data server.
                Channel channel = m_theApp.m_pDataServer.GetLocationChannel((uint)pool.m_ChannelNumber);
                Channel sensorChannel = m_theApp.m_pDataServer.GetLocationChannel((uint)pool.m_Channel);

                // Only pools whose target channel is here and has point type PTYPE_EXTERNAL, as
                // its board's converted setup gives it, are linked. All other pools are skipped.
                if (channel == null || m_theApp.m_pDataServer.GetLocationXProcessor(channel.m_structChConfig.uiXProcessor)?.GetLocationBoard(channel.m_structChConfig.uiBoard)?.GetConvertedSetup(channel).nPointType != XProcessor.PTYPE_EXTERNAL)
                    continue;

                // The source is not local, so a shared remote entry is used. Several pools with
                // the same source reuse one entry, and each pool adds its own handler to it.
                if (sensorChannel == null)
                {
                    if (!remoteChannels.ContainsKey(pool.m_Channel))
                        remoteChannels.Add(pool.m_Channel, new ChannelRemote(pool.m_Channel));

                    // A remote source always reports the fixed name "ChannelUpdated". A local
                    // source forwards the real property name.
                    remoteChannels[pool.m_Channel].PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged("ChannelUpdated"); });
                }
                else
                {
                    // A local source is subscribed directly.
                    sensorChannel.PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged(arg.PropertyName); });
                }
            }

            // If channels are off local card we have to create Channel remote instance
            foreach (PAL1131Binding binding in xpConfig.Pal1131Bindings)
            {
                uint xProc = 0, board = 0, channelNr = 0;
                // The split parts are needed to find the processor. Entries created in this loop
                // get no subscriber here, so they only store values that GetLocationChannel can
                // return.
                Channel.SplitXPChannelNr((uint)binding.Channel, ref xProc, ref board, ref channelNr);
                if (m_theApp.GetProcessor(xProc) == null)
                    if (!remoteChannels.ContainsKey(binding.Channel))
                        remoteChannels.Add(binding.Channel, new ChannelRemote(binding.Channel));
            }

            // If all channels are off local card we have to create Channel remote instance and subscribe to changes
            int thisCardNr = xpConfig.XProcessor.m_CopyOfNr != 0 ? xpConfig.XProcessor.m_CopyOfNr : xpConfig.XProcessor.m_XProcessorNumber;
            // The card is looked up by m_CopyOfNr when it is nonzero, otherwise by the processor's
            // own number.
            XProcessor card = m_theApp.m_pDataServer.GetLocationXProcessor((uint)thisCardNr);

            // Each non-digital-output channel may depend on up to three sources: a CJC channel
            // when its point type is external, an inhibit channel, and a sensor-fail channel. Each
            // source is handled by the same local-or-remote pattern.
            foreach (Channel channel in card.GetChannels())
            {
                // Only Analog channels have properties
                if (channel is ChannelDigitalOut)
                    continue;

                // Point type PTYPE_EXTERNAL (from another channel) as the board's converted setup
                // gives it.
                if (card.GetLocationBoard(channel.m_structChConfig.uiBoard)?.GetConvertedSetup(channel).nPointType == XProcessor.PTYPE_EXTERNAL)
                {
                    Channel cjcChannel = m_theApp.m_pDataServer.GetLocationChannel(channel.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel);
                    if (cjcChannel == null)
                    {
                        // The key is built from the same three parts that ChannelDataHandler later
                        // combines from incoming records, so records for this source find the
                        // entry.
                        int cjcChannelNumber = (int)Channel.CombineChannel(
                                channel.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel.nXProcNumber,
                                channel.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel.nBoardNumber,
                                channel.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel.nChannelNumber);

                        if (!remoteChannels.ContainsKey(cjcChannelNumber))
                            remoteChannels.Add(cjcChannelNumber, new ChannelRemote(cjcChannelNumber));

                        // The foreach variable is fresh on each iteration in current C#, so each
                        // handler notifies the channel it was created for.
                        remoteChannels[cjcChannelNumber].PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged("ChannelUpdated"); });
                    }
                    else
                    {
                        cjcChannel.PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged(arg.PropertyName); });
                    }
                }

                // Inhibition is linked only when bInhibitOn is greater than zero.
                if (channel.m_structChConfig.csConfig.bInhibitOn > 0)
                {
                    Channel inhibitChannel = m_theApp.m_pDataServer.GetLocationChannel(channel.m_structChConfig.csConfig.cuInhibition.ctChannel);
                    if (inhibitChannel == null)
                    {
                        int inhibitChannelNumber = (int)Channel.CombineChannel(channel.m_structChConfig.csConfig.cuInhibition.ctChannel.nXProcNumber,
                                                                                channel.m_structChConfig.csConfig.cuInhibition.ctChannel.nBoardNumber,
                                                                                channel.m_structChConfig.csConfig.cuInhibition.ctChannel.nChannelNumber);

                        if (!remoteChannels.ContainsKey(inhibitChannelNumber))
                            remoteChannels.Add(inhibitChannelNumber, new ChannelRemote(inhibitChannelNumber));

                        remoteChannels[inhibitChannelNumber].PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged("ChannelUpdated"); });
                    }
                    else
                    {
                        inhibitChannel.PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged(arg.PropertyName); });
                    }
                }

                if (channel.IsChannelSensorFailEnabled())
                {
                    // Looked up only when IsChannelSensorFailEnabled is true, using the cuWireFail
                    // source channel.
                    Channel sensorFailChannel = m_theApp.m_pDataServer.GetLocationChannel(channel.m_structChConfig.csConfig.cuWireFail.ctChannel);
                    if (sensorFailChannel == null)
                    {
                        int sensorFailChannelNumber = (int)Channel.CombineChannel(channel.m_structChConfig.csConfig.cuWireFail.ctChannel.nXProcNumber,
                                                                                channel.m_structChConfig.csConfig.cuWireFail.ctChannel.nBoardNumber,
                                                                                channel.m_structChConfig.csConfig.cuWireFail.ctChannel.nChannelNumber);

                        if (!remoteChannels.ContainsKey(sensorFailChannelNumber))
                            remoteChannels.Add(sensorFailChannelNumber, new ChannelRemote(sensorFailChannelNumber));

                        remoteChannels[sensorFailChannelNumber].PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged("ChannelUpdated"); });
                    }
                    else
                    {
                        sensorFailChannel.PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs arg) => { channel.OnRemoteChannelChanged(arg.PropertyName); });
                    }
                }
            }
        }

        public void ReceivedChannelDataMessage(MG_ES_CHANNEL_RECORD message)
        {
            // Adding the record and setting the event under the mutex keeps them atomic with the
            // handler's clear-and-reset.
            channelDataMutex.WaitOne();
            messageList.Add(message);
            this.haveReceivedMessageEvent.Set();
            channelDataMutex.ReleaseMutex();
        }

        /// <summary>
        /// Returns null for any number that Initialize did not register.
        /// </summary>
        public ChannelRemote GetLocationChannel(int channelNumber)
        {
            if (remoteChannels.ContainsKey(channelNumber))
                return remoteChannels[channelNumber];
            else
                return null;
        }

        /// <summary>
        /// Runs on the task started in the constructor. Each pass takes the whole queued batch,
        /// applies it, and then empties the queue.
        /// </summary>
        private void ChannelDataHandler()
        {
            while (true)
            {
                // The event is manual-reset and stays signalled until the Reset below. A wait
                // therefore returns at once if data arrived after the last drain.
                if (messageList.Count == 0)
                    this.haveReceivedMessageEvent.WaitOne();

                // UpdateChannelRecord runs while the mutex is held, so ReceivedChannelDataMessage
                // callers on other threads block until the whole batch is processed.
                channelDataMutex.WaitOne();
                foreach (MG_ES_CHANNEL_RECORD channelRecord in messageList)
                {
                    int channelNumber = (int)Channel.CombineChannel(channelRecord.ctChannel.nXProcNumber, channelRecord.ctChannel.nBoardNumber, channelRecord.ctChannel.nChannelNumber);

                    // Records for numbers with no ChannelRemote entry are dropped.
                    if (remoteChannels.ContainsKey(channelNumber))
                        remoteChannels[channelNumber].UpdateChannelRecord(channelRecord);
                }

                // Clearing and resetting before the release means a record added afterwards sets
                // the event again and is handled on the next pass.
                this.messageList.Clear();
                this.haveReceivedMessageEvent.Reset();
                channelDataMutex.ReleaseMutex();
            }
        }
    }
}
