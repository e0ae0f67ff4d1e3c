/*
 * Keeps the channels currently skipped as copies of their alarm entries, sorted by ascending
 * channel number with one entry per channel as AddRemoveSkip builds it. Every method takes the
 * same Mutex before touching the list and releases it before returning; a Mutex belongs to the
 * thread that took it, so both must happen on one thread. Every removal goes through
 * RemoveEntryFromList, which steps the caller's loop index back.
 */
using System.Collections.Generic;
using System.Threading;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    public class SkipList
    {
        public SkipList()
        {
            this.m_pApp = IOServerApp.Instance;
            this.m_mxSkip = new Mutex();
            this.m_tpaSkip = new List<AlarmEntry>();
        }

        ~SkipList()
        {
            /* Lock access to the channellist for exclusive use 	*/
            this.m_mxSkip.WaitOne();
            for (int i = 0; i < this.m_tpaSkip.Count; i++)
            {
                if (this.m_tpaSkip[i] != null)
                {
                    this.m_tpaSkip[i] = null;
                }
            }

            this.m_tpaSkip.Clear();
            this.m_mxSkip.ReleaseMutex();
        }

		/// <summary>
		/// Bit 0x0100 of m_usAlarm selects enable or disable. A listed channel is removed on
		/// disable and left as it is on enable; an unlisted channel is inserted as a copy before
		/// the first higher channel on enable and ignored on disable. Example: list 4 and 9,
		/// enabling 6, gives 4, 6 and 9.
		/// </summary>
		public void AddRemoveSkip(AlarmEntry i_aeNewSkip)
        {
			bool bEnable;

            bEnable = ( i_aeNewSkip.m_usAlarm & 0x0100 ) == 0x0100;
            /* Lock access to the channellist for exclusive use  */
            this.m_mxSkip.WaitOne();

			int i = 0;
            for (; i < this.m_tpaSkip.Count; i++)
            {
                if (this.m_tpaSkip[i].m_uiChannel == i_aeNewSkip.m_uiChannel)
                {
                    if (!bEnable)
                    {
                        this.RemoveEntryFromList(ref i);
                    }

                    // This path returns early, so the mutex must be released here as well.
                    this.m_mxSkip.ReleaseMutex();
				return;
                }
            }

            int uiPosInsert = -1;
            if (bEnable)
            {
                for (i = 0; i < this.m_tpaSkip.Count; i++)
                {
                    if (this.m_tpaSkip[i].m_uiChannel > i_aeNewSkip.m_uiChannel)
                    {
                        uiPosInsert = i;
                        break;
                    }
                }

                if (uiPosInsert < 0)
                {
                    this.m_tpaSkip.Add(new AlarmEntry());
                    this.m_tpaSkip[this.m_tpaSkip.Count - 1].Copy(i_aeNewSkip);
                }
                else
                {
                    // i still equals uiPosInsert here, because the loop broke at that index.
                    this.m_tpaSkip.Insert(i, new AlarmEntry());
                    this.m_tpaSkip[i].Copy(i_aeNewSkip);
                }
            }

            this.m_mxSkip.ReleaseMutex();
		}        

		/// <summary>
		/// Drops null entries and entries whose channel the data server does not know or reports as
		/// not set up.
		/// </summary>
		public void CheckForDeletedChannelsInList()
        {
			DataServer pDataServer = this.m_pApp.m_pDataServer;
            /* Lock access to the channellist for exclusive use */
            this.m_mxSkip.WaitOne();

			for (int i = 0; i < this.m_tpaSkip.Count; i++)
            {
                AlarmEntry pItem = this.m_tpaSkip[i];

                if (pItem != null)
                {
                    Channel rChannel = pDataServer.GetLocationChannel(pItem.m_uiChannel);
                    if (rChannel == null || !rChannel.IsChannelSettuped())
                    {
                        /* Not present in the system, remove */
                        this.RemoveEntryFromList(ref i);
                    }
                }
                else
                {
                    this.RemoveEntryFromList(ref i);
                }
            }

            this.m_mxSkip.ReleaseMutex();
		}

        /// <summary>
        /// Copies up to i_uiNumber entries from index i_uiStart into o_aradrSkip; dwMaxItemsInUse
        /// is the full list length, so callers can page. Example: 7 skips, start 5 and number 10
        /// copy 2.
        /// </summary>
        public void GetSkipList( uint i_uiStart, uint i_uiNumber, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ref ALARMDATARECORD[] o_aradrSkip )
        {
			ALARM_COUNT_LIST_RECORD altCountList = new ALARM_COUNT_LIST_RECORD();

			/* Lock access to the channellist for exclusive use */
			this.m_mxSkip.WaitOne();
			altCountList.dwMaxItemsInUse = (uint)this.m_tpaSkip.Count;

			for (uint iCnt = i_uiStart; iCnt < altCountList.dwMaxItemsInUse && altCountList.dwValidRecords < i_uiNumber; iCnt++)
            {
                this.m_tpaSkip[(int)iCnt].GetAlarmDetails(ref o_aradrSkip[altCountList.dwValidRecords]);
                altCountList.dwValidRecords++;
            }

            this.m_mxSkip.ReleaseMutex();
            o_paclrListCount = altCountList;
		}

        /// <summary>
        /// Removes every entry for the channel; AddRemoveSkip adds at most one per channel.
        /// </summary>
        public void RemoveChannelInList(uint i_uiChannelNr)
        {
            /* Lock access to the channellist for exclusive use */
            this.m_mxSkip.WaitOne();

			for (int i = 0; i < this.m_tpaSkip.Count; i++)
            {
                if (this.m_tpaSkip[i].m_uiChannel == i_uiChannelNr)
                {
                    this.RemoveEntryFromList(ref i);
                }
            }

            this.m_mxSkip.ReleaseMutex();
		}

        /// <summary>
        /// Drops null entries, entries whose channel is unknown, and those for which
        /// IsChannelOfIOBoard(i_uiXProcessor, i_uiBoard) holds.
        /// </summary>
        private void RemoveChannelsOfBoardInList(uint i_uiXProcessor, uint i_uiBoard)
        {
            DataServer pDataServer = m_pApp.m_pDataServer;
            /* Lock access to the channellist for exclusive use */
            this.m_mxSkip.WaitOne();

			for (int i = 0; i < this.m_tpaSkip.Count; i++)
            {
                AlarmEntry pItem = this.m_tpaSkip[i];

                if (pItem == null)
                {
                    this.RemoveEntryFromList(ref i);
                    continue;
                }

                Channel rChannel = pDataServer.GetLocationChannel(pItem.m_uiChannel);
                if (rChannel == null ||
                    rChannel.IsChannelOfIOBoard(i_uiXProcessor, i_uiBoard))
                {
                    this.RemoveEntryFromList(ref i);
                }
            }

            this.m_mxSkip.ReleaseMutex();
        }

        /// <summary>
        /// Drops null entries, entries whose channel is unknown, and those for which
        /// IsChannelOfXProcessor(i_uiXProcessor) holds.
        /// </summary>
        private void RemoveChannelsOfXProcessorInList(uint i_uiXProcessor)
        {
            DataServer pDataServer = this.m_pApp.m_pDataServer;
            /* Lock access to the channellist for exclusive use */
            this.m_mxSkip.WaitOne();

			for (int i = 0; i < this.m_tpaSkip.Count; i++)
            {
                AlarmEntry pItem = this.m_tpaSkip[i];

                if (pItem == null)
                {
                    this.RemoveEntryFromList(ref i);
                    continue;
                }

                Channel rChannel = pDataServer.GetLocationChannel(pItem.m_uiChannel);
                if (rChannel == null ||
                    rChannel.IsChannelOfXProcessor(i_uiXProcessor))
                {
                    this.RemoveEntryFromList(ref i);
                }
            }

            this.m_mxSkip.ReleaseMutex();
        }

		/// <summary>
		/// The decrement makes the caller's loop increment land on the entry that moved into the
		/// freed slot.
		/// </summary>
		private void RemoveEntryFromList(ref int io_iSkipIndex)
        {
			this.m_tpaSkip[io_iSkipIndex] = null;
            this.m_tpaSkip.RemoveAt(io_iSkipIndex);
            io_iSkipIndex--;
		}

        private List<AlarmEntry> m_tpaSkip;
        /// <summary>
        /// Guards m_tpaSkip; each method here waits on it before reading or changing the list.
        /// </summary>
        private Mutex m_mxSkip;
        private IOServerApp m_pApp;
    }
}
