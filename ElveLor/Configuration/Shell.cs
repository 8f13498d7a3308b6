using System;
using System.Diagnostics;

namespace ElveLor.Configuration
{
    public static class Shell
    {
        /// <summary>
        /// Opens a folder, file or web address with the program the desktop has for it. Mono
        /// cannot open anything but programs itself, so on Linux the desktop's xdg-open does it.
        /// </summary>
        public static void Open(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", "\"" + target + "\"");
            }
            else
            {
                Process.Start(target);
            }
        }
    }
}
