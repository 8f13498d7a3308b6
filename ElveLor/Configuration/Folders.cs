/*
 * Builds the program's folders and creates each one on first request. The local-files and temp
 * folders go under a base path the caller supplies, and the settings folder goes under the user's
 * roaming application data. The class also converts drive strings between the "D:" and "D:\"
 * forms. Every member is static and no state is kept.
 */
using System;
using System.IO;

namespace ElveLor.Configuration
{
    public class Folders
    {
        private const string PRODUCTNAME = "Cloud Storage";
        public const string FOLDER = "Cloud Storage Local Files";
        public const string TEMPFOLDER = "Cloud Storage Temp Files";

        /// <summary>
        /// If the base is null or empty, this returns an empty string and creates no folder.
        /// Otherwise the folder is created when absent, so callers can write to the returned path
        /// straight away.
        /// </summary>
        public static string GetWorkingDirectory(string path,string username)
        {
            if(string.IsNullOrEmpty(path))
                return string.Empty;

            string realpath = Path.Combine(path, FOLDER);
            if (!Directory.Exists(realpath))
                Directory.CreateDirectory(realpath);
            
            return realpath;
        }

        public static string GetWorkingDirectory(string path)
        {
            return GetWorkingDirectory(path, string.Empty);
        }

        public static string GetTempDirectory(string path)
        {
            string realpath = Path.Combine(path, TEMPFOLDER);
            if (!Directory.Exists(realpath))
                Directory.CreateDirectory(realpath);

            return realpath;
        }

        public static string GetApplicationSettingsDirectory()
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string realpath = Path.Combine(appDataFolder, PRODUCTNAME);
            if (!Directory.Exists(realpath))
                Directory.CreateDirectory(realpath);

            return realpath;
        }

        /// <summary>
        /// Reduces a drive string to its bare volume form. "D" becomes "D:", "D:" is kept as it is,
        /// and any longer string such as "D:\" or "D:\folder" is cut to its first two characters,
        /// "D:".
        /// </summary>
        public static string RemoveDirSeperator(string drive)
        {
            string result = string.Empty;
            if (drive.Length < 3)
            {
                if (drive.EndsWith(Path.VolumeSeparatorChar.ToString()))
                {
                    result = drive;
                }
                else
                {
                    result = drive + Path.VolumeSeparatorChar;
                }
            }
            else
            {
                result = drive.Substring(0, 2);
            }
            return result;
        }

        /// <summary>
        /// Adds a trailing separator, so "D:" becomes "D:\". A three-character string that already
        /// ends in the separator, such as "D:\", is returned unchanged.
        /// </summary>
        public static string AppendDirSeperator(string drive)
        {
            string result = string.Empty;
            if (drive.Length == 3)
            {
                if (drive.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    result = drive;
                }
            }
            else
            {
                result = drive + Path.DirectorySeparatorChar;
            }
            return result;
        }
    }
}
