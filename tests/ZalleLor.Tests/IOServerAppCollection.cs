using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using ZalleLor.DotNet.IO;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.IOServer.XProcessors;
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
            DropChannelListsOfSetup();
            return config;
        }

        /// <summary>
        /// Processors of earlier tests live on, and those that send ask for the channels of
        /// processor 1 too. One that asks while the new processor 1 is being set up leaves it an
        /// empty channel list, which it keeps; the lists are dropped once the setup is done.
        /// </summary>
        public static void DropChannelListsOfSetup()
        {
            var processor = IOServerApp.Instance.GetProcessor(1);
            foreach (var name in new[] { "activeSetuppedChannels", "retainActiveSetuppedChannels" })
            {
                typeof(XProcessor).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(processor, null);
            }
        }

        public static ChannelSetting Setting(VxpConfiguration config, int number)
        {
            return config.Channels.First(c => c.Number == number);
        }
    }
}
