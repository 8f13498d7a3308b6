using System;
using System.IO;

namespace ElveLor.Core
{
    internal static class LocalFileUtil
    {
        public static DateTime Get_LastWriteTime_UTC(string path)
        {
            return Directory.Exists(path) ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
        }

        /// <summary>
        /// Temporary and office lock files, which are never synced: "*.tmp", "~$*" and "~W*".
        /// </summary>
        public static bool IsTemporaryFile(string path)
        {
            string name = Path.GetFileName(path);
            return name.EndsWith(".tmp", StringComparison.InvariantCultureIgnoreCase)
                || name.StartsWith("~$", StringComparison.InvariantCultureIgnoreCase)
                || name.StartsWith("~W", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True when the local file is not the version in its stage record (or has no record).
        /// </summary>
        public static bool IsLocalFileChangedByMD5(string logicalPath, bool isFolder)
        {
            bool hasRecord = false;
            string stageMD5 = StageRecordHelper.Instance.GetStageMD5FromExistingStageRecord(logicalPath, isFolder, ref hasRecord);
            string localMD5 = EncryptString.GetFileMD5(Utils.GetLocalFullPathFromLogicalPath(logicalPath));
            return !hasRecord || stageMD5 != StageRecordHelper.GetStageMD5(logicalPath, localMD5);
        }
    }
}
