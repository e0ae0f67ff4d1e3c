/*
 * Alarm sort codes pairing alarm or normal state with acknowledgement, numbered zero to three.
 */
namespace ZalleLor.DotNet.IOServer.Alarms
{
	public enum ALARM_SORT_TYPE
	{
		AT_NORMAL_ACK = 0,
		AT_ALARM_NOACK = 1,
		AT_NORMAL_NOACK = 2,
		AT_ALARM_ACK = 3
	}
}
