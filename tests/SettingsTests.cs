/*
 * Checks that settings written by UserSettings.Save come back from Load, with the proxy password
 * kept out of the file's plain text. It also checks that requests built by ProxyHttpWebRequest
 * follow the proxy mode, server, port and timeout of the current settings.
 */
using System;
using System.IO;
using System.Net;
using ElveLor.Settings;
using ElveLor.WebEngine;
using Xunit;

namespace CloudStorage.Tests
{
    [Collection("settings")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsSurviveSaveAndLoad()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Assert.False(UserSettings.IsSettingsFileExists(dir));
            SettingInfo info = new SettingInfo { ComputerName = "pc", DriveLetter = "E:\\", LocalDrivePath = "/tmp/x", Proxy = SettingInfo.ProxyType.Manual, Port = 3128, IsStartup = false, ProxyPassword = "pw" };
            UserSettings.Save(info);
            Standin.NoSettings();

            Assert.True(UserSettings.IsSettingsFileExists(dir));
            SettingInfo loaded = UserSettings.Load();
            Assert.Equal("pc", loaded.ComputerName);
            Assert.Equal(SettingInfo.ProxyType.Manual, loaded.Proxy);
            Assert.Equal(3128, loaded.Port);
            // Load also makes the loaded object the current settings.
            Assert.Same(loaded, UserSettings.CurrentSettingInfo);
            // The proxy password is kept out of the file's clear text; a file that holds it so is still read.
            Assert.Equal("pw", loaded.ProxyPassword);
            Assert.DoesNotContain(">pw<", File.ReadAllText(UserSettings.SettingXmlPath));
            File.WriteAllText(UserSettings.SettingXmlPath, "<SettingInfo><ProxyPassword>old</ProxyPassword></SettingInfo>");
            Assert.Equal("old", UserSettings.Load().ProxyPassword);
        }

        [Fact]
        public void RequestsTakeTheProxyModeFromTheSettings()
        {
            Uri uri = new Uri("http://storage.cloudstore.example/cloud/xml");
            UserSettings.CurrentSettingInfo = new SettingInfo { Proxy = SettingInfo.ProxyType.NoProxy, Server = "10.1.1.1", Port = 8000 };
            // With NoProxy the request's Proxy is null, so HttpWebRequest connects directly.
            Assert.Null(ProxyHttpWebRequest.CreateHttpWebRequest(uri).Proxy);

            UserSettings.CurrentSettingInfo.Proxy = SettingInfo.ProxyType.Manual;
            HttpWebRequest request = ProxyHttpWebRequest.CreateHttpWebRequest(uri, 5000);
            Assert.Equal(new Uri("http://10.1.1.1:8000/"), ((WebProxy)request.Proxy).Address);
            Assert.Equal(5000, request.Timeout);
            Assert.Equal(SELRENEXRequest.USER_AGENT, request.UserAgent);

            // Called so that the manual proxy set above does not reach later tests of the
            // collection.
            Standin.NoSettings();
        }
    }
}
