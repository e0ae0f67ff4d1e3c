/*
 * Holds the settings of one XProcessor. Each m_-prefixed property carries a ColumnName attribute
 * naming its column without the prefix, while three public bool fields hold change flags.
 * SetVirtualXPDefaultSetting fills a virtual processor entry from an XP number and a board count.
 * Its numbering lines up with BoardSetting, whose board 0 gets a number equal to this m_Number.
 */
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class XProcessorSetting
	{
		[ColumnName("Number")]
		public int m_Number { get; set; }
		[ColumnName("LinkNumber")]
		public int m_LinkNumber { get; set; }
		[ColumnName("Type")]
		public int m_Type { get; set; }
		[ColumnName("XProcessorNumber")]
		public int m_XProcessorNumber { get; set; }
		[ColumnName("NumberOfBoards")]
		public int m_NumberOfBoards { get; set; }
		[ColumnName("TypeProtocol")]
		public int m_TypeProtocol { get; set; }
		[ColumnName("Disable")]
		public bool m_Disable { get; set; }
		[ColumnName("UseOrderPrinter")]
		public bool m_UseOrderPrinter { get; set; }
		[ColumnName("ComPort")]
		public int m_ComPort { get; set; }
		[ColumnName("ProtocolList")]
		public string m_ProtocolList { get; set; }
		[ColumnName("MasterClockUpdate")]
		public bool m_MasterClockUpdate { get; set; }
		[ColumnName("UseLocalTime")]
		public bool m_UseLocalTime { get; set; }
		[ColumnName("IPAddress")]
		public string m_IPAddress { get; set; }
		[ColumnName("Port")]
		public int m_Port { get; set; }
		/// <summary>
		/// These column names begin with a digit, which a C# identifier may not, and the attribute
		/// is what carries them.
		/// </summary>
		[ColumnName("1131_CycleTime")]
		public int m_1131_CycleTime { get; set; }
		[ColumnName("CopyOfNr")]
		public int m_CopyOfNr { get; set; }
		[ColumnName("StatusTextNr")]
		public int m_StatusTextNr { get; set; }
		[ColumnName("XPName")]
		public string m_XPName { get; set; }
		[ColumnName("CreateAutoTag")]
		public string m_CreateAutoTag { get; set; }
		[ColumnName("1131_UseLocalNr")]
		public bool m_1131_UseLocalNr { get; set; }
		[ColumnName("VirtualXP")]
		public bool m_VirtualXP { get; set; }
		[ColumnName("UseRange")]
		public bool m_UseRange { get; set; }
		[ColumnName("RangeFrom")]
		public int m_RangeFrom { get; set; }
		[ColumnName("RangeTo")]
		public int m_RangeTo { get; set; }
		[ColumnName("UseMiniGuard")]
		public bool m_UseMiniGuard { get; set; }
		[ColumnName("RetainIntervalTime")]
		public int m_RetainIntervalTime { get; set; }
		[ColumnName("LabelText1")]
		public string m_LabelText1 { get; set; }
		[ColumnName("LabelText1_Alt")]
		public string m_LabelText1_Alt { get; set; }
		[ColumnName("LabelText2")]
		public string m_LabelText2 { get; set; }
		[ColumnName("LabelText2_Alt")]
		public string m_LabelText2_Alt { get; set; }
		[ColumnName("LabelText3")]
		public string m_LabelText3 { get; set; }
		[ColumnName("LabelText3_Alt")]
		public string m_LabelText3_Alt { get; set; }
		[ColumnName("LabelText4")]
		public string m_LabelText4 { get; set; }
		[ColumnName("LabelText4_Alt")]
		public string m_LabelText4_Alt { get; set; }
		[ColumnName("1131_CodeSize")]
		public int m_1131_CodeSize { get; set; }
		[ColumnName("1131_RAMSize")]
		public int m_1131_RAMSize { get; set; }
		[ColumnName("BackupProc")]
		public int m_BackupProc { get; set; }
		[ColumnName("VLANMode")]
		public bool m_VLANMode { get; set; }
		[ColumnName("Use1131IOSList")]
		public bool m_Use1131IOSList { get; set; }
		[ColumnName("RunsAtPCName")]
		public string m_RunsAtPCName { get; set; }
		[ColumnName("MapName")]
		public string m_MapName { get; set; }


		/// <summary>
		/// is true if XP configuration has been changed
		/// </summary>
		[ColumnName("bUpdateFromPAL")]
		public bool m_bConfigChange;

		/// <summary>
		/// is true if 1131 list has been changed and have to be wrote to XPSystem file
		/// </summary>
		[ColumnName("bConfigIEC1131Change")]
		public bool m_bConfigIEC1131Change;

		/// <summary>
		/// is true if regarding to PAL1131 files, lists (bindings, free text list...)
		/// should be updated.
		/// </summary>
		[ColumnName("bUpdateFromPAL")]
		public bool m_bUpdateFromPAL;

		/// <summary>
		/// Writes only the members listed below, and all others keep their current values. On a
		/// fresh instance, m_Disable, m_TypeProtocol, the label texts and the three change flags
		/// stay false, zero or null.
		/// </summary>
		public void SetVirtualXPDefaultSetting(int xpNumber, int numberOfBoards)
			{
			m_MapName = "VirualProcessors";
			// XP number times ten, e.g. XP 3 gives 30, the same value BoardSetting.Set36DIDefault
			// gives board 0 of that XP.
			m_Number = xpNumber * 10;
			m_LinkNumber = 1;
			m_XProcessorNumber = xpNumber;
			m_Type = 10;
			// One more than the count passed in, e.g. 3 gives 4.
			m_NumberOfBoards = numberOfBoards + 1;
			m_ComPort = 2;
			// Builds the address text with the XP number as its last part, e.g. XP 7 ends in ".7".
			m_IPAddress = string.Format("192.168.1.{0}", xpNumber);
			m_Port = 502;
			m_1131_CycleTime = 100;
			m_XPName = "Proc";
			// Stored as the literal token string; nothing in this method replaces the tokens.
			m_CreateAutoTag = "<XP><B><CH>";
			m_VirtualXP = true;
			m_RetainIntervalTime = 5;
			m_RunsAtPCName = "Server_1";
			}
		}
}
