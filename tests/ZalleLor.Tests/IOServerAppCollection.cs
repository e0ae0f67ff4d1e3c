using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using WinController.Extension;
using Xunit;
using ZalleLor.DotNet.IO;
using ZalleLor.DotNet.IOServer;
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
            AddProcessor(config, null, true);
            return config;
        }

        private static readonly List<VXProcessorController> controllers = new List<VXProcessorController>();

        /// <summary>
        /// Adds the processor on a controller of its own, as the host does. Controllers of earlier
        /// tests live on, and their send loops ask for the channels of processor 1 too. One that
        /// asks while the new processor 1 is being set up leaves it a list without the channels of
        /// a transmit priority, and the new controller then never sends that priority; so those
        /// loops wait until the setup is done.
        /// </summary>
        public static VXProcessorController AddProcessor(VxpConfiguration config, IControllerDataAccessor memory = null, bool isLocalXP = false)
        {
            var mutexes = controllers.Select(c => (Mutex)typeof(VXProcessorController).GetField("mutex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)).ToList();
            mutexes.ForEach(m => m.WaitOne());
            var controller = new VXProcessorController();
            controller.AddProcessor(config, memory, isLocalXP);
            mutexes.ForEach(m => m.ReleaseMutex());
            controllers.Add(controller);
            return controller;
        }

        public static ChannelSetting Setting(VxpConfiguration config, int number)
        {
            return config.Channels.First(c => c.Number == number);
        }
    }
}
