using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZalleLor.DotNet.IO;
using ZalleLor.DotNet.XPSetup;

namespace ZalleLor.Tests
{
    /// <summary>
    /// IOServerApp is one per process: every test that adds processors shares this collection.
    /// The bus runs on this machine's loopback, on port ranges apart from those of hosts.
    /// </summary>
    [CollectionDefinition(Name)]
    public class IOServerAppCollection : ICollectionFixture<IOServerAppCollection.BusFixture>
    {
        public const string Name = "IOServerApp";

        public class BusFixture
        {
            public BusFixture()
            {
                Environment.SetEnvironmentVariable("PRAXIS_UDP_HOST", "127.0.0.1");
                // Retain values start from an empty store.
                File.Delete("VXP.db");
                // The processors run their loops as long-lived tasks, as in the host.
                ThreadPool.SetMinThreads(256, 256);
            }
        }

        /// <summary>
        /// A configuration of the sample in config/.
        /// </summary>
        public static VxpConfiguration SampleConfig(string name)
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "config", name)))
            {
                directory = directory.Parent;
            }
            return VxpConfiguration.GetVxpConfigurationFromJsonFile(Path.Combine(directory.FullName, "config", name));
        }

        /// <summary>
        /// Adds the sample main XP01 (without backup, changed as the test asks) on a bus of its
        /// own, as the host does.
        /// </summary>
        public static VxpConfiguration AddSample(int portBase, Action<VxpConfiguration> change = null)
        {
            BusPeer.UseBus(portBase);
            VxpConfiguration config = SampleConfig("XP01.json");
            config.XProcessor.m_BackupProc = 0;
            change?.Invoke(config);
            new VXProcessorController().AddProcessor(config, null, true);
            return config;
        }

        public static ChannelSetting Setting(VxpConfiguration config, int number)
        {
            return config.Channels.First(c => c.Number == number);
        }
    }
}
