using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElveLor.Core.Controllers;

namespace ElveLor.Core
{
    /// <summary>
    /// Stores, per account, the stage record of each file: a key made of its logical path and the
    /// MD5 of the version this computer holds, as the change check or the sync tree last settled
    /// it. It lives in stage.txt in the account's settings folder, one "path TAB key" line a file.
    /// </summary>
    internal class DataAccessLayer
    {
        private static readonly DataAccessLayer instance = new DataAccessLayer();
        private readonly object m_lock = new object();

        /// <summary>
        /// The records of the last account asked for, read from its file once.
        /// </summary>
        private string m_userID;
        private Dictionary<string, string> m_records;

        public static DataAccessLayer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Records the outcome of the processed change-check work: a download keeps its item's
        /// new key, a local delete drops the records of the item and all it held.
        /// </summary>
        public void SetStoreStructureOperation(string userID, IWorkItem[] workItems, int count)
        {
            lock (m_lock)
            {
                Dictionary<string, string> records = Read(userID);
                foreach (ResetEventWorkItem workItem in workItems.Take(count).OfType<ResetEventWorkItem>())
                {
                    SyncFileInfo data = ((object[])workItem.Args)[0] as SyncFileInfo;
                    if (workItem.Action == SyncAction.Download && data != null)
                    {
                        records[data.LogicalPath] = StageRecordHelper.GetStageMD5(data.LogicalPath, data.MD5Hash);
                    }
                    else if (workItem.Action == SyncAction.DeleteLocal)
                    {
                        foreach (string path in records.Keys.Where(p => p == workItem.LogicalPath || p.StartsWith(workItem.LogicalPath + "/")).ToList())
                        {
                            records.Remove(path);
                        }
                    }
                }
                Write(userID, records);
            }
        }

        public void SetStageRecord(string userID, string logicalPath, string md5)
        {
            lock (m_lock)
            {
                Dictionary<string, string> records = Read(userID);
                records[logicalPath] = StageRecordHelper.GetStageMD5(logicalPath, md5);
                Write(userID, records);
            }
        }

        /// <summary>
        /// Drops every record of the account.
        /// </summary>
        public void DeleteRecords(string userID)
        {
            lock (m_lock)
            {
                File.Delete(FilePath(userID));
                m_records = null;
            }
        }

        private Dictionary<string, string> Read(string userID)
        {
            if (m_records == null || m_userID != userID)
            {
                m_records = Load(userID);
                m_userID = userID;
            }
            return m_records;
        }

        private static void Write(string userID, Dictionary<string, string> records)
        {
            File.WriteAllLines(FilePath(userID), records.Select(r => r.Key + "\t" + r.Value));
        }

        internal string GetRecord(string userID, string logicalPath)
        {
            lock (m_lock)
            {
                string key;
                return Read(userID).TryGetValue(logicalPath, out key) ? key : null;
            }
        }

        private static Dictionary<string, string> Load(string userID)
        {
            string file = FilePath(userID);
            if (!File.Exists(file))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        }

        private static string FilePath(string userID)
        {
            return Path.Combine(StorageOwner.GetApplicationSettingsDirectoryByName(userID), "stage.txt");
        }
    }

    internal class StageRecordHelper
    {
        private static readonly StageRecordHelper instance = new StageRecordHelper();

        public static StageRecordHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The key of one version of an item.
        /// </summary>
        public static string GetStageMD5(string logicalPath, string md5)
        {
            return EncryptString.GetStringMD5(logicalPath + "|" + md5);
        }

        /// <summary>
        /// The item's recorded key, or null; hasSameStageRecord tells whether there is one.
        /// </summary>
        public string GetStageMD5FromExistingStageRecord(string logicalPath, bool isFolder, ref bool hasSameStageRecord)
        {
            string key = DataAccessLayer.Instance.GetRecord(StorageOwner.Current.AccountName, logicalPath);
            hasSameStageRecord = key != null;
            return key;
        }
    }
}
