using System;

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
                    /// <summary>
                    /// The time stamp (UTC seconds since 1970) moved to the local time of that
                    /// moment.
                    /// </summary>
                    public ulong MakeLocalTime()
                    {
                        DateTime dtUtc = DateTimeOffset.FromUnixTimeSeconds((long)m_ullTimeStamp).UtcDateTime;
                        return (ulong)((long)m_ullTimeStamp + (long)TimeZoneInfo.Local.GetUtcOffset(dtUtc).TotalSeconds);
                    }
                }
            }
        }
    }
}
