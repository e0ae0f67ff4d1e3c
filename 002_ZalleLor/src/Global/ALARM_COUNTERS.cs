/*
 * Declares shared data records, most of them fixed-size arrays created in a constructor or field
 * initializer, so a new instance has every array at its set length. CHANNEL_SET is the one with
 * behaviour. Several of its small settings are bit ranges packed into two private bytes, read and
 * written through FennozaConverter, and Copy clones the whole record. The other classes group
 * status texts, client-to-server channel records, performance data, pool tables and data-server
 * text sets.
 */
using System;

namespace ZalleLor.Global
{
	// Record of group instance alarm counters
	public class ALL_ALARMGROUPS
		{
		/// <summary>
		/// The constructor only sizes the array to 256 slots; it creates no record in them.
		/// </summary>
		public ALARM_COUNT_RECORD[] aragAlarmGroup;

		public ALL_ALARMGROUPS()
			{
			aragAlarmGroup = new ALARM_COUNT_RECORD[256];
			}
		}

	// Record of groups of interest
	public class GROUPS_INUSE
		{
		public uint[] argiGroups;

		public GROUPS_INUSE()
			{
			argiGroups = new uint[8];
			}
		}

	public class CHANNEL_SET
		{
		/// <summary>
		/// Holds nUtype in bits 0-3, nSortLimits in bits 4-6 and bSensFailIsStatus in bit 7, going
		/// by the offset and width pairs the properties pass; the three ranges fill the byte
		/// exactly.
		/// </summary>
		private byte _Byte0;
		public byte nAlarmPrio;					//  alarm priority
		public byte nPointType;					//  used with pre-printouts when engin. values needed to calculate %
		/// <summary>
		/// Holds nuSensorFail in bits 0-2 and nPrintStatus in bits 3-4, then one bit each for
		/// bInhibitOn, bScanOn and bRetainValue in bits 5, 6 and 7.
		/// </summary>
		private byte _Byte3;

		public CHANNEL_UNION cuInhibition;		//  enum on status or pointer to inh. channel flat address
		public CHANNEL_UNION cuWireFail;		//  enum on status or pointer to wire-fail channel flat address
		public ITEM_VALUE ivAlarmDelay;
		public ITEM_VALUE ivAfterInhDelay;
		public ITEM_VALUE ivDispScale;
		public CJC_OR_PT100 CjcOrPt100;
		public ushort	  usShowThreshold;		//	threshold for when to log values

		public int lEnginLow;					//	engineering low (could be either dint or real)
		public int lEnginHig;

		/// <summary>
		/// A getter and its setter must pass the same offset and width pair, or a value written
		/// here reads back from other bits.
		/// </summary>
		public byte nUtype   { get {return (byte)FennozaConverter.ReadBits( _Byte0, 0, 4); } 	set { _Byte0 = (byte)FennozaConverter.SetBits( _Byte0, value, 0, 4); } }
		public byte nSortLimits   { get {return (byte)FennozaConverter.ReadBits( _Byte0, 4, 3); } 	set { _Byte0 = (byte)FennozaConverter.SetBits( _Byte0, value, 4, 3); } }
		public byte bSensFailIsStatus   { get {return (byte)FennozaConverter.ReadBits(_Byte0, 7, 1); } 	set { _Byte0 = (byte)FennozaConverter.SetBits(_Byte0,  value, 7,1); } }
		public byte nuSensorFail { get {return (byte)FennozaConverter.ReadBits(_Byte3, 0, 3); } 	set { _Byte3 = (byte)FennozaConverter.SetBits(_Byte3, value, 0, 3); } }
		public byte nPrintStatus { get {return (byte)FennozaConverter.ReadBits(_Byte3, 3, 2); } 	set { _Byte3 = (byte)FennozaConverter.SetBits(_Byte3,  value, 3, 2); } }
		public byte bInhibitOn   { get {return (byte)FennozaConverter.ReadBits(_Byte3, 5, 1); } 	set { _Byte3 = (byte)FennozaConverter.SetBits(_Byte3,  value, 5, 1); } }
		/// <summary>
		/// Unlike its neighbours, this flag is a bool: a stored 1 reads as true, and true is
		/// written as 1 and false as 0.
		/// </summary>
		public bool bScanOn      { get { if ( FennozaConverter.ReadBits( _Byte3, 6, 1) == 1) return true; else return false; } 	set { _Byte3 = (byte)FennozaConverter.SetBits(_Byte3,  (uint)( value ==true ?1:0), 6,1); } }
		public byte bRetainValue { get {return (byte)FennozaConverter.ReadBits(_Byte3, 7, 1); } 	set { _Byte3 = (byte)FennozaConverter.SetBits(_Byte3,  value, 7, 1); } }
		public UPOINTDEFS u;

		/// <summary>
		/// A copy of the whole setup: every member is a value.
		/// </summary>
		public CHANNEL_SET Copy()
			{
			// MemberwiseClone copies each field one level deep, so the two packed bytes, and with
			// them every bit flag, come across in the copy.
			return (CHANNEL_SET)MemberwiseClone();
			}
		}
    
	
	public class STATUSTEXTCLRECORDIO
		{
		/// <summary>
		/// Four status texts, each with a colour value at the same index in uiStatusColor; both
		/// arrays are created at length 4.
		/// </summary>
		public string[] szStatus;
		public uint[]	uiStatusColor;
		public STATUSTEXTCLRECORDIO()
			{
			szStatus		= new string[4];
			uiStatusColor	= new uint[4];
			}
        }


    /// <summary>
    /// Write from client to server
    /// </summary>
    public class MG_ES_CHANNEL_RECORD
        {
        public CHANNEL_TYPE ctChannel;
        public int lValue;
        public byte unStatus;
        public byte unAckStatus;
        }




    public class MG_ES_SET_CHANNEL_RECORD
		{
		public byte unChanSetType;
		public MG_ES_CHANNEL_RECORD mecrChannel;
        }



	/// <summary>
	/// The performance classes hold private fixed arrays: 16 floats per XP, 4 items per board and
	/// 16 items per XP. PERFORMANCE_TO_IOSERVER holds 9 board entries beside one XP entry.
	/// </summary>
	public class XP_PERFORMANCE
		{
        float[] arflPerformance = new float[16];
        }
	public class IOB_UN_PERFORMANCE
		{
		UN_PERFORMANCE_ITEM[] arupiPerformance = new UN_PERFORMANCE_ITEM[4];
        }
	public class XP_UN_PERFORMANCE
		{
        UN_PERFORMANCE_ITEM[] arupiPerformance = new UN_PERFORMANCE_ITEM[16];
        }
	public class PERFORMANCE_TO_IOSERVER
		{
        XP_UN_PERFORMANCE Xp;
		IOB_UN_PERFORMANCE[] aripBoards = new IOB_UN_PERFORMANCE[9];
        public PERFORMANCE_TO_IOSERVER()
        {
            Xp = new XP_UN_PERFORMANCE();
        }
	}





	public class MG_ES_PAL1131R_SYMBOL_RECORDDATA
		{
		public uint address;
		public ushort size;
		}


    public class CAMCLIENT_GROUPS_INUSE
        {
        public uint[] aruiGroups= new uint[256];

	    public CAMCLIENT_GROUPS_INUSE ()
		    {
		    }
	    }

    public class RXP_RX_POOL_LIST
		{
        public RXP_RXPOOL_HEADER rrhHeader;
        /// <summary>
        /// Holds 1125 records, the same table length as RXP_TX_POOL_LIST and CHANNEL_POOL_LIST_XP.
        /// </summary>
        public RXP_RX_POOL_LIST_RECORD[] arrrplPoolTable = new RXP_RX_POOL_LIST_RECORD[1125];
		}

    public class RXP_TX_POOL_LIST
    {
        public XP_POOL_HEADER xphHeader;
        public RXP_TX_POOL_LIST_RECORD[] arrtplPoolTable = new RXP_TX_POOL_LIST_RECORD[1125];
		}

	public class IEC1131_POOL_LIST
		{
		/// <summary>
		/// Two first-index and count pairs, one per direction, stored next to a 1250-record table.
		/// </summary>
		public ushort usFirstDINToIEC1131;
		public ushort usNumPoolIndexesDINToIEC1131;
		public ushort usFirstIEC11ToDIN;
		public ushort usNumPoolIndexesIEC11ToDIN;
		public IEC1131_POOL_LIST_RECORD[] arplrPoolTable = new IEC1131_POOL_LIST_RECORD[1250];
		}

	public class CHANNEL_POOL_LIST_XP
		{
		public XP_POOL_HEADER xphHeader;
		public POOL_LIST_RECORD[] arplrPoolTable;

		public CHANNEL_POOL_LIST_XP()
			{
			arplrPoolTable = new POOL_LIST_RECORD[1125];
			}
		}

    public class TXRX_MCG_POOL_LIST
		{
		public TXRX_MCG_POOLINDEX_RECORD[] artmprMCGroup = new TXRX_MCG_POOLINDEX_RECORD[16];
		}



    public class STATUSTEXTRECORD
		{
		public String szNormal;
		public String szLow;
		public String szHigh;
		public String szFail;
		public String szNormalAlt;
		public String szLowAlt;
		public String szHighAlt;
		public String szFailAlt;
		/// <summary>
		/// Colour indexes paired with the four texts Normal, Low, High and Fail, each of which also
		/// has an Alt text.
		/// </summary>
		public byte unClrNormalIndex;
		public byte unClrLowIndex;
		public byte unClrHighIndex;
		public byte unClrFailIndex;
		}




    public class DATASERVERCONFIG
		{
		/// <summary>
		/// Four sets of 16 records. STATUSTEXTRECORD is a class, so each slot is null until a
		/// record is assigned.
		/// </summary>
		public STATUSTEXTRECORD[] arstxrAnalogAlarm;
		public STATUSTEXTRECORD[] arstxrAnalogStatus;
		public STATUSTEXTRECORD[] arstxrDigitalAlarm;
		public STATUSTEXTRECORD[] arstxrDigitalStatus;
	

		public DATASERVERCONFIG()
			{
			arstxrAnalogAlarm   = new STATUSTEXTRECORD[16];
			arstxrAnalogStatus  = new STATUSTEXTRECORD[16];
			arstxrDigitalAlarm  = new STATUSTEXTRECORD[16];
			arstxrDigitalStatus = new STATUSTEXTRECORD[16];
			}
		}	
    }
