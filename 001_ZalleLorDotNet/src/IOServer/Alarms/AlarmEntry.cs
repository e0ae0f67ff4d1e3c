/*
 * Holds one alarm record for a channel: a timestamp, the report type, the alarm type and two bit
 * sets, m_usAlarm and m_usAck, which AlarmList tests with the mask 1 shifted by the alarm type.
 * Copy duplicates all six fields so that AlarmList can store its own instance. The two
 * GetAlarmDetails overloads export channel, report type, alarm type and a timestamp into
 * caller-owned records, leaving the alarm and acknowledge bits out.
 */
using ZalleLor.Global;

namespace ZalleLor
{
    namespace DotNet
    {
        namespace IOServer
        {
            namespace Alarms
            {
                public partial class AlarmEntry
                {
                    public ulong m_ullTimeStamp;
                    public uint m_uiChannel;
                    public ushort m_usAlarmReportType; // ALARM_REPORT_TYPE
                    public ushort m_usAlarmType;
                    /// <summary>
                    /// Alarm state bits; AlarmList reads the bit 1 &lt;&lt; m_usAlarmType and also
                    /// tests the fixed masks 768, 64 and 512.
                    /// </summary>
                    public ushort m_usAlarm;
                    /// <summary>
                    /// Acknowledge bits, read with the same per-type mask; AlarmList sets this to
                    /// 115 when it clears a record.
                    /// </summary>
                    public ushort m_usAck;

                    public AlarmEntry()
                    {
                        /* constructor */

                        m_ullTimeStamp = 0;
                        m_uiChannel = 0;
                        m_usAlarmReportType = 0;
                        m_usAlarmType = 0;
                        m_usAck = 0;
                        m_usAlarm = 0;
                    }

                    ~AlarmEntry()
                    {
                    }

                    /// <summary>
                    /// Copies every field from the given entry; a null argument throws.
                    /// </summary>
                    public void Copy(AlarmEntry i_paeAlarm)
                    {
                        m_ullTimeStamp = i_paeAlarm.m_ullTimeStamp;
                        m_uiChannel = i_paeAlarm.m_uiChannel;
                        m_usAlarmReportType = i_paeAlarm.m_usAlarmReportType;
                        m_usAlarmType = i_paeAlarm.m_usAlarmType;
                        m_usAck = i_paeAlarm.m_usAck;
                        m_usAlarm = i_paeAlarm.m_usAlarm;
                    }

                    /// <summary>
                    /// Only four fields are written; any other fields of the record keep what the
                    /// caller put there.
                    /// </summary>
                    public void GetAlarmDetails(ref ALARMDATARECORD o_padrAlarms)
                    {
                        /* alarm details */

                        o_padrAlarms.uiChannel = m_uiChannel;
                        o_padrAlarms.usAlarmReportType = m_usAlarmReportType;
                        o_padrAlarms.usAlarmType = m_usAlarmType;
                        o_padrAlarms.ullTimeStamp = m_ullTimeStamp;
                    }

                    public void GetAlarmDetails(ref ALARMDATARECORDIO o_padrAlarms, bool i_bUseLT)
                    {
                        /* alarm details UCB */

                        o_padrAlarms.uiChannel = m_uiChannel;
                        o_padrAlarms.usAlarmReportType = m_usAlarmReportType;
                        o_padrAlarms.usAlarmType = m_usAlarmType;
                        // When set, the timestamp comes from MakeLocalTime instead of the stored
                        // m_ullTimeStamp.
                        if (i_bUseLT)
                        {
                            o_padrAlarms.ullTimeStamp = MakeLocalTime();
                        }
                        else
                        {
                            o_padrAlarms.ullTimeStamp = m_ullTimeStamp;
                        }
                    }
                }
            }
        }
    }
}
