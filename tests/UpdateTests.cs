using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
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
        [Fact]
        public void OfferedUpdateIsFetchedCheckedAndRunAtTheNextStart()
        {
            string offer = Path.Combine(Standin.Data, "update");
            string installer = Path.Combine(offer, "CloudStorageSetup-9.0.0.0.exe");
            CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = installer };
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "[assembly: System.Reflection.AssemblyFileVersion(\"9.0.0.0\")] class Setup { static void Main() { } }").Errors.HasErrors);
            File.WriteAllText(Path.Combine(offer, "version.txt"), "version=9.0.0.0\nforceupgrade=N\ninterval=5\nfile=CloudStorageSetup-9.0.0.0.exe\n");
            try
            {
                Standin.LinkNewAccount();
                SoftwareUpdate update = SoftwareUpdate.GetInstance();
                SoftwareUpdateState? found = null;
                update.SoftwareUpdateEvent += (sender, state, ex) => found = state;
                update.Start();
                Assert.True(Standin.WaitFor(() => found != null));
                Assert.Equal(SoftwareUpdateState.FoundOnWeb, found);

                update.DownloadSoftwareUpdate();
                string downloaded = Path.Combine(Folders.GetApplicationSettingsDirectory(), "Update", Path.GetFileName(installer));
                Assert.True(Standin.WaitFor(() => update.State == SoftwareUpdate.DownloadState.Downloaded
                    && File.Exists(downloaded) && new FileInfo(downloaded).Length == new FileInfo(installer).Length));

                using (Ui ui = new Ui(() => new MainForm(string.Empty)))
                {
                    Assert.True(Standin.WaitFor(() => !ui.Running));
                    Assert.True(Ui.Said(Strings.MSG_InstallSoftwareUpdate));
                    Assert.True(Standin.WaitFor(() => Desktop.Opened.Contains(downloaded)));
                }
            }
            finally
            {
                File.Delete(Path.Combine(offer, "version.txt"));
                File.Delete(installer);
            }
        }
    }
}
