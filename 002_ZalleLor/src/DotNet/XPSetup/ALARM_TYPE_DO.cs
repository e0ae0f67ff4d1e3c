namespace ZalleLor.DotNet.XPSetup
{
	/// <summary>
	/// What a digital output with a channel pool checks its pool for (ChannelSetting.AlarmType).
	/// </summary>
	public enum ALARM_TYPE_DO
	{
		ALARM_DO_LIMIT = 0,
		ALARM_DO_LSDETECT = 1,
		ALARM_DO_DANGERHIGH = 2,
		ALARM_DO_DANGERLOW = 3,
		ALARM_DO_TRIPHIGH = 4,
		ALARM_DO_TRIPLOW = 5,
		ALARM_DO_WARNING_HIGH = 6,
		ALARM_DO_WARNING_LOW = 7
	}
}
