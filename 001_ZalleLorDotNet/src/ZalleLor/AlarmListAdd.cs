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
                /// Hides RemoveChannelFromList with a version that skips the channel warning
                /// update, but the base class calls still bind to the base method.
                /// </summary>
                public class AlarmListAdd : AlarmList
                {
                    public AlarmListAdd()
                    {
                        /* constructor */
                    }

                    private void RemoveChannelFromList(ref int io_iAlarmIndex)
                    {
                        /* remove alarm from list */

                        RemoveAlarmEntryFromList(ref io_iAlarmIndex);
                    }
                }
            }
        }
    }
}
