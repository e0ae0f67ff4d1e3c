using System.Collections.Generic;
using System.Linq;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.Global;

namespace ZalleLor
{
    namespace DotNet
    {
        namespace IOServer
        {
            namespace Alarms
            {
                public partial class AlarmListWarning
                {
                    /// <summary>
                    /// A channel with more than one warning in the list (a main and a very limit)
                    /// is reported as an alarm from then on, until WarningChannelIsWarningChannel
                    /// resets it. Returns the number of such channels.
                    /// </summary>
                    private uint CheckWarnings()
                    {
                        /* check warnings */

                        m_mxAlarm.WaitOne();
                        List<uint> aruiChannels = m_tpaAlarm.GroupBy(a => a.m_uiChannel)
                                                            .Where(g => g.Count() > 1)
                                                            .Select(g => g.Key)
                                                            .ToList();
                        m_mxAlarm.ReleaseMutex();

                        foreach (uint uiChannel in aruiChannels)
                        {
                            Channel pChannel = m_pApp.m_pDataServer.GetLocationChannel(uiChannel);
                            if (pChannel == null)
                            {
                                continue;
                            }
                            pChannel.WarningChannelIsAlarmChannel();

                            // Its entries are alarms now: they enter the lists anew under their
                            // new report type, and this list drops them as mismatched. They carry
                            // the channel's status and ack of now, as the channel may have
                            // returned or been acknowledged since they were listed.
                            m_mxAlarm.WaitOne();
                            List<AlarmEntry> tpaEntries = m_tpaAlarm.Where(a => a != null && a.m_uiChannel == uiChannel)
                                                                    .Select(a => { AlarmEntry aeCopy = new AlarmEntry(); aeCopy.Copy(a); return aeCopy; })
                                                                    .ToList();
                            m_mxAlarm.ReleaseMutex();
                            CHANNELVALUERECORD cvrStatus = new CHANNELVALUERECORD();
                            pChannel.GetChannelDisplayData(ref cvrStatus);
                            foreach (AlarmEntry aeAlarm in tpaEntries)
                            {
                                aeAlarm.m_usAlarm = cvrStatus.usStatus;
                                aeAlarm.m_usAck = cvrStatus.usAck;
                                aeAlarm.m_usAlarmReportType = pChannel.GetAlarmReportType(aeAlarm.m_usAlarmType);
                                m_pApp.m_pAlarmServer.UpdateAlarmList(aeAlarm);
                            }
                        }
                        CheckForDeletedChannelsInList();
                        return (uint)aruiChannels.Count;
                    }
                }
            }
        }
    }
}
