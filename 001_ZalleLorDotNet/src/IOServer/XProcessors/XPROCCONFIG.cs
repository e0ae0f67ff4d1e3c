/*
 * Holds the configuration and runtime flags of one X-processor, including its plugins, receive and
 * transmit pool lists, 1131 code and RAM sizes, network settings and pending-update markers. The
 * fields are mostly public and set directly by other code. The constructor only allocates the
 * fixed-size arrays and the two receive and transmit pool lists.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.XProcessors
{
	public class XPROCCONFIG
	{
		public PLUGINSONXPROCESSOR[] arpopPlugin;
		public RXP_RX_POOL_LIST rplRxPoolList;
		public RXP_TX_POOL_LIST rplTxPoolList;
		public IEC1131_POOL_LIST ipl1131PoolList;
		public CHANNEL_POOL_LIST_XP cplxChannelPoolList;
		/// <summary>
		/// These multicast group lists are private, and this class does not assign them.
		/// </summary>
		private TXRX_MCG_POOL_LIST tmplRxMCGroups;
		private TXRX_MCG_POOL_LIST tmplTxMCGroups;
		public uint uiBackupXProcessor;
		public uint uiCopyOfXProcessor;
		public uint uiMaxIOBoardsOnXProcessor;
		public uint uiProtocolsOnXProcessor;
		public uint uiXProcessor;
		public uint ui1131CodeSize;
		public uint ui1131RAMSize;
		public int iClusterNr;
		public int l1131_CycleTime;
		public uint uiRetainIntervalTime;
		public bool bAcceptChannelValues;
		public bool bAFASSystemIntegrated;
		public bool bDownloadPendingReported;
		public bool bFail;
		public bool bMasterClockUpdate;
		public bool bOrderRecorderInUse;
		public bool bSkipXProcessorHandling;
		public bool bTwoWirePT100;
		public bool bUse1131IOSList;
		public bool bUseLocalChannelNrs;
		public bool bVLANMode;
		public bool bXPIsVirtual;
		public bool bXProcessorChannelRetained;
		public bool bXProcessorSetupUpdatePending;
		public bool bXPUseLocalTime;
		public byte nEASPanelType;
		public byte nOrderRecorderCOMPortNr;
		public byte nStatusTextNr;
		public byte nXProcessorSubType;
		public byte nXProcessorRangeFirst;
		public byte nXProcessorRangeLast;
		public IP_CONNECTION_STRUCT icsIPConfigXProcessor;
		/// <summary>
		/// A fixed block of 10 counters, allocated in the constructor and not exposed.
		/// </summary>
		private uint[] arulFileRepeatCounter;

		/// <summary>
		/// The 1131 pool list, channel pool list, multicast lists and IP config are not created
		/// here and keep their default values until assigned elsewhere. The plugin array's 4 slots
		/// also start at their element type's default.
		/// </summary>
		public XPROCCONFIG()
		{
			this.arpopPlugin = new PLUGINSONXPROCESSOR[4];
			this.arulFileRepeatCounter = new uint[10];
			this.rplRxPoolList = new RXP_RX_POOL_LIST();
			this.rplTxPoolList = new RXP_TX_POOL_LIST();
		}
	}
}
