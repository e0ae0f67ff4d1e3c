/*
 * Pairs one summary text line with its time, both stored as given; the class does nothing beyond
 * construction.
 */
using System;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    public class SummaryItem
    {
        public String m_strSummaryLine;
        public DateTime m_tmTime;

        public SummaryItem(String i_strSummaryLine, DateTime i_tmTime)
        {
            this.m_strSummaryLine = i_strSummaryLine;
            this.m_tmTime = i_tmTime;
        }

        ~SummaryItem()
        {

        }
    }
}
