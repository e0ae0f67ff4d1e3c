/*
 * Keeps the alarm state of the IO server: five alarm lists keyed by report type, an inhibit tree,
 * a skip list, an unavailable list and a long-term list that is built on first use. A new alarm
 * goes through UpdateAlarmList into list 0 and then into the list of its own report type, so list
 * 0 receives every alarm passed in. Channel removal and pruning of deleted channels fan out over
 * all these containers. GetAlarmXXXList routes a paging request either to one of the five
 * report-type lists or, for higher type codes, to the inhibit, skip, unavailable, diagnostic or
 * long-term lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalleLor.Global;
using ZalleLor.DotNet.IOServer.Channels;
using Libs.PraxisLogger;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    public class AlarmServer
    {
        /// <summary>
        /// Flag byte that is 1 while the GEA is set active and 0 otherwise; written by SetGEA,
        /// cleared on acknowledging channel 999 and copied out by GetLastAlarms.
        /// </summary>
        public byte m_nGEA;
        /// <summary>
        /// Copied out together with m_nGEA by GetLastAlarms.
        /// </summary>
        public byte m_nDeadman;
        public string m_strTempFilePath;
        public string m_strAlarmFileName;
        public AlarmEntry m_aeDeadman;
        public AlarmEntry m_aeGEA;
        /// <summary>
        /// Returned by GetLocationChannel for pseudo channel 998, so AcknowledgeChannel reaches it
        /// through that number.
        /// </summary>
        public Channel m_pchChannelDeadman;
        /// <summary>
        /// Returned by GetLocationChannel for pseudo channel 999; acknowledging it through
        /// AcknowledgeChannel also clears m_nGEA.
        /// </summary>
        public Channel m_pchChannelGEA;
        public ALL_ALARMGROUPS m_aagAlarmGroup;

        /// <summary>
        /// Long-term alarm store; stays null until CheckLastAlarm creates it on the first
        /// AddLastAlarm or long-term list request.
        /// </summary>
        private LastAlarm m_plaLastAlarm;
        /// <summary>
        /// Root of the inhibit tree, created with channel 0; its children are the top-level
        /// inhibitors and leaves.
        /// </summary>
        private InhibitList m_pilInhibits;        
        /// <summary>
        /// Alarm lists keyed by report type 0 to 4; key 0 receives every alarm and alone answers
        /// channel lookups, diagnostics and last-alarm requests.
        /// </summary>
        private Dictionary<uint, AlarmList> m_tpaAlarms;
        private SkipList m_pslSkips;
        private UnavailableList m_pulUnavailableList;

        public AlarmServer()
        {
            this.m_aagAlarmGroup = new ALL_ALARMGROUPS();
            this.m_pilInhibits = new InhibitList(0);
            this.m_tpaAlarms = new Dictionary<uint, AlarmList>();            
            this.m_pslSkips = new SkipList();
            this.m_pulUnavailableList = new UnavailableList();
            // Adds keys 0 to 4 in order, which the loops in RemoveChannelInList and
            // CheckForDeletedChannelsInAlarmList rely on, since they read keys 0 to Count-1 by
            // position. Key 0 gets a plain AlarmList, key 3 an AlarmListWarning, and keys 1, 2 and
            // 4 an AlarmListAdd.
            for (uint uiReportType = 0; uiReportType < 5; uiReportType++)
            {
                if (uiReportType == 0)
                {
                    this.m_tpaAlarms.Add(uiReportType, new AlarmList());
                }
                else if(uiReportType == 3)
                {
                    this.m_tpaAlarms.Add(uiReportType, new AlarmListWarning());
                }
                else
                {
                    this.m_tpaAlarms.Add(uiReportType, new AlarmListAdd());
                }
            }           
        }

        /// <summary>
        /// Takes the channel out of the inhibit tree. If the channel was itself an inhibitor, its
        /// node comes back through pnIlNew with the channels it inhibits and is reinserted at the
        /// root in channel order, so those channels stay in the tree instead of being dropped with
        /// it.
        /// </summary>
        public void RemoveInhibitorSetup(uint i_uiChannelNr)
        {       
            InhibitList pnIlNew = null;

            this.m_pilInhibits.ResetGlobalIndex();
            this.m_pilInhibits.RemoveInhibitorSetup(i_uiChannelNr, ref pnIlNew);
            if (pnIlNew != null)
            {
                this.m_pilInhibits.AddOrderly(pnIlNew);
            }
        }

        /// <summary>
        /// Drops the channel from all five report-type lists, the skip list and the unavailable
        /// list; the inhibit tree is left alone here and is handled by RemoveInhibitorSetup.
        /// </summary>
        public void RemoveChannelInList(uint i_uiChannelNr)
        {
            for (int i = 0; i < this.m_tpaAlarms.Count; i++)
            {
                AlarmList prListCurrent = this.m_tpaAlarms[(uint)i];

                if (prListCurrent != null)
                {
                    prListCurrent.RemoveChannelInList(i_uiChannelNr);
                }
            }

            this.m_pslSkips.RemoveChannelInList(i_uiChannelNr);
            this.m_pulUnavailableList.RemoveChannelInList(i_uiChannelNr);
        }

        /// <summary>
        /// Records that i_uiInhibitor inhibits i_uiChannelNr. Search first detaches the channel's
        /// own node if the channel is already an inhibitor, so its subtree is moved under the new
        /// inhibitor rather than duplicated. The tree is then walked for an existing node of the
        /// inhibitor; when none is found, a new inhibitor node is inserted at the root in channel
        /// order with the channel or its subtree under it. Example: on an empty tree,
        /// AddInhibitorSetup(12, 5) creates root child 5, flagged as inhibitor, holding leaf 12.
        /// </summary>
        public void AddInhibitorSetup(uint i_uiChannelNr, uint i_uiInhibitor)
        {
            InhibitList pilList;

			pilList = this.m_pilInhibits.Search(i_uiChannelNr);
            if (pilList != null)
            {
				if (!this.m_pilInhibits.AddInhibitorSetup(i_uiChannelNr, i_uiInhibitor, pilList))
				{
					this.m_pilInhibits.AddOrderly(i_uiInhibitor, pilList);
				}
            }
            else
            {
                if (!this.m_pilInhibits.AddInhibitorSetup(i_uiChannelNr, i_uiInhibitor))
                {
                    this.m_pilInhibits.AddOrderly(i_uiChannelNr, i_uiInhibitor);
                }
			}
		}

        /// <summary>
        /// Prunes channels that no longer exist from every report-type list, the inhibit tree, the
        /// skip list and the unavailable list.
        /// </summary>
        public void CheckForDeletedChannelsInAlarmList()
        {
            for (int i = 0; i < this.m_tpaAlarms.Count; i++)
            {
                AlarmList prListCurrent = this.m_tpaAlarms[(uint)i];

                if (prListCurrent != null)
                {
                    prListCurrent.CheckForDeletedChannelsInList();
                }
            }
            this.m_pilInhibits.CheckForDeletedChannelsInList();
            this.m_pslSkips.CheckForDeletedChannelsInList();
            this.m_pulUnavailableList.CheckForDeletedChannelsInList();
        }

        /// <summary>
        /// Resolves only the two pseudo channel numbers, 998 to the deadman channel and 999 to the
        /// GEA channel; every other number gives null.
        /// </summary>
        public Channel GetLocationChannel(uint i_uiChannelNr)
        {
            switch (i_uiChannelNr)
            {
                case 998:
                    return this.m_pchChannelDeadman;
                case 999:
                    return this.m_pchChannelGEA;
            }

            return null;
        }

        /// <summary>
        /// SkipList reads bit 0x0100 of m_usAlarm to decide whether the channel's skip is added or
        /// removed.
        /// </summary>
        public void ProcessSkip(AlarmEntry i_aeNewChan)
        {
            this.m_pslSkips.AddRemoveSkip(i_aeNewChan);
        }

        public void ProcessUnavailable(AlarmEntry i_aeNewChan)
        {
            this.m_pulUnavailableList.AddRemoveUnavailable(i_aeNewChan);
        }

        /// <summary>
        /// Passes one copy of the alarm to list 0 and, when its report type names a valid list, to
        /// that list too; only list 0's result is returned. Example: report type 3 updates list 0
        /// and then the AlarmListWarning at key 3, while report type 7 fails IsAlarmListValid and
        /// updates list 0 only.
        /// </summary>
        public bool UpdateAlarmList(AlarmEntry i_aeNewAlarm)
        {
            bool bReturn = false;
            AlarmEntry aeTempNewAlarm = new AlarmEntry();

            aeTempNewAlarm.Copy(i_aeNewAlarm);
            if (IsAlarmListValid(0))
            {
                bReturn = this.m_tpaAlarms[0].UpdateAlarmList(aeTempNewAlarm);
                if (this.IsAlarmListValid((uint)aeTempNewAlarm.m_usAlarmReportType))
                {
                    this.m_tpaAlarms[(uint)aeTempNewAlarm.m_usAlarmReportType].UpdateAlarmList(aeTempNewAlarm);
                }
            }

            return bReturn;
        }

        /// <summary>
        /// True when the report type is below the number of lists, which is 5 after construction,
        /// and the list stored there is not null.
        /// </summary>
        public bool IsAlarmListValid(uint i_uiAlarmReportType)
        {
            if ((i_uiAlarmReportType < this.m_tpaAlarms.Count)
                && (this.m_tpaAlarms[(uint)i_uiAlarmReportType] != null))
            {
                return true;
            }

            return false;
        }
         
        /// <summary>
        /// Only list 0 is searched, because it receives every alarm; o_usAlarmType is filled by
        /// that list.
        /// </summary>
        public bool FindChannelInAlarmList(uint i_uiChannelNr, ref ushort o_usAlarmType)
        {
            return (this.m_tpaAlarms[0].FindChannelInAlarmList(i_uiChannelNr, ref o_usAlarmType));
        }

        /// <summary>
        /// Writes the alarm change to the program's log. There are no printers here.
        /// </summary>
        public void AddAlarmToLog(AlarmEntry i_aeNewAlarm, bool i_bReportToAlarm, ref GROUPS_INUSE i_pgiGroups, bool i_bAddAlarmToPrinter)
        {
            Channel pChannel = IOServerApp.Instance.m_pDataServer.GetLocationChannel(i_aeNewAlarm.m_uiChannel);
            // The alarm is on when the bit numbered by m_usAlarmType is set in m_usAlarm. Example:
            // m_usAlarmType 2 tests mask 4, so m_usAlarm 0x0006 logs "on" and 0x0003 logs "off".
            bool bOn = (i_aeNewAlarm.m_usAlarm & (1 << i_aeNewAlarm.m_usAlarmType)) > 0;
            // m_ullTimeStamp is read as Unix seconds and printed in UTC; a channel the data server
            // does not know gives a null tag, which string.Format prints as empty.
            PraxisLogger.Instance.Info(string.Format("Alarm {0:yyyy-MM-dd HH:mm:ss} channel {1} {2} report type {3} {4}",
                DateTimeOffset.FromUnixTimeSeconds((long)i_aeNewAlarm.m_ullTimeStamp).UtcDateTime, i_aeNewAlarm.m_uiChannel,
                pChannel?.m_structChConfig.szTag, i_aeNewAlarm.m_usAlarmReportType, bOn ? "on" : "off"));
        }

        /// <summary>
        /// Serves one page of a list request: records go into o_aradrAlarm, counts into
        /// o_paclrListCount, and the number copied into o_pdwLength. Report types 0 to 4 go to the
        /// alarm lists and higher codes to the special lists below. The custom list codes leave the
        /// switch with an empty count record and length 0 and return true; unknown codes do the
        /// same but return false.
        /// </summary>
        public bool GetAlarmXXXList(uint i_uiReportType, uint i_uiStart, uint i_uiNumber, ref GROUPS_INUSE i_pgiGroups, ref ulong i_pullBeginAlarm, ref ulong i_pullEndAlarm, uint i_uiLowestChannelNr, uint i_uiHighestChannelNr, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ref uint o_pdwLength, ALARMDATARECORD[] o_aradrAlarm)
        {
            bool bStatus = true;

            if ((i_uiReportType >= 0) && (i_uiReportType < 5))
            {
                /* Normal alarm list request */
                GetAlarmList(i_uiReportType, i_uiStart, i_uiNumber, ref i_pgiGroups, ref o_paclrListCount, o_aradrAlarm);
                o_pdwLength = o_paclrListCount.dwValidRecords;
            }
            else
            {
                switch ((ENUM_ALARM_TYPE)i_uiReportType)
                    {
                        case ENUM_ALARM_TYPE.ALARMTYPE_LIST_DIAGNOSTICS:
                            this.m_tpaAlarms[0].GetDiagnAlarmList(i_uiStart, i_uiNumber, i_pgiGroups, ref o_paclrListCount, ref o_aradrAlarm);
                            o_pdwLength = o_paclrListCount.dwValidRecords;
                            return bStatus;
					case ENUM_ALARM_TYPE.ALARMTYPE_LIST_INHIBITS:
                        case ENUM_ALARM_TYPE.ALARMTYPE_LIST_ACTIVEINHIBITS:
                        // Both inhibit codes share this call; only ALARMTYPE_LIST_ACTIVEINHIBITS
                        // makes GetInhibitList keep just the inhibits in force.
                        this.GetInhibitList((i_uiReportType == (uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_ACTIVEINHIBITS ? true : false), i_uiStart, i_uiNumber, ref o_paclrListCount, o_aradrAlarm);
                        o_pdwLength = o_paclrListCount.dwValidRecords;
						    return bStatus;
                        case ENUM_ALARM_TYPE.ALARMTYPE_LIST_SKIPS:
                            this.m_pslSkips.GetSkipList(i_uiStart, i_uiNumber, ref o_paclrListCount, ref o_aradrAlarm);
                            o_pdwLength = o_paclrListCount.dwValidRecords;
                            return bStatus;
                        case ENUM_ALARM_TYPE.ALARMTYPE_LIST_UNAVAILABLE:
                            this.m_pulUnavailableList.GetUnavailableList(i_uiStart, i_uiNumber, ref i_pgiGroups, ref o_paclrListCount, ref o_aradrAlarm);
                            o_pdwLength = o_paclrListCount.dwValidRecords;
                            return bStatus;
                        // Last alarms ignore i_uiStart: list 0 fills the records, and the count
                        // record is rebuilt so that the valid, unacknowledged and in-use counts
                        // all equal the number returned.
                        case ENUM_ALARM_TYPE.ALARMTYPE_LIST_LASTALARMS:
                            {
                                byte nGEA = 0;
                                byte nDeadman = 0;

                                o_paclrListCount = new ALARM_COUNT_LIST_RECORD();
                                this.GetLastAlarms(ref i_pgiGroups, i_uiNumber, ref o_paclrListCount.dwValidRecords, o_aradrAlarm, ref nGEA, ref nDeadman);
                                o_pdwLength = o_paclrListCount.dwValidRecords;
                                o_paclrListCount.acrListCount.uiNrOfUnAckedAlarms = o_paclrListCount.dwValidRecords;
                                o_paclrListCount.dwMaxItemsInUse = o_paclrListCount.dwValidRecords;
                            }
                            return bStatus;

                        case ENUM_ALARM_TYPE.ALARM_TYPE_LONG_TERM:
                            // Creates the long-term store if no alarm has been added yet, so the
                            // request gets an empty page instead of a null access; the begin and
                            // end time stamps come back by reference.
                            this.CheckLastAlarm();
                            bStatus = this.m_plaLastAlarm.GetAlarmList(i_uiStart, i_uiNumber, ref i_pullBeginAlarm, ref i_pullEndAlarm, i_uiLowestChannelNr, i_uiHighestChannelNr, ref o_paclrListCount, o_aradrAlarm);
                            o_pdwLength = o_paclrListCount.dwValidRecords;
                            return bStatus;

                        /* Custom Alarm Lists */
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_1:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_2:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_3:
                            break;

                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_4:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_5:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_6:
                            break;

                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_7:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_8:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_9:
                            break;

                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_10:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_11:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_12:
                            break;

                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_13:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_14:
                            break;
                        case ENUM_ALARM_TYPE.ALARM_TYPE_MY_ALARM_LIST_15:
                            break;

                        default:
                            bStatus = false;
                            break;
                    }

                // Reached only by the custom list codes and unknown codes, which all return an
                // empty count record and length 0.
                o_paclrListCount = new ALARM_COUNT_LIST_RECORD();
                o_pdwLength = 0;
            }

			return bStatus;
        }

        /// <summary>
        /// Flattens the whole inhibit tree, depth first, into a temporary array sized by
        /// GetNrOfInhitorsInList, then copies the page from i_uiStart into o_aradrInhibit. With
        /// i_bActiveInhibit the array is first compacted to the inhibits in force, and
        /// dwMaxItemsInUse becomes that smaller count. Example: 6 entries in the tree, start 4 and
        /// number 10 copy entries 4 and 5 and set dwValidRecords to 2.
        /// </summary>
        public void GetInhibitList(bool i_bActiveInhibit, uint i_uiStart, uint i_uiNumber, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrInhibit)
        {
            ALARMDATARECORD[] paradrInhibit;
            ALARM_COUNT_LIST_RECORD rListCount = new ALARM_COUNT_LIST_RECORD();
            uint uiInhibitorsInList;

            uiInhibitorsInList = this.m_pilInhibits.GetNrOfInhitorsInList();
            paradrInhibit = new ALARMDATARECORD[uiInhibitorsInList];
            if (paradrInhibit != null)
            {
                /* Reset the counters */
                this.m_pilInhibits.ResetGlobalIndex();

                // InhibitList writes from a static index, so the reset just above must come first
                // or the records would land after those of an earlier walk; the result is the
                // number of entries written.
                rListCount.dwMaxItemsInUse = m_pilInhibits.GetInhibitList(paradrInhibit, uiInhibitorsInList);
				if (i_bActiveInhibit)
                {
                    rListCount.dwMaxItemsInUse = (uint)this.m_pilInhibits.GetActiveInhibitList(paradrInhibit, rListCount.dwMaxItemsInUse);
                }

                for (uint uiInhibitCounter = i_uiStart; (rListCount.dwValidRecords < i_uiNumber) && (uiInhibitCounter < rListCount.dwMaxItemsInUse); uiInhibitCounter++)
                {
                    o_aradrInhibit[rListCount.dwValidRecords] = paradrInhibit[uiInhibitCounter];
                    rListCount.dwValidRecords++;
                }
            }
            o_paclrListCount = rListCount;
		}

        /// <summary>
        /// An invalid report type gives an empty count record and leaves o_aradrAlarm untouched.
        /// </summary>
        public void GetAlarmList(uint i_uiReportType, uint i_uiStart, uint i_uiNumber, ref GROUPS_INUSE i_pgiGroups, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm)
        {
            if (this.IsAlarmListValid(i_uiReportType))
                this.m_tpaAlarms[i_uiReportType].GetAlarmList(i_uiStart, i_uiNumber, i_pgiGroups, ref o_paclrListCount, o_aradrAlarm);
            else
                o_paclrListCount = new ALARM_COUNT_LIST_RECORD();
        }

        /// <summary>
        /// Acknowledges the pseudo channels: 999, the GEA, is also reset; 998 is the deadman.
        /// </summary>
        public void AcknowledgeChannel(uint i_uiChannelNr, uint i_uiAck)
        {
            if (i_uiChannelNr == 999)
            {
                this.SetGEA(false);
            }
            // Numbers other than 998 and 999 resolve to null, so for them the call does nothing.
            this.GetLocationChannel(i_uiChannelNr)?.AcknowledgeChannel(i_uiAck);
        }

        public void SetGEA(bool i_bActive)
        {
            this.m_nGEA = (byte)(i_bActive ? 1 : 0);
        }

        /// <summary>
        /// Keeps the alarm in the long-term list.
        /// </summary>
        public void AddLastAlarm(AlarmEntry i_aeAlarm)
        {
            // Must run first: m_plaLastAlarm stays null until this call creates it.
            this.CheckLastAlarm();
            this.m_plaLastAlarm.AddAlarm(i_aeAlarm);
        }

        private void CheckLastAlarm()
        {
            if (this.m_plaLastAlarm == null)
            {
                this.m_plaLastAlarm = new LastAlarm();
            }
        }

        /// <summary>
        /// Copies the GEA and deadman flags out, then passes i_uiNumber and the output array to
        /// list 0, which sets o_pdwLength.
        /// </summary>
        private void GetLastAlarms(ref GROUPS_INUSE i_pgiGroups, uint i_uiNumber, ref uint o_pdwLength, ALARMDATARECORD[] o_paradrAlarm, ref byte o_pnGEA, ref byte o_pnDeadman)
        {
            o_pnGEA = this.m_nGEA;
            o_pnDeadman = this.m_nDeadman;
            this.m_tpaAlarms[0].GetLastAlarms(i_pgiGroups, i_uiNumber, ref o_pdwLength, o_paradrAlarm);
        }
    }    
}
