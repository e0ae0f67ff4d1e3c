using ZalleLor.DotNet.IOServer.Global;
using System.Linq;

namespace ZalleLor.DotNet.IOServer.XProcessors
{
    public enum ENUM_XPROC_FILENAME
    {
        /// <summary>
        /// The members are indexed from 0 in this order, so new file kinds must go before
        /// XPROC_EN_MAXFILES.
        /// </summary>
        XPROC_EN_DINSETUP = 0,
        XPROC_EN_RETAINFILE,
        XPROC_EN_FACTORYSETFILENAME,
        XPROC_EN_SETUPAFASIOMFILENAME,           /* for Plugin setup ec1099 */
        XPROC_EN_1131FILENAME,
        XPROC_EN_1131GFILENAME,
        XPROC_EN_1131XCPFILENAME,
        XPROC_EN_1131CPVFILENAME,                /* for 1131 cpv elements ec number 1537 */
        XPROC_EN_SETUPDESCTEXTFILENAME,
        XPROC_EN_LOCALTESTTEXTFILENAME,
        /// <summary>
        /// XPROC_EN_MAXFILES counts the file kinds, 10, and can be used to size arrays indexed by
        /// this enum.
        /// </summary>
        XPROC_EN_MAXFILES
    }

    public enum ENUM_XPROC_TYPE
    {
        /*Xprocessor from AS3 type numbers */
        SUB_TYPE_XPROC_NOTSET = 0,    /* ---------------------------------------------------*/
        /// <summary>
        /// Values 1 to 6 are the 2E variants and 7 to 12 are the matching 4E variants in the same
        /// order, so the 4E value equals the 2E value plus 6.
        /// </summary>
        SUB_TYPE_XPROC_2E_XP = 1,
        SUB_TYPE_XPROC_2E_CAN = 2,
        SUB_TYPE_XPROC_2E_EXTRD1 = 3,
        SUB_TYPE_XPROC_2E_EXTRD2 = 4,
        SUB_TYPE_XPROC_2E_XPRD = 5,
        SUB_TYPE_XPROC_2E_MODBUS = 6,
        SUB_TYPE_XPROC_4E_XP = 7,
        SUB_TYPE_XPROC_4E_CAN = 8,
        SUB_TYPE_XPROC_4E_EXTRD1 = 9,
        SUB_TYPE_XPROC_4E_EXTRD2 = 10,
        SUB_TYPE_XPROC_4E_XPRD = 11,
        SUB_TYPE_XPROC_4E_MODBUS = 12,    /* XP20 Modbus*/
        SUB_TYPE_XPROC_4E_XPT_1131 = 13,
        SUB_TYPE_XPROC_TYPELOPPMS = 14,
        SUB_TYPE_XPROC_TYPELOPODS = 15,
        SUB_TYPE_XPROC_TYPELOPTMS = 16,
        SUB_TYPE_XPROC_TYPELOPEMT = 17,
        SUB_TYPE_XPROC_TYPELOPEAS = 18,
        SUB_TYPE_XPROC_TYPELOPAFAS = 19,
        SUB_TYPE_XPROC_TYPELOPALM = 20,
        SUB_TYPE_XPROC_TYPELOPAFAS_SLAVE = 21,
        SUB_TYPE_XPROC_TYPELCD4E = 22,
        SUB_TYPE_XPROC_TYPETFT1 = 23,
        SUB_TYPE_XPROC_TYPETFT2 = 24,
        SUB_TYPE_XPROC_TYPETFT_PCS = 25,
        SUB_TYPE_XPROC_TYPETFT4 = 26,           /* CST 4E TFT          ----------------------*/
        SUB_TYPE_XPROC_XPTCP = 27,          /* CST 4E CPU ( XPTCP )---------------------*/
        /// <summary>
        /// The MINI types count down from 255, so new MINI types go below 253 and new regular types
        /// go above 27.
        /// </summary>
        SUB_TYPE_XPROC_TYPEMINI3 = 253,
        SUB_TYPE_XPROC_TYPEMINI2 = 254,
        SUB_TYPE_XPROC_TYPEMINI = 255
    }

    /* list for Couples of Protocol installed on XPROCESSOR and extra info ec number 8519 */
    public struct PLUGINSONXPROCESSOR
    {
        /// <summary>
        /// uiTypeProtocol tells download whether the protocol is MP1 or PP.
        /// </summary>
        public uint uiProtocolID;            /* protocol ID see 4E_Xpro.h for list*/
        public uint uiTypeProtocol;            /* MP1 or PP ,used by download*/
    }
   
}
