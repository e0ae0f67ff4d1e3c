/*
 * Holds one board's setup row for an XP. Set36DIDefault fills a default entry from the XP and
 * board indexes, and gives board 0 a different type and hardware id than every other board.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class BoardSetting
		{
		public int Number { get; set; }
		public int LinkNumber { get; set; }
		public int XProcessorNumber { get; set; }
		public int BoardNumber { get; set; }
		public int BoardType { get; set; }
		public string BoardName { get; set; }
		public string Comment { get; set; }
		public string MapName {get;set; }
		public bool Disable { get; set; }
		public int DiagnosticLink { get; set; }
		public int CopyOfNr { get; set; }
		public int HwID { get; set; }
		public int SwID { get; set; }

		public void Set36DIDefault(int xpNumber, int boardNumber)
			{
			// Packs both indexes into one number, e.g. XP 3, board 2 gives 32.
			this.Number				= (xpNumber * 10) + boardNumber;
			this.LinkNumber			= 1;
			this.XProcessorNumber	= xpNumber;
			this.BoardNumber		= boardNumber;
			this.BoardType			= boardNumber == 0 ? 6049800 : 255;
			this.BoardName			= "X";
			this.MapName			= "---";
			this.HwID				= boardNumber == 0 ? (int)ENUM_IOBOARD_IOTYPE.EN_IT_XP_2E : (int)ENUM_IOBOARD_IOTYPE.IT_VIRT_BOARD;
			this.SwID				= 0;
			}
		}
}
