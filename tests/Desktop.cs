using System;
using System.Diagnostics;
using System.IO;

namespace CloudStorage.Tests
{
    /// <summary>
    /// Takes the place of the desktop's xdg-open for the test run: what the program opens is
    /// written to a list instead.
    /// </summary>
    static class Desktop
    {
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "desktop-" + Guid.NewGuid().ToString("N"));
        private static readonly string Log = Path.Combine(Dir, "opened.txt");

        static Desktop()
        {
            Directory.CreateDirectory(Dir);
            string opener = Path.Combine(Dir, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> '" + Log + "'\n");
            Process.Start("chmod", "+x '" + opener + "'").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Puts the list in place before the program opens anything.
        /// </summary>
        public static void Use()
        {
        }

        public static string[] Opened
        {
            get { return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0]; }
        }
    }
}
