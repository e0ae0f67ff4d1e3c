/*
 * Moves a pulse channel through a small state cycle driven by its record value. While free, a
 * nonzero value marks it received. Once the state is PUS_1131PROCESS, the value is cleared and the
 * channel returns to free.
 */
namespace ZalleLor.DotNet.IOServer.Channels
{
	internal class AnalogPulseChannel : ChannelAnalogIn
	{
		private _POINTDATAFLAG_PULSEUPDATESTATES status;

		public void UpdatePulseStatus()
		{
			// A zero value while free leaves the state unchanged, and the early return stops the
			// clearing branch from also running in the same call.
			if (this.status == _POINTDATAFLAG_PULSEUPDATESTATES.PUS_FREE && this.channelDataRecord.Value != 0)
			{
				this.status = _POINTDATAFLAG_PULSEUPDATESTATES.PUS_ETHRECEIVE;
				return;
			}
			if (this.status == _POINTDATAFLAG_PULSEUPDATESTATES.PUS_1131PROCESS)
			{
				if (this.status == _POINTDATAFLAG_PULSEUPDATESTATES.PUS_1131PROCESS)
				{
					// Both the record value and the configured channel value are zeroed, so either
					// read afterwards gives 0 before the state goes back to free.
					this.channelDataRecord.Value = 0;
					m_structChConfig.cvrChannelValue.dblValue = 0.0;
					this.status = _POINTDATAFLAG_PULSEUPDATESTATES.PUS_FREE;
				}
			}
		}

		private enum _POINTDATAFLAG_PULSEUPDATESTATES
		{
			PUS_FREE,
			PUS_ETHRECEIVE,
			PUS_DI_SET_PROCESS,
			PUS_1131PROCESS,
			PUS_RESET,
			PUS_DI_RESET_PROCESS
		}
	}
}
