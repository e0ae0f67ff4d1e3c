using System;
using Linq = System.Linq.Enumerable;
using ZalleLor.Global;
using Libs.PraxisCAN;
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.DotNet.IOServer.XProcessors;
using Libs.PraxisCAN.Messages;

namespace ZalleLor.DotNet.IOServer.Boards
{
	public partial class Board
	{
		/// <summary>
		/// The setups of the channels as XProcessor.ConvertChannelSetup converts them for the
		/// board (point types in the board's codes), by location; the channels keep their own.
		/// </summary>
		public CHANNEL_SET[] m_arcsConvertedSetup = new CHANNEL_SET[100];

		/// <summary>
		/// The converted setup of the channel, or its own setup where none was converted.
		/// </summary>
		public CHANNEL_SET GetConvertedSetup(Channel i_pChannel)
		{
			return m_arcsConvertedSetup[i_pChannel.m_structChConfig.uiChannel] ?? i_pChannel.m_structChConfig.csConfig;
		}

		/// <summary>
		/// An IO point message that is no request: a safe IO point is handled as one the board
		/// sends on its own.
		/// </summary>
		private void HandleIOPointReceived(PraxisCANIOPointDataMessage i_iopnMessage)
		{
			if (i_iopnMessage is PraxisCANIOPointDataSafeMessage iopn)
			{
				HandleIOPointSafeReceived(iopn);
			}
		}
	}

	/// <summary>
	/// Several names share a value, so conversion from a number to a name is not unique. Examples
	/// are 1 for HARDWARE_DI_VALUE and STATUS_NACK, and 32768 for ADC_QUANTA and TAUTWIRE_COUNTS.
	/// Values are wire identifiers and must not be renumbered.
	/// </summary>
	public enum ParameterID
	{
		/// <summary>
		/// board parameter i/o point zero - Hardware channel value
		/// </summary>
		PARAMETER_ID_HARDWARE_CHANNEL_VALUE = 0,

		/// <summary>
		/// board parameter i/o point zero - Hardware DI value
		/// </summary>
		PARAMETER_ID_HARDWARE_DI_VALUE = 1,

		/// <summary>
		/// Parameter ID defining the status of acknowledge.
		/// </summary>
		PARAMETER_ID_STATUS_NACK = 1,

		/// <summary>
		/// Bit 0: Control the opertional LED.0=LED off 1=LED on*
		/// Bit 1: Control the service LED.0=LED off 1=LED on
		/// </summary>
		PARAMETER_ID_LED_STATE = 2,

		/// <summary>
		/// Value 3 is not assigned in this enum.
		/// </summary>
		PARAMETER_ID_ENABLE_TWO_WIRE_PT100 = 4,
        
		/// <summary>
		/// Channel parameter defining the status(1) alarm(2) lo(4) or hi(8) limit only on analog input channels, 
		/// the adc value below limit source value will let the out be true (otherwise false)
		/// </summary>
		PARAMETER_ID_LIMIT_LOW = 16,
        
		/// <summary>
		/// Channel parameter defining the status limit (1), alarm(2) lo(4) or hi(8) limit only on analog input channels, 
		/// the adc value below limit source value will let the out be true (otherwise false)
		/// </summary>
		PARAMETER_ID_LIMIT_HIGH = 17,

		/// <summary>
		/// Channel Parameter defining the Channel type:
		/// 0=DI 
		/// 1=ST
		/// 2=D 
		/// 3=D2
		/// 4=S  
		/// 5=S2 
		/// 6=A 
		/// 7=AM 
		/// 8=A2
		/// 9=A3 
		/// 10=A4 
		/// 11=A5 
		/// 12=T 
		/// 13=V 
		/// 
		/// On board creation, when you create a DI input, this parameter must be 0 
		/// when you create an AI channel this parameter must be set to 6. 
		/// The AI channel conversion will then be used. In the current implementation, 
		/// we simply connect a source number to the channel value of the DI. This DI is updated every 100ms,
		/// so when you want to connect the signal to a ROC channel, the sample rate should be set to 100ms.  
		/// </summary>
		PARAMETER_ID_CHANNEL_TYPE = 18,

		/// <summary>
		/// Channel parameter defining the sensor types
		/// </summary>
		PARAMETER_ID_SENSOR_TYPE = 19,
        
		/// <summary>
		/// Channel Parameter defining the Scan Time in milliseconds.
		/// </summary>
		PARAMETER_ID_SCAN_RATE = 20,

		/// <summary>
		/// Channel Parameter defining the High range of a Channel. Used to scale the adc value to an engeneering value.
		/// Used in AI and AM channels.
		/// </summary>
		PARAMETER_ID_ENG_RANGE_HIGH = 22,
        
		/// <summary>
		/// Channel Parameter defining the Low range of a Channel. Used to scale the adc value to an engeneering value.
		/// Used in AI and AM channels.
		/// </summary>
		PARAMETER_ID_ENG_RANGE_LOW = 23,
        
		/// <summary>
		/// Channel parameter defining the alarm delay.
		/// </summary>
		PARAMETER_ID_ALARM_OR_STATUS_DELAY = 48,

		/// <summary>
		/// Channel parameter that defines the after inhibition delay.
		/// </summary>
		PARAMETER_ID_AFTER_INHIBITION_DELAY = 49,
        
		/// <summary>
		/// Channel Parameter defining the Skipped channels.
		/// </summary>
		PARAMETER_ID_CHANNEL_SKIPPED = 50,

		/// <summary>
		/// Determines if the channel have sensor failure function
		/// </summary>
		PARAMETER_ID_SENSOR_FAILURE_SOURCE = 51,

		/// <summary>
		/// Channel parameter defining the channel that inhibits the alarm pass.
		/// </summary>
		PARAMETER_ID_INHIBITION_SOURCE = 52,
        
		/// <summary>
		/// Determines if report the alarm
		/// </summary>
		PARAMETER_ID_REPORT_ALARM_OR_STATUS = 54,

		/// <summary>
		/// The *_SOURCE parameters are set to PARAMETER_ID_SOURCE values, where 0 means no source.
		/// </summary>
		PARAMETER_ID_ALARM_OR_STATUS_DELAY_SOURCE = 55,

		PARAMETER_ID_AFTER_INHIBITION_DELAY_SOURCE = 56,

		PARAMETER_ID_COLD_JUNCTION_COMPENSATION_INPUT = 80,

		PARAMETER_ID_AI_POTMETER_VALUE = 81,

		PARAMETER_ID_2_WIRE_PT100_OFFSET = 82,

		PARAMETER_ID_COLD_JUNCTION_COMPENSATION_VALUE = 83,

		/// <summary>
		/// Using the debounce hardware an input can be signed NC
		/// </summary>
		PARAMETER_ID_DI_SET_NC = 96,

		PARAMETER_ID_PULSE_SET_HW_FUNCTION = 102,
        
		PARAMETER_ID_PULSE_SET_INDEX_OF_PAIRED_CHANNEL = 103,

		PARAMETER_ID_PULSE_SET_ENABLE_COUNTER = 104,

		PARAMETER_ID_PULSE_RESET_COUNTER = 105,

		PARAMETER_ID_LTC2480_FOSC = 106,
		/// <summary>
		/// Adjacent to LTC2480_FOSC and applies to the same converter.
		/// </summary>
		PARAMETER_ID_LTC2480_SPEED = 107,

		PARAMETER_ID_REJECTION_MODE = 108,	// 50 or 60 Hz rejection from settings in pickup
		/// <summary>
		/// The IDs from 109 to 121 act on the whole update stream rather than on a single setting.
		/// </summary>
		PARAMETER_ID_STOP_OR_RESUME_IOP_UPDATES = 109,

		PARAMETER_ID_SET_ALARM_TO_NORMAL_DELAY = 110,

		PARAMETER_ID_RESEND_ALL_INPUTS = 120,
		/// <summary>
		/// Unlike RESEND_ALL_INPUTS, this resends only the inputs that are not acknowledged.
		/// </summary>
		PARAMETER_ID_RESEND_ALL_NACK_INPUTS = 121,

		PARAMETER_ID_PULSES_PER_SCAN = 130,

		PARAMETER_ID_FAIL_DETECT_SOURCE = 131,

		PARAMETER_ID_START_COUNT_SOURCE = 132,

		PARAMETER_ID_STOP_COUNT_SOURCE = 133,

		PARAMETER_ID_RESET_COUNT_SOURCE = 134,

		PARAMETER_ID_STARTUP_VALUE = 135,

		PARAMETER_ID_CONNECT_TO_HW_INPUT = 136,

		PARAMETER_ID_CONVERSION_RANGE = 138,

		PARAMETER_ID_PAL_APOLLO_SENSOR_TYPE = 141,
		PARAMETER_ID_APOLLO_SENSOR_DAY_SENSITIVITY = 142,
		PARAMETER_ID_APOLLO_SENSOR_NIGHT_SENSITIVITY = 143,
		PARAMETER_ID_APOLLO_SENSOR_FAULT_THRESHOLD = 144,
		PARAMETER_ID_APOLLO_SENSOR_PREALARM_THRESHOLD = 145,
		PARAMETER_ID_APOLLO_SENSOR_ALARM_THRESHOLD = 146,
		PARAMETER_ID_APOLLO_SENSOR_ZONE_NUMBER = 147,
		PARAMETER_ID_APOLLO_SENSOR_USER_DEFINED_DATA = 148,
		PARAMETER_ID_APOLLO_SENSOR_FLASHING_LED = 149,
		PARAMETER_ID_APOLLO_SENSOR_SOUNDER_TONE = 150,
		PARAMETER_ID_APOLLO_SENSOR_SOUNDER_VOLUME = 151,
		PARAMETER_ID_APOLLO_SENSOR_GROUP_ADDRESS = 152,
		PARAMETER_ID_APOLLO_SENSOR_SET_OUTPUT_BITS = 153,
		PARAMETER_ID_APOLLO_SENSOR_RAPID_COMPENSATION = 154,

		PARAMETER_ID_APOLLO_DISABLE_SENSOR = 155,
		PARAMETER_ID_APOLLO_TEST_SENSOR = 156,
		PARAMETER_ID_APOLLO_CROSSREF_INFO = 157,
		PARAMETER_ID_APOLLO_INHIBIT_ADDR = 158,
		PARAMETER_ID_APOLLO_CONTROL_SOUNDER = 159,

		PARAMETER_ID_APOLLO_SENSOR_UPDATE_SETTINGS = 175,
		PARAMETER_ID_APOLLO_SENSOR_RESET = 176,

		PARAMETER_ID_APOLLO_INSTALLED_IN_MACHINERY_AREA = 177,


		// Parameters used in ROC calc algorithm

		PARAMETER_ID_PROPERTY_RANGE_READ_REPLY_FIRST = 200,
		/// <summary>
		/// This range spans 16 IDs, from 200 to 215, and the read request uses the next ID, 216.
		/// </summary>
		PARAMETER_ID_PROPERTY_RANGE_READ_REPLY_LAST = 200 + 15,

		PARAMETER_ID_PROPERTY_READ_REQUEST = 216,

		PARAMETER_ID_NR_PICKUPS = 220,
		PARAMETER_ID_NR_TEETH = 221,

		PARAMETER_ID_NR_OVERSPEED_TEETH = 222,
		PARAMETER_ID_SEND_DEVIATION = 223,

		PARAMETER_ID_OVERSPEED_LIMIT = 224,
		PARAMETER_ID_OVERSPEED_OUTPUT_INDEX = 225,

		PARAMETER_ID_DIRECTION_CHANNEL_INDEX = 226,

		// count channel parameters

		PARAMETER_ID_START_COUNT_VALUE = 250,
		/// <summary>
		/// IDs 250 to 253 belong together for count channels, together with the *_COUNT_SOURCE IDs
		/// 132 to 134.
		/// </summary>
		PARAMETER_ID_STOP_COUNT_VALUE = 251,
		PARAMETER_ID_RESET_COUNT_VALUE = 252,
		PARAMETER_ID_UPDOWN_DIRECTION_VALUE = 253,

		// ROC  channel parameters

		PARAMETER_ID_IS_ROTARY_SENSOR = 260,

		PARAMETER_ID_NR_FROZEN_SAMPLES = 261,
		PARAMETER_ID_ROC_CHANNEL_INDEX = 262,
		PARAMETER_ID_MAX_STEP = 263,

		PARAMETER_ID_MIN_ROC_VALUE = 264,

		PARAMETER_ID_ENABLE_SENDING_OF_ADC_QUANTA = 265,

		// Pulse channel parameters

		PARAMETER_ID_ADC_QUANTA = 32768 + 0,

		// Tautwire channel parameters

		PARAMETER_ID_TAUTWIRE_COUNTS = 32768,

		/// <summary>
		/// This ID directly follows TAUTWIRE_COUNTS and ADC_QUANTA in the range that starts at
		/// 32768.
		/// </summary>
		PARAMETER_ID_AFAS_CHANNEL_VALUE = 32769
	}

	internal enum PARAMETER_ID_SOURCE
	{
		PARAMETER_ID_SOURCE_VALUE_NONE = 0,
		/// <summary>
		/// This value lies far above any ID in ParameterID, so it cannot be confused with a
		/// parameter number.
		/// </summary>
		PARAMETER_ID_SOURCE_VALUE_DRIVEN_BY_CPL = 100000
	}

	/// <summary>
	/// Members without an explicit value continue counting from the previous member. The sequence
	/// that starts at 1 therefore runs up to the last WORKSORDER ID, and anything inserted in that
	/// sequence shifts every ID after it.
	/// </summary>
	public enum IOPointZeroParameterID : int
	{
		// First 64 are reserved for 'normal' board parameter i/o point zero values
		IO_POINT_ZERO_PARAMETER_ID_HARDWARE_CHANNEL_VALUE = 0,

		// Parameters defined to have a fixed ID outside our network
		IO_POINT_ZERO_PARAMETER_ID_CAN_KEEPALIVE_TIMEOUT_MILLISECONDS = 1,
		/// <summary>
		/// This member has value 2 and the next has value 3 by implicit numbering.
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_CAN_ACK_TIMEOUT_MILLISECONDS,
		IO_POINT_ZERO_PARAMETER_ID_RESET_IO_BOARD_UPON_ERROR_REPLY_FROM_THE_XP,

		// Setup the version of the configuration and pal
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_BOOTLOADER_VERSION_NUMBER,
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_CONFIG_VERSION_NUMBER,
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_PAL1131_VERSION_NUMBER,
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_FIRMWARE_VERSION,



		/// <summary>
		/// board parameter i/o point zero - IO Board reset counter since last reset
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_RESETCOUNTER,

		/// <summary>
		/// board parameter i/o point zero - IO Board lamp test is active
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_LAMPTEST,

		IO_POINT_ZERO_PARAMETER_ID_TEST_1_,

		IO_POINT_ZERO_PARAMETER_ID_TEST_2_,

		IO_POINT_ZERO_PARAMETER_ID_DISPLAY_CLOCK,

		/// <summary>
		/// IO Boards get the work order from the lauchpad when downloading.
		/// This work order number is logged in the logging functionality
		/// through the ID_APPLICATION_SPECIFIC_OUTGOING_CHANNEL_INFO message.
		/// The work order (4 bytes) contained in 8 numerical characters is put into the message by putting 2 characters per byte.
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_0_3,

		/// <summary>
		/// The eight WORKSORDER IDs each cover 4 bytes, 32 bytes in all.
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_4_7,

		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_8_11,

		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_12_15,

		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_16_19,

		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_20_23,

		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_24_27,

		IO_POINT_ZERO_PARAMETER_ID_IO_BOARD_WORKSORDER_BYTE_28_31,





		/// <summary>
		/// The IDs restart explicitly at 160 and then count up implicitly. This puts RESET_ALL at
		/// 173, before the explicit 186 and 187.
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_APOLLO_ACK_LOOP_FAIL = 160,
		IO_POINT_ZERO_PARAMETER_ID_APOLLO_ACK_SIREN_OUTPUT_FAIL,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_DISABLE_LOOP,
		IO_POINT_ZERO_PARAMETER_ID_APOLLO_DISABLE_ZONE,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_GROUP_COMMAND,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_TEST_LOOP,
		IO_POINT_ZERO_PARAMETER_ID_APOLLO_TEST_ZONE,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_TEMP_INHIBIT_PERIOD,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_RESYNC_SOUNDERS,
		IO_POINT_ZERO_PARAMETER_ID_APOLLO_SELECT_TIME_OF_DAY,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_RAPID_COMPENSATION_ALL,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_UPDATE_SETTINGS_ALL,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_RESET_ALL,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_DISCOVERY_REQUEST_FUNCTION_ALL = 186,

		IO_POINT_ZERO_PARAMETER_ID_APOLLO_DISCOVERY_REPLY_FUNCTION_ALL_ERR_CODE = 187,


		IO_POINT_ZERO_PARAMETER_ID_RANGE_DATE_TIME_FIRST = 32768,

		/// <summary>
		/// This range covers 256 IDs, from 32768 to 33023. That is 64 blocks of 4.
		/// </summary>
		IO_POINT_ZERO_PARAMETER_ID_RANGE_DATE_TIME_LAST = IO_POINT_ZERO_PARAMETER_ID_RANGE_DATE_TIME_FIRST + (64 * 4) - 1,
	}

	//! Enumeration for the Board State.
	public enum BoardState : uint
	{
		//! Enum when it is starting up.
		Starting = 0,

		//! The broard is in operational mode.
		Good = 1,

		//! No contact with the board.
		Down = 2,

		//! Connection interface is no implemented.
		Dummy = 0xffffffff
	};

	/// <summary>
	/// The members have implicit values 0 to 7 and follow the order of the download stages.
	/// </summary>
	public enum BoardDownloadState : int
	{
		DOWNLOAD_START,
		DOWNLOAD_CHECK_IOM_APPVERSION,
		DOWNLOAD_IOM_GENERAL_SETTINGS,
		DOWNLOAD_IOPOINTS_IN_STAGES,
		DOWNLOAD_IOPOINTS_SET_OUTPUTS,
		DOWNLOAD_FINISHED,
		DOWNLOAD_STOP,
		DOWNLOAD_CANCELLED,
	}

	public struct BOARDCONFIG
	{
		public uint uiBoardNr;
		public uint uiXProcessor;
		public uint uiBoardType;
		public BOARDCONFIGPLUGIN bcpBoardConfig;
		/// <summary>
		/// bFail is a byte, not a bool, so the struct keeps a one-byte field.
		/// </summary>
		public byte bFail;
	}
}
