// Stand-in for the outside library "SingleApp" that the client was built against.
// It lets one instance run per user: the first instance keeps a lock file in the application
// settings folder locked while it runs, and a later instance that cannot lock it just returns.
using System.IO;
using System.Windows.Forms;

namespace SingleApp
{
    public static class SingleApplication
    {
        private const string LockFileName = "instance.lock";

        public static void Run(Form mainForm)
        {
            string path = Path.Combine(ElveLor.Configuration.Folders.GetApplicationSettingsDirectory(), LockFileName);
            FileStream lockFile = null;
            try
            {
                // FileShare.None keeps other processes out on Windows only; under Mono it holds
                // within one process, so the byte lock below is what stops a second instance.
                lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                lockFile.Lock(0, 1);
            }
            catch (IOException)
            {
                if (lockFile != null)
                {
                    lockFile.Dispose();
                }
                Tracing.Trace.Information("Another instance is running, exit.");
                return;
            }

            // The lock is released when the file is closed, or by the system when the process ends.
            using (lockFile)
            {
                Application.Run(mainForm);
            }
        }
    }
}
