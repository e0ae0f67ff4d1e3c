/*
 * Row of one channel pool entry. Each m_-prefixed property is tied by ColumnName to a column of
 * the same name without the prefix.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class SetupChannelPool
		{
		[ColumnName("XProcessorNumber")]
		public int m_XProcessorNumber { get; set; }
		[ColumnName("PullNumber")]
		public int m_PullNumber { get; set; }
		[ColumnName("ChannelNumber")]
		public int m_ChannelNumber { get; set; }
		[ColumnName("Channel")]
		public int m_Channel { get; set; }
		[ColumnName("Limit_Bias")]
		public int m_Limit_Bias { get; set; }
		[ColumnName("Bias")]
		public bool m_Bias { get; set; }
		}
}
