/*
 * Checks the setup types: a VxpConfiguration read from JSON, written back and read again keeps its
 * address, processor settings, TX item, symbol and priority, and a PAL1131Binding reads one byte
 * by the sign of its variable type. The temporary JSON file is deleted after the reads.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZalleLor.DotNet.XPSetup;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    public class XPSetupTests
    {
        [Fact]
        public void ConfigurationReadFromJsonIsWrittenBackWithTheSameSetup()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, @"{
                ""Address"": ""XP01"",
                ""XProcessor"": { ""m_XProcessorNumber"": 1, ""m_BackupProc"": 2, ""m_1131_CycleTime"": 100 },
                ""TxItems"": [ { ""XProcessorNumber"": 1, ""Board"": 1, ""Channel"": 2, ""MGNumber"": 3 } ],
                ""PAL1131Symbols"": [ { ""Symbol"": ""Pump"" } ],
                ""MulticastTXPriority"": [ { ""Priority"": 1, ""IntervalTime"": 200 } ]
            }");

            var config = VxpConfiguration.GetVxpConfigurationFromJsonFile(path);
            VxpConfiguration.CreateJsonFile(config, path);
            var reread = VxpConfiguration.GetVxpConfigurationFromJsonFile(path);
            File.Delete(path);

            Assert.Equal(MGAddress.XP01, reread.Address);
            Assert.Equal(2, reread.XProcessor.m_BackupProc);
            Assert.Equal(100, reread.XProcessor.m_1131_CycleTime);
            // Processor 1, board 1, channel 2 gives local channel 1 * 1000 + 1 * 100 + 2 = 1102;
            // MGNumber 3 gives MCG03.
            Assert.Equal(1102, reread.TxItems.Single().GetLocalChannel());
            Assert.Equal(MGAddress.MCG03, reread.TxItems.Single().GetMulticastGroup());
            Assert.Equal("Pump", reread.PAL1131Symbols.Single().Symbol);
            Assert.Equal(200, reread.MulticastTXPriority.Single().IntervalTime);
        }

        [Fact]
        public void SignedAndUnsignedBytesOfA1131VariableReadTheirOwnRange()
        {
            var binding = new PAL1131Binding { VariableType = VariableType.VT_I1 };
            // The byte 0xFF is -1 as VT_I1 and 255 as VT_UI1.
            Assert.Equal(-1f, binding.GetValueFromBytes(new byte[] { 0xFF }));
            binding.VariableType = VariableType.VT_UI1;
            Assert.Equal(255f, binding.GetValueFromBytes(new byte[] { 0xFF }));
        }
    }
}
