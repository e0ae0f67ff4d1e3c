/*
 * Checks two layouts from ZalleLor.Global without a bus or server: the packed fields of
 * CHANNEL_SET keep their own values when neighbouring fields are written, and CHANNEL_SET_TXT
 * keeps its status index and engineering unit through a round trip in unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    public class GlobalTypesTests
    {
        [Fact]
        public void ChannelSetFieldsShareTheirBytesWithoutTouchingEachOther()
        {
            var set = new CHANNEL_SET();
            set.nUtype = 0x1F;          // four bits wide: the fifth bit is dropped
            set.nSortLimits = 5;
            set.bSensFailIsStatus = 1;
            set.nuSensorFail = 6;
            set.nPrintStatus = 2;
            set.bScanOn = true;
            set.bRetainValue = 1;

            // Rewriting three fields after all are set shows that each write changes only its own
            // bits: nSortLimits goes from 5 to 2, bScanOn from true to false, and bInhibitOn is
            // set last.
            set.nSortLimits = 2;
            set.bInhibitOn = 1;
            set.bScanOn = false;

            // 0x1F kept to four bits reads back as 0x0F.
            Assert.Equal(0x0F, set.nUtype);
            Assert.Equal(2, set.nSortLimits);
            Assert.Equal(1, set.bSensFailIsStatus);
            Assert.Equal(6, set.nuSensorFail);
            Assert.Equal(2, set.nPrintStatus);
            Assert.Equal(1, set.bInhibitOn);
            Assert.False(set.bScanOn);
            Assert.Equal(1, set.bRetainValue);
        }

        [Fact]
        public void ChannelSetTextIsMarshaledWithItsStatusIndex()
        {
            var text = new CHANNEL_SET_TXT { nStatIndex = 7, szEnginUnit = "bar" };
            IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf<CHANNEL_SET_TXT>());
            // The false argument skips freeing old contents at the target, which is right for
            // fresh memory from AllocHGlobal; the memory is freed before the assert, so a failing
            // assert leaks nothing.
            Marshal.StructureToPtr(text, memory, false);
            var read = Marshal.PtrToStructure<CHANNEL_SET_TXT>(memory);
            Marshal.FreeHGlobal(memory);
            Assert.Equal((7, "bar"), (read.nStatIndex, read.szEnginUnit));
        }
    }
}
