/*
 * Plain data record with no logic. It pairs a source variable (XP number, name, CRC, address, type
 * and size) with a destination variable (XP number, name, CRC and address).
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class IEC1131MemListItem
		{
		public int Number { get; set; }
		public int PALID { get; set; }
		public int TXPrio { get; set; }
		public int MCGroup { get; set; }
		public int SrcXPNumber { get; set; }
		public string SrcVarName { get; set; }
		public int SrcVarCRC { get; set; }
		public int SrcVarAddr { get; set; }
		public string SrcVarType { get; set; }
		public int SrcVarSize { get; set; }
		public int DstXPNumber { get; set; }
		public string DstVarName { get; set; }
		public int DstVarCRC { get; set; }
		public int DstVarAddr { get; set; }
		}
}
