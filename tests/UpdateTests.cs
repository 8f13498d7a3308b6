using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ElveLor.Configuration;
using ElveLor.UI;
using ElveLor.UI.Langs;
using ElveLor.Update;
using Microsoft.CSharp;
using Xunit;

namespace CloudStorage.Tests
{
    [Collection("settings")]
    public class UpdateTests
    {
        private static readonly string Offered = Path.Combine(Standin.Data, "update");
        private static readonly string Installer = Path.Combine(Offered, "CloudStorageSetup-9.0.0.0.exe");

        /// <summary>
        /// The stand-in offers version 9.0.0.0 (more lines go to its version.txt); nothing of an
        /// earlier offer is left in the program's update folder.
        /// </summary>
        private static void Offer(string more = "")
        {
            // The program's own Update folder is cleared first, so a file from an earlier test
            // cannot satisfy the size check in FetchOffer.
            string local = Path.Combine(Folders.GetApplicationSettingsDirectory(), "Update");
            if (Directory.Exists(local))
                Directory.Delete(local, true);
            CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Installer };
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "[assembly: System.Reflection.AssemblyFileVersion(\"9.0.0.0\")] class Setup { static void Main() { } }").Errors.HasErrors);
            // Each line is key=value ending in a newline. Extra lines from more, such as a url,
            // are added after the file line.
            File.WriteAllText(Path.Combine(Offered, "version.txt"), "version=9.0.0.0\nforceupgrade=N\ninterval=5\nfile=CloudStorageSetup-9.0.0.0.exe\n" + more);
        }

        /// <summary>
        /// The state the update instance reported last.
        /// </summary>
        private static SoftwareUpdateState? found;

        /// <summary>
        /// The path where the installer is expected once downloaded: the Update folder under the
        /// settings directory, with the installer's file name.
        /// </summary>
        private static string Downloaded
        {
            get { return Path.Combine(Folders.GetApplicationSettingsDirectory(), "Update", Path.GetFileName(Installer)); }
        }

        /// <summary>
        /// Checks for the offer, which is found on the web, and downloads it.
        /// </summary>
        private static SoftwareUpdate FetchOffer()
        {
            SoftwareUpdate update = SoftwareUpdate.GetInstance();
            // Cleared before Start so that the wait below sees a state raised by this check.
            found = null;
            update.SoftwareUpdateEvent += (sender, state, ex) => found = state;
            update.Start();
            Assert.True(Standin.WaitFor(() => found != null));
            Assert.Equal(SoftwareUpdateState.FoundOnWeb, found);

            update.DownloadSoftwareUpdate();
            Assert.True(Standin.WaitFor(() => update.State == SoftwareUpdate.DownloadState.Downloaded
                && File.Exists(Downloaded) && new FileInfo(Downloaded).Length == new FileInfo(Installer).Length));
            return update;
        }

        private static void Withdraw()
        {
            File.Delete(Path.Combine(Offered, "version.txt"));
            File.Delete(Installer);
        }

        [Fact]
        public void OfferedUpdateIsFetchedCheckedAndRunAtTheNextStart()
        {
            Offer();
            try
            {
                Standin.LinkNewAccount();
                FetchOffer();

                // MainForm, started after the download, must end on its own, say
                // MSG_InstallSoftwareUpdate and have Desktop open the downloaded installer.
                using (Ui ui = new Ui(() => new MainForm(string.Empty)))
                {
                    Assert.True(Standin.WaitFor(() => !ui.Running));
                    Assert.True(Ui.Said(Strings.MSG_InstallSoftwareUpdate));
                    Assert.True(Standin.WaitFor(() => Desktop.Opened.Contains(Downloaded)));
                }
            }
            finally
            {
                Withdraw();
            }
        }

        [Fact]
        public void InstallerNamedWithoutQuotesIsFetchedAndAGoneServerIsAFailure()
        {
            // A web server of the test's own serves the installer, naming it without quotes.
            TcpListener web = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, read back from LocalEndpoint for the url
            // line.
            web.Start();
            Offer("url=http://127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port + "/setup\n");
            byte[] body = File.ReadAllBytes(Installer);
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length +
                "\r\nContent-Disposition: attachment; filename=" + Path.GetFileName(Installer) + "\r\n\r\n");
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = web.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader request = new StreamReader(stream);
                            // Skips request lines up to the blank line that ends the headers. A
                            // null at end of stream also stops the loop.
                            while (!string.IsNullOrEmpty(request.ReadLine()))
                            {
                            }
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception)
                {
                    // the listener is stopped
                }
            }) { IsBackground = true }.Start();
            try
            {
                SoftwareUpdate update = FetchOffer();

                // The server is gone when the next download asks for the file's name.
                web.Stop();
                // found is cleared so that only the state from this second download can end the
                // wait.
                found = null;
                update.DownloadSoftwareUpdate();
                Assert.True(Standin.WaitFor(() => found != null));
                Assert.Equal(SoftwareUpdateState.DownloadFailed, found);
            }
            finally
            {
                web.Stop();
                Withdraw();
            }
        }
    }
}
