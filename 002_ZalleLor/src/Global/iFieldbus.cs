/*
 * Holds fieldbus constants and packed interop structs used to exchange channel setup data. The
 * static class groups plain numeric codes: download step codes, EAS panel command codes, system IO
 * input and output identifiers, change flag bits, size limits and time and date ranges. The
 * structs fix their byte layout with one-byte packing, so field order and field type decide every
 * offset. PULSE embeds the UADDDATA overlay, which places the pulse detail structs at offset zero,
 * and UPOINTDEFS and VALUE_OR_ITEMNR likewise overlay alternative views of the same bytes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace ZalleLor.Global
{
#pragma warning disable IDE1006
    
    public static class iFieldbus_h
   {
        public const int MAX_LANGUAGES = 2;
        public const int COMPUTER_NAME_SIZE = (40);              /* Max length of computer name + 1 (40 bytes for the computernamelength Istrue) */
      public const int   MAX_PLUGINS_PER_PROC       = 4;         /*  iS3700X_XPE */
        public const int FILENAMELEN = 256;                   /*  Copy from iFieldbus.h   */
        /// <summary>
        /// Download step codes all lie between 0 and 255, so each fits in one byte; the values
        /// defined are 0, 10, 250, 251, 252, 254 and 255.
        /// </summary>
        public const int EMBEDDED_DOWNLOAD_XPROC_CONFIG = (0);
        public const int EMBEDDED_DOWNLOAD_XPROCESSOR_SETUP = (10);
        public const int EMBEDDED_DOWNLOAD_START_GLOBAL = (250);
        public const int EMBEDDED_DOWNLOAD_GET_XP_BOOTLOADERSTATUS = (251);
        public const int EMBEDDED_DOWNLOAD_START_WAIT_CRCDIAGNTIMER = (252);
        public const int EMBEDDED_DOWNLOAD_END = (254);
        public const int EMBEDDED_DOWNLOAD_ABORT = (255);
        public const int EMBEDDED_EAS_LOP_HORNON = 110;
        public const int EMBEDDED_EAS_LOP_HORNOFF = 111;
        public const int EMBEDDED_EAS_LOP_HORNONFLASHING = 112;
        public const int EMBEDDED_EAS_LOP_HORNONFLASHINGFAST = 113;
        public const int EMBEDDED_EAS_LOP_ONDUTY = 114;
        public const int EMBEDDED_EAS_LOP_DISPLAYDATAWIDE = 116;
        public const int EMBEDDED_EAS_LOP_LED_STATUS = 117;
        public const int EMBEDDED_EAS_LOP_EXTRELON = 118;
        public const int EMBEDDED_EAS_LOP_EXTRELOFF = 119;
        public const int EMBEDDED_EAS_LOPEXTRELFLASHING = 120;
        public const int EMBEDDED_EAS_LOPEXTRELFLASHINGFAST = 121;
        public const int EMBEDDED_EAS_SENDLOPDIMMINGVALUE = 122;
        public const int EMBEDDED_EAS_SENDLOPRESETCOMMAND = 123;

        /* System IO inputs */
        public const int ATTENDED_INPUT = 1;
        /// <summary>
        /// Input identifiers run from 1 to 17 and output identifiers from 101 to 133, so the two
        /// ranges never overlap and the number alone tells an input from an output.
        /// </summary>
        public const int UNATTENDED_INPUT = 2;
        public const int RESET_TIMER = 3;
        public const int GEA_INPUT = 4;
        public const int KEY_SWITCH_TIMER_INPUT = 5;
        public const int RESET_GEA_INPUT = 6;
        public const int STOP_HORN_INPUT = 8;
        public const int STOP_HORN1_INPUT = 9;
        public const int STOP_HORN2_INPUT = 10;
        public const int SELECT_ENGINEER_DUTY = 11;
        public const int START_STOP_SERVICE_TIMER = 12;
        public const int BRG_CALLS_INPUT = 13;
        public const int ECR_CALLS_INPUT = 14;
        public const int BRG_CALLS_ALL_INPUT = 15;
        public const int ECR_CALLS_ALL_INPUT = 16;
        public const int ECR_FUNCTION_INPUT = 17;

        /* System IO outputs */
        public const int ATTENDED_OUTPUT = 101;
        public const int UNATTENDED_OUTPUT = 102;
        public const int TIMER_EXPIRED_OUTPUT = 103;
        public const int DEAD_MAN_OR_GEA_OUT = 104;
        public const int HORN_1_OUTPUT = 105;
        public const int HORN_2_OUTPUT = 106;
        public const int GROUP_BOTH = 107;
        public const int DIAGNOSTIC = 108;
        public const int GROUP_ACK = 109;
        public const int GROUP_NACK = 110;
        public const int IOS_ACK = 111;
        public const int IOS_STOP_HORN = 112;
        public const int IOS_ACK_STOP_HORN = 113;
        public const int HOURCOUNTER = 114;
        public const int CURRENT_GMT_TIME = 115;
        public const int DEAD_MAN_OUTPUT = 116;
        public const int GEA_OUTPUT = 117;
        public const int TIMER_ON_OUTPUT = 118;
        public const int HOURCOUNTER_SEC = 119;
        public const int HOURCOUNTER_MIN = 120;
        public const int HOURCOUNTER_HR = 121;
        public const int IOS_ON_DUTY_SELECTION = 122;
        public const int ALONGSIDE_OUTPUT = 123;
        public const int SAILING_OUTPUT = 124;
        public const int BRG_CALLS_OUTPUT = 125;
        public const int ECR_CALLS_OUTPUT = 126;
        public const int BRG_CALLS_ALL_OUTPUT = 127;
        public const int ECR_CALLS_ALL_OUTPUT = 128;
        /// <summary>
        /// Takes 133, one above the highest other output identifier 132, so every output identifier
        /// from 101 to 133 stays distinct even though this line is out of numeric order.
        /// </summary>
        public const int ECR_FUNCTION_OUTPUT = 133;
        public const int CURRENT_LOCAL_TIME = 129;
        public const int CURRENT_LOCAL_DATE = 130;
        public const int CURRENT_GMT_DATE = 131;
        public const int SYSIO_COPY_CHANNEL = 132;

        /* Change flags */
        public const int CHG_CHANNEL = 1;
        /// <summary>
        /// Each change flag is a single bit, so flags combine with bitwise OR and are tested with
        /// AND; for example CHG_CHANNEL | CHG_UNIT = 9.
        /// </summary>
        public const int CHG_POOL = 2;
        public const int CHG_USERTABLE = 4;
        public const int CHG_UNIT = 8;
        public const int CHG_BOARDPROTOCOL = 16;
        public const int CHG_STATUSTXT = 32;
        public const int CHG_RETAINUPDATE = 64;
        public const int CHG_RXPLIST = 128;
        public const int CHG_TXPROPPOOLLIST = 256;
        public const int CHG_AFAS = 512;
        public const int CHG_AFASGENERAL = 1024;
        public const int CHG_1131PLIST = 4096;
        public const int CHG_1131RFILE = 8192;
        public const int CHG_1131GRAPH = 16384;
        /// <summary>
        /// Equals the OR of every change flag above: bits 0 to 10 give 2047, plus 4096 + 8192 +
        /// 16384 = 28672, totalling 30719 (0x77FF); 2048 has no named flag here and is not part of
        /// the value.
        /// </summary>
        public const int CHG_CMB_ALL = 30719;

        public const int MAX_POOL_ENTRIES = 125;
        public const int MAX_IN_TABLE = 16;
        public const int MAX_TEXT_CHOICE = 16;
        public const int TAG_LEN = 11;

        /* Time and date limits */
        public const int MAX_SECONDS = 59;
        public const int MAX_MINUTES = 59;
        public const int MAX_HOURS = 23;
        public const int MAX_MONTHS = 12;
        public const int MAX_YEARS = 99;
        public const int MIN_SECONDS = 0;
        public const int MIN_MINUTES = 0;
        public const int MIN_HOURS = 0;
        public const int MIN_DAYNR = 1;
        public const int MIN_MONTHS = 1;
        public const int MIN_YEARS = 0;
        public const int BIAS_HOUR_OFFS = 14;
        /// <summary>
        /// RANGE_SECONDS, RANGE_MINUTES and RANGE_HOURS each equal MAX - MIN + 1 of the matching
        /// limits, e.g. 59 - 0 + 1 = 60 and 23 - 0 + 1 = 24, so a value v is in range when MIN
        /// &lt;= v &lt;= MAX.
        /// </summary>
        public const int RANGE_SECONDS = 60;
        public const int RANGE_MINUTES = 60;
        public const int RANGE_HOURS = 24;
        public const int RANGE_DAYS = 32;

        public const int MAX_LOPDISPBUF = 511;

        public  const int MG_ES_SET_CHANNEL_NONE = 0;
        /// <summary>
        /// Set-channel flags are powers of two so they can be combined; VALUE | ACK = 5 sets both
        /// bits, while NONE (0) sets none.
        /// </summary>
        public  const int MG_ES_SET_CHANNEL_VALUE = 1;
        public  const int MG_ES_SET_CHANNEL_STATUS =	2;
        public  const int MG_ES_SET_CHANNEL_ACK  =	4;

        public const int MAX_XP_ES_DIAGNOSTICS = 150;

        public const int MAX_WO_DECLENGTH = 16; // WorkOrderDescLength including end char

        public const int MAX_1131IOSLIST_ITEMS = 256;
        /// <summary>
        /// A 30-entry buffer therefore holds at most 29 characters before the terminating zero,
        /// just as the 16 above leaves 15.
        /// </summary>
        public const int MAX_1131IOSLIST_VARNAME = 30;  // including '\0'

        public const int MAX_EAS_CONFIG_ITEM_TYPETFT = 32;
    }

    /// <summary>
    /// One-byte packing removes all alignment padding, so each field follows the previous one
    /// directly; reordering or retyping a field shifts every later offset and changes the byte
    /// image.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
public  struct PULSE
      {
          public ITEM_VALUE ivDivFact;
          public byte unConnectToHWInput;
          public UADDDATA adddata;
      }
    /// <summary>
    /// Same packed layout, with the four channel references in the declared order start, reset,
    /// stop, direction.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public  struct PULSEDEV
    {
          public CHANREF crStartChannel;
          public CHANREF crResetChannel;
          public CHANREF crStopChannel;
          public CHANREF crDirectionChannel;
      }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
public    struct PULSERPM 
      {
          public CHANREF crAheadAsternChannel;
          public CHANREF crOverSpeedChannel;
      }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
public   struct PULSE_UPDOWN
      {
          public CHANREF crDirectionChn;
          public byte nStart;
          public byte nStop;
          public byte nReset;
          public byte nHandle;
      }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
public   struct Proc
    {
          public ushort usChannel;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
public   struct REV_COUNTER
    {
        public CHANREF crStartChannel;
        public CHANREF crResetChannel;/*  CHANREF is  USIGNED SHORT which corresponds to W16  */
        public CHANREF crStopChannel;
      }
    /// <summary>
    /// Every member starts at offset 0, so the union is as large as its largest member and writing
    /// one view overwrites bytes the others read; no field records which view was written last.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
public   struct UADDDATA /* The add data at the end of CHANNEL_UNION */
    {
        [FieldOffset(0)]
        public PULSEDEV pulse;
        [FieldOffset(0)]
        public PULSERPM PulseRPM;
        [FieldOffset(0)]
        public PULSE_UPDOWN PulseUpDown;
        [FieldOffset(0)]
        public REV_COUNTER PulseRevCnt;
      }
    /// <summary>
    /// Overlays the five point definition structs the same way; the struct carries no field saying
    /// which definition its bytes hold.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct UPOINTDEFS
    {
        [FieldOffset(0)]
        public DIGITAL_INPUT_DEF dipoidef;
        [FieldOffset(0)]
        public ANALOG_INPUT_DEF anpoidef;
        [FieldOffset(0)]
        public DIGITAL_OUTPUT_DEF digoutdef;
        [FieldOffset(0)]
        public ANALOG_OUTPUT_DEF anoutpoidef;
        [FieldOffset(0)]
        public AVERAGE_DEF averagedef;
    }
    /// <summary>
    /// ulItemNr and lValue share the same four bytes, so each reinterprets the other: storing
    /// lValue = -1 reads back as ulItemNr = 4294967295 (0xFFFFFFFF), while values from 0 to
    /// 2147483647 read the same through both.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct VALUE_OR_ITEMNR
      {
          [FieldOffset(0)]
          public UInt32 ulItemNr;    /* reserve four bytes anyway */
        [FieldOffset(0)]
          public Int32 lValue;
        [FieldOffset(0)]
          public CHANNEL_TYPE ctItemNr;
      }
#pragma warning restore IDE1006
}
