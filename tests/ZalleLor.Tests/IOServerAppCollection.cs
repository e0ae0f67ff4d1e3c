using System;
using System.IO;
using Xunit;
using ZalleLor.DotNet.XPSetup;

namespace ZalleLor.Tests
{
    /// <summary>
    /// IOServerApp is one per process: every test that adds processors shares this collection.
    /// The bus runs on its own port range, apart from hosts that may run on this machine.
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
                Environment.SetEnvironmentVariable("PRAXIS_UDP_PORT_BASE", "46000");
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
    }
}
