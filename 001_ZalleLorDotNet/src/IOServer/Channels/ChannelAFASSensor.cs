using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Channels {
	public class ChannelAFASSensor : Channel {
		/// <summary>
		/// Sets the inherited config's nChannelType to CHAN_AFASSENSOR, overriding whatever the base
		/// Channel constructor left there.
		/// </summary>
		public ChannelAFASSensor() {
			m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_AFASSENSOR;
		}
	}
}
