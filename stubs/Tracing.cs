// Stand-in for the outside logging library "Tracing" that the client was built against.
// It writes one log file a day under the application settings folder and keeps the last few.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tracing
{
    public static class Trace
    {
        private const int KeptLogs = 7;
        private static readonly object padlock = new object();

        public static TraceLevel TraceLevel { get; set; } = TraceLevel.Verbose;

        public static string LogDirectory
        {
            get { return Path.Combine(ElveLor.Configuration.Folders.GetApplicationSettingsDirectory(), "Logs"); }
        }

        public static void Critical(string format, params object[] args) { Write(TraceLevel.Error, "CRITICAL", format, args); }
        public static void Error(string format, params object[] args) { Write(TraceLevel.Error, "ERROR", format, args); }
        public static void Warning(string format, params object[] args) { Write(TraceLevel.Warning, "WARNING", format, args); }
        public static void Information(string format, params object[] args) { Write(TraceLevel.Info, "INFO", format, args); }
        public static void Debug(string format, params object[] args) { Write(TraceLevel.Verbose, "DEBUG", format, args); }

        /// <summary>
        /// Deletes all but the newest log files.
        /// </summary>
        public static void RemoveRedundantLogs()
        {
            try
            {
                if (!Directory.Exists(LogDirectory))
                    return;
                foreach (FileInfo old in new DirectoryInfo(LogDirectory).GetFiles("*.log")
                    .OrderByDescending(f => f.Name).Skip(KeptLogs))
                    old.Delete();
            }
            catch (IOException)
            {
            }
        }

        private static void Write(TraceLevel level, string label, string format, object[] args)
        {
            if (level > TraceLevel)
                return;
            string text = Format(format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}", DateTime.Now,
                System.Threading.Thread.CurrentThread.Name ?? System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), label, text);
            lock (padlock)
            {
                try
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Callers pass either a format with its arguments or a message followed by an exception
        /// or a detail string; whatever the format does not place is appended.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            string text;
            try
            {
                text = string.Format(format ?? string.Empty, args);
            }
            catch (FormatException)
            {
                text = format;
            }
            if (format == null || format.IndexOf('{') < 0)
                text += " " + string.Join(" ", args.Select(a => Convert.ToString(a)));
            return text;
        }
    }
}
