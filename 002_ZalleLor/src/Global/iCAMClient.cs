using System;

namespace ZalleLor.Global
{
#pragma warning disable IDE1006

   
    public static class iCAMClient_h
    {
        /* Values for status in MGStruct */
        /* Use defines because used in SetStatus, GetStatus and AIN_SetValue */
        public const int S_NOTREADY = 2;
        public const int S_OLD = 4;
        public const int S_LISTFULL = 8;

        /* Parameters for SetLimit used in SetIOData and BoardAGet-/SetFunc */
        public const int LIM_NONE = 0;
        public const int LIM_VLOWLOW = 1;
        public const int LIM_LOWHIGH = 2;
        public const int LIM_HIGHVHIGH = 3;
        public const int LIM_LOW = 4;
        public const int LIM_HIGH = 5;
        public const int LIM_REMOTEDATA = 6;
        /* Parameters for board type */
        public const int BOARDVIRTUAL = 255;
    }

        public enum _ENUM_HORN_STATUS
        {
            ENUM_HORN_OFF = 0,
            ENUM_HORN_SHORT_SINGLE_PULSE = (1 << 0),	/* To be inserted on the ON bit	*/
            ENUM_HORN_ON = (1 << 1)
        }

        public struct STOPHORNSTRUCT
        {
            public int iHorn;
            public string cClusterName;
        }

        // Enum used to standardise new leds, to control the LOP embedded button
        // indication
        public enum MG_ES_DIM_ITEMS
        {
            MG_ES_DIM_LCDPANEL_BL = 0, /* Backlight leds LCD lop */
            MG_ES_DIM_BUT_OFF_BL = 1, /* Backlight releated to OFF state of SecButtons */
            MG_ES_DIM_BUT_ON_BL = 2, /* Backlight releated to ON state of SecButtons */
            MG_ES_DIM_BL_MAX = 3
        }

        public enum MG_ES_ENUM_MESSAGE_TYPES
        {
            MG_ES_MT_CHANNELDATA = 0x81,
            MG_ES_MT_LIFECHECK = 0x82, /* One test to measure GEA broadcast rate */
            MG_ES_MT_CHANNEL_ACK_STATUS_VALUE = 0x83,
            MG_ES_MT_DATETIME = 0x84,
            MG_ES_MT_TYPE_AND_CRC = 0x85,
            MG_ES_MT_XPROC_PERFORMANCE = 0x86,
            MG_ES_MT_DELTATIME = 0x87,
            MG_ES_MT_STOPHORN = 0x88,

            MG_ES_MT_FMF_CRC = 0x89,  /*  For test of FMF-log file CRC732-packages */

            MG_ES_MT_TYPE = 0x8A, /* Sends name of xp-type down */
            MG_ES_MT_APP_CRC = 0x8B,
            MG_ES_MT_FILE_CRC = 0x8C,

            MG_ES_MT_BSP_DETECTED_TYPE = 0x8D,
            MG_ES_MT_WORKSORDER_TYPE = 0x8E,
            MG_ES_MT_COPYPROTECT = 0x8F,
            /* Alert Server Messages */
            MG_ES_MT_SERVER_ACKNOWLEDGE = 0x90,
            MG_ES_MT_SERVER_SHORT_CHANNELUPDATE_REQ = 0x91,
            MG_ES_MT_SERVER_SHORT_CHANNELUPDATE_RESP = 0x92,
            MG_ES_MT_SERVER_LONG_CHANNELUPDATE_REQ = 0x93,
            MG_ES_MT_SERVER_LONG_CHANNELUPDATE_RESP = 0x94,
            MG_ES_MT_ALARMLIST_COUNT_REQ = 0x95,
            MG_ES_MT_ALARMLIST_COUNT_RESP = 0x96,
            MG_ES_MT_ALARMLIST_CHANNELS_REQ = 0x97,
            MG_ES_MT_ALARMLIST_CHANNELS_RESP = 0x98,
            MG_ES_MT_STOPHORNSERVER = 0xA0, /* Client to server */
            /* Messages for client server config and diagnostics */
            MG_ES_MT_TFT_EAS_GENERAL_REQ = 0xA1,
            MG_ES_MT_TFT_EAS_GENERAL_RESP = (MG_ES_MT_TFT_EAS_GENERAL_REQ + 1),
            MG_ES_MT_TFT_EAS_GROUP_BUTTONS_REQ = (MG_ES_MT_TFT_EAS_GENERAL_REQ + 2),
            MG_ES_MT_TFT_EAS_GROUP_BUTTONS_RESP = (MG_ES_MT_TFT_EAS_GROUP_BUTTONS_REQ + 1),
            MG_ES_MT_TFT_EAS_GROUP_REQ = (MG_ES_MT_TFT_EAS_GENERAL_REQ + 4),
            MG_ES_MT_TFT_EAS_GROUP_RESP = (MG_ES_MT_TFT_EAS_GROUP_REQ + 1),
            MG_ES_MT_CONTROL = 0xC0,/* Server to LOP */
            MG_ES_MT_DOWNLOAD_START = 0xC1,
            MG_ES_MT_DOWNLOAD_END = 0xC2,
            MG_ES_MT_RESET = 0xC3,

            MG_ES_MT_REQUEST_DIAG = 0xD0,
            MG_ES_MT_RESET_DIAG = 0xD1,
            MG_ES_MT_RESPONSE_DIAG = 0xD2,

            MG_ES_MT_XP_DIAGNOSTIC = 0xD3,
            MG_ES_MT_XPE_DIAGCOUNTER = 0xD4,

            MG_ES_MT_EAS_TXT = 0xF0,
            MG_ES_MT_EAS_KEY = 0xF1,
            MG_ES_MT_EAS_OUTP = 0xF2,
            MG_ES_MT_EAS_DIMM = 0xF3,
            MG_ES_MT_EAS_INP = 0xF4,
            MG_ES_MT_EAS_TXTWIDE = 0xF5
        }

    public enum MG_ES_OUTPUT_LEDS
    {
        MG_ES_OUTP_SYSTEMON = 0,
        MG_ES_OUTP_SYSFAIL = 1,
        MG_ES_OUTP_LED01 = 16,
        MG_ES_OUTP_LEDLAST = 31,
        MG_ES_OUTP_SYSFREL = 40,
            MG_ES_OUTP_EXTREL = 41,
        MG_ES_OUTP_HORN = 0x30,
        MG_ES_OUTP_ONDUTY = 0x40
        }
#pragma warning restore IDE1006
}
