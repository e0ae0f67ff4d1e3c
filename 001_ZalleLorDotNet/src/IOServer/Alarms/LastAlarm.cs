using System;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    /// <summary>
    /// Holds the long-term alarm state; only construction is defined here.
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

        public const bool FALSE = false;
        public const bool TRUE = true;
    }
}
