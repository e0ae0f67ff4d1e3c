/*
 * Holds a single symbol string and no logic.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class PAL1131SymbolAlias
		{
		public string Symbol { get; set; }
		}
}
