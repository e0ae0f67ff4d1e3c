/*
 * Holds one channel's configuration and status as public mutable fields, with no validation or
 * behaviour beyond allocating two nested objects at construction.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Channels {
	public class CHANNELCONFIG {
		public double dblEnginLow;
		public double dblEnginHigh;
		public double dblRetainValue;
		public double dblPrinterValue;
		public GROUPS_INUSE giGroups;
		public uint uiXProcessor;
		public uint uiBoard;
		public uint uiChannel;
		public uint uiChannelNr;
		public uint uiAvChannel;
		public CHANNELVALUERECORD cvrChannelValue;
		public int lFactoryDefault;
		public int lMinEventTimeout;
		public int lPrintLogDeviation;
		public ushort usAckStatus;
		public ushort usAlarmStatus;
		public string szTag;
		public string szValueFormat;
		public string szDesc;
		public string szDescAlt;
		public string szUnits;
		public string szUnitsAlt;
		public CHANNEL_SET csConfig;
		public CHANNEL_SET_TXT cstConfigTxt;
		public CHANNEL_SET_TXT_ALT cstaConfigTxt;
		public byte nReportType;
		public byte nChannelType;
		public byte unAlarmType;
		public byte nNrDecs;
		public byte nRevDisplayConversion;
		public bool bLongUpdatePending;
		public bool bAlarmDelayMinutes;
		public bool bAfterInhDelayMinutes;
		public bool bUseSpecialFormat;
		public bool bUseSpecialConversion;
		public bool bNotifyWarningAsAlarm;
		public bool bRetainValueModifiedClient;
		public bool bRetainValueUpdatePending;
		public int txPriority;

		/// <summary>
		/// Only csConfig and giGroups get new instances here; the strings, cvrChannelValue,
		/// cstConfigTxt and cstaConfigTxt keep their default values (null for reference types), and
		/// the numeric and bool fields start at zero or false.
		/// </summary>
		public CHANNELCONFIG() {
			csConfig = new CHANNEL_SET();
			giGroups = new GROUPS_INUSE();
		}
	}
}
