using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZalleLor.Global
{
    #region Alarms

    public enum ENUM_ALARM_TYPE
    {
        ALARMTYPE_ALL = 0,
        ALARMTYPE_FIRSTCAI = 1,
        ALARMTYPE_EMERGENCY = 1,
        ALARMTYPE_ALARM = 2,
        ALARMTYPE_WARNING = 3,
        ALARMTYPE_CAUTION = 4,
        ALARMTYPE_LASTCAI = 5,
        ALARMTYPE_STATUS = 5,
        ALARMTYPE_ARRAYSIZE = 6,
        ALARMTYPE_LIST_DIAGNOSTICS = 7,
        ALARMTYPE_LIST_INHIBITS = 8,
        ALARMTYPE_LIST_ACTIVEINHIBITS = 9,
        ALARMTYPE_LIST_SKIPS = 10,
        ALARMTYPE_LIST_UNAVAILABLE = 11,
        ALARMTYPE_LIST_BOTTOMLINE = 12,
        ALARMTYPE_LIST_LASTALARMS = 13,
        ALARMTYPE_CREATEFILE_LASTALARMS = 14,
        ALARMTYPE_REMOVESEL_LASTALARMS = 15,
        ALARMTYPE_REMOVEALL_LASTALARMS = 16,
        ALARMTYPE_LIST_LASTSENSORFAILS = 17,
        ALARMTYPE_CREATEFILE_LASTSENSORFAILS = 18,
        ALARMTYPE_REMOVESEL_LASTSENSORFAILS = 19,
        ALARMTYPE_REMOVEALL_LASTSENSORFAILS = 20,
        ALARMTYPE_LIST_REPORTNOALARMS = 21,
        ALARMTYPE_CREATEFILE_REPORTNOALARMS = 22,
        ALARMTYPE_REMOVESEL_REPORTNOALARMS = 23,
        ALARMTYPE_REMOVEALL_REPORTNOALARMS = 24,
        ALARMTYPE_LIST_REPORTNOSENSORFAILS = 25,
        ALARMTYPE_CREATEFILE_REPORTNOSENSORFAILS = 26,
        ALARMTYPE_REMOVESEL_REPORTNOSENSORFAILS = 27,
        ALARMTYPE_REMOVEALL_REPORTNOSENSORFAILS = 28,
        AL_ANALOG = 29,                 // report type of an analog output
        ALARM_TYPE_DO = 30,             // report type of a digital output
        ALARM_TYPE_LONG_TERM = 31,      // the last alarm (long term) list
        ALARM_TYPE_MY_ALARM_LIST_1 = 32,
        ALARM_TYPE_MY_ALARM_LIST_2 = 33,
        ALARM_TYPE_MY_ALARM_LIST_3 = 34,
        ALARM_TYPE_MY_ALARM_LIST_4 = 35,
        ALARM_TYPE_MY_ALARM_LIST_5 = 36,
        ALARM_TYPE_MY_ALARM_LIST_6 = 37,
        ALARM_TYPE_MY_ALARM_LIST_7 = 38,
        ALARM_TYPE_MY_ALARM_LIST_8 = 39,
        ALARM_TYPE_MY_ALARM_LIST_9 = 40,
        ALARM_TYPE_MY_ALARM_LIST_10 = 41,
        ALARM_TYPE_MY_ALARM_LIST_11 = 42,
        ALARM_TYPE_MY_ALARM_LIST_12 = 43,
        ALARM_TYPE_MY_ALARM_LIST_13 = 44,
        ALARM_TYPE_MY_ALARM_LIST_14 = 45,
        ALARM_TYPE_MY_ALARM_LIST_15 = 46,
        ALARMTYPE_NOHORN = 0x80
    }

    public struct ALARM_COUNT_LIST_RECORD
    {
        public ALARM_COUNT_RECORD acrListCount;
        public UInt32 dwMaxItemsInUse;
        public UInt32 dwValidRecords;
    }

    public struct ALARM_COUNT_RECORD
    {
        public UInt32 uiNrOfUnAckedAlarms;
        public UInt32 uiNrOfAlarms;
    }


    public struct ALARMDATARECORD
    {
        public UInt64 ullTimeStamp;             // TimeStamp: munites after 1900
        public UInt32 uiChannel;                // Channel: Channel Number
        public UInt16 usAlarmReportType;        // Type of Alarm
        public UInt16 usAlarmType;              // Type of Report (On/Off)
    }

    public struct ALARMDATARECORDEXT
    {
        public UInt32 uiChannel;                // Channel: Channel Number
        public CHANNELVALUERECORD cvrChannelValue; // Channel Value Record
        public double dblAverageValue;          // Average Sensor Value
        public UInt16 usType;                   // Value: Alarm Type, Report Type
    }


    public struct ALARMDATARECORDIO
    {
        public UInt64 ullTimeStamp;             // TimeStamp: munites after 1900
        public UInt32 uiChannel;                // Channel: Channel Number
        public UInt16 usAlarmReportType;        // Type of Alarm
        public UInt16 usAlarmType;              // Type of Report (On/Off)
    }


    #endregion

    #region Analog

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ANALOG
    {
        public byte unDeadBand;                 // Dead Band in Engineering Unit.
        public byte nTableNum;                  // Table Saved ID.
        public byte bUseFormula;                // Use Formula or Not.
        public byte unROCChannel;               // Rate of Change Channel number.
        public Int32 lFactorA;                  // Factor A (Used Only When Use Formula is Selected).
        public Int32 lFactorB;                  // Factor B (Used Only When Use Formula is Selected).
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ANALOG_INPUT_DEF
    {
        public ITEM_VALUE ivLimitLow;           // Low  Limit
        public ITEM_VALUE ivLimitHig;           // High Limit
        public UInt16 usScanRate;               // Scan Rate (Mod executions between acquisitions)
        public ANORPULSE AnOrPulse;             // Analog or Pulse input definition?
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ANALOG_OUTPUT_DEF
    {
        public byte nOutputType;                // Output Type
        public byte bSetOutputFailSafe;         // Use Fail Safe Value in case of Fail.
        public Int32 lOutputFailSafeValue;      // Output Fail Safe Value in Engineering Units.
    }

    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ANORPULSE
    {
        [FieldOffset(0)]
        public ANALOG Analog;                   // Analog Input Specific
        [FieldOffset(0)]
        public PULSE Pulse;                     // Pulse Input Specific
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct AVERAGE_DEF
    {
        public Int32 lLowAvRange;               // Low  Average Range
        public Int32 lHighAvRange;              // High Average Range
        public Int32 lDefSetPtLow;              // Default Set Point Low  for Average Input Channels
        public Int32 lDevSetPtHigh;             // Default Set Point High for Average Input Channels
        public UInt16 usAvIndex;                // Average Index
        public UInt16 usAvNumber;               // Average Number
    }
    #endregion


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct Board
    {
        public byte unBpNum;                    // Back Plane Number
        public byte unChNum;                    // Channel Number
    }

    public struct BOARDCONFIGPLUGIN
    {
        public byte unHardwareType;             // ioboard hardware type
        public byte unSoftwareType;             // ioboard software type
        public byte bSkipBoardHandling;         // do not open io board device, because we only need general information
    }

    // ****************************************************************
    // General IO board configuration types
    // ****************************************************************

    public enum ENUM_IOBOARD_IOTYPE
    {
        EN_IT_24_SSDO = 0x00,       // Generic 24 DO/NDO
        EN_IT_36_DI = 0x01,         // Generic 36 DI
        EN_IT_18_DI_18_DO = 0x02,   // Generic 18 DI/18 DO
        EN_IT_PMS = 0x03,           // Propulsion Monitoring System 24 DO
        EN_IT_24_MIXED = 0x04,      // Generic Mixed 12 DI/10 DO/2 AI
        EN_IT_24_AI = 0x05,         // Generic 24 AI
        EN_IT_WIPER = 0x06,         // Wiper plug-in 12 DI/6 DO/6 AI
        EN_IT_EXTENDED = 0x07,      // Extended IO Card
        EN_IT_TESTCABINET = 0x08,   // Test Cabinet 24 DO + 3 AI + 1 Mixed
        EN_IT_FOTODECT = 0x09,      // FotoDetector Type 
        EN_IT_AFAS = 0x0A,          // AFAS SS Drawer 24 DO
        EN_IT_24_SSDO_ID = 0x0B,    // Generic 24 DO/NDO internal digest
        EN_IT_CFAS = 0x0C,          // CFAS SS Drawer 24 DO
        EN_IT_BNWAS = 0x0D,         // BNWAS DRAWER 24 DI/DO?/AI?  1 EV AI
        EN_IT_XP_2E = 0x81,         // XP-2E
        EN_IT_WINW_PANEL = 0x82,    // WINWLAMP new design 2E/DO16
        EN_IT_NAVL_PANEL = 0x83,    // NAVIGATIONLAMP new design 2E/DO16
        EN_IT_LCDOP_PANEL = 0x84,   // LCDOPERATOR new design 2E/DO16
        EN_IT_16_ALM_PANEL = 0x85,  // 16 Alarms drawer 2E+DI16 
        EN_IT_FIREALM_PANEL = 0x86, // Extinguisher Drawer with 2DI?2E/DO32 
        EN_IT_BNWAS_PANEL = 0x87,   // BNWAS Panel 1DO/3DI
        EN_IT_TFT1_PANEL = 0x88,    // TFT Drawer DO56+NDO10, Applications may use either the first 11 DO's or the second 11 DO's
        EN_IT_TFT2_PANEL = 0x89,    // TFT Drawer DO56+NDO11, Applications may use second up to all digital outputs
        EN_IT_XPTCP = 0x8A,         // ARM-SERVER Drawer
        EN_IT_XP_4E = 0x8B,         // ARM-XP
        EN_IT_TFT3_PANEL = 0x8C,    // TFT Drawer DO56, internally backlight switched with relays
        EN_IT_LCDOP_4E_PANEL = 0x8D,// LCDOPERATOR new design 4E/DO8
        EN_IT_TFT4_PANEL = 0x8E,    // TFT Drawer with mains switched backlight mapped as if it has 11 DO
        IT_VIRT_BOARD = 0xff,       // Virtual Board
        IOBOARD_TYPE_ANALOGINPUTBOARDHIGH = 0x10,   // Analog input board, high range
        IOBOARD_TYPE_ANALOGINPUTBOARDLOW = 0x11,    // Analog input board, low range
        HW_RACK_IN_USER_5V = 0x12,                  // Rack input board, user defined 0..5 V
        HW_RACK_LOOP_IN_24V = 0x13,                 // Rack loop input board, 24 V
        HW_RACK_LOOP_IN_24V_SAFE = 0x14,            // Rack loop input board, 24 V safe

        // Analog input point types (nPointType)
        HW_RACK_IN_PT100_1000 = 7,                  // First point type without cold junction (PT100 and up)
        PER_PT100_RTD = 7,                          // PT100 RTD
        PER_NI1000_RTD = 0x15,                      // NI1000 RTD

    }

    // ****************************************************************

    public enum ENUM_DATASOURCE
    {
        FROM_VALUE = 0,                 // From a defined Value
        FROM_CHANNEL = 1,               // Channel Reference from local XP
        FROM_SERVERCHANNEL = 2          // Channel Reference from W_server
    }

    // ****************************************************************
    // Digital Input & Output Structure
    // ****************************************************************

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct DIGITAL_INPUT_DEF
    {
        public byte bNormClosed;                // Norm Closed or Norm Open
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct DIGITAL_OUTPUT_DEF
    {
        public UInt16 usDoIndex;                // The Index in the BoardConfiguration
        public UInt16 usDoNumber;               // The DO Number in the same BoardConfiguration
        public byte nAlarmType;                 // 0=normal (Horn+Alarm), 1=Alarm Only (Only Alarm Io board), 2=Horn Only 
        public byte bNormEner;                  // Energized=1     Not Energized=0
        public byte bEnOnSensfail;              // Active on Sensor Fail
        public byte bEnOnLampTest;              // Active on Lamp Test
        public byte bSetOutputFailSafe;         // Use Fail Safe Value in case of Fail.
        public Int32 lOutputFailSafeValue;      // Output Fail Safe Value on Off or On
    }


    public enum EAS_STATUS_TYPE
    {
        EAS_STATUS_NACKNORM = 0,        // "OK"
        EAS_STATUS_NACKAL = 1,          // "AL"
        EAS_STATUS_ACKNORM = 2,         // "AA_OK"
        EAS_STATUS_ACKAL = 3            // "AA_AL"
    }


    // the following structs could be different for the several hardware and software versions of channel plugins
    // that have to be added
    // Use ENUM_ITEM_TYPE::ITEM_PLUGIN_ON_XPROC and submit SBCA_Plugin_File structure

    // CHANNEL address types

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct CHANNEL_TYPE
    {
        public byte nXProcNumber;
        public byte nBoardNumber;
        public byte nChannelNumber;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct CHANNEL_EXT_TYPE
    {
        public byte nXProcOrExtFlag;    // nXProcOrExtFlag = 0: local IOBoard channels
        // nXProcOrExtFlag = 1: external channels  (nXProcOrExtFlag+32: filtered ext channels)
        // nXProcOrExtFlag = 2: A-DX (LAtester engineering fixture external Io Board input channels)
        // nXProcOrExtFlag = 3: B-DM (LAtester engineering fixture external Io Board output channels)
        // nXProcOrExtFlag = 4: local diagnostic data objects
        public UInt16 usExtIndex;       // usExtIndex: worlistgroup index
    }

    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode, Pack = 1)]
    public struct CHANNEL_UNION // Use this structure to set and query channel references
    {                           //

        [FieldOffset(0)]
        public CHANNEL_TYPE ctChannel; // Local Channel

        [FieldOffset(0)]
        public CHANNEL_EXT_TYPE ceChannel; // External Channel (f.ex. server)
    }

    public enum ENUM_EXTRELAY
    {
        ENUM_EXTRELAY_NONE = 0,         // no external relay command, every channel has his own output
        ENUM_EXTRELAY_HORN,             // extern one relay on bridge for all AL and skip channels.
        ENUM_EXTRELAY_ONDUTY            // extern one relay on bridge.
    }


    // *************************************************************
    // Channel management types for server Communication
    // ATTENTION: File "ServerDB.cs" contains identical type definitions
    //            to perform unit testing there must be updates to that location as well
    // *************************************************************

    public struct CHANNELVALUERECORD
    {
        public Double dblValue;
        public UInt64 ullTimeStamp;
        public UInt16 usStatus;
        public UInt16 usAck;
    }

    public struct CHANNELVALUERECORDIO
    {
        public Int32 lValue;
        public byte unStatus;
        public byte unAck;
    }

    public struct CHANNELRETAINVALUE
    {
        public CHANNEL_TYPE ctReference;
        public CHANNELVALUERECORDIO cvrRetainValueStatus;
    }


    // *************************
    // HEX Plugin Types
    // *************************


    public enum ENUM_HEXTYPE
    {
        ENUM_HEXT_UNKNOWN = 0,

        ENUM_HEXT_DIN,              // Directional Indicator
        ENUM_HEXT_SPC,              // Super Structure Positioning Controller
        ENUM_HEXT_ATA,              // Automatic Tracking Aid
        ENUM_HEXT_CATER,            // Cable tension meter

        ENUM_HEXT_FAS,              // Fire Alarm Sprinkler
        ENUM_HEXT_MBM,              // Modbus Master
        ENUM_HEXT_MBS,              // Modbus Slave

        ENUM_HEXT_MTUS,             // MTUS Actuator Drive Unit
        ENUM_HEXT_NMEA_LST,         // NMEA0183 sentenced listener
        ENUM_HEXT_NMEA_TALK,        // NMEA0183 taker

        ENUM_HEXT_SFC,              // Speed Fuel Control
        ENUM_HEXT_THORN,            // Text Horn control
        ENUM_HEXT_EAC3,             // EAC3
        ENUM_HEXT_OSAP_TALK,        // OSAP Talker
        ENUM_HEXT_TLP,              // TTP Listener
        ENUM_HEXT_TTP,              // TTP Talker
        ENUM_HEXT_LOP,              // LOP

        ENUM_HEXT_MSMRU,            // Multi Sensor Measurement Register Unit
        ENUM_HEXT_J1939,            // J1939 not used anymore !!!
        ENUM_HEXT_ALL_PLUGINS,      // TEST: All platform indpendent plugins.

        ENUM_HEXT_EAS,
        ENUM_HEXT_MBM_TCP,           // Modbus Master TCP
        ENUM_HEXT_MG,               // MG Driver with implemtation of DALI protocol 
        ENUM_HEXT_CANOPEN,         // CANOPEN 
        ENUM_HEXT_MBS_TCP,           // Modbus Slave TCP

    }

    // ****************************************************************

    public enum ENUM_ETH_CRC_FLASH_MAPPED_FILE
    {
        CRC_FMF_BIOS = 0,
        CRC_FMF_LOADER,
        CRC_FMF_APP,
        CRC_FMF_SETUP,
        CRC_FMF_PAL1131RT,
        CRC_FMF_RETAINVALUES,
        CRC_FMF_FACTORYDEFAULTS,
        CRC_FMF_PAL1131GPH,
        CRC_FMF_LANGUAGEPACK,
        CRC_FMF_AFAS_IOM_CFG,
        CRC_FMF_LOGGINGVALUES,
        CRC_FMF_LAST
    }

    // ****************************************************************

    public struct CHAN_DATA
    {
        public Double dblChanValue;     // Data
        public UInt16 usChanStatus;     // Channel Status (MU/ML/MN/MS/MH/MD)
        public UInt16 usAck;  // Channel Ack value (0/1)
    }

    #region CHANNEL_STATUS_TEXT

    public enum CHANNEL_STATUS_TEXT
    {
        CHAN_STATUS_TEXT_NORMAL,
        CHAN_STATUS_TEXT_LOW,
        CHAN_STATUS_TEXT_HIGH,
        CHAN_STATUS_TEXT_SENSFAIL,
        CHAN_STATUS_TXT_NUMBER
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CHANNEL_SET_TXT_ALT
    {
        [MarshalAs(UnmanagedType.U2, SizeConst = 1, ArraySubType = UnmanagedType.U2)]
        public UInt16 usStatIndex;
        public String arszEnginUnit;
        public String arszDescript;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public String szChannTag;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CHANNEL_SET_TXT
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte nStatIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public String szEnginUnit;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public String szDescript;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public String szChannTag;
    }
    #endregion

    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode, Pack = 1)]
    public struct CHANREF
    {
        [FieldOffset(0)]
        public Board Board;             // Channel Reference if Board
        [FieldOffset(0)]
        public Proc Proc;               // ExtNum in Server
    }

    public struct CHANTEXTRECORDIO
    {
        public String szTag;
        public String szReportType;
        public String szDesc;
        public String szValue;          // Status /* string "Action" */
        public String szUnits;
        public String szLimits;
        public STATUSTEXTCLRECORDIO structStatus;
        public Int32 lEnginLow;
        public Int32 lEnginHigh;
        public byte unChannelType;
        public byte unPointType;
        public byte nTypeLimit;
        public byte bChannelHandle;
        public byte bAlarmDelayUnitMinutes;
        public byte bUseSpecialFormat;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CHANUPDATERECORD
    {
        public CHANNELVALUERECORD cvrChannelValue; // Value: Status of Channel
        public Double dblLimitLow;
        public Double dblLimitHigh;
        public Double dblAlarmDelay;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string szSpecialValue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string szAvValue;
        public byte unAlarmType;    // Value: Manual OFF, Skip, Inhibit, Alarm, Warning, Caution
        public byte bLongUpdate;    // Flag for long refresh time
    }

    public struct CHANUPDATERECORDIO
    {
        public CHANNELVALUERECORDIO cvrChannelValue; // Value: Status of Channel
        public Int32 lLimitLow;
        public Int32 lLimitHigh;
        public Int32 lAlarmDelay;
        public byte bLongUpdate;    // Flag for long refresh time
        public byte nFiller;
    }
}
