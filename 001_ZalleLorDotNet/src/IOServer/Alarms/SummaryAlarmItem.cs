/*
 * Wraps one extended alarm data record, stored as given to the constructor; the finalizer does
 * nothing.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    public class SummaryAlarmItem
    {
        public ZalleLor.Global.ALARMDATARECORDEXT m_structAlarm;

        public SummaryAlarmItem(ZalleLor.Global.ALARMDATARECORDEXT i_structAlarm)
        {
            this.m_structAlarm = i_structAlarm;
        }
        ~SummaryAlarmItem()
        {
        }
    }
}
