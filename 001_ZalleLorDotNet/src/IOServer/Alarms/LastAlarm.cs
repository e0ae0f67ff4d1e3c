/*
 * Keeps a long-term history of alarm entries for AlarmServer, storing a copy of each added alarm
 * at the front of one list. Adding and reading both lock that list, so an AddAlarm from another
 * thread cannot change it while a read takes its filtered copy. Paging, counting and the time
 * stamp bounds are then worked out on that copy outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    /// <summary>
    /// Holds the long-term alarm state: the alarms kept, newest first.
    /// </summary>
    public class LastAlarm
    {
        public struct LAST_ALARM_GETALARMS
        {
            public uint uiLowestChannelNr;
            public uint uiHighestChannelNr;
            public uint dwMaxAlarmList;
        }
        public struct LAST_ALARM_REMOVEALARMS
        {
            public bool bRemoveAll;
        }

        public LastAlarm()
        {
            this.m_pApp = IOServerApp.Instance;
            this.m_tmOldestAlarm = new DateTime();
            this.m_tmNewestAlarm = new DateTime();
            /* Thread will always be started at power up */
            this.m_bForceCreateLastAlarmsFile = false;
            this.m_bForceHandleLastAlarmsUpdate = false;
            this.m_bForceRemoveLastAlarmsUpdate = false;
            this.m_bThreadHandleLastAlarms = false;
            this.m_dwThreadRunTimer = 0;
        }

        private DateTime m_tmOldestAlarm;
        private DateTime m_tmNewestAlarm;
        private bool m_bForceCreateLastAlarmsFile;
        private bool m_bForceHandleLastAlarmsUpdate;
        private bool m_bForceRemoveLastAlarmsUpdate;
        private bool m_bThreadHandleLastAlarms;
        private uint m_dwThreadRunTimer;
        private IOServerApp m_pApp;

        private List<AlarmEntry> m_tpaLastAlarms = new List<AlarmEntry>();

        public const bool FALSE = false;
        public const bool TRUE = true;

        public void AddAlarm(AlarmEntry i_aeAlarm)
        {
            AlarmEntry aeAlarm = new AlarmEntry();
            aeAlarm.Copy(i_aeAlarm);
            lock (this.m_tpaLastAlarms)
            {
                // Index 0 puts the most recently added alarm first, which is the order pages are
                // served in.
                this.m_tpaLastAlarms.Insert(0, aeAlarm);
            }
        }

        /// <summary>
        /// Pages through the kept alarms of the channels from i_uiLowestChannelNr to
        /// i_uiHighestChannelNr and between the given time stamps (0 leaves a bound open). The time
        /// stamps come back as those of the oldest and the newest alarm that matched.
        /// </summary>
        public bool GetAlarmList(uint i_uiStart, uint i_uiNumber, ref ulong io_pullBeginAlarm, ref ulong io_pullEndAlarm, uint i_uiLowestChannelNr, uint i_uiHighestChannelNr, ref ALARM_COUNT_LIST_RECORD o_paclrListCount, ALARMDATARECORD[] o_aradrAlarm)
        {
            // Copied into locals because C# does not let a lambda capture ref parameters.
            ulong ullBegin = io_pullBeginAlarm;
            ulong ullEnd = io_pullEndAlarm;
            List<AlarmEntry> tpaAlarms;
            lock (this.m_tpaLastAlarms)
            {
                // A high channel bound or time bound of 0 means no limit, while the low channel
                // bound always applies and 0 admits every channel. Example: low 100, high 0, begin
                // 0 and end 5000 keep channels from 100 upward stamped at or before 5000.
                tpaAlarms = this.m_tpaLastAlarms.Where(a => a.m_uiChannel >= i_uiLowestChannelNr
                                                        && (i_uiHighestChannelNr == 0 || a.m_uiChannel <= i_uiHighestChannelNr)
                                                        && (ullBegin == 0 || a.m_ullTimeStamp >= ullBegin)
                                                        && (ullEnd == 0 || a.m_ullTimeStamp <= ullEnd)).ToList();
            }

            ALARM_COUNT_LIST_RECORD aclrListCount = new ALARM_COUNT_LIST_RECORD();
            aclrListCount.dwMaxItemsInUse = (uint)tpaAlarms.Count;
            aclrListCount.acrListCount.uiNrOfAlarms = (uint)tpaAlarms.Count;
            // The counts cover the whole filtered set, while at most i_uiNumber records from index
            // i_uiStart are copied; a start past the end copies none.
            for (int i = (int)i_uiStart; i < tpaAlarms.Count && aclrListCount.dwValidRecords < i_uiNumber; i++)
            {
                tpaAlarms[i].GetAlarmDetails(ref o_aradrAlarm[aclrListCount.dwValidRecords]);
                aclrListCount.dwValidRecords++;
            }
            o_paclrListCount = aclrListCount;

            // The bounds are overwritten only when something matched, so an empty result leaves
            // the caller's values as sent.
            if (tpaAlarms.Count > 0)
            {
                io_pullBeginAlarm = tpaAlarms.Min(a => a.m_ullTimeStamp);
                io_pullEndAlarm = tpaAlarms.Max(a => a.m_ullTimeStamp);
            }
            return true;
        }
    }
}
