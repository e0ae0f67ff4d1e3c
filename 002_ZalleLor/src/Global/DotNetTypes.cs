using System;
using System.Runtime.InteropServices;

namespace ZalleLor.Global
{
    public enum ENUM_CAMCLIENT_ALARMSGROUPSELECT
    {
        ENUM_CC_GROUP_NONE = 0,                 // no side selected
        ENUM_CC_GROUP_ATT = 0x01,               // show normal alarms
        ENUM_CC_GROUP_UNATT = 0x02,             // show unatt alarms
        ENUM_CC_GROUP_BOTH = 0x03,              // show normal and unatt alarms
        ENUM_CC_GROUP_CHANNEL = 0x04,           // channel selected
        ENUM_CC_GROUP_ISCHANNEL = 0x03E8,       // mask

        // Selection per group of a camera client; any other value is a channel number
        CAMClient_AlarmsGroupSelect_Empty = 0x00,           // group not selected
        CAMClient_AlarmsGroupSelect_All = 0x10,             // group always active
        CAMClient_AlarmsGroupSelect_Group = 0x11,           // group follows its own alarms
        CAMClient_AlarmsGroupSelect_ConditionGroup = 0x12   // group follows a condition
    }

    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct CJC_OR_PT100
    {
        [FieldOffset(0)]
        public CHANNEL_UNION cuCjcOtherChannel;   // cjc or other channel

        [FieldOffset(0)]
        public Int32 lPt100Offset;                // offset for PT 100

        [FieldOffset(0)]
        public ITEM_VALUE ivPotmeterValue;      // modbus potmeter value when channel is potmeter

        [FieldOffset(0)]
        public Int32 lConversionRange;          // ATA bearing (range -180..180)
    }
    }

namespace ZalleLor.DotNet.XPSetup
{
    public enum BindingDirection
    {
        INPUT,
        OUTPUT
    }

    public enum VariableType
    {
        VT_BOOL = 11,
        VT_I1 = 16,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_UI1 = 17,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_R4 = 4,
        VT_FENNOZA_FINT = 101,
    }
}
