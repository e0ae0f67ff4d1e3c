namespace ZalleLor.Global
{
#pragma warning disable IDE1006

    /* Sort limit schemes of a channel (CHANNEL_SET.nSortLimits, 3 bits) */
    public enum fca_SortLimitEntries
    {
        ACCORD_ONFI_MAINLOW_MAINHIGH = 0,                       /* only the first limit in the list */
        ACCORD_UPTON_MAINLOW_MAINHIGH_VERYLOW_VERYHIGH = 1,
        ACCORD_ONFI_MAINLOW_VERYLOW = 2,
        ACCORD_ONFI_MAINHIGH_VERYHIGH = 3,
        ACCORD_UPTON_MAINLOW_VERYLOW_MAINHIGH_VERYHIGH = 4,
        ACCORD_WATT_STANDARD = 5,
        ACCORD_WOODWARD_VERYLOW_MAINLOW_MAINHIGH_VERYHIGH = 6
    }

    /* Report priority of a channel in its setup (ChannelSetting.Report) */
    public enum ReportType
    {
        ALARM_NO_PRINTING = 0,
        ALARM = 1,
        ALARM_AND_ACK = 2,
        WARNING = 3,
        NO_ALARM = 4,
        CAUTION_ALARM = 5
    }

    /* Sensor failure source of an IO point (PARAMETER_ID_SENSOR_FAILURE_SOURCE, 0 = no source) */
    public enum FailSourceType
    {
        FAIL_SOURCE_SENSOR_FAIL = 1,
        FAIL_SOURCE_A_AND_NOT_B = 2,
        FAIL_SOURCE_SCANFAIL = 3,
        FAIL_SOURCE_FAST_CHANGE_DETECTION = 4
    }

    /* Sensor type of a hardware IO point (PARAMETER_ID_SENSOR_TYPE) */
    public enum HardwarePointType
    {
        HW_TYPE_NOT_INSTALLED = 0
    }

    public enum ENUM_SENSOR
    {
        SENSOR_DIGITAL_OUTPUT = 1,
        SENSOR_FASTDIGITALINPUT = 2
    }

    /* Board fail state (BOARDCONFIG.bFail) */
    public enum FAIL_TYPE
    {
        BOARD_IS_OK = 0,
        BOARD_IS_FAIL = 1
    }

    /* Bits of a channel's alarm status word */
    public enum ENUM_CHANNEL_STATUS
    {
        CHANNEL_IS_CONFIGURED = 0x0400     /* (re)configured: skip and unavailable are processed on the next update */
    }

    /* Bits of a channel's status word */
    public enum ENUM_GENERAL_STATUS
    {
        GENERAL_STATUS_CHANNEL_UNAVAILABLE = 0x0080
    }

    public enum ENUM_STATUS : ushort
    {
        STATUS_OPERATION = 0x0010
    }

    /* Analog input point types as the IO board knows them */
    public enum ENUM_IOBOARD_ANTYPE
    {
        UIN_ER_EXT = 13,            /* from another channel */
        UIN_ER_MIMIC = 14,
        UIN_ER_MIMIC_PULSE = 15,
        UIN_U_0_5 = 16,             /* voltage 0..5 V */
        UIN_ER_FORCED_1131 = 18,
        UIN_ER_FORCED_IOB = 19,
        UIN_ER_FORCED_EXT = 20      /* types above this one, up to MAX_PTYPE_FORCEEXT, are forced externally */
    }

    /* Digital input point types as the IO board knows them */
    public enum ENUM_IOBOARD_DITYPE
    {
        DIN_LOOP = 0x20,
        DIN_NPN = 0x21,
        DIN_PNP = 0x22,
        DIN_24V = 0x23
    }

    /* Digital output point types as the IO board knows them */
    public enum ENUM_IOBOARD_DOTYPE
    {
        DOUT_EXTERN = 0x20          /* from here on the output is forced externally */
    }

    public enum ENUM_BLINK_COND
    {
        BLINK_ON_ACTIVATE = 0x40
    }

    public enum ENUM_DI_INPUT_TYPE
    {
        DI_FIRE_ALARM = 0x40
    }

    /* Fail detection that needs a reference channel (CHANNEL_SET.nuSensorFail) */
    public enum ENUM_FAIL_DETECT
    {
        FD_ON_WIRE = 2,
        FD_ON_NOISE = 3
    }

    public enum ENUM_HIGH_SPEED_COUNTER_MODES
    {
        HSCM_RPM = 7
    }

    public enum CHANNEL_SETTING
    {
        SORTLIMIT_HIGH = 1
    }

    /* What SetChannelData asks to send */
    public enum SEND_CHANNEL_OBJECTS
    {
        SEND_CHANNEL_ALARMSTATUS = 0x02
    }

    public static class TIMER_CONSTANTS
    {
        public const uint SECONDS_PER_MINUTE = 60;
    }

    /* Status bit of a digital input alarm, which also colours it */
    public enum ALARM_ASSCOLOUR
    {
        ALARM_COLOUR_NOT_ACK = 0x02
    }

    public enum PRIO_SCANGROUP_ALARMNO
    {
        DEFAULT = 0x02
    }

    public enum ALARM_REPORT_TYPE
    {
        ARAM_GEA_ALARMS = 1     /* emergency alarms */
    }

    /* Alarm types (bit numbers) beside the status bits */
    public enum API_TYPE
    {
        APT_USER_LOCK = 7
    }

    public enum CHANNEL_IO_STATUS
    {
        COS_NORMAL = 0
    }

#pragma warning restore IDE1006
}
