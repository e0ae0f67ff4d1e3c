
namespace ZalleLor.DotNet.IOServer.Channels {
	public class ChannelAFASSensor : Channel {
		/// <summary>
		/// Sets the inherited config's nChannelType to 6, overriding whatever the base Channel
		/// constructor left there.
		/// </summary>
		public ChannelAFASSensor() {
			m_structChConfig.nChannelType = 6;
		}
	}
}
