// Stand-in for the maker's Libs.PraxisLogger, which cannot be had: every entry becomes one line
// (time, level, text) on standard output.
using System;
using System.Diagnostics;

namespace Libs.PraxisLogger
{
    public interface IPraxisLogger
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message);
        void ErrorFormat(string format, params object[] args);
    }

    public class PraxisLogger : IPraxisLogger
    {
        private static readonly object lockObject = new object();

        public static PraxisLogger Instance { get; } = new PraxisLogger();

        public static PraxisEventLog EventLog { get; } = new PraxisEventLog();

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        internal static void Write(string level, string message)
        {
            lock (lockObject)
            {
                Console.Out.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
                Console.Out.Flush();
            }
        }
    }

    /// <summary>
    /// The event log of the host; here its entries go to the same lines as the logger's.
    /// </summary>
    public class PraxisEventLog
    {
        public void WriteEntry(string message, EventLogEntryType type)
        {
            PraxisLogger.Write("EVENT " + type, message);
        }
    }
}
