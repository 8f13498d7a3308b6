/*
 * Polls a remote storage service for changes under the /SPACE/CLOUD root and turns its XML replies
 * into ServerUpdate objects. A System.Timers.Timer raises Checked on each interval and does no
 * other work. GetUpdates sends one synccheckfolders request for changes since a given sync date,
 * then one synccheckfiles request for each folder not marked DELETE, and fills shared updated and
 * deleted lists. GetItemList instead walks the whole tree depth first through itemlist requests
 * and returns every available file and folder. Every request takes the session id and cookies from
 * StorageOwner.Current, and the device-not-found and session-not-found result codes stop the timer
 * and post a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Net;
using System.Xml;
using System.IO;
using System.Threading;

using Tracing;
using ElveLor.WebEngine;

using ElveLor.Settings;

namespace ElveLor.Core.Hierachy
{
    /// <summary>
    /// The timer is its only state, and each request builds its query afresh from the current
    /// session and device settings, so every call relies on StorageOwner.Current and
    /// UserSettings.CurrentSettingInfo being set.
    /// </summary>
    internal class ServerFileMonitor
    {
        internal delegate void CheckedIntervalElapsedHandler();

        /// <summary>
        /// Raised on a thread pool thread, because the timer has no SynchronizingObject, so
        /// handlers do not run on the thread that called Start.
        /// </summary>
        internal event CheckedIntervalElapsedHandler Checked;
        private System.Timers.Timer m_timer;
       // 서버쪽 체크 주기
        private int m_checkInterval = 60;
        
       

        /// <summary>
        /// Write-only and in seconds: the default 60 gives a 60000 ms timer. Zero or negative
        /// values are ignored and the old interval stays. Only Start reads the value, and only when
        /// it first creates the timer, so setting it after the first Start does not change the
        /// running timer.
        /// </summary>
        internal int CheckInterval
        {
            set
            {
                if (value > 0)
                {
                    m_checkInterval = value;
                }
            }
        }

        /// <summary>
        /// The timer is created and the Elapsed handler attached on the first call only, so
        /// Stop/Start cycles reuse one timer and never attach a second handler. AutoReset keeps its
        /// default of true, so Elapsed repeats until Stop.
        /// </summary>
        internal void Start()
        {            
            if (m_timer == null)
            {
                m_timer = new System.Timers.Timer(m_checkInterval * 1000);
                m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
            }

            m_timer.Start();
        }

        /// <summary>
        /// Names the pool thread so its trace output can be told apart, and leaves any name it
        /// already has alone.
        /// </summary>
        void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Thread td = Thread.CurrentThread;
            if (td!=null && string.IsNullOrEmpty(td.Name))
            {
                td.Name = "SMonThread";
            }
            
            // Checked runs synchronously on the timer thread; if a handler takes longer than the
            // interval, the next Elapsed fires on another thread and the handlers can overlap.
            if(Checked!=null)
            {
                Checked();
            }
        }

        /// <summary>
        /// Stops the timer. Call Start to start it again.
        /// </summary>
        internal void Stop()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
            }
        }

        /// <summary>
        /// lastSyncDateTime goes into the query as is, without the URL encoding the path gets. A
        /// WebException from the folder request or from any per-folder file request is traced here
        /// and rethrown; other failures are traced further down and yield a partial or empty
        /// result.
        /// </summary>
        internal ServerUpdate GetUpdates(string lastSyncDateTime)
        {
            try
            {
                return SyncCheckFolder("/SPACE/CLOUD", lastSyncDateTime);
            }
            catch (WebException ex)
            {
                Trace.Warning("ServerFileMonitor, Failed to get server difference {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// The returned CheckDateTime is the reply's session updatedate only when the result code
        /// is 0 and every folder was read; in all other paths it stays empty. Deleted folders go
        /// straight into the delete list, and SyncCheckFile appends file entries for the rest.
        /// </summary>
        private ServerUpdate SyncCheckFolder(string parentPath, string lastSyncDateTime)
        {
            parentPath = SELRENEXRequest.UrlEncode(parentPath);
            string request = "{0}&sid={1}&deviceid={2}&lastsyncdate={3}&act=synccheckfolders&parentpath={4}";
            request = string.Format(request,
                                    SELRENEXRequest.QUERY_CHANNEL,
                                    StorageOwner.Current.SessionID,
                                    UserSettings.CurrentSettingInfo.DeviceID,
                                    lastSyncDateTime,parentPath);

            SELRENEXRequest selrenexRequest = new SELRENEXRequest();
            string response = selrenexRequest.SendRequest(request, StorageOwner.Current.Cookies);

            List<ServerFileInfo> updateList = new List<ServerFileInfo>();
            List<ServerFileInfo> deleteList = new List<ServerFileInfo>();
            string newlastSyncDate = string.Empty;

            // A null or empty reply skips parsing, so the result has empty lists and an empty
            // CheckDateTime.
            if (!string.IsNullOrEmpty(response))
            {
                using (StringReader sr = new StringReader(response))
                {
                    try
                    {
                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        // This first parse only reads the result code; DTDs are ignored and no
                        // external resources are resolved.
                        readerSettings.DtdProcessing = DtdProcessing.Ignore;
                        readerSettings.XmlResolver = null;
                        System.Xml.XPath.XPathDocument xpDoc = new System.Xml.XPath.XPathDocument(XmlReader.Create(sr, readerSettings));
                        System.Xml.XPath.XPathNavigator xpNavi = xpDoc.CreateNavigator();

                        // A reply with no resultcode element, or an empty one, falls through to an
                        // empty result without any trace.
                        System.Xml.XPath.XPathNavigator resultNavi = xpNavi.SelectSingleNode("//actionresult/resultcode");
                        if (resultNavi != null && !string.IsNullOrEmpty(resultNavi.Value))
                        {
                            switch (resultNavi.Value)
                            {
                                // -1 is accepted silently and leaves both lists empty.
                                case "-1":
                                    break;
                                case "0":
                                    try
                                    {
                                        //1. xmlDoc를 만듬.
                                        XmlDocument xmlDoc = new XmlDocument();
                                        xmlDoc.XmlResolver = null;
                                        xmlDoc.LoadXml(response);

                                        // Read before the folder loop so the catch below can clear
                                        // it if a later folder fails. A missing updatedate node
                                        // throws here, and that exception is traced below with
                                        // both lists still empty.
                                        newlastSyncDate = xmlDoc.SelectSingleNode("//session/updatedate").InnerText;

                                        //2. clouditem node를 가진 콜렉션을 만듬
                                        XmlNodeList nodeList = xmlDoc.SelectNodes("//clouditem");

                                        for (int i = 0; i < nodeList.Count; i++)
                                        {
                                            // A folder node without a status child throws here and
                                            // ends the loop. Entries already added stay in the
                                            // lists, but the sync date is cleared.
                                            if (nodeList[i].SelectSingleNode("status").InnerText == "DELETE")
                                            {
                                                deleteList.Add(GetServerFileInfo(nodeList[i], MediaType.Folder));
                                            }
                                            else
                                            {
                                                // Both lists are passed on so the file check for
                                                // this folder appends to the same result.
                                                SyncCheckFile(selrenexRequest, nodeList[i], lastSyncDateTime, ref updateList, ref deleteList);
                                            }
                                        }
                                    }
                                    catch (WebException)
                                    {
                                        // A WebException from a nested file request is rethrown
                                        // unchanged so GetUpdates can trace it; the lists built so
                                        // far are dropped with the exception.
                                        throw;
                                    }
                                    catch (Exception exp)
                                    {
                                        // The folders after the failed one were not read, so the
                                        // sync time is not advanced past them.
                                        newlastSyncDate = string.Empty;
                                        Trace.Warning("ServerFileMonitor, Failed to get updated folders {0}", exp);
                                    }
                                    break;
                                // Stops polling, clears the stored computer name, then notifies
                                // listeners; the empty lists are still returned to the caller.
                                case "50007": // DeviceNotFound 
                                    Stop();

                                    ElveLor.Settings.UserSettings.CurrentSettingInfo.ComputerName = string.Empty;

                                    NotificationCenter.DefaultCenter.Post(new Notification(NotificationCode.DeviceIDNotExistsDuringSyncCheck));
                                    break;
                                case "50021": // session not found
                                    // Stops the timer before posting, so polling does not go on
                                    // with a session the server has rejected.
                                    Stop();

                                    NotificationCenter.DefaultCenter.Post(new Notification(NotificationCode.SessionNotFound));
                                    break;
                                default:
                                    Trace.Warning("ServerFileMonitor, error get update folders {0}", resultNavi.Value);
                                    break;
                            }
                        }


                    }
                    finally
                    {
                        if (sr != null)
                            sr.Dispose();
                    }
                }
            }

            // When no exception escapes, a ServerUpdate is always returned, never null, though its
            // lists may be empty.
            ServerUpdate info = new ServerUpdate();
            info.DeletedFiles = deleteList;
            info.UpdatedFiles = updateList;
            info.CheckDateTime = newlastSyncDate;
            return info;
        }


        /// <summary>
        /// Lists the changed files in one folder. A reply with no clouditem nodes reports the
        /// folder itself as updated, so a changed folder with no changed files is still returned.
        /// Files marked DELETE go to deletedList unfiltered. Other files are dropped when the path
        /// ends in .tmp, the name begins with ~$ or ~W (case-insensitive), or the MD5 is empty.
        /// </summary>
        private void SyncCheckFile(
            SELRENEXRequest request,
            XmlNode node,
            string lastSyncDateTime,
            ref List<ServerFileInfo> updatedList,
            ref List<ServerFileInfo> deletedList)
        {
            //request 준비
            string parentPath = node.SelectSingleNode("logicalpath").InnerText;
            // The folder's logicalpath from the folder reply becomes parentpath, and the query
            // reuses the lastsyncdate of the folder query.
            parentPath = SELRENEXRequest.UrlEncode(parentPath);
            string syncCheckRequest = "{0}&sid={1}&deviceid={2}&lastsyncdate={3}&act=synccheckfiles&parentpath={4}";
            syncCheckRequest = string.Format(syncCheckRequest,
                                SELRENEXRequest.QUERY_CHANNEL,
                                StorageOwner.Current.SessionID,
                                UserSettings.CurrentSettingInfo.DeviceID,
                                lastSyncDateTime,
                                parentPath);

            // This call is outside the try, so a WebException here reaches SyncCheckFolder's
            // WebException handler instead of being traced below.
            string response = request.SendRequest(syncCheckRequest, StorageOwner.Current.Cookies);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response);

                //2. clouditem node를 가진 콜렉션을 만듬
                XmlNodeList nodeList = xmlDoc.SelectNodes("//clouditem");

                if (nodeList.Count == 0)
                {
                    updatedList.Add(GetServerFileInfo(node, MediaType.Folder));
                }
                else
                {
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        if (nodeList[i].SelectSingleNode("status").InnerText == "DELETE")
                        {
                            deletedList.Add(GetServerFileInfo(nodeList[i], MediaType.File));
                        }
                        else
                        {
                            ServerFileInfo fInfo = GetServerFileInfo(nodeList[i], MediaType.File);

                            // temporaty file은 제외 시킨다.
                            if (fInfo != null)
                            {
                                string extension = Path.GetExtension(fInfo.LogicalPath);
                                // For example, /SPACE/CLOUD/a/report.TMP gives the extension .TMP,
                                // which matches when case is ignored, so the file is skipped.
                                if (extension.Equals(".tmp", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.Warning(" )))))))))))  == > ServerFileMonitor: {0} file with .tmp extension. return.", fInfo.Name);
                                }
                                else if(fInfo.Name.StartsWith("~$", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.Warning(" )))))))))))  == > ServerFileMonitor: {0} file with ~$ . return.", fInfo.Name);
                                }
                                else if (fInfo.Name.StartsWith("~W", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.Warning(" )))))))))))  == > ServerFileMonitor: {0} file with ~W. return.", fInfo.Name);
                                }
                                else if (string.IsNullOrEmpty(fInfo.MD5Hash))
                                {
                                    // GetServerFileInfo has already traced a warning for this
                                    // item; here it is left out of the updates.
                                    Trace.Warning("==Ignore server file that MD5 is null {0}", fInfo.LogicalPath);
                                }
                                else
                                {
                                    updatedList.Add(fInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse and data errors for this folder are only traced. Entries added before the
                // error stay in the lists, and SyncCheckFolder keeps its sync date because the
                // failure is not passed up.
                Trace.Warning("ServerFileMonitor, Failed to get updated files {0}", ex);
            }
        }

        /// <summary>
        /// Builds a ServerFileInfo from a clouditem node. A folder gets length 0. A file's filesize
        /// goes through Convert.ToInt64, which throws on a non-numeric value. A missing name,
        /// logicalpath, md5code or updatedate child throws, and the caller's catch traces it. ID is
        /// not set here, unlike in RecursivelyGetFiles.
        /// </summary>
        private ServerFileInfo GetServerFileInfo(XmlNode node, MediaType type)
        {
            ServerFileInfo svrInfo = new ServerFileInfo();
            svrInfo.MediaType = type;

            if (type == MediaType.Folder)
            {
                svrInfo.FileTotalLength = 0;
            }
            else
            {
                // Folders skip this field, so a folder node needs no filesize child.
                svrInfo.FileTotalLength = Convert.ToInt64(node.SelectSingleNode("filesize").InnerText);
            }

            svrInfo.Name = node.SelectSingleNode("name").InnerText;
            svrInfo.LogicalPath = node.SelectSingleNode("logicalpath").InnerText;
            svrInfo.Version = new SyncVersion(node.SelectSingleNode("md5code").InnerText,
                                              node.SelectSingleNode("updatedate").InnerText);

            // Only traces; the item is still returned, and the caller decides whether to keep it.
            if (string.IsNullOrEmpty(svrInfo.MD5Hash))
            {
                if (!string.IsNullOrEmpty(svrInfo.LogicalPath))
                {
                    Trace.Warning("MD5 hash is null returned from server, in file {0}", svrInfo.LogicalPath);
                }
                else
                {
                    Trace.Warning("Logical path is null returned from server");
                }
            }

            return svrInfo;
        }

        /// <summary>
        /// Each call walks the whole tree again, with one request per available folder.
        /// </summary>
        internal ServerUpdate GetItemList()
        {
            return this.AllServerItems;
        }

        /// <summary>
        /// 동기화 루트 아래의 모든 아이템을 가져옴
        /// </summary>
        private ServerUpdate AllServerItems
        {
            // Starts with the root's own info from ServerUtil, then adds every available
            // descendant, so the count includes the root. CheckDateTime holds the updatedate of
            // the last itemlist reply parsed. After root and then folder A, for example, it is A's
            // value, not the root's.
            get
            {
                List<ServerFileInfo>  infoList = new List<ServerFileInfo>();
                SELRENEXRequest request = new SELRENEXRequest();
                String tstamp = String.Empty;

                try
                {

                    ServerFileInfo serverRoot = ServerUtil.GetServerFileInfo("/SPACE/CLOUD");
                    infoList.Add(serverRoot);

                    this.RecursivelyGetFiles(request, "/SPACE/CLOUD", ref infoList, ref tstamp);
                }
                catch (WebException ex)
                {
                    Trace.Warning("ServerFileMonitor, Failed to get server difference {0}", ex);
                    throw;
                }

                ServerUpdate info = new ServerUpdate();
                info.UpdatedFiles = infoList;
                info.CheckDateTime = tstamp;

                Trace.Information("ServerFileMonitor, count {0}", infoList.Count);

                return info;
            }
        }

        /// <summary>
        /// 특정 위치에 있는 모든 파일을 가져오는 함수
        /// </summary>
        private void RecursivelyGetFiles(SELRENEXRequest request, string logicalPath, ref List<ServerFileInfo> infoList, ref String timeStamp)
        {
            // Lists the direct children of one folder, sending start 0 and count 0 as is.
            // Recursing into each available folder makes the walk depth first, and every level
            // shares the same request object and list.
            logicalPath = SELRENEXRequest.UrlEncode(logicalPath);

            string itemList = "{0}&act=itemlist&parentpath={1}&start={2}&count={3}&sid={4}";

            itemList = string.Format(itemList,
                                    SELRENEXRequest.QUERY_CHANNEL,
                                    logicalPath,
                                    0,
                                    0,
                                    StorageOwner.Current.SessionID);

            string response = request.SendRequest(itemList, StorageOwner.Current.Cookies);

            try
            {
                //1. xmlDoc를 만듬.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response);

                // Overwritten on each reply that carries updatedate, so the final value comes from
                // the last folder parsed.
                XmlNode node = xmlDoc.SelectSingleNode("//session/updatedate");

                if (node != null)
                {
                    timeStamp = node.InnerText;
                }

                //2. clouditem node를 가진 콜렉션을 만듬
                XmlNodeList nodeList = xmlDoc.SelectNodes("//clouditem");

                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode itemNode = nodeList[i];

                    // A missing availability child throws and ends this folder's listing only.
                    // Items of this folder already added remain; later items of this folder are
                    // lost.
                    string availability = itemNode.SelectSingleNode("availability").InnerText;

                    if (!string.IsNullOrEmpty(availability))
                    {
                        // Only YES is listed, in any letter case; other and empty values are
                        // skipped without a trace.
                        if (string.Compare(availability, "YES", true) == 0)
                        {
                            string lPath = itemNode.SelectSingleNode("logicalpath").InnerText;
                            string name = itemNode.SelectSingleNode("name").InnerText;
                            string type = itemNode.SelectSingleNode("structuraltype").InnerText;
                            string id = itemNode.SelectSingleNode("id").InnerText;


                            ServerFileInfo svrInfo = null;

                            // A folder's children are fetched before the folder itself is filtered
                            // and added, so its contents precede it in infoList. A folder dropped
                            // by the name filter below, such as one named ~$x, still has its
                            // children listed.
                            if (string.Compare(type, "FOLDER", true) == 0)
                            {
                                svrInfo = new ServerFileInfo();
                                svrInfo.MediaType = MediaType.Folder;
                                svrInfo.Name = name;
                                svrInfo.ID = id;
                                svrInfo.LogicalPath = lPath;

                                // 재귀 호출
                                RecursivelyGetFiles(request, lPath, ref infoList, ref timeStamp);
                            }
                            else if (string.Compare(type, "FILE", true) == 0)
                            {
                                // Files without an md5code are left out with only an information
                                // trace, and never reach the name filter.
                                XmlNode xNode = itemNode.SelectSingleNode("md5code");

                                if (xNode != null && !string.IsNullOrEmpty(xNode.InnerText))
                                {
                                    SyncVersion version = new SyncVersion(xNode.InnerText,
                                                                          itemNode.SelectSingleNode("updatedate").InnerText);

                                    svrInfo = new ServerFileInfo();
                                    svrInfo.MediaType = MediaType.File;
                                    svrInfo.FileTotalLength = Convert.ToInt64(itemNode.SelectSingleNode("filesize").InnerText);
                                    svrInfo.Name = name;
                                    svrInfo.ID = id;
                                    svrInfo.LogicalPath = lPath;
                                    svrInfo.Version = version;
                                }
                                else
                                {
                                    Trace.Information("ServerFileMonitor, MD5 is null for file at {0}", lPath);
                                }
                            }

                            // Same .tmp, ~$ and ~W filter as SyncCheckFile, but here it applies to
                            // folders as well as files.
                            if (svrInfo != null)
                            {
                                string extension = Path.GetExtension(svrInfo.LogicalPath);
                                if (extension.Equals(".tmp", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.Warning(" )))))))))))  == > ServerFileMonitor: {0} file with .tmp extension. return.", svrInfo.Name);
                                }
                                else if (svrInfo.Name.StartsWith("~$", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.Warning(" )))))))))))  == > ServerFileMonitor: {0} file with ~$ . return.", svrInfo.Name);
                                }
                                else if (svrInfo.Name.StartsWith("~W", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.Warning(" )))))))))))  == > ServerFileMonitor: {0} file with ~W. return.", svrInfo.Name);
                                }
                                else
                                {
                                    infoList.Add(svrInfo);
                                }
                            }

                        }
                    }
                }
            }
            catch (WebException)
            {
                // A failed listing of a nested folder reaches the caller, as at the top level.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors in this folder are traced and swallowed, so the parent continues
                // with its remaining items.
                Trace.Warning("ServerFileMonitor, Failed to get files {0}", ex);
            }
        }

    }
}
