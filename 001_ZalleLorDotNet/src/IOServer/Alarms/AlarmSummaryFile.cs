/*
 * Stores the file name and number of history items passed to the constructor in two private
 * fields.
 */
namespace ZalleLor.DotNet.IOServer.Alarms
{
    public class AlarmSummaryFile
    {
        private string m_strFileName;
        private uint m_uiHistoryFileItems;

        public AlarmSummaryFile(string i_strFileName, uint i_uiHistoryItems)
        {
            m_strFileName = i_strFileName;
            m_uiHistoryFileItems = i_uiHistoryItems;
        }
    }
}
