/*
 * Status-text access for the IO server: GetStatusTexts returns null for every index and
 * SetConfigStatusTexts stores nothing.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer
{
    public class StatusText
    {
        public DATASERVERCONFIG GetStatusTexts(uint i_uiStatusTextIndex)
        {
            return null;
        }


        public void SetConfigStatusTexts(DATASERVERCONFIG i_pdsc, uint i_uiStatusTextIndex)
        {
        }
    }
}
