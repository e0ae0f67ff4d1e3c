/*
 * Holds the full setup of one I/O channel as a flat set of properties. SetDIMimicSourceDefault
 * turns an instance into a default channel addressed by XP, board and channel indexes. The channel
 * number it derives uses the same packing that RXPItem uses for its local and remote channels, and
 * it also becomes the tag name. ES_SETUP_LINKEDCHANNEL is a separate plain holder of a channel
 * number and seven ITEM_VALUE members, and is named as the return type of GetLinkedChannel.
 */
using System;
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class ChannelSetting
		{
		public String IntendedRespSF;
		public String IntendedRespSF_Alt;

		public int Number { get; set; }
		public int LinkNumber { get; set; }
		public int XProcessorNumber { get; set; }
		public int BoardNumber { get; set; }
		public int ChannelNumber { get; set; }
		public string TagName { get; set; }
		public string Description { get; set; }
		public string Description_Alt { get; set; }
		public string EngUnits { get; set; }
		public string EngUnits_Alt { get; set; }
		public bool Skip { get; set; }
		public int PrintStatus { get; set; }
		public int StatusText { get; set; }
		public int ChannelType { get; set; }
		public int Sensor { get; set; }
		public int Priority { get; set; }
		public int TypeLimit { get; set; }
		public int Inhibitor { get; set; }
		public int FailDetect { get; set; }
		public double AlarmDelay { get; set; }
		public string AlarmDelayUnit { get; set; }
		public double ScanRate { get; set; }
		public double EnginLow { get; set; }
		public double EnginHig { get; set; }
		public double LimitLow { get; set; }
		public double LimitHig { get; set; }
		public double DeadBand { get; set; }
		public double RateLimit { get; set; }
		public int TableNum { get; set; }
		public int NrOfDec { get; set; }
		public bool NormClosed { get; set; }
		public int OutputType { get; set; }
		public string ChannelList { get; set; }
		public int AlarmType { get; set; }
		public int ActCond { get; set; }
		public int ActType { get; set; }
		public bool NoACKPulse { get; set; }
		public bool PulseOnNext { get; set; }
		public bool NormEner { get; set; }
		public bool EnOnSensfail { get; set; }
		public bool EnOnLampTest { get; set; }
		public int FromChannel { get; set; }
		public int Groups1 { get; set; }
		public int Groups2 { get; set; }
		public int Groups3 { get; set; }
		public int Groups4 { get; set; }
		public int Groups5 { get; set; }
		public int Groups6 { get; set; }
		public int Groups7 { get; set; }
		public int Groups8 { get; set; }
		public int Report { get; set; }
		public double Deviation { get; set; }
		public int InputType { get; set; }
		public int ColdJunction { get; set; }
		public double AfterInhibitor { get; set; }
		public string AfterInhibitorUnit { get; set; }
		public int FailDetectNumber { get; set; }
		public int RemoteDataNumber { get; set; }
		public int RemoteDataNumberEx { get; set; }
		public string RemoteDataAddressEx { get; set; }
		public string RemoteDataAddress { get; set; }
		public double OffsetTwoWire { get; set; }
		public string DisplayFormat { get; set; }
		public int PotMeter { get; set; }
		public bool SetOutputFailSafe { get; set; }
		public double OutputFailSafeValue { get; set; }
		public bool UseFormula { get; set; }
		public double FactorA { get; set; }
		public double FactorB { get; set; }
		public bool NoRecalcFormula { get; set; }
		public bool RetainValue { get; set; }
		public double ValueRetain { get; set; }
		public double ValueDefault { get; set; }
		public bool FailDetectAsStatus { get; set; }
		public double PrintLogDeviation { get; set; }
		public int MinEventTimeout { get; set; }
		public int ROCChannel { get; set; }
		public String IntendRespLow { get; set; }
		public String IntendRespLow_Alt { get; set; }
		public String IntendRespHigh { get; set; }
		public String IntendRespHigh_Alt { get; set; }
		public int TxPriority { get; set; }
		public int LockingLevel { get; set; }

		/// <summary>
		/// Writes only the members listed below, and every other member keeps what it already held.
		/// On a fresh instance, strings such as Description and EngUnits stay null and numbers such
		/// as Priority stay 0. Run it before any code that relies on Number or TagName.
		/// </summary>
		public void SetDIMimicSourceDefault(int xpNumber, int boardNumber, int channelNumber)
			{
			// Packs the indexes as XP*1000 + board*100 + channel, e.g. XP 2, board 1, channel 5
			// gives 2105. Channel must stay below 100 and board below 10 for no two channels to
			// share a number.
			this.Number				= (xpNumber * 1000) + (boardNumber * 100) + channelNumber;
			this.LinkNumber			= 1;
			this.XProcessorNumber	= xpNumber;
			this.BoardNumber		= boardNumber;
			this.ChannelNumber		= channelNumber;
			// Reads Number, so it has to come after the line that sets it; the example above gets
			// the tag "2105".
			this.TagName			= this.Number.ToString();
			this.Skip				= false;
			this.Sensor				= 3;
			this.TypeLimit			= 2;
			this.AlarmDelayUnit		= "sec";
			this.ScanRate			= 1.0;
			// Engineering range and alarm limits are set to the same 0 to 100 span.
			this.EnginLow			= 0.0;
			this.EnginHig			= 100.0;
			this.LimitLow			= 0.0;
			this.LimitHig			= 100.0;
			this.NormClosed			= true;
			this.OutputType			= 9;
			this.ActType			= 1;
			// All eight group slots get -1 rather than the zero they would otherwise hold.
			this.Groups1			= -1;
			this.Groups2			= -1;
			this.Groups3			= -1;
			this.Groups4			= -1;
			this.Groups5			= -1;
			this.Groups6			= -1;
			this.Groups7			= -1;
			this.Groups8			= -1;
			this.Report				= 1;
			this.Deviation			= 0.1;
			// Set to the same "sec" text as AlarmDelayUnit.
			this.AfterInhibitorUnit	= "sec";
			this.PotMeter			= 2200;
			this.FactorA			= 1.0;
			this.PrintLogDeviation	= 1.0;
			this.MinEventTimeout	= 5;
			this.LockingLevel		= 0xFF;
			}


		public ES_SETUP_LINKEDCHANNEL GetLinkedChannel()
			{
			return null;
			}
		}

	/// <summary>
	/// Plain holder with public fields and no constructor, so each member keeps its default value
	/// until assigned.
	/// </summary>
	public class ES_SETUP_LINKEDCHANNEL
		{
		public int m_Number;
		public ITEM_VALUE m_ivConLimitLow;
		public ITEM_VALUE m_ivConLimitHigh;
		public ITEM_VALUE m_ivConAlarmDelay;
		public ITEM_VALUE m_ivConInhibitDelay;
		public ITEM_VALUE m_ivConTeethFlyWheel;
		public ITEM_VALUE m_ivConNrOfDec;
		public ITEM_VALUE m_ivConPotMeter;
		}
}
