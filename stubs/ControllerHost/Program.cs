// Stand-in for the controller runtime that loads the VXP extension; it cannot be had. It does the
// runtime's part only: it adds the processors of the given configurations and runs the PAL1131
// cycle until it is stopped.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Libs.PraxisLogger;
using ZalleLor.DotNet.IO;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.XPSetup;

namespace ControllerHost
{
    public static class Program
    {
        /// <summary>
        /// Arguments: one or more VXP configuration files, then the controller variables file.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ControllerHost <vxp configuration.json>... <controller variables.json>");
                return 2;
            }

            var logger = PraxisLogger.Instance;
            var memory = new ControllerMemory(args[args.Length - 1]);
            var configs = args.Take(args.Length - 1)
                              .Select(VxpConfiguration.GetVxpConfigurationFromJsonFile)
                              .OrderBy(c => c.XProcessor.m_CopyOfNr != 0)
                              .ToList();

            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });

            // The extension runs its loops as long-lived tasks: the runtime gives it the threads.
            ThreadPool.SetMinThreads(32, 32);

            var controller = new VXProcessorController();
            foreach (var config in configs)
            {
                controller.AddProcessor(config, memory, false);
                LogProcessor(logger, controller, config);
            }

            int cycleTime = Math.Max(1, configs.Min(c => c.XProcessor.m_1131_CycleTime));
            logger.Info($"ControllerHost: {configs.Count} processor(s), PAL1131 cycle {cycleTime} ms");

            while (!stop.Token.WaitHandle.WaitOne(cycleTime))
            {
                foreach (var processor in controller.Processors.Values.ToList())
                {
                    processor.HandlePre1131Tasks();
                    if (processor.RequiredRetainVariables)
                    {
                        processor.UpdateDataAccessor(memory);
                    }
                    processor.HandlePost1131Tasks();
                }
            }

            logger.Info("ControllerHost stopped");
            return 0;
        }

        /// <summary>
        /// What AddProcessor built: the processor's boards and their channels.
        /// </summary>
        private static void LogProcessor(IPraxisLogger logger, VXProcessorController controller, VxpConfiguration config)
        {
            var processor = controller.Processors[config.Address];
            var xprocessor = IOServerApp.Instance.GetProcessor((uint)processor.XPNumber);
            logger.Info($"{config.Address}: {processor.GetType().Name} as XP{(int)processor.XPNumber:00}, backup {processor.BackupXPNumber}, copy of {processor.CopyOfXPNumber}");
            foreach (var boardConfig in config.Boards)
            {
                var channels = xprocessor.GetLocationBoard((uint)boardConfig.BoardNumber)?.GetChannels().Where(c => c != null).ToList();
                logger.Info($"{config.Address} board {boardConfig.BoardNumber} ({boardConfig.BoardName}): {channels?.Count ?? 0} channel(s)");
                foreach (var channel in channels ?? Enumerable.Empty<ZalleLor.DotNet.IOServer.Channels.Channel>())
                {
                    var c = channel.m_structChConfig;
                    logger.Info($"{config.Address}   channel {c.uiChannelNr} {c.szTag} {channel.GetType().Name} value {c.cvrChannelValue.dblValue} status 0x{c.cvrChannelValue.usStatus:X} active {channel.IsChannelActiveSetupped()}");
                }
            }
        }
    }
}
