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

            set.nSortLimits = 2;
            set.bInhibitOn = 1;
            set.bScanOn = false;

            Assert.Equal(0x0F, set.nUtype);
            Assert.Equal(2, set.nSortLimits);
            Assert.Equal(1, set.bSensFailIsStatus);
            Assert.Equal(6, set.nuSensorFail);
            Assert.Equal(2, set.nPrintStatus);
            Assert.Equal(1, set.bInhibitOn);
            Assert.False(set.bScanOn);
            Assert.Equal(1, set.bRetainValue);
        }
    }
}
