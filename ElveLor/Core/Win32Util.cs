using System;
using System.Runtime.InteropServices;

namespace ElveLor.Core
{
    internal static class Win32Util
    {
        private const int SHCNE_UPDATEITEM = 0x00002000;
        private const int SHCNF_PATHW = 0x0005;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int eventId, int flags, string item1, IntPtr item2);

        /// <summary>
        /// Tells the Windows shell that the item changed, so its overlay icon is redrawn. Other
        /// systems have no such shell, and nothing is sent there.
        /// </summary>
        public static void NotifyChange(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW, path, IntPtr.Zero);
        }
    }
}
