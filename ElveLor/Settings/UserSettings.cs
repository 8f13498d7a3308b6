using System;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using ElveLor.Configuration;

namespace ElveLor.Settings
{
    //UserSettings use for manipulate with SettingInfo object.
    //It loads and saves the SettingInfo object and keeps the current instance.
    public static class UserSettings
    {
        //SettingXmlPath hold setting XML file path, which this setting xml has been contain some setting for the program such as language setting.
        public static string SettingXmlPath { get; set; }

        //Temporary folder
        public static string TempFolderPath
        {
            get
            {
                return Folders.GetTempDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
        }

        //The default name of setting XML file.
        public const string SETTINGPATH = "Setting.xml";

        //This represents the startup value of this application that will represent in the registry of the operation system.
        private const string AUTORUNVALUE = "CloudStorage";

        /// <summary>
        /// One shared lock object for the static class. Only the CurrentSettingInfo getter takes
        /// it; the setter, Load and Save do not.
        /// </summary>
        static readonly object padlock = new object();

        //CurrentSettingInfo hold SettingInfo object, which reference to update info on them when manipuate with them.
        private static SettingInfo m_settingInfo;

        //CurrentSettingInfo is property which hold instanse of SettingInfo.
        public static SettingInfo CurrentSettingInfo
        {
            // Lazily creates an empty SettingInfo so callers never get null before Load or Save
            // has run. Every property then holds its default: null strings, zero numbers, false
            // flags and NoProxy.
            get
            {
                lock (padlock)
                {
                    if (m_settingInfo == null)
                    {
                        m_settingInfo = new SettingInfo();
                    }
                }

                return m_settingInfo;
            }
            // Assigning null is allowed; the next get then builds a fresh empty SettingInfo
            // instead of returning null.
            set
            {
                m_settingInfo = value;
            }
        }

        //This represents wheter the setting file has been exists or not.
        public static bool IsSettingsFileExists(string userDirectory)
        {
            // Besides checking, this sets SettingXmlPath as a side effect. Load and Save both read
            // that path, so this call must come before either, or they receive a null path.
            SettingXmlPath = Path.Combine(userDirectory, SETTINGPATH);
            return File.Exists(SettingXmlPath);
        }

        //Load method use for load SettingInfo object that has been serialize into the file which it's path reference by SettingXmlPath
        //property.
        public static SettingInfo Load()
        {
            return AccessUserInfo();
        }

        //Save method is use for save SettingInfo object to the file which it's path reference by SettingXmlPath
        //property.
        public static void Save(SettingInfo settingInfo)
        {
            // The in-memory instance is replaced before the file is written, so if writing fails,
            // CurrentSettingInfo already holds the unsaved values.
            CurrentSettingInfo = settingInfo;

            // StreamWriter creates the file or overwrites it whole, so the file always holds
            // exactly the last saved object.
            using (StreamWriter stream = new StreamWriter(SettingXmlPath))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingInfo));
                xmlSerializer.Serialize(stream, settingInfo);
            }

            // The startup entry is written only after the XML is saved. If serialization throws,
            // the registry is left as it was.
            WriteRegistry(settingInfo.IsStartup);
        }

        //WriteRegistry is methos for write application into the operation system window registry tree infomation 
        //in order to to define this application whether run when window startup or not.
        private static void WriteRegistry(bool isRunWhenStarted)
        {
            // The Run key is opened under the current user's hive, so launching at login applies
            // only to this Windows account.
            RegistryKey currentUser = Registry.CurrentUser;
            RegistryKey rk = currentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");

            try
            {
                if (isRunWhenStarted)
                {
                    // The full path of the running executable is stored, so moving the program
                    // leaves the entry pointing at the old location.
                    rk.SetValue(AUTORUNVALUE, Process.GetCurrentProcess().MainModule.FileName);
                }
                else
                {
                    // Deleting only after finding the name avoids the exception DeleteValue raises
                    // when the value is missing. A missing entry is simply left as it is.
                    foreach (string valueName in rk.GetValueNames())
                    {
                        if (valueName == AUTORUNVALUE)
                        {
                            rk.DeleteValue(AUTORUNVALUE);
                        }
                    }
                }
            }
            catch { }
            finally
            {
                rk.Close();
                currentUser.Close();
            }
        }

        //This internal method is use for access the SettingXmlPath file. And deserialize SettingInfo back to memory.
        private static SettingInfo AccessUserInfo()
        {
            // FileMode.Open throws when the file is missing, so callers should check
            // IsSettingsFileExists first.
            using (FileStream stream = new FileStream(SettingXmlPath, FileMode.Open))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingInfo));
                // XmlSerializer needs public read/write properties and a parameterless
                // constructor. Elements missing from the file keep their defaults, and a malformed
                // file throws here before CurrentSettingInfo is replaced.
                SettingInfo settings = (SettingInfo)xmlSerializer.Deserialize(stream);

                CurrentSettingInfo = settings;

                return settings;
            }
        }     
    }
}
