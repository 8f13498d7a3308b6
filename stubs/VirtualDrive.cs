// Stand-in for the virtual drive engine (a device driver that shows a local folder as a drive
// letter). Here the "drive" is a symbolic link named after the letter in the working directory,
// so the path the client forms from the drive letter ("E/" under Mono) reaches the local folder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ElveLor.VirtualDriveEngine
{
    public class VirtualDriveSameAsSample
    {
        private string m_link;

        public long FreeSpace { get; set; }
        public long TotalSpace { get; set; }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlink(string path);

        public void Create(string localFolder, string drive)
        {
            string link = Path.GetFullPath(drive.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar));
            // A link left from an earlier run is replaced; a real folder of that name stays, and
            // the link then cannot be made.
            unlink(link);
            if (symlink(Path.GetFullPath(localFolder), link) != 0)
                throw new IOException("Cannot create the drive " + link + ", error " + Marshal.GetLastWin32Error());
            m_link = link;
        }

        public void Quit()
        {
            if (m_link != null)
            {
                unlink(m_link);
                m_link = null;
            }
        }
    }
}
