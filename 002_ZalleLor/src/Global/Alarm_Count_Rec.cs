/*
 * Text records for one channel. CHANTEXTRECORD holds tag, description, value, unit and limit
 * texts, plus a numeric range and format bytes. It creates its status and intended-response
 * holders in field initializers, so both exist as soon as the record does.
 */
namespace ZalleLor.Global
{
	public class CHANTEXTRECORD
		{
		public string szTag;
		public string szReportType;
		public string szDesc;
		public string		szValue;
		public string		szUnits;
		public string		szLimits;
		public STATUSTEXTCLRECORD structStatus = new STATUSTEXTCLRECORD();
		public INTENDEDRESPTEXTCLRECORD structIntResponse = new INTENDEDRESPTEXTCLRECORD();
        public double dblEnginLow;
        public double dblEnginHigh;
        public byte unChannelType;
        public byte unPointType;
        public sbyte nTypeLimit;
        public byte bChannelHandle;
        public byte bAlarmDelayUnitMinutes;
        public byte bUseSpecialFormat;
        public byte unNrDecimals;
        }


	public class STATUSTEXTCLRECORD
		{
		public string[] szStatus;
		public byte[] arunStatusColorIndex;


		/// <summary>
		/// Same shape as STATUSTEXTCLRECORDIO, but with byte colour indexes instead of uint
		/// colours.
		/// </summary>
		public STATUSTEXTCLRECORD()
			{
			szStatus = new string[4];
			arunStatusColorIndex = new byte[4];
			}
        }

	public class INTENDEDRESPTEXTCLRECORD
		{
		public string[] szIntendedResp;

		public INTENDEDRESPTEXTCLRECORD()
			{
			szIntendedResp = new string[3];
			}
        }
}
