/*
 * Describes one link between a local channel and a remote one. Its helpers pack each end into a
 * channel number and turn MGNumber into an MGAddress through MGAddressHelpers.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class RXPItem
		{
		public int LinkNumber { get; set; }
		public int XProcessorNumber { get; set; }
		public int NumberInList { get; set; }
		public int Board { get; set; }
		public int Channel { get; set; }
		public int ChannelItemType { get; set; }
		public int XProcessorNrTo { get; set; }
		public int BoardTo { get; set; }
		public int ChannelTo { get; set; }
		public int WhereUsed { get; set; }
		public int MGNumber { get; set; }
		public int TxPriority { get; set; }

		public MGAddress GetMulticastGroup()
			{
			return MGAddressHelpers.GetGroupNumberToAddress(MGNumber);
			}

		/// <summary>
		/// Same packing as ChannelSetting.Number, e.g. XP 4, board 0, channel 12 gives 4012.
		/// </summary>
		public int GetLocalChannel()
			{
			return (XProcessorNumber * 1000) + (Board * 100) + Channel;
			}

		public int GetRemoteChannel()
			{
			return (XProcessorNrTo * 1000) + (BoardTo * 100) + ChannelTo;
			}
		}
}
