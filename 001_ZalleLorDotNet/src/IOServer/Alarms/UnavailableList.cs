/*
 * Keeps a list of alarm entries for unavailable channels, ordered by channel number as entries are
 * inserted. One mutex guards the list, and every public method holds it for its whole run.
 * AddRemoveUnavailable adds or drops an entry, the removal methods prune entries by channel or
 * state, and GetUnavailableList pages through the entries whose channel shares a group with the
 * request. Every removal inside a loop goes through RemoveEntryFromList, which keeps the loop
 * index in step with the shrinking list.
 */
using ZalleLor.Global;
using System;
using System.Collections.Generic;
using System.Threading;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.IOServer.Groups;

namespace ZalleLor.DotNet.IOServer.Alarms
{
	public class UnavailableList
	{
		protected List<AlarmEntry> m_tpaUnavailable;

		protected Mutex m_mxUnavailable;

		protected IOServerApp m_pApp;

		public UnavailableList()
		{
			m_pApp = IOServerApp.Instance;
			m_mxUnavailable = new Mutex();
			m_tpaUnavailable = new List<AlarmEntry>();
		}

		~UnavailableList()
		{
			m_mxUnavailable.WaitOne();
			m_tpaUnavailable.Clear();
			m_mxUnavailable.ReleaseMutex();
		}

		/// <summary>
		/// Bit 128 of m_usAlarm decides the action; 0x81 has it set, 0x01 does not. Set adds the
		/// channel if it is not listed yet, and an entry that is already listed is left as it is.
		/// Clear removes the listed entry for that channel, and does nothing if there is none. This
		/// keeps at most one entry per channel.
		/// </summary>
		public void AddRemoveUnavailable(AlarmEntry i_aeNewUnavailable)
		{
			bool bEnable = (i_aeNewUnavailable.m_usAlarm & 128) == 128;
			m_mxUnavailable.WaitOne();
			int i;
			for (i = 0; i < m_tpaUnavailable.Count; i++)
			{
				if (m_tpaUnavailable[i].m_uiChannel == i_aeNewUnavailable.m_uiChannel)
				{
					if (!bEnable)
					{
						RemoveEntryFromList(ref i);
					}
					// The mutex has to be released on this early return as well, or every later
					// call would block on it.
					m_mxUnavailable.ReleaseMutex();
					return;
				}
			}
			// The list is kept sorted by ascending channel number, so the new entry goes before
			// the first entry with a higher number. With channels 3, 7, 9 and new channel 8,
			// iPosInsert is 2 and 8 is inserted before 9.
			int iPosInsert = -1;
			if (bEnable)
			{
				for (i = 0; i < m_tpaUnavailable.Count; i++)
				{
					if (m_tpaUnavailable[i].m_uiChannel > i_aeNewUnavailable.m_uiChannel)
					{
						iPosInsert = i;
						break;
					}
				}
				if (iPosInsert < 0)
				{
					// The list stores a new AlarmEntry filled through Copy, not the caller's
					// object.
					m_tpaUnavailable.Add(new AlarmEntry());
					m_tpaUnavailable[m_tpaUnavailable.Count - 1].Copy(i_aeNewUnavailable);
				}
				else
				{
					// i equals iPosInsert here because the search loop breaks without incrementing
					// i.
					m_tpaUnavailable.Insert(i, new AlarmEntry());
					m_tpaUnavailable[i].Copy(i_aeNewUnavailable);
				}
			}
			m_mxUnavailable.ReleaseMutex();
		}

		/// <summary>
		/// Drops null entries and entries whose channel DataServer no longer returns or reports as
		/// not set up.
		/// </summary>
		public void CheckForDeletedChannelsInList()
		{
			DataServer databaseServer = m_pApp.m_pDataServer;
			m_mxUnavailable.WaitOne();
			for (int i = 0; i < m_tpaUnavailable.Count; i++)
			{
				AlarmEntry alarmEntry = m_tpaUnavailable[i];
				if (alarmEntry == null)
				{
					RemoveEntryFromList(ref i);
				}
				else
				{
					Channel locationChannel = databaseServer.GetLocationChannel(alarmEntry.m_uiChannel);
					if (locationChannel == null || !locationChannel.IsChannelSettuped())
					{
						RemoveEntryFromList(ref i);
					}
				}
			}
			m_mxUnavailable.ReleaseMutex();
		}

		/// <summary>
		/// The output records are written from index zero. o_aradrAlarm must therefore hold as many
		/// records as the smaller of i_uiNumber and the matches from i_uiStart onward.
		/// </summary>
		public void GetUnavailableList(uint i_uiStart, uint i_uiNumber, ref GROUPS_INUSE i_pgiGroups, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ref ALARMDATARECORD[] o_aradrAlarm)
		{
			ALARM_COUNT_LIST_RECORD result = new ALARM_COUNT_LIST_RECORD();
			m_mxUnavailable.WaitOne();
			uint uiFirstIndex = uint.MaxValue;
			uint uiIndex = 0;
			while (uiIndex < (uint)m_tpaUnavailable.Count)
			{
				if (IsChannelInGroup(ref i_pgiGroups, m_tpaUnavailable[(int)uiIndex]))
				{
					// The first pass counts every matching entry into dwMaxItemsInUse. It also
					// records the list index where the i_uiStart-th match sits. With matches at
					// list indices 1, 4 and 6 and i_uiStart 1, uiFirstIndex becomes 4 and the total
					// is 3.
					if (i_uiStart == result.dwMaxItemsInUse)
					{
						uiFirstIndex = uiIndex;
					}
					result.dwMaxItemsInUse++;
				}
				uiIndex++;
			}
			// If i_uiStart is not below the match count, uiFirstIndex stays uint.MaxValue and the
			// second loop is skipped. The result then has zero valid records but still the full
			// dwMaxItemsInUse.
			uiIndex = uiFirstIndex;
			// Continuing the example with i_uiNumber 5, the entries at indices 4 and 6 are
			// returned and dwValidRecords ends at 2.
			while (uiIndex < (uint)m_tpaUnavailable.Count && result.dwValidRecords < i_uiNumber)
			{
				AlarmEntry alarmEntry = m_tpaUnavailable[(int)uiIndex];
				if (IsChannelInGroup(ref i_pgiGroups, alarmEntry))
				{
					alarmEntry.GetAlarmDetails(ref o_aradrAlarm[result.dwValidRecords]);
					result.dwValidRecords++;
				}
				uiIndex++;
			}
			o_paclrListCount = result;
			m_mxUnavailable.ReleaseMutex();
		}

		/// <summary>
		/// Returns false for a null entry or an unknown channel. Otherwise the result comes from
		/// GroupServer comparing the requested groups with the channel's configured groups.
		/// </summary>
		protected bool IsChannelInGroup(ref GROUPS_INUSE i_pgiAlarmGroups, AlarmEntry i_paeNewAlarm)
		{
			if (i_paeNewAlarm != null)
			{
				Channel locationChannel = m_pApp.m_pDataServer.GetLocationChannel(i_paeNewAlarm.m_uiChannel);
				if (locationChannel != null)
				{
					return GroupServer.IsAnyGroupInBothRequests(ref i_pgiAlarmGroups, ref locationChannel.GetConfigChannel().giGroups);
				}
			}
			return false;
		}

		/// <summary>
		/// Removes every entry with that channel number, not just the first.
		/// </summary>
		public void RemoveChannelInList(uint i_uiChannelNr)
		{
			m_mxUnavailable.WaitOne();
			for (int i = 0; i < m_tpaUnavailable.Count; i++)
			{
				if (m_tpaUnavailable[i].m_uiChannel == i_uiChannelNr)
				{
					RemoveEntryFromList(ref i);
				}
			}
			m_mxUnavailable.ReleaseMutex();
		}

		/// <summary>
		/// Drops null entries, entries whose channel is unknown, and entries whose channel sits on
		/// the given processor and board.
		/// </summary>
		private void RemoveChannelsOfBoardInList(uint i_uiXProcessor, uint i_uiBoard)
		{
			DataServer databaseServer = m_pApp.m_pDataServer;
			m_mxUnavailable.WaitOne();
			for (int i = 0; i < m_tpaUnavailable.Count; i++)
			{
				AlarmEntry alarmEntry = m_tpaUnavailable[i];
				if (alarmEntry == null)
				{
					RemoveEntryFromList(ref i);
					continue;
				}
				Channel locationChannel = databaseServer.GetLocationChannel(alarmEntry.m_uiChannel);
				if (locationChannel == null || locationChannel.IsChannelOfIOBoard(i_uiXProcessor, i_uiBoard))
				{
					RemoveEntryFromList(ref i);
				}
			}
			m_mxUnavailable.ReleaseMutex();
		}

		/// <summary>
		/// Stepping the index back makes the caller's i++ land on the entry that moved into the
		/// freed slot. Removing at index 2 leaves i at 1, the loop moves to 2, and index 2 now
		/// holds the former third entry.
		/// </summary>
		private void RemoveEntryFromList(ref int io_iUnavailableIndex)
		{
			m_tpaUnavailable.RemoveAt(io_iUnavailableIndex);
			io_iUnavailableIndex--;
		}
	}
}
