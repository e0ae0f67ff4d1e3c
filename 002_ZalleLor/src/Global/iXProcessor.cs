/*
 * Defines limits and record layouts for the XProcessor pool lists and performance counters. Pool
 * headers carry counts of valid entries, list records name a source channel, and the multicast
 * group record holds a first and last index into a pool, while the performance enums name array
 * slots. These structs have no layout attribute, so default packing applies and the runtime may
 * add alignment padding, unlike the one-byte-packed fieldbus structs.
 */
using System;

namespace ZalleLor.Global
{
#pragma warning disable IDE1006
    public static class iXProcessor_h
    {
        /* iS3700X_XPE */
        public const int MAX_ES_PLUGINS_MEM = 2;

        /* //\ Defines for the XProcessor Pool Header */
        public const int MAX_RXP_RX_POOL_ENTRIES = 1125;
        public const int MAX_RXP_TX_POOL_ENTRIES = 1125;

        /// <summary>
        /// 1250 is ten times iFieldbus_h.MAX_POOL_ENTRIES (125) and exceeds the 1125-entry RX and
        /// TX pool limits.
        /// </summary>
        public const int MAX_1131_POOL_ENTRIES = 1250; /* 10 * 125 */

        public const int MAX_LCD_PL_MENU_ITEM = 128;
        public const int MAX_LCD_PL_CHAN_ITEM = 500;
        public const int MAX_LCD_PL_HIDE_SUB_ITEM = 8;
        public const int MAX_LCD_PL_SL_FORMAT = 5;
        public const int MAX_LCD_PL_SL_DESC = 15;
        public const int MAX_LCD_PL_CHANNELS_IN_GROUP = 32;
        public const int MAX_LCD_PL_PW_LEN = 5;
        public const int MAX_LCD_MISC_LIST_ITEM = 21;
        
        public const int MAX_LCD_AFAS_ZONEDESC_ITEM = 33;
    }

        public enum IOB_ENUM_PERFORMANCE
        {
            IOB_EN_USERTOTAL = 0,
            IOB_EN_RESETS = 1,
            IOB_EN_MAXITEMS = 4
        }

        /* For st_Performance.parr[16] array with 32 bit float/ 16 bit integers / 32 bit unsigned */
        public enum XP_ENUM_PERFORMANCE
        {
            XP_EN_IEC1131RCONSUME = 0, /* IEC1131-3 Engine resource   */
            XP_EN_PROCUSAGEUSER = 1,
            XP_EN_PROCUSAGEIRQ = 2,
            XP_EN_PROCUSAGEFIQ = 3,
            XP_EN_EVENTUSAGE = 4,
            XP_EN_MAXEVENTUSAGE = 5,
            XP_EN_XP_DINLOOPS = 6,
            XP_EN_IEC1131GCONSUME = 7, /* IEC1131-3 Engine global   */
            
          /// <summary>
          /// Sets the slot count to 16; only slots 0 to 7 have names, so slots 8 to 15 have no
          /// symbolic index.
          /// </summary>
          XP_EN_MAXITEMS = 16
        }

        /// <summary>
        /// With no layout attribute the three fields get separate, sequential storage rather than
        /// sharing one location, so the struct holds all three values at once.
        /// </summary>
        public struct UN_PERFORMANCE_ITEM
    {
        private float flPerformance;
        private int iPerformance;
        private uint ulPerformance;
    }

        public struct RXP_RXPOOL_HEADER
    {
        public UInt16 usNumPoolIndexesValid;     /* Number of ListElements present in list */
        public UInt16 usNumPoolIndexesRxTxArValid;     /* Number of ListElements present in list for RX Tx and Audio Reports */
    }


        public struct RXP_RX_POOL_LIST_RECORD
    {
        public CHANNEL_TYPE ctSourceChannel;  /* Source channel(0..65535) */
    }

        public struct RXP_TX_POOL_LIST_RECORD
    {
        public CHANNEL_TYPE ctSourceChannel;  /* Source channel(0..65535) */
    }
    
    /// <summary>
    /// Default packing may add padding after the one-byte unType so that usOffset lands on a
    /// two-byte boundary.
    /// </summary>
    public struct IEC1131_POOL_LIST_RECORD
    {
        public CHANNEL_UNION cuChannel;
        public byte unType;
        public UInt16 usOffset;
    }

        public struct XP_POOL_HEADER
    {
        public UInt16 usNumPoolIndexesValid;     /* Number of ListElements present in list */
}

       public struct TXRX_MCG_POOLINDEX_RECORD
    {
        public UInt16 usMCGroupNr;
        public UInt16 usFirstIndex;
        public UInt16 usLastIndex;
    }
#pragma warning restore IDE1006
}
