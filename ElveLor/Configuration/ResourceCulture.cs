/*
 * Holds process-wide static settings: the UI language with its change event, and a cached list of
 * drive letters that are not mapped. It also defines fixed link and dialog-title strings. The
 * language starts from the operating system's installed UI culture. LanguageChanged is raised only
 * when a set actually changes the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ComponentModel;

namespace ElveLor.Configuration
{
    public enum LanguageType
    {
        /// <summary>
        /// Each Description gives the culture name for its value, and GetSystemLanguage matches the
        /// same names in code.
        /// </summary>
        [Description("en-US")]
        English,
        [Description("zh-HK")]
        Chinese
    }

    public class ResourceCulture
    {
        static LanguageType m_language = GetSystemLanguage();

        public delegate void LanguageChangedHandler(LanguageType newType);
        static event LanguageChangedHandler languageChanged;
        public static event LanguageChangedHandler LanguageChanged { add { languageChanged += value; } remove { languageChanged -= value; } }

        public static LanguageType Language
        {
            get
            {
                return m_language;
            }

            set
            {
                LanguageType old = m_language;
                m_language = value;

                if (old != m_language)
                {
                    if (languageChanged != null)
                    {
                        // Handlers get the new language and run synchronously on the setting
                        // thread before the setter returns.
                        languageChanged(m_language);
                    }
                }
            }
        }

        public static LanguageType GetSystemLanguage()
        {
            // InstalledUICulture is the culture of the installed operating system, not the
            // thread's UI culture. Any other name, such as "en-GB" or "zh-TW", falls back to
            // English.
            string name = CultureInfo.InstalledUICulture.Name;

            switch (name)
            {
                case "en-US":
                    return LanguageType.English;
                case "zh-HK":
                    return LanguageType.Chinese;
                default:
                    return LanguageType.English;
            }
        }

        public static List<string> m_freeDriveLetters;
        static readonly object padlock = new object();
        public static List<string> FreeDriveLetters
        {
            get
            {
                // The lock ensures the list is built only once, even when several threads read it
                // first. After that every read returns the same list, and it is never rebuilt, so
                // drives mapped later still show as free.
                lock (padlock)
                {
                    if (m_freeDriveLetters == null)
                        m_freeDriveLetters = GetFreeDriveLetters();
                }
                return m_freeDriveLetters;
            }
        }
     
        private static List<string> GetFreeDriveLetters()
        {
            string[] drives = Environment.GetLogicalDrives();
            List<string> freeDrives = new List<string>();
            string pathdrive;
            // Letters A to C are never offered. Each candidate is built in the form "E:\" to match
            // GetLogicalDrives entries. For example, with "C:\" and "D:\" present, the list runs
            // from "E:\" to "Z:\".
            for (char drive = 'D'; drive <= 'Z'; drive++)
            {
                pathdrive = string.Format("{0}{1}{2}", drive, Path.VolumeSeparatorChar, Path.DirectorySeparatorChar);
                if (Array.IndexOf(drives, pathdrive) < 0)
                    freeDrives.Add(pathdrive);
            }
            return freeDrives;

        }
    }

    public class Constants
    {
        public const string WebsiteURL = "https://storage.example";
        public const string ForgotPasswordURL = "http://password-reset.example";
        public const string MessageBoxTitle = "Cloud Storage";
    }
}
