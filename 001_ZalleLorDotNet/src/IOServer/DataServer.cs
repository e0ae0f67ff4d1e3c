using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.IOServer.Groups;
using ZalleLor.DotNet.IOServer.XProcessors;
using ZalleLor.DotNet.Services;
using Global = ZalleLor.Global;
using Libs.PraxisCAN;
using Libs.PraxisLogger;
using ZalleLor.DotNet.XPSetup;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace ZalleLor.DotNet.IOServer
{
	/// <summary>
	/// Routes channel numbers to local diagnostic, virtual and hour-count lists, to X-processors
	/// that are set up here, or to the remote server, and runs the periodic virtual channel
	/// recalculation.
	/// </summary>
	public class DataServer
	{
		// Arrays for the channel lists
		private List<Channel>		m_tpaDiagnosticChannels;
		private List<Channel>		m_tpaHourCountChannels;
		private List<Channel>		m_tpaVirtualChannels;			// list of virtual channels that must be processed on Timer
		private List<uint>		m_paruiDigAckChannelList;

		// pointer to the application
		private IOServerApp			m_pApp;

		// List of display servers
		public static List<string> sm_pszDisplayFormulas;
		public static List<string> sm_pszDisplayUnit2;
		public static List<string> sm_pszDisplayUnit1;
		public static List<string> sm_pszDisplayUnit2Alt;

		// Status Text's
		private StatusText			m_pStatusText;

		// Channel utillities Group
		private ChannelUtillities	m_pcuChannelUtillities;

		// X-Processors
		private Dictionary<int, XProcessor>	xProcessors;

		// VXP DataBase
		private const string VXP_DB = "VXP.db";

		// Mutex for Retain Value Change
		private Mutex m_mxRetainValueChangesHandle = new Mutex();

		// Thead for calculating the Virtual Channels
		private Task m_pVirtualChannelHandlerThread;
		private Mutex m_mxAddChannelToChannelHandler = new Mutex();
		/// <summary>
		/// Cleared to stop the loop in ProcessChannelHandler; it is checked once per pass and again
		/// before each sleep.
		/// </summary>
		private bool m_bVirtualChannelHandlerThrRunning = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public DataServer()
		{
			// Create the alarm lists
			m_tpaDiagnosticChannels = new List<Channel>();
			m_tpaHourCountChannels	= new List<Channel>();
			m_tpaVirtualChannels	= new List<Channel>();

			// Status texts
			m_pStatusText = new StatusText();

			// Channel utillities
			m_pcuChannelUtillities = new ChannelUtillities();

			m_paruiDigAckChannelList = new List<uint>();

			xProcessors = new Dictionary<int, XProcessor>();

			m_pApp	= IOServerApp.Instance;

			// The list is created a second time right before the handler task starts, so the task
			// only ever sees this instance.
			m_tpaVirtualChannels = new List<Channel>();
			// The task starts inside the constructor, so it can run before SetConfig has been
			// called; it does no work until the application reports itself initialized.
			m_pVirtualChannelHandlerThread = Task.Run(() => ProcessChannelHandler());

			SqliteService.Initialize(VXP_DB);
		}

		public void SetConfig(VxpConfiguration vxpConfig, IPraxisCANChannel canChannel, IPraxisLogger logger)
		{
			// Copies are registered under the number of the processor they copy, so a copy
			// replaces any entry already stored under that number.
			int xpBinNumber = vxpConfig.XProcessor.m_CopyOfNr == 0 ? vxpConfig.XProcessor.m_XProcessorNumber : vxpConfig.XProcessor.m_CopyOfNr;
			XProcessor xProc = new XProcessor(xpBinNumber, canChannel, logger);
			xProcessors[xpBinNumber] = xProc;
			xProc.SetConfigXProcessor(vxpConfig);
		}

		/// <summary>
		/// Gets a pointer to a channel
		/// </summary>
		/// <param name="i_uiChannelNr">: The number of the channel</param>
		/// <returns>The pointer to the channel, NULL if invalid number</returns>
		public Channel GetLocationChannel(uint i_uiChannelNr)
		{
			uint nXProcNr = 0, nBoardNr = 0, nChannelNr = 0;
			if (Channel.SplitXPChannelNr(i_uiChannelNr, ref nXProcNr, ref nBoardNr, ref nChannelNr))
			{
				if (nXProcNr == 0)
				{
					// Channels 998 and 999 belong to the alarm server even though they split to
					// processor 0.
					if (i_uiChannelNr == 999 || i_uiChannelNr == 998)
					{
						return IOServerApp.Instance.m_pAlarmServer.GetLocationChannel(i_uiChannelNr);
					}
					// Diagnostic channels
					else if (IsNumberOfDiagnosticChannelValid(i_uiChannelNr))
					{
						return m_tpaDiagnosticChannels[(int)fGetDiagnVirtChanIndex(i_uiChannelNr)];
					}
					// Virtual channels
					else if (IsNumberOfVirtualChannelValid(i_uiChannelNr))
					{
						return m_tpaVirtualChannels[(int)fGetDiagnVirtChanIndex(i_uiChannelNr)];
					}
					else if (IsNumberOfHourCntChannelValid(i_uiChannelNr))
					{
						return m_tpaHourCountChannels[(int)fGetHCountChanIndex(i_uiChannelNr)];
					}
				}
				else
				{
					// Processor numbers that are not configured here are handed to the remote
					// server with the full channel number.
					if (xProcessors.ContainsKey((int)nXProcNr))
					{
						return xProcessors[((int)nXProcNr)].GetLocationChannel(nBoardNr, nChannelNr);
					}
					else
					{
						return IOServerApp.Instance.m_pRemoteServer.GetLocationChannel((int)i_uiChannelNr);
					}
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Determines whether the number of diagnostic channel is valid
		/// </summary>
		/// <param name="i_uiChannelNr">: The channel number</param>
		/// <returns>true if valid, false otherwise</returns>
		public bool IsNumberOfDiagnosticChannelValid(uint i_uiChannelNr)
		{
			// For numbers below 100000 the unsigned subtraction wraps to a huge index, so the
			// range check must come before the list is indexed.
			uint uiDiagnIndex = fGetDiagnVirtChanIndex(i_uiChannelNr);

			// The && operators stop early, so the list is only indexed once the range and count
			// checks have passed.
			if (i_uiChannelNr >= 100000
			 && ((uint)m_tpaDiagnosticChannels.Count > uiDiagnIndex)
			 && (m_tpaDiagnosticChannels[(int)uiDiagnIndex] != null))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public uint fGetDiagnVirtChanIndex(uint i_uiChannelNr)
		{
			return i_uiChannelNr - 100000;
		}

		/// <summary>
		///  Determines whether the number of virtual channel is valid
		/// </summary>
		/// <param name="i_uiChannelNr">The channel number</param>
		/// <returns>true if valid, false otherwise</returns>
		public bool IsNumberOfVirtualChannelValid(uint i_uiChannelNr)
		{
			uint uiVirtualIndex = fGetDiagnVirtChanIndex(i_uiChannelNr);

			if (i_uiChannelNr >= 100000 && ((uint)m_tpaVirtualChannels.Count > uiVirtualIndex) && (m_tpaVirtualChannels[(int)uiVirtualIndex] != null))
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Determines whether the number of hour count channel is valid
		/// </summary>
		/// <param name="i_uiChannelNr">The channel number</param>
		/// <returns>true if valid, false otherwise</returns>
		public bool IsNumberOfHourCntChannelValid(uint i_uiChannelNr)
		{
			// Example: 109005 gives index 5, while 108999 wraps around and is rejected by the
			// range check.
			uint uiHourIndex = fGetHCountChanIndex(i_uiChannelNr);

			// Numbers from 109000 upward also pass the diagnostic and virtual range checks, so
			// callers try those lists first.
			if (i_uiChannelNr >= 109000 && ((uint)m_tpaHourCountChannels.Count > uiHourIndex) && (m_tpaHourCountChannels[(int)uiHourIndex] != null))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public uint fGetHCountChanIndex(uint i_uiChannelNr)
		{
			return i_uiChannelNr - 109000;
		}

		/// <summary>
		/// Handles the DIGITAL channel ack.
		/// </summary>
		/// <param name="i_uiChannelNr">The i_ui channel nr.</param>
		public void HandleDigChannelAck(uint i_uiChannelNr)
		{
		}

		public XProcessor GetLocationXProcessor(uint xpNumber)
		{
			if (xProcessors.ContainsKey((int)xpNumber))
			{
				return xProcessors[(int)xpNumber];
			}
			else
				return null;
		}

		/// <summary>
		/// Update the channel data.
		/// </summary>
		/// <param name="i_uiChannelNr">The channel number</param>
		/// <param name="i_pRecord">Pointer to data to store</param>
		/// <param name="i_bUpdateFromClient">True if changes from client, false otherwise</param>
		/// <returns>True if succesful, false otherwise</returns>
		public bool SetChannelData(uint i_uiChannelNr, ZalleLor.Global.CHANUPDATERECORD i_pRecord, bool i_bUpdateFromClient)
		{
			uint nXProcNr = 0, nBoardNr = 0, nChannelNr = 0;
			if (Channel.SplitXPChannelNr(i_uiChannelNr, ref nXProcNr, ref nBoardNr, ref nChannelNr))
			{
				if (nXProcNr == 0)
				{
					Channel pChan = null;
					if (IsNumberOfDiagnosticChannelValid(i_uiChannelNr))
					{
						// Diagnostic channels cannot be written from here; the call still reports
						// success so that the caller does not treat it as an error.
						return true;
					}
					else if (IsNumberOfVirtualChannelValid(i_uiChannelNr))
					{
						pChan = m_tpaVirtualChannels[(int)fGetDiagnVirtChanIndex(i_uiChannelNr)];
					}
					else if (IsNumberOfHourCntChannelValid(i_uiChannelNr))
					{
						pChan = m_tpaHourCountChannels[(int)fGetHCountChanIndex(i_uiChannelNr)];
					}

					// Only if channel is setup to 
					if (pChan != null && pChan.IsChannelActiveSetupped())
					{
						return pChan.SetChannelValueAndStatus(true, i_bUpdateFromClient, ref i_pRecord.cvrChannelValue.dblValue, i_pRecord.cvrChannelValue.usStatus);
					}
				}
				else
				{
					Channel pChan = GetLocationChannel(i_uiChannelNr);
					// Only if channel is setup to 
					if (pChan != null)
					{
						if (pChan.IsChannelActiveSetupped())
						{
							ushort curStatus = i_pRecord.cvrChannelValue.usStatus;
							double dblValue = i_pRecord.cvrChannelValue.dblValue;

							uint uiSetRecursiveChannelProperties = 0;
							int nSetRecursiveChannelResult = 0;
							pChan.SetChannelData(true, i_bUpdateFromClient, ref dblValue, ref nSetRecursiveChannelResult, ref curStatus, ref uiSetRecursiveChannelProperties);

							// Bit 0 of the returned properties means the value handed back by
							// SetChannelData must be written to the channel, bit 1 that the status
							// changed. The channel is then processed again, and the client's flags
							// (0x10 and up pass ConvertDisplayToBoardStatus unchanged) are taken on
							// top of the limit bits that the processing gives.
							if (uiSetRecursiveChannelProperties != 0 && (uiSetRecursiveChannelProperties & 1u) > 0)
							{
								pChan.SetChannelValue(dblValue);
							}
							if (uiSetRecursiveChannelProperties != 0)
							{
								pChan.ProcessVirtualChannel(true);
							}
							if ((uiSetRecursiveChannelProperties & 2u) > 0)
							{
								pChan.SetChannelStatus(i_pRecord.cvrChannelValue.usStatus & ~0x0Fu);
							}

							return true;
						}
					}
				}

				return false;
			}
			else
				return false;
		}

		/// <summary>
		/// Gets the channel data
		/// </summary>
		/// <param name="i_bUseAltLang">True if alternative language is used, false otherwise</param>
		/// <param name="i_uiChannelNr">Number of the channel</param>
		/// <param name="o_pRecord">Return pointer to data</param>
		/// <returns>True if query is performed and succssful, false otherwise</returns>
		public bool GetChannelData(bool i_bUseAltLang, uint i_uiChannelNr, ref ZalleLor.Global.CHANTEXTRECORD o_pRecord)
		{
			bool bReturn = false;

			uint nXProcNr = 0, nBoardNr = 0, nChannelNr = 0;
			if (Channel.SplitXPChannelNr(i_uiChannelNr, ref nXProcNr, ref nBoardNr, ref nChannelNr))
			{
				if (nXProcNr == 0)
				{
					// Get pointer to the channel
					Channel pChan = GetLocationChannel(i_uiChannelNr);
					if (pChan != null)
					{
						if (pChan.GetChannelData(i_bUseAltLang, ref o_pRecord, m_pStatusText.GetStatusTexts(0)))
						{
							// The sensor-fail display flag is added only for local channels;
							// records from X-processors leave this field as the channel set it.
							o_pRecord.bChannelHandle = m_pcuChannelUtillities.IsDisplayMINWithSensorFail();
							bReturn = true;
						}
					}
				}
				else
				{
					// A missing processor or channel gives false instead of throwing.
					bReturn = GetLocationXProcessor(nXProcNr)?.GetLocationChannel(nBoardNr, nChannelNr)?.GetChannelData(i_bUseAltLang, ref o_pRecord, m_pStatusText.GetStatusTexts(0)) ?? false;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Updates the block channel data.
		/// </summary>
		/// <param name="i_uiLength">Length of the i_ui.</param>
		/// <param name="i_aruiAddress">The i_arui address.</param>
		/// <param name="o_pdwLength">Length of the o_pdw.</param>
		/// <param name="o_arcurData">The o_arcur data.</param>
		/// <returns>True if at least one channel was updated, false otherwise</returns>
		public bool UpdateBlockChannelData(uint i_uiLength, uint[] i_aruiAddress, ref uint o_pdwLength, ZalleLor.Global.CHANUPDATERECORD[] o_arcurData)
		{
			uint uiProcessedChanCount = 0;

			for (uint i = 0; i < i_uiLength; i++)
			{
				// Both arrays must hold at least i_uiLength entries; a shorter array throws.
				if (UpdateChannelData(i_aruiAddress[(int)i], ref o_arcurData[(int)i]))
				{
					uiProcessedChanCount++;
				}
			}
			// Gives the number of channels that reported success, which is not the number of
			// entries processed.
			o_pdwLength = uiProcessedChanCount;

			return uiProcessedChanCount > 0;
		}

		/// <summary>
		/// Update the channel data
		/// </summary>
		/// <param name="i_uiChannelNr">The channel number</param>
		/// <param name="o_pRecord">Return pointer to data</param>
		/// <returns>True on success and if changed, false otherwise</returns>
		public bool UpdateChannelData(uint i_uiChannelNr, ref ZalleLor.Global.CHANUPDATERECORD o_pRecord)
		{
			// Channel number 0 is skipped and reported as a success, and its record is left as it
			// is.
			if (i_uiChannelNr == 0)
			{
				return true;
			}

			bool bReturn = false;

			// Get the block and channel numbers
			Channel pChan = GetLocationChannel(i_uiChannelNr);
			if (pChan != null && pChan.UpdateChannelData(ref o_pRecord))
			{
				bReturn = true;
			}
			else
			{
				// Missing channels or failed updates are marked with this status code so the
				// caller can still read the record.
				o_pRecord.cvrChannelValue.usStatus = 1472;
			}

			return bReturn;
		}

		/// <summary>
		/// Gets the block channel data
		/// </summary>
		/// <param name="i_bUseAltLang">True if alternative language is used, false otherwise</param>
		/// <param name="i_uiLength">Length of the array</param>
		/// <param name="i_aruiAddress">Array of addresses</param>
		/// <param name="o_pdwLength">Return length of returned channeldata</param>
		/// <param name="o_arctrData">Return pointer to channel data</param>
		/// <returns>True if at least one channel was read, false otherwise</returns>
		public bool GetBlockChannelData(bool i_bUseAltLang, uint i_uiLength, uint[] i_aruiAddress, ref uint o_pdwLength, ZalleLor.Global.CHANTEXTRECORD[] o_arctrData)
		{
			uint uiProcessedChanCount = 0;
			uint i = 0;
			for (; i < i_uiLength; i++)
			{
				// A record left null by the caller is created here, so every slot is valid after
				// the loop.
				if (o_arctrData[i] == null)
					o_arctrData[i] = new ZalleLor.Global.CHANTEXTRECORD();

				if (GetChannelData(i_bUseAltLang, i_aruiAddress[i], ref o_arctrData[i]))
				{
					uiProcessedChanCount++;
				}
			}

			// Always equals i_uiLength, unlike UpdateBlockChannelData, which returns the success
			// count.
			o_pdwLength = i;

			return (uiProcessedChanCount > 0);
		}

		public bool AcknowledgeChannel(uint i_uiChannelNr, uint i_uiAck, ref ZalleLor.Global.GROUPS_INUSE i_pgiGroups, bool i_bResetGEA)
		{
			uint nXProcNr = 0, nBoardNr = 0, nChannelNr = 0;
			if (Channel.SplitXPChannelNr(i_uiChannelNr, ref nXProcNr, ref nBoardNr, ref nChannelNr))
			{
				bool bReturn = false;

				// Handle the local channels of the VXP
				if (nXProcNr == 0)
				{
					// Channel 999 is passed to the alarm server only when a GEA reset is
					// requested; channel 998 always is.
					if ( (i_bResetGEA && i_uiChannelNr == 999) || i_uiChannelNr == 998 )
					{
						// VERV
						IOServerApp.Instance.m_pAlarmServer.AcknowledgeChannel(i_uiChannelNr, i_uiAck);
						bReturn = true;
					}
					else
					{
						Channel pChan = null;
						if (IsNumberOfDiagnosticChannelValid(i_uiChannelNr))
						{
							pChan = m_tpaDiagnosticChannels[(int)fGetDiagnVirtChanIndex(i_uiChannelNr)];
						}
						else if (IsNumberOfVirtualChannelValid(i_uiChannelNr))
						{
							pChan = m_tpaVirtualChannels[(int)fGetDiagnVirtChanIndex(i_uiChannelNr)];
						}

						if (pChan != null)
						{
							// Get the channel groups
							CHANNELCONFIG stChanConfig = pChan.GetConfigChannel();
							// An acknowledgement applies only when the request shares at least one
							// group with the channel.
							if (GroupServer.IsAnyGroupInBothRequests(ref i_pgiGroups, ref stChanConfig.giGroups))
							{
								// Send ack to the channel
								AcknowledgeChannel(pChan, i_uiAck);
								bReturn = true;
							}
						}
					}
				}
				else
				{
					XProcessor pLocationXProcessor = GetLocationXProcessor(nXProcNr);
					Channel pChan = pLocationXProcessor?.GetLocationChannel(nBoardNr, nChannelNr);
					if (pChan != null)
					{
						AcknowledgeChannel(pChan, i_uiAck);
						bReturn = true;
					}
				}
				return bReturn;
			}
			return false;
		}

		/// <summary>
		/// Hands the interface's ack code to the channel as display ack bits (bit 0 low, bit 1
		/// high): 1 acknowledges every alarm, 2 clears the acknowledges, 0 changes no ack bit.
		/// </summary>
		private static void AcknowledgeChannel(Channel i_pChan, uint i_uiAck)
		{
			if (i_uiAck == 2)
			{
				i_pChan.UnAcknowledgeChannel(0x03);
			}
			else
			{
				i_pChan.AcknowledgeChannel(i_uiAck == 1 ? 0x03u : 0u);
			}
		}

		public Channel GetLocationChannel(ZalleLor.Global.CHANNEL_TYPE i_ctChannelNr)
		{
			if(xProcessors.ContainsKey((int)i_ctChannelNr.nXProcNumber))
				return xProcessors[(int)i_ctChannelNr.nXProcNumber].GetLocationChannel(i_ctChannelNr.nBoardNumber, i_ctChannelNr.nChannelNumber);

			// Unknown processors are looked up remotely by the combined channel number.
			return m_pApp.m_pRemoteServer.GetLocationChannel((int)Channel.CombineChannel(i_ctChannelNr.nXProcNumber, i_ctChannelNr.nBoardNumber, i_ctChannelNr.nChannelNumber));
		}

		private uint ProcessChannelHandler()
		{
			bool firstRun = true;
			while (m_bVirtualChannelHandlerThrRunning)
			{
				uint uiSleep = m_pApp.m_uiVirtualChannelIntervalTime;

				if (m_pApp.m_bInitialized)
				{
					// The count is read without the mutex; each entry is read under the mutex one
					// at a time, so a channel may be added or removed partway through a pass, and
					// an index past a shortened list reads no channel.
					if (m_tpaVirtualChannels.Count > 0)
					{
						for (uint i = 0; i < m_tpaVirtualChannels.Count; i++)
						{
							Channel channel;
							m_mxAddChannelToChannelHandler.WaitOne();
							channel = i < m_tpaVirtualChannels.Count ? m_tpaVirtualChannels[(int)i] : null;
							m_mxAddChannelToChannelHandler.ReleaseMutex();

							if (channel != null)
							{
								// Recalculate the formula
								channel.ProcessVirtualChannel(firstRun);
							}
						}
						// The first-run flag is cleared after one full pass, and set again
						// whenever the application is not initialized.
						firstRun = false;
					}
				}
				else
				{
					firstRun = true;
				}
				// Delay to give other thread's changes to occur

				if (m_bVirtualChannelHandlerThrRunning)
					Thread.Sleep((int)uiSleep);
			}

			return 0;
		}

		/// <summary>
		/// Adds a virtual channel to the handler thread on application level.
		/// </summary>		
		/// <param name="channel">The i_p channel.</param>
		public void AddToProcessChannelHandler(Channel channel)
		{
			m_mxAddChannelToChannelHandler.WaitOne();
			// Duplicate channels are ignored, so each channel is recalculated at most once per
			// pass.
			if (!m_tpaVirtualChannels.Contains(channel))
			{
				m_tpaVirtualChannels.Add(channel);
			}
			m_mxAddChannelToChannelHandler.ReleaseMutex();
		}

		/// <summary>
		/// Removes a virtual channel form the handler thread on application level.
		/// </summary>		
		/// <param name="channel">The i_p channel.</param>
		public void RemoveFromProcessChannelHandler(Channel channel)
		{
			m_mxAddChannelToChannelHandler.WaitOne();
			if (m_tpaVirtualChannels.Contains(channel))
			{
				m_tpaVirtualChannels.Remove(channel);
			}
			m_mxAddChannelToChannelHandler.ReleaseMutex();
		}

		/// <summary>
		/// The alarm and the sensor fail go to the long-term list of the alarm server.
		/// </summary>
		public void SaveLastAlarmChange(Alarms.AlarmEntry i_aeAlarm)
		{
			m_pApp.m_pAlarmServer.AddLastAlarm(i_aeAlarm);
		}

		public void SaveLastSensorFailChange(Alarms.AlarmEntry i_aeAlarm)
		{
			m_pApp.m_pAlarmServer.AddLastAlarm(i_aeAlarm);
		}

		public void SaveRetainValueChange(uint i_uiChannelNr, double value)
		{
			// Serializes the database writes that retained values make from different threads.
			m_mxRetainValueChangesHandle.WaitOne();
			try
			{
				SqliteService.SaveChannelValue(i_uiChannelNr, value);
			}
			finally
			{
				m_mxRetainValueChangesHandle.ReleaseMutex();
			}
		}
	}
}
