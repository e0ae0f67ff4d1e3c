namespace ZalleLor
{
    namespace DotNet
    {
        namespace IOServer
        {
            namespace Boards
            {
                /// <summary>
                /// Per-download settings for a board: which state machine drives it, which channel
                /// range is sent and how many tries have been made.
                /// </summary>
                public class BoardDownloadInfo
                {
                    public BoardDownloadState State { get; set; } // define state machine that should be used to download to boards
                    public int FirstChannelFilter { get; set; } // used to filter channel number in download
                    public int LastChannelFilter { get; set; } // used to filter channel number in download
                    /// <summary>
                    /// Count of download attempts for the board; nothing in this class limits or
                    /// resets it.
                    /// </summary>
                    public int BoardTries { get; set; }
                }
            }
        }
    }
}
