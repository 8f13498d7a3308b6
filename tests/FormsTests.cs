/*
 * Checks every resource string table and every window in English and Chinese. For each culture it
 * stores settings that pick the language, forces each table's culture by reflection and requires
 * every string to be non-empty. It then builds each window, brings up each tab page and requires a
 * window title. The tables' culture is static state shared with other tests, so the test ends by
 * setting it back to English.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElveLor.Settings;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, which these tests need since they all
    /// write the static UserSettings.CurrentSettingInfo and the process's current directory.
    /// </summary>
    [Collection("settings")]
    public class FormsTests
    {
        static readonly Type[] StringTables =
        {
            typeof(ElveLor.UI.Langs.Strings), typeof(CloudConsoleForm.Langs.String),
            typeof(CloudSettingWizard.Langs.Strings), typeof(CloudShareForm.Langs.String),
        };

        [Fact]
        public void EveryWindowOpensWithItsTextsInBothLanguages()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            foreach (string culture in new[] { "en-US", "zh-HK" })
            {
                UserSettings.CurrentSettingInfo = new SettingInfo
                {
                    Language = culture == "en-US" ? ElveLor.Configuration.LanguageType.English : ElveLor.Configuration.LanguageType.Chinese,
                    SelectLanguageIndex = 1, DriveLetter = ElveLor.Configuration.ResourceCulture.FreeDriveLetters[0],
                    DriveLetterNew = ElveLor.Configuration.ResourceCulture.FreeDriveLetters[0], LocalDrivePath = dir, LocalDrivePathNew = dir,
                };
                foreach (Type table in StringTables)
                {
                    // Culture is a non-public static property on these tables, so it is set by
                    // reflection; every string read afterwards comes from that culture.
                    table.GetProperty("Culture", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new CultureInfo(culture));
                    // Only string properties are checked, which leaves out Culture itself and any
                    // non-text resource.
                    foreach (PropertyInfo text in table.GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)))
                        Assert.False(string.IsNullOrEmpty((string)text.GetValue(null)), table.FullName + "." + text.Name + " " + culture);
                }

                // Shown, the main window would start the whole program; its resources load when it is made.
                new ElveLor.UI.MainForm(string.Empty).Dispose();
                Func<Form>[] windows =
                {
                    () => new CloudConsoleForm.ConsoleForm(),
                    () => new CloudConsoleForm.ComputerNameEditForm(), () => new CloudSettingWizard.SettingWizard(),
                    () => new CloudShareForm.SharedForm(Path.Combine(dir, "x")), () => new CloudShareForm.SharedMessageForm("1"),
                    () => new ElveLor.UI.LoginForm(), () => new ElveLor.UI.AboutBox(), () => new ElveLor.UI.MoveFileForm(),
                };
                foreach (Func<Form> window in windows)
                {
                    using (Ui ui = new Ui(window))
                    {
                        // The tab control is looked for among the form's own controls and then one
                        // level down; one nested deeper is not found and its pages are skipped.
                        TabControl tabs = ui.Form.Controls.OfType<TabControl>().FirstOrDefault()
                            ?? ui.Form.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<TabControl>()).FirstOrDefault();
                        for (int page = 0; tabs != null && page < tabs.TabCount; page++)
                            ui.Do(() => tabs.SelectedIndex = page);
                        Assert.False(string.IsNullOrEmpty(ui.Do(() => ui.Form.Text)), ui.Form.GetType().Name);
                    }
                }
            }
            // The loop's last culture is zh-HK, so the property now returns the Chinese text; it
            // must differ from the English lookup, showing the Chinese table does not just fall
            // back to English.
            Assert.NotEqual(ElveLor.UI.Langs.Strings.CM_Exit, ElveLor.UI.Langs.Strings.ResourceManager.GetString("CM_Exit", new CultureInfo("en-US")));
            Assert.NotNull(ElveLor.UI.Properties.Resources.appsynching);
            foreach (Type table in StringTables)
                table.GetProperty("Culture", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new CultureInfo("en-US"));
        }
    }
}
