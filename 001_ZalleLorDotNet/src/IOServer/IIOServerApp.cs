/*
 * Declares what the IO server application offers to the rest of the program. This covers lookups
 * of processors, channel pools and channels by XP number, and intake of CAN IO point and UDP
 * messages. It also covers writing channel values and records, acknowledging single channels or
 * blocks, paging alarm lists filtered by groups and channel range, and building channel data
 * messages per XP or per channel. Most channel and processor numbers are uint, while SetConfig
 * takes its XP number as Int32.
 */
using System;
using System.Collections.Generic;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.IOServer.Alarms;
using System.Runtime.InteropServices;
using Libs.PraxisUDP;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.IOServer.Groups;
using Libs.PraxisCAN.Messages;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.XPSetup;
using Libs.PraxisLogger;
using Libs.PraxisCAN;
using Libs.PraxisUDP.Messages;

namespace ZalleLor.DotNet.IOServer
{
	/// <summary>
	/// Called with the number of a processor that was added.
	/// </summary>
	public delegate void OnProcessorAdded(int xpNumber);

	public interface IIOServerApp
	{
		bool GetChannelPoolRange(uint xpNumber, uint channelNr, ref int lowRange, ref int number, int maxPoolEntries);

		IEnumerable<SetupChannelPool> GetPoolTable(uint xpNumber);

		// Get the definition of the processor.
		XProcessor GetProcessor(uint xpnumber);

		// Get the internal world status of a process.
		ushort GetProcessStatusForReference(uint xpNumber, int indexInPool);

		// Get the IO-Server channels for the specified XP
		IEnumerable<Channel> GetTxChannels(uint xpNumber);

		void OnCANBusMessageReceived(uint xpNumber, uint boardPosition, PraxisCANIOPointDataSafeMessage iopoint);

		void OnUDPBusMessageReceived(PraxisMessage message);

		/// <summary>
		/// Callers that omit i_bSendToPrinters pass false.
		/// </summary>
		void ProcessChannelUpdate(Channel io_pccChannel, bool i_bSendToPrinters = false);

		IEnumerable<ChannelDataMessage> PALL1131ChannelRecordMessages();

		IEnumerable<ChannelDataMessage> RetainChannelRecordMessage(uint i_uiXPNumber);

		void SaveRetainValueChange(uint i_uiChannelNr, double value);

		void SetChannelValue(uint i_uiChannelNr, Double value);

		void SetConfig(Int32 xpNumber, VxpConfiguration vxpConfig, IPraxisCANChannel canChannel, IPraxisLogger logger);

		/// <summary>
		/// Two overloads share this name: one takes the record by reference and returns a bool, the
		/// other takes it by value and returns nothing.
		/// </summary>
		bool SetChannelData(uint uiChannelNr, ref CHANUPDATERECORD pcurRecord);

		void SetChannelData(uint uiChannelNr, CHANUPDATERECORD pcurRecord);

		void SetPreviousAlarmType(AlarmEntry i_aeNewAlarm, CHANNELCONFIG io_pchChannelConfig);

		/// <summary>
		/// Via the UDP interface the accept/reset command are received
		/// </summary>
		/// <param name="i_uiChannelNr">Channel that should be acknowledged/Reset.</param>
		/// <param name="i_uiAck">Acknowledge (1) or Reset(0) or clear acknowledge/not-acknowledge (2)</param>
		/// <param name="i_bResetGEA">Optional should also reset the grouped emergency alarm</param>
		/// <param name="i_bResetAttended">Optional. Cancel Attended alarm</param>
		/// <param name="i_bResetDMTimer">Optional. Cancel DMTimer timer</param>
		/// <param name="i_pgiGroups">Groups the camera module belongs to.</param>
		/// <returns>True if channel is valid.</returns>
		bool AcknowledgeChannel(uint i_uiChannelNr, uint i_uiAck, bool i_bResetGEA, bool i_bResetAttended, bool i_bResetDMTimer, ref CAMCLIENT_GROUPS_INUSE i_pgiGroups);

		/// <summary>
		/// Acknowledges a block of channels, taking an array of channel numbers and an array of ack
		/// codes next to a length. The reset flags and groups apply to the whole call.
		/// </summary>
		void AcknowledgeBlockChannel(uint i_dwLength, uint[] i_aruiChannelNr, ushort[] i_arusAck,
			bool i_bResetGEA, bool i_bResetAttended, bool i_bResetDMTimer, ref CAMCLIENT_GROUPS_INUSE i_pgiGroups);

		/// <summary>
		/// Fills o_aradrAlarm, the count record and o_pdwLength, and takes the begin and end alarm
		/// values by reference.
		/// </summary>
		bool GetAlarmXXXList(uint i_uiReportType, uint i_uiStart, uint i_uiNumber, ref GROUPS_INUSE i_pgiGroups, ref ulong i_pullBeginAlarm, ref ulong i_pullEndAlarm, uint i_uiLowestChannelNr, uint i_uiHighestChannelNr, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm, ref uint o_pdwLength);

		/// <summary>
		/// Same shape as GetAlarmXXXList, but it takes camera client groups and passes the begin
		/// and end alarm values by value.
		/// </summary>
		bool GetAlarmXXXListCG(uint i_uiReportType, uint i_uiStart, uint i_uiNumber, ref CAMCLIENT_GROUPS_INUSE i_pgiGroups, ulong i_pullBeginAlarm, ulong i_pullEndAlarm, uint i_uiLowestChannelNr, uint i_uiHighestChannelNr, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm, ref uint o_pdwLength);

		bool GetBlockChannelData(bool i_bUseAltLang, uint i_dwLength, uint[] i_aruiAddress, CHANTEXTRECORD[] o_arctrData, ref uint o_pdwLength);

		bool GetChannelData(bool i_bUseAltLang, uint uiChannelNr, ref CHANTEXTRECORD pctrRecord);

		bool UpdateBlockChannelData(uint i_dwLength, uint[] i_aruiAddress, CHANUPDATERECORD[] o_arcurData, ref uint o_pdwLength);

		bool UpdateChannelData(uint i_uiChannelNr, ref CHANUPDATERECORD o_pRecord);

		/// <summary>
		/// Each ChannelRecordMessages and ChannelRecordMessage overload has a twin that also takes
		/// a txPriority.
		/// </summary>
		IEnumerable<ChannelDataMessage> ChannelRecordMessages(uint i_uiXPNumber);

		IEnumerable<ChannelDataMessage> ChannelRecordMessages(uint i_uiXPNumber, int txPriority);

		ChannelDataMessage ChannelRecordMessage(uint i_uiChannelNr);

		ChannelDataMessage ChannelRecordMessage(uint i_uiChannelNr, int txPriority);

		void OnPrePAL1131Task();

		Channel GetChannel(uint channelNumber);

	}
}
