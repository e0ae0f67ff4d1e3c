using ZalleLor.Global;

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
                    /// The entry's channel is a system diagnostic channel and shares a group with
                    /// the request.
                    /// </summary>
                    private bool IsSystemDiagnosticAndInGroup(GROUPS_INUSE i_pgiAlarmGroups, AlarmEntry i_paeNewAlarm)
                    {
                        /* test if channel is a diagnostic channel in group */

                        if (i_paeNewAlarm == null)
                        {
                            return false;
                        }
                        var pChannel = m_pApp.m_pDataServer.GetLocationChannel(i_paeNewAlarm.m_uiChannel);
                        return pChannel != null && pChannel.IsChannelSystemDiagnostic() && IsChannelInGroup(i_pgiAlarmGroups, i_paeNewAlarm);
                    }
                }
            }
        }
    }
}
