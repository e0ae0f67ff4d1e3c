/*
 * Row of two integers; the Priority property maps to the column named Number.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class MulticastGeneral
		{
		[ColumnName("Number")]
		public int Priority { get; set; }
		[ColumnName("IntervalTime")]
		public int IntervalTime { get; set; }
		}
}
