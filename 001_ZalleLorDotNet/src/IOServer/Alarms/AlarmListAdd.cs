using ZalleLor.Global;

namespace ZalleLor
{
    namespace DotNet
    {
        namespace IOServer
        {
            namespace Alarms
            {
                /// <summary>
                /// Overrides RemoveChannelFromList with a version that skips the channel warning
                /// update.
                /// </summary>
                public class AlarmListAdd : AlarmList
                {
                    public AlarmListAdd()
                    {
                        /* constructor */
                    }

                    protected override void RemoveChannelFromList(ref int io_iAlarmIndex)
                    {
                        /* remove alarm from list */

                        RemoveAlarmEntryFromList(ref io_iAlarmIndex);
                    }
                }
            }
        }
    }
}
