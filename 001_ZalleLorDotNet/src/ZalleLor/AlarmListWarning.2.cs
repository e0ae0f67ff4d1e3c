using System.Collections.Generic;
using System.Linq;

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
                            m_pApp.m_pDataServer.GetLocationChannel(uiChannel)?.WarningChannelIsAlarmChannel();
                        }
                        return (uint)aruiChannels.Count;
                    }
                }
            }
        }
    }
}
