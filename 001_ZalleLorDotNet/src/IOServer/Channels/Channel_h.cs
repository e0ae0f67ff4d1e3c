using System.Linq;
using ZalleLor.DotNet.IOServer.Global;
using System.Runtime.InteropServices;

namespace ZalleLor.DotNet.IOServer.Channels
{
    /// <summary>
    /// Each string holds the response for one channel state: low, high and sensor fail.
    /// </summary>
    public struct CHANNEL_INTENDED_RESPONSE
    {
        public string strIntRespLow;             /* channel intended reponse in low position*/
        public string strIntRespHigh;            /* channel intended reponse in high position*/
        public string strIntRespSensorFail;      /* channel intended reponse in case of sensor fail*/
    }

    /* Display update on sensorfail------------------------------------------------------*/
    public enum CHANNEL_SENSFAIL_DISPLAY_UPD
    {
        /// <summary>
        /// The order of these members sets their values from 0 to 5, so new members must only be
        /// added at the end.
        /// </summary>
        EC_CHANNEL_DISP_MIN_FREEZE_UPD = 0,
        EC_CHANNEL_DISP_VAL_FREEZE_UPD,
        EC_CHANNEL_DISP_VAL_UPDATE_VAL,
        EC_CHANNEL_DISP_MIN_UPDATE_VAL,
        EC_CHANNEL_DISP_VAL_CLAMP_UPDATE_VAL,
        EC_CHANNEL_DISP_MIN_CLAMP_UPDATE_VAL
    };

    /* Utilities for channel target processing EC number 8510           -----------------*/
    public struct CHANNEL_UTILLITIES
    {
        /// <summary>
        /// ulTimeDelay is the delay before the alarm state is raised.
        /// </summary>
        public uint ulHandle_Channels;           /* Handles object for Channel list*/
        public uint ulTimeDelay;                 /* Delay to activate the alarm state    */
        public bool bAlarm_Gen;                  /* Setting for alarm handling           */
    };

    /* AI*/
    public enum ENUM_AI_POINTTYPE
    {
        /// <summary>
        /// The name of each member gives the sensor and range it measures, for example
        /// AIN_TC_K_0_TO_1230 is a K-type thermocouple over 0 to 1230 and M40 means minus 40.
        /// </summary>
        AIN_NOT_INSTALLED = 0,
        AIN_TC_J_0_TO_355 = 1,
        AIN_TC_J_0_TO_695 = 2,
        AIN_TC_J_0_TO_760 = 3,
        AIN_TC_K_0_TO_470 = 4,
        AIN_TC_K_0_TO_945 = 5,
        AIN_TC_K_0_TO_1230 = 6,
        AIN_RTD_PT_100_M40_TO_145 = 7,
        AIN_RTD_PT_100_M40_TO_750 = 8,
        AIN_MA_0_TO_20_MA = 9,
        AIN_MA_4_TO_20_MA = 10,
        AIN_V_0_TO_1 = 11,
        AIN_V_0_TO_10 = 12,
        AIN_FROM_CHANNEL = 13,    /* from Multi,Logic, Time average,PID      */
        AIN_FROM_MIMIC = 14, /* from mimic static */
        AIN_FROM_MIMIC_PULSE = 15, /* from mimic pulse */
        /// <summary>
        /// Value 16 is not used, so point types cannot be read as a dense index.
        /// </summary>
        AIN_FROM_REMOTEDATA = 17,
        AIN_FROM_1131 = 18,
        AIN_IOB_DRIVEN = 19,    /*input driven by IOB (ENUM_IOB_GROUPTYPE Mimic send to Channel) */
        AIN_INPUT_INVALID = 20,
        /// <summary>
        /// AIN_MIN10V_10V and AIN_POTMETER sit at the top of the byte range, away from the numbered
        /// sources below.
        /// </summary>
        AIN_MIN10V_10V = 254,

        /* New Potpmeter     */
        AIN_POTMETER = 0xFF,

        AIN_USE_CAN = 21    /* from the IO board over CAN */
    }

    /* AO*/
    public enum ENUM_AO_POINTTYPE
    {
        AOUT_NOT_INSTALLED = 0,
        AOUT_FROM_CHANNEL = 1, /* from Multi,Logic, Time average...*/
        AOUT_FROM_MIMIC = 2,  /* from mimic*/
        AOUT_FROM_REMOTEDATA = 3,
        AOUT_FROM_1131 = 4,
        AOUT_IOB_DRIVEN = 5,   /*output driven by IOB (ENUM_IOB_GROUPTYPE Mimic send to Channel) */
        AOUT_OUTPUT_INVALID = 6,
        AOUT_FROM_ANALOG_IN = 7,   /* from an analog input */
        ANALOG_OUT_FCM_IN = 8,     /* FCM input */
        AOUT_SWITCH_HIGHLOW = 9    /* follows the high/low state of another channel */
    }

    /* DOut*/
    public enum ENUM_DO_POINTTYPE
    {
        /// <summary>
        /// The spelling NOT_INATALLED is part of the name, so code that uses it must keep it as
        /// written.
        /// </summary>
        DOUT_NOT_INATALLED = 0,
        DOUT_MULTIPLE_CHANNEL = 1,
        DOUT_FROM_FUNC_OBSOLETE = 2,
        DOUT_FROM_MIMIC = 3,
        DOUT_FROM_MIMIC_PULSE = 4,
        /// <summary>
        /// Values 5 to 10 are not used.
        /// </summary>
        DOUT_FROM_REMOTEDATA = 11,
        DOUT_FROM_1131 = 12,
        DOUT_IOB_DRIVEN = 13,    /*output driven by IOB (ENUM_IOB_GROUPTYPE Mimic send to Channel) */

        /// <summary>
        /// Action conditions from 0x20 up, clear of the PTYPE_* codes (13 to 19) that
        /// XProcessor.ConvertChannelSetup writes.
        /// </summary>
        DOUT_EXTERNAL_DRIVEN = 0x20,
        DOUT_CERTIFIED_ENERG = 0x21,
        DOUT_TIME_PULSE = 0x22,
        DOUT_ALL_SENS_FAILED = 0x23,
        DOUT_REVERSE_DIRECTION = 0x24,
        DOUT_FCM_INITIALIZED_OK = 0x25,
        DOUT_GAS_MODULE_TRIGGERED = 0x26

    }

    public enum ENUM_DI_POINTTYPE
    {
        DIN_NOT_INSTALLED = 0,
        DIN_HW_INPUT = 1,
        DIN_OTHER_CHANNEL = 2,
        DIN_FROM_MIMIC = 3,
        DIN_FROM_MIMIC_PULSE = 4,
        DIN_REMOTE_DATA = 5,
        DIN_IEC_1131 = 6,
        DIN_IOB_DRIVEN = 7,
        /// <summary>
        /// The NPN and PNP hardware types are separate from DIN_HW_INPUT, so code that checks only
        /// for DIN_HW_INPUT will miss them.
        /// </summary>
        DIN_HW_NPN_INPUT = 8,   /* EC2 015 new type for Hardware NPN and PNP Digital Channels */
        DIN_HW_PNP_INPUT = 9,   /* EC2 015  */
        DIN_INPUT_INVALID = 10,
        DIN_CONST_0 = 11,       /* constant 0 */
        DIN_CONST_1 = 12,       /* constant 1 */

    }
    /* AFS*/
    public enum ENUM_FASSENSOR_POINTTYPE
    {
        AFAS_NOT_INSTALLED = 0,
        AFAS_HW_INPUT = 1,
        AFAS_FROM_MIMIC = 2,
        AFAS_FROM_1131 = 3,
        AFAS_IOB_DRIVEN = 4     /* EC2 020 new Fas type for Fas/Flame via IOB */

    }

    /* for PWM                                                               ----------------*/
    public enum ENUM_PULSE_HANDLE_ITEM
    {
        /// <summary>
        /// Members are numbered from 0 in this order: start, stop and reset for the counter, then
        /// the RPM items, then the rev counter items.
        /// </summary>
        PULSE_TYPE_COUNTER_START = 0,       /* Pulse channel start    */
        PULSE_TYPE_COUNTER_STOP,            /* Pulse channel stop     */
        PULSE_TYPE_COUNTER_RESET,           /* Pulse channel reset    */
        PULSE_TYPE_COUNTER_DIRECTION,       /* Pulse count direction  */
        PULSE_TYPE_RPM_DIRECTION,           /* RPM count direction    */
        PULSE_TYPE_RPM_OVERSPEED,           /* RPM overspeed          */
        PULSE_TYPE_REV_START,               /* Rev counter start      */
        PULSE_TYPE_REV_STOP,                /* Rev counter stop       */
        PULSE_TYPE_REV_RESET,               /* Rev counter reset      */
    }


    /// <summary>
    /// With Pack = 1 and four uint fields the struct is 16 bytes with no padding, and that layout
    /// sets the size of the PULSE_CHANNELS union.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PULSEDEV              /* pulse counter parameter              */
    {
        /// <summary>
        /// The field order start, reset, stop differs from the order start, stop, reset used in
        /// ENUM_PULSE_HANDLE_ITEM.
        /// </summary>
        public uint uiStartChannel;        /* Counter start channel                */
        public uint uiResetChannel;        /* Counter reset channel                */
        public uint uiStopChannel;         /* Counter stop channel                 */
        public uint uiDirectionChannel;    /* Direction channel                    */
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PULSERPM              /* RPM counter parameter                */
    {
        public uint uiDirectionChannel;     /* Direction channel                    */
        public uint uiOverSpeedChannel;     /* Overspeed channel                    */
    }

    public enum ENUM_PULSE_TYPE
    {
        PULSE_NOT_INSTALLED = 0,
        PULSE_FREQ_COUNTER = 1,
        PULSE_PULSE_COUNTER = 2,
        PULSE_CAS_FREQ_COUNTER = 3,
        PULSE_RPM_ASYNCH_MEASUREMENT = 4,
        /// <summary>
        /// Values 5 and 6 are not used.
        /// </summary>
        PULSE_RPM_MEASUREMENT = 7,
        PULSE_REV_COUNTER = 8,
    }


    /// <summary>
    /// This struct has no StructLayout attribute, but its three uint fields match the first three
    /// fields of PULSEDEV.
    /// </summary>
    public struct REV_COUNTER           /* Rev counter parameter                */
    {
        public uint uiStartChannel;        /* Counter start channel                */
        public uint uiResetChannel;        /* Counter reset channel                */
        public uint uiStopChannel;         /* Counter stop channel                 */
    }


    /// <summary>
    /// The three parameter sets share offset 0, so writing one overwrites the others; read only the
    /// member that matches the pulse type. The union is 16 bytes, the size of PULSEDEV.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct PULSE_CHANNELS    /* PULSE channel parameter               */
    {
        [FieldOffset(0)]
        public PULSEDEV PulseCount;       /* pulse counter parameter               */
        [FieldOffset(0)]
        public PULSERPM PulseRPM;         /* RPM counter parameter                 */
        [FieldOffset(0)]
        public REV_COUNTER PulseRevCnt;   /* Rev counter parameter                 */

    }

    /* for Timer and Modulo Counter                                          ----------------*/
    public enum ENUM_SOURCE_RETAINVAL
    {
        /// <summary>
        /// RETAIN_SOURCE_MAXINDEX counts the sources, 3, and must stay last.
        /// </summary>
        RETAIN_SOURCE_XPROCESSOR = 0,
        RETAIN_SOURCE_IOSERVER,
        RETAIN_SOURCE_PAL,
        RETAIN_SOURCE_MAXINDEX
    }

    /* channel status display handling EC number 8576                   ----------------*/
    public enum ENUM_STATUS_PRINT
    {
        STATUS_PRINT_OFF = 0,               /* Status display switched off*/
        STATUS_PRINT_ON,                    /* Status display switched on */
        STATUS_PRINT_BOTH                   /* displays don't care each other*/
    }

    /* Current LED states: off, on, blinking */
    public enum LedStateType
    {
        LED_STATE_OFF = 0,
        LED_STATE_ON = 1,
        LED_STATE_BLINKING = 2,
        LED_STATE_YELLOW = 3,   /* channel not configured: not in use */
        /// <summary>
        /// The follow states start at 4.
        /// </summary>
        LED_STATE_FOLLOW_CHANNEL = 4,   /* EC number 2345 additional led following states*/
        LED_STATE_FOLLOW_INVERSE_CHANNEL = 5,  /* EC number 2345 additional led following states*/
        LED_STATE_FOLLOW_ALARM = 6,   /* EC number 2345 additional led following states*/
        LED_STATE_FOLLOW_INVERSE_ALARM = 7,  /* EC number 2345 additional led following states*/
    }

    /* VIRTUAL_CHANNELS  ( EC number 2715)--------------------------------------------------------------*/
    public struct VIRTUAL_CHANN_ITEMS
    {
        public double dblValueIn;             /* set Channel values  */
        public ushort usVCAlarmStatusIn;      /* set Channel status values  */

    }
}
