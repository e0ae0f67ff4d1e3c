/*
 * Keeps an ordered list of alarm entries guarded by one mutex, which every public walk over the
 * list takes. UpdateAlarmList is the only way in: it drops the old entry for the same channel and
 * alarm type, prunes entries that pass IsAlarmEntryAckedInhibitedOrStatus, then places the new one
 * with SortTimeStamp, which orders by acknowledge state, report type, higher timestamp first,
 * channel and alarm type. Readers page through the list with a filter, counting first and copying
 * second. Removals go through RemoveAlarmEntryFromList, which steps the caller's index back;
 * RemoveChannelFromList also queues channels whose warning state UpdateWarningChannels refreshes
 * before the mutex is released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.IOServer.Groups;

namespace ZalleLor
{
    namespace DotNet
    {
        namespace IOServer
        {
            namespace Alarms
            {
                public partial class AlarmList
                {
                    /// <summary>
                    /// Set by InsertAlarmInList and cleared at the start of UpdateAlarmList, so
                    /// after an update it tells whether that call inserted an entry.
                    /// </summary>
                    protected bool m_bAddNewItem;
                    /// <summary>
                    /// Guards m_tpaAlarm. A System.Threading.Mutex can be taken again by the thread
                    /// that already holds it, so a nested WaitOne on that thread does not block,
                    /// but each WaitOne must be matched by a ReleaseMutex.
                    /// </summary>
                    protected Mutex m_mxAlarm;
                    /// <summary>
                    /// Ordered as SortTimeStamp decides. The entries are instances owned by the
                    /// list, because InsertAlarmInList stores a copy, and the removal loops also
                    /// handle null slots.
                    /// </summary>
                    protected List<AlarmEntry> m_tpaAlarm;
                    /// <summary>
                    /// Application singleton read at construction. Its data server resolves channel
                    /// numbers, and its alarm server owns the records that are reset for channels
                    /// 999 and 998.
                    /// </summary>
                    protected IOServerApp m_pApp;
                    /// <summary>
                    /// Channels whose entries RemoveChannelFromList removed, each with whether the
                    /// entry was still an active alarm; their warning state is updated once the
                    /// walk over the list has ended (UpdateWarningChannels).
                    /// </summary>
                    private List<(Channel, bool)> m_tpcWarningChannels = new List<(Channel, bool)>();

                    public AlarmList()
                    {
                        /* constructor */

                        m_pApp = IOServerApp.Instance;
                        m_mxAlarm = new Mutex();
                        m_tpaAlarm = new List<AlarmEntry>();
                    }

                    ~AlarmList()
                    {
                        /* destructor */

                        m_mxAlarm.WaitOne();
                        m_mxAlarm.ReleaseMutex();
                    }

                    public void CheckForDeletedChannelsInList()
                    {
                        /* check for deleted channels in List */

                        var pDataServer = m_pApp.m_pDataServer;

                        m_mxAlarm.WaitOne();
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[i];
                            if (paeAlarm != null)
                            {
                                var pcChannel = pDataServer.GetLocationChannel(paeAlarm.m_uiChannel);
                                // An entry is dropped when its channel no longer resolves, is not
                                // active-setupped, no longer treats this alarm type as an alarm,
                                // or now gives a different report type for it. Removal goes
                                // straight through RemoveAlarmEntryFromList, so no channel warning
                                // update is queued.
                                if ((pcChannel == null)
                                     || (pcChannel.IsChannelActiveSetupped() == false)
                                     || (pcChannel.IsAlarmChannel(paeAlarm.m_usAlarmType) == false)
                                     || (pcChannel.GetAlarmReportType(paeAlarm.m_usAlarmType) != paeAlarm.m_usAlarmReportType))
                                {
                                    RemoveAlarmEntryFromList(ref i);
                                }
                            }
                            else
                            {
                                RemoveAlarmEntryFromList(ref i);
                            }
                        }
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Adds to the counts already in o_acrCountAlarms rather than resetting them.
                    /// An entry passes when it has the emergency report type or shares a group with
                    /// i_pgiGroups; it counts as unacknowledged when IsNotAcked holds, and
                    /// otherwise as an alarm.
                    /// </summary>
                    private void CountAlarms(GROUPS_INUSE i_pgiGroups, ref ALARM_COUNT_RECORD o_acrCountAlarms)
                    {
                        m_mxAlarm.WaitOne();
                        for (uint i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeNewAlarm = m_tpaAlarm[(int)i];
                            if (IsChannelTypeEmergencyOrInGroup(i_pgiGroups, paeNewAlarm))
                            {
                                if (IsNotAcked(paeNewAlarm))
                                {
                                    o_acrCountAlarms.uiNrOfUnAckedAlarms++;
                                }
                                else
                                {
                                    o_acrCountAlarms.uiNrOfAlarms++;
                                }
                            }
                        }
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Counts only entries whose report type is ARAM_GEA_ALARMS, with no group
                    /// test, into a fresh record that replaces the output after the mutex is
                    /// released.
                    /// </summary>
                    private void CountEmergencyAlarms(ref ALARM_COUNT_RECORD o_acrCountAlarms)
                    {
                        /* count emergency alarms */

                        m_mxAlarm.WaitOne();
                        uint i = 0;
                        ALARM_COUNT_RECORD refacrCountAlarms = new ALARM_COUNT_RECORD { uiNrOfAlarms = 0, uiNrOfUnAckedAlarms = 0 };
                        for (; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[(int)i];
                            if (paeAlarm.m_usAlarmReportType == (ushort)ALARM_REPORT_TYPE.ARAM_GEA_ALARMS)
                            {
                                if (IsNotAcked(paeAlarm))
                                {
                                    refacrCountAlarms.uiNrOfUnAckedAlarms++;
                                }
                                else
                                {
                                    refacrCountAlarms.uiNrOfAlarms++;
                                }
                            }
                        }
                        m_mxAlarm.ReleaseMutex();
                        o_acrCountAlarms = refacrCountAlarms;
                    }

                    /// <summary>
                    /// Clears one alarm-server record: the status goes back to COS_NORMAL, no alarm
                    /// bits remain, and the acknowledge field becomes 115, the full pattern that
                    /// IsAlarmEntryAckedInhibitedOrStatus checks in m_usAck.
                    /// </summary>
                    private void EmptyAlarmEntry(AlarmEntry o_aeAlarm, ref byte o_nAlarmStatus)
                    {
                        /* empty alarm entry */

                        o_nAlarmStatus = (byte)CHANNEL_IO_STATUS.COS_NORMAL;
                        o_aeAlarm.m_usAlarm = 0;
                        o_aeAlarm.m_usAck = 115;
                    }

                    private void EmptyAlarmList()
                    {
                        /* empty alarm list */

                        DataServer pDataServer = m_pApp.m_pDataServer;

                        m_mxAlarm.WaitOne();
                        int i = 0;
                        // The loop supplies its own increment. After RemoveAlarmEntryFromList
                        // lowers i by one, the i++ below brings it back to the same slot, which
                        // now holds the next entry. A null slot is stepped over and stays in the
                        // list.
                        while (i < m_tpaAlarm.Count)
                        {
                            if (m_tpaAlarm[i] != null)
                            {
                                uint uiChannel = m_tpaAlarm[i].m_uiChannel;
                                // Channel numbers 999 and 998 reset the alarm server's own m_aeGEA
                                // and m_aeDeadman records and their status bytes, not a
                                // data-server channel. Any other channel that resolves gets its
                                // processed status reset.
                                if (uiChannel == 999)
                                {
                                    EmptyAlarmEntry(m_pApp.m_pAlarmServer.m_aeGEA, ref m_pApp.m_pAlarmServer.m_nGEA);
                                }
                                else if (uiChannel == 998)
                                {
                                    EmptyAlarmEntry(m_pApp.m_pAlarmServer.m_aeDeadman, ref m_pApp.m_pAlarmServer.m_nDeadman);
                                }
                                else
                                {
                                    var pChannel = pDataServer.GetLocationChannel(uiChannel);
                                    if (pChannel != null)
                                    {
                                        pChannel.ResetChannelProcessedStatus();
                                    }
                                }
                                RemoveAlarmEntryFromList(ref i);
                            }

                            i++;
                        }
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Returns the alarm type of the first entry with the given channel. When none
                    /// matches, o_usAlarmType keeps the value the caller set and false is returned.
                    /// </summary>
                    public bool FindChannelInAlarmList(uint i_uiChannelNr, ref ushort o_usAlarmType)
                    {
                        /* find channel in alarms list */

                        m_mxAlarm.WaitOne();
                        bool bResult = false;
                        for (uint i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[(int)i];
                            if (i_uiChannelNr == paeAlarm.m_uiChannel)
                            {
                                o_usAlarmType = paeAlarm.m_usAlarmType;
                                bResult = true;
                                break;
                            }
                        }
                        m_mxAlarm.ReleaseMutex();
                        return bResult;
                    }

                    /// <summary>
                    /// Pages through entries that have the emergency report type or are in one of
                    /// i_pgiGroups. The first pass counts every such entry and notes the list index
                    /// of the one at filtered position i_uiStart. The second pass copies up to
                    /// i_uiNumber of them from there into o_aradrAlarm, which must have room for
                    /// that many records.
                    /// </summary>
                    public void GetAlarmList(uint i_uiStart, uint i_uiNumber, GROUPS_INUSE i_pgiGroups, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm)
                    {
                        /* get alarms in list */

                        m_mxAlarm.WaitOne();
                        uint
                            uiStart = 0xFFFFFFFF;
                        ALARM_COUNT_LIST_RECORD aclrListCount = new ALARM_COUNT_LIST_RECORD();
                        uint i;
                        for (i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeNewAlarm = m_tpaAlarm[(int)i];
                            if (IsChannelTypeEmergencyOrInGroup(i_pgiGroups, paeNewAlarm))
                            {
                                // dwMaxItemsInUse still holds the number of matching entries seen
                                // before this one, so this match is the i_uiStart-th, counted from
                                // zero. Example: matches at list indices 1, 4 and 6 with i_uiStart
                                // 1 give uiStart 4; an i_uiStart of 3 leaves the marker unset and
                                // no records are copied.
                                if (i_uiStart == aclrListCount.dwMaxItemsInUse)
                                {
                                    uiStart = i;
                                }
                                if (IsNotAcked(paeNewAlarm))
                                {
                                    aclrListCount.acrListCount.uiNrOfUnAckedAlarms++;
                                }
                                else
                                {
                                    aclrListCount.acrListCount.uiNrOfAlarms++;
                                }
                                aclrListCount.dwMaxItemsInUse++;
                            }
                        }

                        i = uiStart;
                        // The filter is applied again so that non-matching entries between matches
                        // are not copied. dwValidRecords serves both as the number of copies and
                        // as the next free slot in the output array.
                        while ((i < m_tpaAlarm.Count) && (aclrListCount.dwValidRecords < i_uiNumber))
                        {
                            AlarmEntry pNewAlarm = m_tpaAlarm[(int)i];
                            if (IsChannelTypeEmergencyOrInGroup(i_pgiGroups, pNewAlarm))
                            {
                                pNewAlarm.GetAlarmDetails(ref o_aradrAlarm[aclrListCount.dwValidRecords]);
                                aclrListCount.dwValidRecords++;
                            }
                            i++;
                        }
                        o_paclrListCount = aclrListCount;
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Uses the same two-pass paging as the public overload, but fills
                    /// ALARMDATARECORDIO records and passes i_bUseLT through to choose the
                    /// timestamp. It reports only the number of matches in o_pdwMaxAlarmList and
                    /// the number copied in o_pdwLength, with no acknowledge counts.
                    /// </summary>
                    private void GetAlarmList(uint i_uiStart, uint i_uiNumber, GROUPS_INUSE i_pgiGroups, ref uint o_pdwMaxAlarmList, ref uint o_pdwLength, ALARMDATARECORDIO[] o_aradrAlarm, bool i_bUseLT)
                    {
                        /* get alarms in list UCB */

                        m_mxAlarm.WaitOne();
                        uint uiMaxAlarmsInUse = 0;
                        uint uiStart = 0xFFFFFFFF;
                        uint i;
                        for (i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            AlarmEntry pNewAlarm = m_tpaAlarm[(int)i];
                            if (IsChannelTypeEmergencyOrInGroup(i_pgiGroups, pNewAlarm))
                            {
                                if (i_uiStart == uiMaxAlarmsInUse)
                                {
                                    uiStart = i;
                                }
                                uiMaxAlarmsInUse++;
                            }
                        }
                        o_pdwMaxAlarmList = uiMaxAlarmsInUse;

                        // The counter is reused as the number of records copied.
                        uiMaxAlarmsInUse = 0;
                        i = uiStart;
                        while ((i < m_tpaAlarm.Count) && (uiMaxAlarmsInUse < i_uiNumber))
                        {
                            var pNewAlarm = m_tpaAlarm[(int)i];
                            if (IsChannelTypeEmergencyOrInGroup(i_pgiGroups, pNewAlarm) == true)
                            {
                                pNewAlarm.GetAlarmDetails(ref o_aradrAlarm[uiMaxAlarmsInUse], i_bUseLT);
                                uiMaxAlarmsInUse++;
                            }
                            i++;
                        }
                        o_pdwLength = uiMaxAlarmsInUse;
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Classifies the entry by the two bits its own alarm type selects. Example:
                    /// type 3 gives mask 0x0008. That bit set in both m_usAck and m_usAlarm gives
                    /// AT_ALARM_ACK; set in m_usAck only, AT_NORMAL_ACK; in m_usAlarm only,
                    /// AT_ALARM_NOACK; in neither, AT_NORMAL_NOACK. The shift is done in int and
                    /// then cast to ushort, so types 16 to 31 give a zero mask and classify as
                    /// AT_NORMAL_NOACK.
                    /// </summary>
                    private uint GetAlarmAckState(AlarmEntry i_paeNewAlarm)
                    {
                        /* check alarm state */

                        var wMask = (ushort)(0x0001 << i_paeNewAlarm.m_usAlarmType);
                        if ((i_paeNewAlarm.m_usAck & wMask) > 0)
                        {
                            if ((i_paeNewAlarm.m_usAlarm & wMask) > 0)
                            {
                                return (uint)ALARM_SORT_TYPE.AT_ALARM_ACK;
                            }
                            return (uint)ALARM_SORT_TYPE.AT_NORMAL_ACK;
                        }
                        if ((i_paeNewAlarm.m_usAlarm & wMask) > 0)
                        {
                            return (uint)ALARM_SORT_TYPE.AT_ALARM_NOACK;
                        }
                        return (uint)ALARM_SORT_TYPE.AT_NORMAL_NOACK;
                    }

                    /// <summary>
                    /// Uses the same counting and paging as the public GetAlarmList, with
                    /// IsSystemDiagnosticAndInGroup as the filter. The array is passed by ref, but
                    /// only its elements are written.
                    /// </summary>
                    public void GetDiagnAlarmList(uint i_uiStart, uint i_uiNumber, GROUPS_INUSE i_pgiGroups, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ref ALARMDATARECORD[] o_aradrAlarm)
                    {
                        /* get alarms in list */

                        m_mxAlarm.WaitOne();
                        uint uiStart = 0xFFFFFFFF;
                        ALARM_COUNT_LIST_RECORD aclrListCount = new ALARM_COUNT_LIST_RECORD();
                        uint i;
                        for (i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeNewAlarm = m_tpaAlarm[(int)i];
                            if (IsSystemDiagnosticAndInGroup(i_pgiGroups, paeNewAlarm))
                            {
                                if (i_uiStart == aclrListCount.dwMaxItemsInUse)
                                {
                                    uiStart = i;
                                }
                                if (IsNotAcked(paeNewAlarm))
                                {
                                    aclrListCount.acrListCount.uiNrOfUnAckedAlarms++;
                                }
                                else
                                {
                                    aclrListCount.acrListCount.uiNrOfAlarms++;
                                }
                                aclrListCount.dwMaxItemsInUse++;
                            }
                        }

                        i = uiStart;
                        while ((i < m_tpaAlarm.Count) && (aclrListCount.dwValidRecords < i_uiNumber))
                        {
                            var pNewAlarm = m_tpaAlarm[(int)i];
                            if (IsSystemDiagnosticAndInGroup(i_pgiGroups, pNewAlarm) == true)
                            {
                                pNewAlarm.GetAlarmDetails(ref o_aradrAlarm[aclrListCount.dwValidRecords]);
                                aclrListCount.dwValidRecords++;
                            }
                            i++;
                        }
                        o_paclrListCount = aclrListCount;
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Copies matching entries from the front of the list while they are
                    /// unacknowledged. The first matching entry for which IsNotAcked is false ends
                    /// the walk, even if unacknowledged entries follow, so only the leading run is
                    /// returned. Non-matching entries are skipped and do not end the walk.
                    /// </summary>
                    public void GetLastAlarms(GROUPS_INUSE i_pgiGroups, uint i_uiNumber, ref uint o_pdwLength, ALARMDATARECORD[] o_paradrAlarm)
                    {
                        /* get last alarms in list */

                        m_mxAlarm.WaitOne();
                        uint i = 0, ii = 0;
                        while ((i < m_tpaAlarm.Count) && (ii < i_uiNumber))
                        {
                            var paeNewAlarm = m_tpaAlarm[(int)i];
                            if (IsChannelTypeEmergencyOrInGroup(i_pgiGroups, paeNewAlarm))
                            {
                                if (!IsNotAcked(paeNewAlarm))
                                {
                                    break;
                                }
                                paeNewAlarm.GetAlarmDetails(ref o_paradrAlarm[ii]);
                                ii++;
                            }
                            i++;
                        }
                        m_mxAlarm.ReleaseMutex();
                        o_pdwLength = ii;
                    }

                    /// <summary>
                    /// Stores a fresh copy at the given index (0 to Count, where Count appends), so
                    /// later changes to the caller's entry do not reach the list, and flags the
                    /// insert for UpdateAlarmList's return value. The caller must already hold the
                    /// mutex; this method does not take it.
                    /// </summary>
                    private void InsertAlarmInList(AlarmEntry i_paeNewAlarm, int i_NewAlarmIndex)
                    {
                        /* insert alarm in list */

                        m_tpaAlarm.Insert(i_NewAlarmIndex, new AlarmEntry());
                        m_tpaAlarm[i_NewAlarmIndex].Copy(i_paeNewAlarm);
                        m_bAddNewItem = true;
                    }

                    private bool IsAlarmEntryAckedInhibitedOrStatus(AlarmEntry i_paeNewAlarm)
                    {
                        /* test if alarm is present or alarm is (n)acked */

                        if ((i_paeNewAlarm.m_usAlarm & 768) > 0 &&
                            (i_paeNewAlarm.m_usAlarm & 64) <= 0 &&
                            (i_paeNewAlarm.m_usAck & 115) == 115 &&
                            i_paeNewAlarm.m_usAlarmType != (ushort)API_TYPE.APT_USER_LOCK)
                        {
                            return true;
                        }
                        // Second case: the same full 115 acknowledge pattern on an entry whose
                        // channel still resolves but no longer counts this alarm type as an alarm.
                        // An entry whose channel does not resolve does not qualify.
                        if ((i_paeNewAlarm.m_usAck & 115) == 115)
                        {
                            var pcChannel = m_pApp.m_pDataServer.GetLocationChannel(i_paeNewAlarm.m_uiChannel);
                            if ((pcChannel != null) && !pcChannel.IsAlarmChannel(i_paeNewAlarm.m_usAlarmType))
                            {
                                return true;
                            }
                        }
                        return false;
                    }

                    /// <summary>
                    /// Entries with report type ARAM_GEA_ALARMS pass whatever groups are asked for.
                    /// Other entries must share a group with their channel's configuration. A null
                    /// entry or a channel that does not resolve yields false.
                    /// </summary>
                    private bool IsChannelTypeEmergencyOrInGroup(GROUPS_INUSE i_pgiAlarmGroups, AlarmEntry i_paeNewAlarm)
                    {
                        /* test if channel is in group or emergency alarm */

                        if ((i_paeNewAlarm != null) && (i_paeNewAlarm.m_usAlarmReportType == (ushort)ALARM_REPORT_TYPE.ARAM_GEA_ALARMS))
                        {
                            return true;
                        }
                        return IsChannelInGroup(i_pgiAlarmGroups, i_paeNewAlarm);
                    }

                    private bool IsChannelInGroup(GROUPS_INUSE i_pgiAlarmGroups, AlarmEntry i_paeNewAlarm)
                    {
                        /* test if channel is in group */

                        if ((i_paeNewAlarm != null) && (m_pApp.m_pDataServer.GetLocationChannel(i_paeNewAlarm.m_uiChannel) is var pChannel && pChannel != null))
                        {
                            return GroupServer.IsAnyGroupInBothRequests(ref i_pgiAlarmGroups, ref pChannel.GetConfigChannel().giGroups);
                        }
                        return false;
                    }

                    /// <summary>
                    /// True for both NOACK states, so an entry whose alarm bit has cleared but
                    /// which has not been acknowledged still counts as unacknowledged.
                    /// </summary>
                    private bool IsNotAcked(AlarmEntry i_paeNewAlarm)
                    {
                        /* test if alarm is in alarm and not ack */

                        var eType = (ALARM_SORT_TYPE)GetAlarmAckState(i_paeNewAlarm);
                        switch (eType)
                        {
                            case ALARM_SORT_TYPE.AT_NORMAL_NOACK:
                            case ALARM_SORT_TYPE.AT_ALARM_NOACK:
                                {
                                    return true;
                                }
                        }
                        return false;
                    }

                    /// <summary>
                    /// Reads the entry's previous alarm state, which forces its channel's warning
                    /// update, then removes the entry and steps the index back.
                    /// </summary>
                    protected virtual void RemoveChannelFromList(ref int io_iAlarmIndex)
                    {
                        /* remove alarm from list */

                        var paeAlarm = m_tpaAlarm[io_iAlarmIndex];
                        if (paeAlarm != null)
                        {
                            var wMask = (ushort)(0x0001 << paeAlarm.m_usAlarmType);
                            var pcChannel = m_pApp.m_pDataServer.GetLocationChannel(paeAlarm.m_uiChannel);
                            if (pcChannel != null)
                            {
                                bool bOldState;
                                // bOldState is true only when the entry's own type bit is set in
                                // m_usAlarm, bit 512 is clear, and the channel still treats the
                                // type as an alarm. A null entry or a channel that does not
                                // resolve queues nothing, but the entry is still removed.
                                if (((paeAlarm.m_usAlarm & wMask) == wMask) && ((paeAlarm.m_usAlarm & 512) != 512))
                                {
                                    bOldState = pcChannel.IsAlarmChannel(paeAlarm.m_usAlarmType);
                                }
                                else
                                {
                                    bOldState = false;
                                }

                                // The AlarmListAdd override skips this queue, so for its instances
                                // UpdateWarningChannels finds nothing to do.
                                m_tpcWarningChannels.Add((pcChannel, bOldState));
                            }
                        }
                        RemoveAlarmEntryFromList(ref io_iAlarmIndex);
                    }

                    /// <summary>
                    /// Called after a walk, with the list held: a four-limit channel's update
                    /// rechecks every list (CheckForDeletedChannelsInAlarmList), this one included.
                    /// </summary>
                    private void UpdateWarningChannels()
                    {
                        // The queue is swapped for an empty one before any call. A channel queued
                        // while WarningChannelIsWarningChannel runs then lands in the new list
                        // rather than in the one being enumerated, and waits there for the next
                        // call.
                        List<(Channel, bool)> tpcChannels = m_tpcWarningChannels;
                        m_tpcWarningChannels = new List<(Channel, bool)>();
                        foreach ((Channel pcChannel, bool bOldState) in tpcChannels)
                        {
                            pcChannel.WarningChannelIsWarningChannel(bOldState);
                        }
                    }

                    public void RemoveChannelInList(AlarmEntry i_aeNewChan)
                    {
                        /* remove alarm in list */

                        m_mxAlarm.WaitOne();
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[i];
                            if (paeAlarm == null)
                            {
                                RemoveChannelFromList(ref i);
                            }
                            else if ((paeAlarm.m_uiChannel == i_aeNewChan.m_uiChannel) && (paeAlarm.m_usAlarmType == i_aeNewChan.m_usAlarmType))
                            {
                                // Matching entries bypass the warning queue. Only null slots go
                                // through RemoveChannelFromList, and for them nothing is queued.
                                RemoveAlarmEntryFromList(ref i);
                            }
                        }
                        UpdateWarningChannels();
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Removes every entry of the channel, whatever its alarm type, resetting the
                    /// channel's processed status and queuing its warning update through
                    /// RemoveChannelFromList.
                    /// </summary>
                    public void RemoveChannelInList(uint i_uiChannelNr)
                    {
                        /* remove alarm in list */

                        var pDataServer = m_pApp.m_pDataServer;

                        m_mxAlarm.WaitOne();
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[i];
                            if (paeAlarm == null)
                            {
                                RemoveChannelFromList(ref i);
                            }
                            else if (paeAlarm.m_uiChannel == i_uiChannelNr)
                            {
                                var pChannel = pDataServer.GetLocationChannel(paeAlarm.m_uiChannel);
                                if (pChannel != null)
                                {
                                    pChannel.ResetChannelProcessedStatus();
                                }
                                RemoveChannelFromList(ref i);
                            }
                        }
                        UpdateWarningChannels();
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Removes entries whose channel belongs to the given board of the given
                    /// XProcessor, and also any entry whose channel no longer resolves. The
                    /// processed status is reset only for board matches.
                    /// </summary>
                    private void RemoveChannelsOfBoardInList(uint i_uiXProcessor, uint i_uiBoard)
                    {
                        /* remove alarm of board in list */

                        var pDataServer = m_pApp.m_pDataServer;

                        m_mxAlarm.WaitOne();
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[i];
                            if (paeAlarm == null)
                            {
                                RemoveChannelFromList(ref i);
                            }
                            else
                            {
                                var pChannel = pDataServer.GetLocationChannel(paeAlarm.m_uiChannel);
                                if (pChannel == null)
                                {
                                    RemoveChannelFromList(ref i);
                                }
                                else if (pChannel.IsChannelOfIOBoard(i_uiXProcessor, i_uiBoard))
                                {
                                    pChannel.ResetChannelProcessedStatus();
                                    RemoveChannelFromList(ref i);
                                }
                            }
                        }
                        UpdateWarningChannels();
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Works like RemoveChannelsOfBoardInList but matches every channel of the
                    /// given XProcessor.
                    /// </summary>
                    private void RemoveChannelsOfXProcessorInList(uint i_uiXProcessor)
                    {
                        /* remove alarm of xprocessor in list */

                        var pDataServer = m_pApp.m_pDataServer;

                        m_mxAlarm.WaitOne();
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            var paeAlarm = m_tpaAlarm[i];
                            if (paeAlarm == null)
                            {
                                RemoveChannelFromList(ref i);
                            }
                            else
                            {
                                var pChannel = pDataServer.GetLocationChannel(paeAlarm.m_uiChannel);
                                if (pChannel == null)
                                {
                                    RemoveChannelFromList(ref i);
                                }
                                else if (pChannel.IsChannelOfXProcessor(i_uiXProcessor))
                                {
                                    pChannel.ResetChannelProcessedStatus();
                                    RemoveChannelFromList(ref i);
                                }
                            }
                        }
                        UpdateWarningChannels();
                        m_mxAlarm.ReleaseMutex();
                    }

                    /// <summary>
                    /// Decides whether the new entry goes at i_iIndex. It is inserted before the
                    /// current entry when its acknowledge state value is lower; or, with each
                    /// earlier field equal, when its report type is lower, its timestamp higher,
                    /// its channel lower or its alarm type higher. A full match overwrites the
                    /// current entry, and false sends the caller on to the next index. Example:
                    /// existing states 1 and 3 with a new state 2 give false at index 0 and an
                    /// insert at index 1.
                    /// </summary>
                    private bool SortTimeStamp(AlarmEntry i_paeNewAlarm, int i_iIndex)
                    {
                        /* sort alarm in list */

                        var uiNewCstate = GetAlarmAckState(i_paeNewAlarm);
                        // Entries in state AT_NORMAL_ACK, or passing
                        // IsAlarmEntryAckedInhibitedOrStatus, are reported as placed without being
                        // inserted, so they never enter the list.
                        if (uiNewCstate == (uint)ALARM_SORT_TYPE.AT_NORMAL_ACK)
                        {
                            return true;
                        }
                        if (IsAlarmEntryAckedInhibitedOrStatus(i_paeNewAlarm))
                        {
                            return true;
                        }
                        AlarmEntry pCurrentAlarm = m_tpaAlarm[i_iIndex];
                        uint uiCurCstate = GetAlarmAckState(pCurrentAlarm);
                        if (uiNewCstate == uiCurCstate)
                        {
                            if (i_paeNewAlarm.m_usAlarmReportType == pCurrentAlarm.m_usAlarmReportType)
                            {
                                if (i_paeNewAlarm.m_ullTimeStamp == pCurrentAlarm.m_ullTimeStamp)
                                {
                                    if (i_paeNewAlarm.m_uiChannel == pCurrentAlarm.m_uiChannel)
                                    {
                                        if (i_paeNewAlarm.m_usAlarmType == pCurrentAlarm.m_usAlarmType)
                                        {
                                            pCurrentAlarm.Copy(i_paeNewAlarm);
                                            return true;
                                        }
                                        if (i_paeNewAlarm.m_usAlarmType > pCurrentAlarm.m_usAlarmType)
                                        {
                                            InsertAlarmInList(i_paeNewAlarm, i_iIndex);
                                            return true;
                                        }
                                    }
                                    else if (i_paeNewAlarm.m_uiChannel < pCurrentAlarm.m_uiChannel)
                                    {
                                        InsertAlarmInList(i_paeNewAlarm, i_iIndex);
                                        return true;
                                    }
                                }
                                else if (i_paeNewAlarm.m_ullTimeStamp > pCurrentAlarm.m_ullTimeStamp)
                                {
                                    // Example: with equal state and report type, current
                                    // timestamps 500 then 300 and a new 400, index 0 returns false
                                    // and index 1 inserts the entry between them.
                                    InsertAlarmInList(i_paeNewAlarm, i_iIndex);
                                    return true;
                                }
                            }
                            else if (i_paeNewAlarm.m_usAlarmReportType < pCurrentAlarm.m_usAlarmReportType)
                            {
                                InsertAlarmInList(i_paeNewAlarm, i_iIndex);
                                return true;
                            }
                        }
                        else if (uiNewCstate < uiCurCstate)
                        {
                            InsertAlarmInList(i_paeNewAlarm, i_iIndex);
                            return true;
                        }
                        return false;
                    }

                    /// <summary>
                    /// Does nothing here. AlarmListWarning declares its own private method with
                    /// this name rather than overriding this one.
                    /// </summary>
                    private void StopCheckWarningsThread()
                    {
                    }

                    /// <summary>
                    /// Returns true only when this call inserted the entry and found no earlier
                    /// entry for the same channel and alarm type. The early returns below all come
                    /// before any insert, so they return false.
                    /// </summary>
                    public virtual bool UpdateAlarmList(AlarmEntry io_paeNewAlarm)
                    {
                        /* Update Alarm List */

                        m_mxAlarm.WaitOne();
                        m_bAddNewItem = false;

                        var wMask = (ushort)(0x0001 << io_paeNewAlarm.m_usAlarmType);
                        bool bChanelWarningListChanged = false;
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            AlarmEntry pCurrentAlarm = m_tpaAlarm[i];
                            if ((pCurrentAlarm.m_uiChannel == io_paeNewAlarm.m_uiChannel) &&
                                (pCurrentAlarm.m_usAlarmType == io_paeNewAlarm.m_usAlarmType))
                            {
                                // The old timestamp is carried over into io_paeNewAlarm unless the
                                // old entry had this type's acknowledge bit set and the new one
                                // does not. With equal bits, or when going from unacknowledged to
                                // acknowledged, the alarm keeps its original time.
                                if (((ushort)pCurrentAlarm.m_usAck & (ushort)wMask) <= ((ushort)io_paeNewAlarm.m_usAck & (ushort)wMask))
                                {
                                    io_paeNewAlarm.m_ullTimeStamp = pCurrentAlarm.m_ullTimeStamp;
                                }
                                RemoveAlarmEntryFromList(ref i);
                                bChanelWarningListChanged = true;
                            }
                            else if (IsAlarmEntryAckedInhibitedOrStatus(pCurrentAlarm))
                            {
                                RemoveChannelFromList(ref i);
                            }
                        }
                        // The queued updates run while the mutex is still held, before the new
                        // entry is placed.
                        UpdateWarningChannels();

                        // An alarm bit that is clear with the acknowledge bit set (the
                        // AT_NORMAL_ACK case) means nothing is stored. The mutex is released
                        // first, and only then is the channel told it is no longer a warning
                        // channel.
                        if (((io_paeNewAlarm.m_usAlarm & (ushort)wMask) <= 0) && ((io_paeNewAlarm.m_usAck & (ushort)wMask) > 0))
                        {
                            m_mxAlarm.ReleaseMutex();
                            var pcChannel = m_pApp.m_pDataServer.GetLocationChannel(io_paeNewAlarm.m_uiChannel);
                            if (pcChannel != null)
                            {
                                pcChannel.WarningChannelIsWarningChannel(false);
                            }

                            return m_bAddNewItem && !bChanelWarningListChanged;
                        }

                        // An entry that would itself be pruned at once is handled the same way and
                        // is not stored.
                        if (IsAlarmEntryAckedInhibitedOrStatus(io_paeNewAlarm))
                        {
                            m_mxAlarm.ReleaseMutex();
                            var pcChannel = m_pApp.m_pDataServer.GetLocationChannel(io_paeNewAlarm.m_uiChannel);
                            if (pcChannel != null)
                            {
                                pcChannel.WarningChannelIsWarningChannel(false);
                            }

                            return m_bAddNewItem && !bChanelWarningListChanged;
                        }
                        for (int i = 0; i < m_tpaAlarm.Count; i++)
                        {
                            if (SortTimeStamp(io_paeNewAlarm, i))
                            {
                                m_mxAlarm.ReleaseMutex();
                                return m_bAddNewItem && !bChanelWarningListChanged;
                            }
                        }
                        // No index accepted the entry, so it is appended at the end; this also
                        // covers an empty list.
                        InsertAlarmInList(io_paeNewAlarm, m_tpaAlarm.Count);
                        m_mxAlarm.ReleaseMutex();
                        return m_bAddNewItem && !bChanelWarningListChanged;
                    }

                    /// <summary>
                    /// Removes by index and lowers the caller's index by one, so the loop's next
                    /// i++ revisits the same slot. Example: removing at 2 from five entries leaves
                    /// four and sets i to 1; i++ gives 2, which now holds the entry that was at 3.
                    /// Index 0 becomes -1 and returns to 0.
                    /// </summary>
                    protected void RemoveAlarmEntryFromList(ref int io_iAlarmIndex)
                    {
                        /* remove alarm from list */

                        m_tpaAlarm.RemoveAt(io_iAlarmIndex);
                        io_iAlarmIndex -= 1;
                    }
                }
            }
        }
    }
}
