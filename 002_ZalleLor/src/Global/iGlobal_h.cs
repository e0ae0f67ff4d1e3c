using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ZalleLor.Global
{
#pragma warning disable IDE1006

    public static class iGlobal_h
    {
        /* Definitions of OUTP-values s-133-1    23.01.97
	   Can be used when sending OUTP-WSTR to MGinout.exe */
        public const int OUTP_OFF = 0;
        public const int OUTP_ON = 1;
        public const int OUTP_NORM_PLS = 2;
        public const int OUTP_FAST_PLS = 3;

        /* Maximum index of LINK keyswitch */
        /* MAX_LINK = MAX_FIELDBUSLINK + MAX_REMOTEDATA for ITTs */
        public  const int MAX_LINK = 68; /* 0-68 for ITTs, else 4 */
        public  const int MAX_UNIT = 1;
        public const int MAX_FIELDBUSLINK = 4;
        public const int MAX_REMOTEDATA = 64;
        public const int MG_ES_IO_LINK = 1;
        public const int MAX_PROCESSORS = 99;

        public const int MAX_ES_BOARDS = 9; /* modules per XProcessor unit */

        public const int MAX_ES_CHANNELS = 100; /*  100 CHANNELS  Field(95) +CtrlInput(4)+ CtrlOutput(1) */

        public const int MAX_XPCOMPORTS = 4;
        public const int MAX_IOSCOMPORTS = 32;
        public const int MAX_COMMID_OFFSET = 100;
        public const int MAX_MCGROUP_ENTRIES = 64;
        public const int MAX_XP_MCGROUP_ENTRIES = 16;
        public const int MAX_XP_MCVLAN_ENTRIES = 8;
        public const int MAX_CALL_POSITIONS = 8;
        public const int MAX_LOPPANEL = 24;
        public const int MAX_LEDPANEL = 16;
        public const int MAX_LOP_LEDS = 12;
        public const int MAX_LOP_USER_BUTTONS = 12;
        public const int MAX_LOPINDICATORS = 32;
        public const int MAX_CABINPANELS = 24;
        public const int MAX_LED_LEDS = 16;

        public const int ADDRESS_OFFSET_LED = 50;

        public const int MAX_CHANNEL_DECS = 3;
        public const int CHANNEL_DIV_FACT = 1000;
        public const int CHANNEL_PLS_REVC = 10;
        public const int  	TABLE_FULL_SCALE        = 1000;   /* Table value of full scale */

        /* Maximum limits of data structures used shall be defined in the global    */
        /* definition file iGlobal.h.  Do not define any other limits in iGlobal.h! */
        public const int MAX_PRINTERS = 16; /* maximum 16 printers can be connected to
                                the system. */


        public const int MAX_STATUS_TYPE_INDEX = 5;

        /* Use this define for Status type and intendedresponse texts */
        public const int MAX_STATUSTEXT = 16;
        /* Fieldbus standardised stringlengths for textvariables */
        public const int STATUSLEN = 11; /* statustext max 10 chars + terminating zero */
        public const int TAGLEN = 11; /* tag text max 10 chars + terminating zero */
        public const int REPTYPELEN = 12; //beo reports and range text max 11 chars + terminating zero. 
        public const int DATELEN = 11; /* date text max 10 chars + terminating zero */
        public const int TIMELEN = 11; /* time text max 10 chars + terminating zero */
        /* channel, event and intended response texts */
        public const int DESCLEN = 41; /* channel description 40 chars + term zero */
        public const int INTENDRESPLEN = 51; /* Intended response text 50 chars + term zero */
        public const int UNITSLEN = 6; /* units text max 5 chars +terminating zero */
        public const int BUT_DESCLEN = 15; /* text for softbutton */
        public const int GRP_DESCLEN = 41; /* group desc 40 + term zero */
        public const int MIMIC_DESCLEN = 51; /* mimic desc 50 + term zero */
        public const int JOB_DESCLEN = 19; /* jobdescription 18 chars + term zero */
        public const int ENG_NAME_DESCLEN = 25; /* engineering name for Global Intendedresponse function 24 chars + term zero */

        /* MAX_EASTEXTS = [ CHAN_INTSTATUS_GROUP / 16 ] */
        public const int MAX_EASTEXTS = 11;
        public const int MAX_CALLIDLEN = 21; /* For LOP Duty calls team name */
        public const int CHANNELNAMELEN = 101;
        public const int VALUEFORMATLEN = 21;
        public const int VALUELEN = 16;
        public const int LIMITSLEN = 23; /* Alarm limit strings */
        public const int DELAYLEN = 4; /* Alarm limit Delay */
        public const int SPECIALVALUE = 17;
        public const int AVVALUELEN = 10;

        /*    Diagnostic definitions        */
        public  const int MAX_XPR_DIAGN = 64;

        /* The defined USERTABLE entries shall not be changed, only removed or added */
        /* to the USERTABLE_ENTRIES list! Tables from USERTABLE_FISRT to */
        /* USERTABLE_ENTRIES, are the one that can be used by the user of the system. */
        public const int NR_OF_USER_TABLES = 12;
        public const int LNK_NONE = 0;
        public const int LNK_FIELDBUS = 1;
        public const int LNK_REMOTEDATA = 2;
        public const int LNK_FIELDBUS_AND_EAS = 4;

        /* Maximum number of chars possible to return in Adams Read Data */
        public   const int MAX_RD_CHARS_REPLY = 255;
        /* Striking data is internal memory index: 0-12) */
        public  const int MAX_TREND_MEM_INDEX  = 12;
        public  const int MAX_TREND_MEM_ITEMS  = 2560;
        /*The MIMIC_HDR struct was changed in version 5, and a new header struct is defined */
        public  const int MIMIC_FILEVERSION    = 5 ;

     /*    IOS input and output point status */
        public const int IOS_ST_NORMAL = 0; /* Int Text = @TEXT_NORM */
        public const int IOS_ST_VLOW = 1; /* @TEXT_VL */
        public const int IOS_ST_LOW = 2; /* @TEXT_L */
        public const int IOS_ST_HIGH = 4; /* @TEXT_H */
        public const int IOS_ST_VHIGH = 8; /* @TEXT_VH */
        public const int IOS_ST_LOWEST = 1;
        public const int IOS_ST_HIGHEST = 2;
        public const int IOS_ST_ROC = 16;
        public const int IOS_ST_AVG = 32;
        public const int IOS_ST_SENSFA = 64;
        public const int IOS_ST_NOTAVAILABLE = 128; /* Channel port not available */
        public const int IOS_ST_ACKALL_BRD = 0x7f; /* All limit status bits combined with ROC, AVG and 'Sensor fail' */
        public const int IOS_ST_ACKALL = 0x73; /* Lowest, highest, ROC, AVG and 'Sensor fail' bits */
        public const int IOS_ST_ACK_NOTHING = 0; /* No status bit acknowledged*/
        public const int IOS_ST_SKIP = 256; /* @IOSTATTXT_S displayed in Watch list */
        public const int IOS_ST_INHIB = 512; /* @IOSTATTXT_I displayed in Watch List */
        public const int IOS_ST_BOARDPROC_NORESP = 1024;
        public const int IOS_ST_LIMIT_MASK = 15;
        public const int IOS_ST_INHIB_STATUS_ACTIVE = 0x33;
        /*    XProcessor    XPE/XPR    analogue status codes */
        /*  XProcessor analogue input status values  */
        public const int XP_ST_NORMAL = 0;

        public const int XP_ST_ALARM_VLOW = 0x1;

        public const int XP_ST_ALARM_LOW = 0x3;

        public const int XP_ST_ALARM_HIGH = 0x5;

        public const int XP_ST_ALARM_VHIGH = 0x7;

        public const int XP_ST_ALARMPENDING = 0x1;
        public const int XP_ST_ALARM_MASK = 0x7;

        public const int XP_ST_AVERAGE = 0x8;

        public const int XP_ST_RATE = 0x10;

        public const int XP_ST_NOT_AVAIL = 0x10;

        public const int XP_ST_INHIB = 0x20;
        public const int XP_ST_SENSFA = 0x40;

        public const int XP_ST_SKIP = 0x80;

        /*  BOARD and XProcessor digital status codes = value of digital status   */
        public const int XP_DIG_VALUE_ON = 1000;

        public const int XP_DIG_VALUE_OFF = 0;

    /* Fieldbus channels 1000-99899 */
    public const int CHAN_FIRST_HW = 1000;  /* Fieldbus upper limit= 99899 */
    public const int CHAN_LAST_HW = 99899;
    /* Diagnosticchannels 100000-108999 */
    public    const  int CHAN_DIAGN_FIRST = 100000;
    public  const int CHAN_DIAGN_MAX = 108999;
    /* Hourcounters 109000-109499 */
    public    const int CHAN_HOURC_FIRST = 109000;
    public  const int CHAN_HOURC_MAX = 109499;
    /* GEA(watchdog) + Deadman (battery guard) channels */
    public    const int CHAN_GEA = 999;
    public  const int CHAN_DEADMAN = 998;

	/* invalid if  not within Min and Max definitions of any type of channel */
    public    const int CHAN_LOWEST_VALID = 1000;
    public  const int CHAN_HIGHEST_VALID = 109499;

        public const string DISPLAY_CHANVAL_AS_SW_HOURS_MINUTES_SECONDS = "%d:%02d:%02d";
        public const string DISPLAY_CHANVAL_AS_SW_HOURS_MINUTES = "%d:%02d";
        public const string DISPLAY_CHANVAL_AS_SW_HOURS = "%d";
        public const string DISPLAY_CHANVAL_AS_SW_DAYS_MONTHS_YEARS = "%02d-%02d-%04d";
        public const string DISPLAY_CHANVAL_AS_SW_YEARS_MONTHS_DAYS = "%04d-%02d-%02d";
        public const string DISPLAY_CHANVAL_AS_SW_MONTHS_DAYS_YEARS = "%02d/%02d/%04d";
        public const string DISPLAY_CHANVAL_AS_HOURS_MINUTES_SECONDS = "%d:%02d:%02d";
        public const string DISPLAY_CHANVAL_AS_HOURS_MINUTES = "%d:%02d";
        public const string DISPLAY_CHANVAL_AS_HOURS = "%d";
        public const string DISPLAY_CHANVAL_AS_DAYS_MONTHS_YEARS = "%02d-%02d-%04d";
        public const string DISPLAY_CHANVAL_AS_YEARS_MONTHS_DAYS = "%04d-%02d-%02d";
        public const string DISPLAY_CHANVAL_AS_MONTHS_DAYS_YEARS = "%02d/%02d/%04d";

        public const int MAX_CONNECTIONS = 1024;
        public const int MAX_GROUPS = 256;
        public const int MAX_MIMICS = 640;
        public const int MAX_PASSWENTR = 32;
        public const int GROUP_ARRAY_BITS = 32;
        public const int GROUP_ARRAY_MAX = 8;
    }

        public enum STATUS_BITNUMBERS
        {
            ST_LOWEST_BIT_NR = 0,
            ST_HIGHEST_BIT_NR = 1,

            ST_SPARE1_BIT_NR = 2,

            ST_SPARE2_BIT_NR = 3,

            ST_ROC_BIT_NR = 4,
            ST_AVG_BIT_NR = 5,
            ST_SENSFA_BIT_NR = 6,

            ST_SKIP_BIT_NR = 7
        }
#pragma warning restore IDE1006
}
