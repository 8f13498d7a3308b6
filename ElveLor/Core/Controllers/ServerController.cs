/*
 * Brings the local sync drive in line with the server's change list and sends server-side
 * structure requests. Initialize hands Initialize to the pool, and the one-argument
 * SendTaskStarted then runs CalculateChanges. CalculateChanges downloads the change XML and walks
 * first its deleted list, then its updated list, in batches. It queues DeleteLocal,
 * CreateLocalFolder and Download items on m_threadPool and waits on each batch before reading
 * further. Delete, rename, mkdir and mkfile requests go through the two-argument SendTaskStarted,
 * which RetryTask calls; each turns a failure into either a re-queue or a success report. m_state
 * is read by Stop, by every batch item and after every batch, so a Stop on another thread ends the
 * loops at the next item.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Web;
using ElveLor.WebEngine;
using ElveLor.Core;
using System.Threading;
using Tracing;
using ElveLor.Settings;
using System.Runtime.InteropServices;
using ElveLor.Configuration;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace ElveLor.Core.Controllers
{
    /// <summary>
    /// Fetches the server's change list and applies it locally in batches. It also performs
    /// server-side delete, rename, mkdir and mkfile requests. It is started by its constructor, so
    /// it reports Started before SyncManager ever calls Start.
    /// </summary>
    class ServerController : BaseController, IController
    {
        public ServerController()
        {
            Start();
        }

        /// <summary>
        /// Whether an item waits for its delete on the server. SyncManager points it at its tree.
        /// </summary>
        internal Predicate<string> IsDeleteServerPending = logicalPath => false;

        /// <summary>
        /// Does nothing without a configured drive letter. If the drive folder is missing, settings
        /// are reloaded once and checked again before giving up. The change check runs on a pool
        /// thread, so Initialize returns at once.
        /// </summary>
        public override void Initialize() 
        {
            // When settings have not been loaded or no drive letter is set, the method returns
            // before queuing anything. Neither success nor failure is then reported for
            // Initialize.
            if (UserSettings.CurrentSettingInfo == null || string.IsNullOrEmpty(UserSettings.CurrentSettingInfo.DriveLetter))
            {
                return;
            }

 
            if (!Directory.Exists(UserSettings.CurrentSettingInfo.DriveLetter))
            {
                // The reloaded settings are checked with the same two tests. The method gives up
                // only when the reloaded drive folder is also absent.
                UserSettings.Load();
                if (UserSettings.CurrentSettingInfo == null || string.IsNullOrEmpty(UserSettings.CurrentSettingInfo.DriveLetter))
                {
                    return;
                }
                if (!Directory.Exists(UserSettings.CurrentSettingInfo.DriveLetter))
                {
                    return;
                }
            }   
           
            // Initialize goes into the processing list before the work item exists, so it is
            // already listed while CalculateChanges runs on the pool thread.
            AddToProcessingList(SyncAction.Initialize);
            ThreadPool.UserWorkItem workItem = new ThreadPool.UserWorkItem(new ThreadPool.DoWork(SendTaskStarted));
            // The action is passed as the work-item state object. The one-argument SendTaskStarted
            // casts it back to SyncAction.
            ThreadPool.QueueUserWorkItem(workItem, SyncAction.Initialize);
        }

        /// <summary>
        /// Re-dispatches a failed item by action. Actions not listed are only logged and never
        /// retried.
        /// </summary>
        protected override void RetryTask(IWorkItem workItem)
        {
            string msg = string.Empty;
            switch (workItem.Action)
            {
                case SyncAction.DeleteServer:
                    SendTaskStarted(workItem.Action, (object[])workItem.Args);
                    break;
                case SyncAction.CreateServerFolder:
                    SendTaskStarted(SyncAction.CreateServerFolder, (object[])workItem.Args);
                    break;
                case SyncAction.RenameServer:
                    SendTaskStarted(SyncAction.RenameServer, (object[])workItem.Args);
                    break;
                case SyncAction.CreateServerFile:
                    SendTaskStarted(workItem.Action, (object[])workItem.Args);
                    break;
                default:
                    msg = "ServerController, unsupport action";
                    Trace.Error(msg);
                    break;                 
            }
        }

        /// <summary>
        /// Clears running tasks and marks the controller Started. Later failures are queued for
        /// retry again.
        /// </summary>
        public override void Start() 
        {
            ReAddToListAfterFinishWaiting = true;
            ClearRunningTasks();
            // Stop acts only from Started or Completed. Setting Started here is what lets a later
            // Stop raise Stopped.
            m_state = ControllerState.Started;
        }

        /// <summary>
        /// Pool entry point. It only handles Initialize, which downloads and applies the server
        /// change list.
        /// </summary>
        private void SendTaskStarted(object o)
        {
            // The cast assumes the state object is a boxed SyncAction, as Initialize queues it.
            // Any other boxed action only logs a warning.
            SyncAction action = (SyncAction)o;
            switch (action) 
            {
                case SyncAction.Initialize:
                    CalculateChanges();
                    break;
                default:
                    Trace.Warning("Invalid Server action type. Type=", (int)action);
                    break;
            }
        }

        /// <summary>
        /// Only a Started or Completed controller stops and raises Stopped. In any other state the
        /// call does nothing, and SyncManager keeps waiting for a callback from this controller.
        /// </summary>
        public override void Stop() 
        {
            // Error and Stopped are not accepted. A second Stop after Stopped therefore raises
            // nothing, and SyncManager does not count controllers that are already Stopped.
            if ((this.m_state == ControllerState.Completed) || this.m_state == ControllerState.Started)
            {
                m_state = ControllerState.Stopped;
                RaiseStateChangedEvent(ControllerState.Stopped);
                return;
            }
        }
    
        /// <summary>
        /// paramObjs[0] must be the SyncFileInfo of the item. A creation is skipped, and reported
        /// done, when the server already reports the path as existing.
        /// </summary>
        private void SendTaskStarted(SyncAction action, params object[] paramObjs)
        {
            // The same SyncFileInfo serves every action. Its LogicalPath is the server path for
            // the existence check and for all four requests.
            SyncFileInfo data = paramObjs[0] as SyncFileInfo;
            string serverPath = data.LogicalPath;

            // The existence check is its own server request. A WebException from it is not caught
            // in this method and propagates to the caller.
            if ((action == SyncAction.CreateServerFolder || action == SyncAction.CreateServerFile) && ElveLor.Core.ServerUtil.IsServerFileExists(serverPath))
            {
                string message = string.Format("ServerController, file existed on server {0}, state", serverPath);
                Trace.Warning(message);
                // The success is reported with the requested action, so SyncManager handles it
                // like a completed create.
                SendTaskSuccessfully(action);
                return;
                
            }
            
            string msg;
            SELRENEXRequest msgSender;
            switch (action)
            {
                case SyncAction.DeleteServer:

                    msg = string.Format("ServerController, file deleted {0}", data.LogicalPath);
                    Trace.Information(msg);

                    // The path is sent both URL-encoded in the query and, with a trailing newline,
                    // as the plain-text body. The request is a move with an empty destination
                    // directory.
                    string query = HttpUtility.UrlEncode(data.LogicalPath);
                    string body = HttpUtility.UrlEncode(data.LogicalPath + "\n");
                    // destdir is empty and destnamelist is blank. The session id is appended last
                    // without URL encoding.
                    string strRequest = string.Format("{0}&act=move&srclist={1}&destdir={2}&nameclh=exists ignore&destnamelist=&sid={3}", SELRENEXRequest.ACTIONPAGE_CHANNEL, query, string.Empty, StorageOwner.Current.SessionID);
                    msgSender = new SELRENEXRequest();
                    string responseContent;
                    try
                    {
                        // Unlike the rename, mkdir and mkfile requests, this one passes the
                        // account cookies and sends the path again as a text/plain body.
                        responseContent = msgSender.SendRequest(strRequest, StorageOwner.Current.Cookies, body, "text/plain");
                        // Deleting a folder triggers a new change calculation, because its
                        // contents change too. A file delete is queued. Both are reported as
                        // succeeded.
                        if (data.MediaType == MediaType.Folder)
                        {
                            // CalculateChanges runs to its end on this same thread, including its
                            // batch waits, before success for the delete is reported.
                            CalculateChanges();
                            SendTaskSuccessfully(action);
                        }
                        else
                        {
                            AddToProcessingList(SyncAction.DeleteServer, paramObjs);
                            SendTaskSuccessfully(action);
                        }
                    }
                    catch (WebException wex)
                    {
                        Trace.Error("ServerController, delete file error: ", wex);
                        // For delete, rename, mkdir and mkfile alike: a 5xx status or a missing
                        // response queues the item again and reports a network error. Any other
                        // HTTP error status is reported as success.
                        if (wex.Response != null)
                        {
                            // The status is compared as an int, so the threshold covers every 5xx
                            // code. For example, 503 re-queues the item and reports a network
                            // error, while 404 reports success.
                            int statusCode = (int)((HttpWebResponse)wex.Response).StatusCode;
                            if (statusCode >= 500)
                            {
                                AddToProcessingList(SyncAction.DeleteServer, paramObjs);
                                SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                            }
                            else
                            {
                                SendTaskSuccessfully(action);
                            }
                        }
                        else
                        {
                            AddToProcessingList(SyncAction.DeleteServer, paramObjs);
                            SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure that is not a WebException is handled like a network error:
                        // the item is queued again and a network error is reported.
                        AddToProcessingList(SyncAction.DeleteServer, paramObjs);
                        Trace.Warning("ServerController, delete file error: ", ex);
                        SendTaskFailed(action, ex.ToString(), TaskState.Error_InternetError);
                    }
                    break;
                case SyncAction.RenameServer:
                    string newName;
                    string newLogicalPath;
                    // The second parameter is either RenameArgs or a plain string. A plain string
                    // serves as both the new name and the new logical path.
                    RenameArgs renameArgs = paramObjs[1] as RenameArgs;
                    if (renameArgs == null)
                    {
                        newName = paramObjs[1] as string;
                        newLogicalPath=newName;
                        
                    }
                    else 
                    {
                        // newName is the virtual path and goes to the server as newname.
                        // newLogicalPath is what the success report carries.
                        newName = renameArgs.NewVirtualPath;
                        newLogicalPath = renameArgs.NewLogicalPath;
                    }

                    msg = string.Format("ServerController, rename file  {0} to {1}", serverPath, newName);
                    Trace.Information(msg);

                    // Only the old path and the new name are URL-encoded. The action-page channel
                    // is joined to this query with '&'.
                    query = "act=rename&path=" + HttpUtility.UrlEncode(serverPath) + "&newname=" + HttpUtility.UrlEncode(newName);

                    strRequest = SELRENEXRequest.ACTIONPAGE_CHANNEL + "&" + query + "&sid=" + StorageOwner.Current.SessionID;
                    msgSender = new SELRENEXRequest();
                    try
                    {
                        responseContent = msgSender.SendRequest(strRequest);
                        // The new logical path goes out as the extra parameter of the success
                        // report. A non-5xx HTTP error below reports success without it.
                        SendTaskSuccessfully(action, newLogicalPath);
                    }
                    catch (WebException wex)
                    {
                        Trace.Warning("ServerController, rename file error: ", wex);

                        if (wex.Response == null)
                        {
                            AddToProcessingList(SyncAction.RenameServer, paramObjs);
                            SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                        }
                        else
                        {
                            int statusCode = (int)((HttpWebResponse)wex.Response).StatusCode;
                            if (statusCode >= 500)
                            {
                                AddToProcessingList(SyncAction.RenameServer, paramObjs);
                                SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                            }
                            else
                            {
                                SendTaskSuccessfully(action);
                            }
                        }                   
                    }
                    catch (Exception ex)
                    {
                        AddToProcessingList(SyncAction.RenameServer, paramObjs);
                        Trace.Warning("ServerController, rename file error: ", ex);
                        SendTaskFailed(action, ex.ToString(), TaskState.Error_InternetError);
                    }
                    break;
                case SyncAction.CreateServerFolder:

                    msg = string.Format("ServerController, create server folder, {0}", serverPath);
                    Trace.Information(msg);

                    // mkdir names its target dstpath, while rename and mkfile use path.
                    query = "act=mkdir&dstpath=" + HttpUtility.UrlEncode(serverPath);
                    strRequest = SELRENEXRequest.ACTIONPAGE_CHANNEL + "&" + query + "&sid=" + StorageOwner.Current.SessionID;
                    msgSender = new SELRENEXRequest();
                    try
                    {
                        responseContent = msgSender.SendRequest(strRequest);
                        // CalculateChanges runs to completion on this thread before success for
                        // the new folder is reported.
                        CalculateChanges();
                        SendTaskSuccessfully(action);
                    }
                    catch (WebException wex)
                    {
                        
                        Trace.Error("ServerController, create folder error: ", wex);
                        if (wex.Response == null)
                        {
                            AddToProcessingList(SyncAction.CreateServerFolder, paramObjs);
                            SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                        }
                        else
                        {
                            int statusCode = (int)((HttpWebResponse)wex.Response).StatusCode;
                            if (statusCode >= 500)
                            {
                                AddToProcessingList(action, paramObjs);
                                SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                            }
                            else if (statusCode == 400)
                            {
                                // On 400 the parent folder path goes into the failure report and
                                // the folder is queued again. For "a/b/c" the parent is "a/b"; for
                                // "c", which has no slash, it is null.
                                string parentDir = ServerUtil.GetServerFileFolder(serverPath);
                                AddToProcessingList(SyncAction.CreateServerFolder, paramObjs);
                                // The argument order matches the Initialize failure args further
                                // down: action, flag, count, then a last value. Here the last
                                // value is the parent path.
                                SendTaskFailed(SyncAction.CreateServerFolder, false, 0, parentDir);

                            }
                            else
                            {
                                SendTaskSuccessfully(action);
                            }
                        }
                    }
                    // This case catches only WebException. Any other exception from the request or
                    // from CalculateChanges leaves the method.
                    break;

                case SyncAction.CreateServerFile:

                    msg = string.Format("ServerController, create server file, {0}", serverPath);
                    Trace.Information(msg);

                    // Temporary files are never created on the server.
                    if (LocalFileUtil.IsTemporaryFile(data.LocalFullPath))
                    {
                        Trace.Critical("cannot create server file for a temporary file");
                        // The method returns before any request is built, and it reports neither
                        // success nor failure.
                        return;
                    }

                    // The file's MD5 goes into the query string without URL encoding.
                    query = "act=mkfile&path=" + HttpUtility.UrlEncode(serverPath) + "&md5=" + data.NewMD5Hash;
                    strRequest = SELRENEXRequest.ACTIONPAGE_CHANNEL + "&" + query + "&sid=" + StorageOwner.Current.SessionID;
                    msgSender = new SELRENEXRequest();
                    try
                    {
                        responseContent = msgSender.SendRequest(strRequest);
                        // On success only the change list is recomputed. No success event is sent
                        // from this case.
                        CalculateChanges();
                    }
                    catch (WebException wex)
                    {
                        Trace.Error("ServerController, create server file error: ", wex);
                        if (wex.Response == null)
                        {
                            AddToProcessingList(SyncAction.CreateServerFile, paramObjs);
                            SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                        }
                        else
                        {
                            int statusCode = (int)((HttpWebResponse)wex.Response).StatusCode;
                            if (statusCode >= 500)
                            {
                                AddToProcessingList(SyncAction.CreateServerFile, paramObjs);
                                SendTaskFailed(action, wex.ToString(), TaskState.Error_InternetError);
                            }
                            else
                            {
                                SendTaskSuccessfully(action);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Nothing is held here. The temp change file is deleted inside CalculateChanges.
        /// </summary>
        public override void Release()
        {
        }

        /// <summary>
        /// True only when the full path resolves inside the drive root. The root gets a trailing
        /// separator before the compare, so a sibling folder whose name merely starts with the
        /// root's name does not match. Invalid paths count as outside.
        /// </summary>
        private static bool IsInsideSyncDrive(string localFullPath)
        {
            // With no drive letter configured, every path counts as outside, so CalculateChanges
            // skips every change-list item.
            if (UserSettings.CurrentSettingInfo == null || string.IsNullOrEmpty(UserSettings.CurrentSettingInfo.DriveLetter) || string.IsNullOrEmpty(localFullPath))
            {
                return false;
            }
            try
            {
                string root = UserSettings.CurrentSettingInfo.DriveLetter.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Trailing separators are trimmed and one is added back. "D:" and "D:\" both
                // become "D:\", and "D:\Sync\" becomes "D:\Sync" and then "D:\Sync\" again.
                root = Path.GetFullPath(root + Path.DirectorySeparatorChar);
                if (root[root.Length - 1] != Path.DirectorySeparatorChar)
                {
                    root += Path.DirectorySeparatorChar;
                }
                string fullPath = Path.GetFullPath(localFullPath);
                // The compare ignores case, so "d:\sync\a.txt" matches root "D:\Sync\". The root
                // itself, "D:\Sync", lacks the trailing separator and counts as outside.
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Trace.Warning("ServerController, invalid local path: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Downloads the change list to a unique temp file, then processes deleted items and
        /// updated items in batches of up to 10. Each batch waits for its queued work before the
        /// next one starts. The temp file is always removed afterwards.
        /// </summary>
        private void CalculateChanges()
        {
            // The file name is the tick count, an underscore and a 32-digit GUID without hyphens.
            // Concurrent runs from Initialize and from the folder delete, mkdir and mkfile paths
            // therefore do not share a file.
            string changesFilePath = Path.Combine(GetTempFolder(),
               string.Format("{1}_{0}.xml", Guid.NewGuid().ToString("N"), DateTime.Now.Ticks));
            try
            {
                // Local items written more than a minute after the last check were changed here
                // since then; with no check yet, every local item counts as changed.
                string lastCheck = UserSettings.CurrentSettingInfo.LastSynchTime;
                // LastSynchTime is parsed as local time in yyyyMMddHHmmssfff form and converted to
                // UTC, to match the UTC write times below. A value in another format throws
                // FormatException, which the generic catch reports as a failed Initialize.
                DateTime lastCheckTime = string.IsNullOrEmpty(lastCheck) ? DateTime.MinValue
                    : DateTime.ParseExact(lastCheck, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture).ToUniversalTime();
                // A WebException from the download goes to the WebException handler below. The
                // finally block removes any file left at the path.
                DownloadChangesXML(changesFilePath);
                using (FileStream fs = new FileStream(changesFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) 
                {
                    XmlTextReader reader = new XmlTextReader(fs);
                    // Clearing the resolver stops the change file from loading external entities
                    // or DTDs.
                    reader.XmlResolver = null;

                    // The whole change file is loaded into memory here. Both lists below are read
                    // from this one document.
                    XPathDocument xdoc = new XPathDocument(reader);
                    XPathNavigator nav = xdoc.CreateNavigator();
                    string xpath;

                    xpath = "storage/deletedlist/item";
                    XPathNodeIterator iterator = nav.Select(xpath);
                    // Count works on a clone of the selection, so logging it does not move the
                    // iterator off its start.
                    Trace.Debug(string.Format("ServerController, total deleted items: {0}", iterator.Count));

                    // Batch size. Each batch allocates exactly this many work-item and wait-handle
                    // slots.
                    int PROCESS_TOGETHER_COUNT = 10;
                    int processedCount = 0;
                    int i = 0;
                    IWorkItem[] workItems;
                    WaitHandle[] waitHandles;
                    // The outer MoveNext positions the first item of a batch, and the inner
                    // do-while MoveNext advances within it. Only queued work increments i, so a
                    // batch can read more than 10 entries when some are skipped.
                    while (iterator.MoveNext() && !ForceStop)
                    {
                        // Fresh arrays for each batch mean handles from earlier batches are never
                        // waited on again.
                        processedCount = 0;
                        workItems = new IWorkItem[PROCESS_TOGETHER_COUNT];
                        waitHandles = new WaitHandle[PROCESS_TOGETHER_COUNT];
                        i = 0;
                        do
                        {
                            XPathNavigator itemNav = iterator.Current;
                            // SelectSingleNode returns null when the path or isdir child is
                            // absent. Reading Value then throws, and the run ends in the generic
                            // catch.
                            string logicalPath = itemNav.SelectSingleNode("path").Value;
                            string isdir = itemNav.SelectSingleNode("isdir").Value;
                            SyncFileInfo data = new SyncFileInfo();
                            // Only the exact text "false" means a file. Any other value, "False"
                            // included, makes the item a folder.
                            data.MediaType = (isdir == "false") ? MediaType.File : MediaType.Folder;
                            data.LogicalPath = logicalPath;

                            string localFullPath = Utils.GetLocalFullPathFromLogicalPath(logicalPath);
                            // A Stop from another thread sets m_state to Stopped. The next item
                            // read after that falls into the else branch below.
                            if (!(this.m_state == ControllerState.Error) && this.m_state != ControllerState.Stopped)
                            {
                                if (!IsInsideSyncDrive(localFullPath))
                                {
                                    processedCount++;
                                    Trace.Warning("item outside of the sync drive is ignored: " + logicalPath);
                                }
                                else if (File.Exists(localFullPath) || Directory.Exists(localFullPath))
                                {
                                    DateTime localLastWriteTime = LocalFileUtil.Get_LastWriteTime_UTC(localFullPath);
                                    Trace.Information("LocalFileUtil.Get_LastWriteTime_UTC: " + localLastWriteTime.ToString() + "DateTime.UtcNow: " + DateTime.UtcNow.ToString());
                                    Trace.Information("the minute between:" + localLastWriteTime.Subtract(DateTime.UtcNow).TotalMinutes.ToString());

                                    // Deleted here only when not changed since the last check.
                                    if (localLastWriteTime.Subtract(lastCheckTime).TotalMinutes <= 1)
                                    {
                                        Trace.Debug(string.Format("ServerController, delete local {0}",
                                            logicalPath));
                                        object[] args = new object[] { logicalPath };
                                        ResetEventWorkItem workItem = new ResetEventWorkItem(SyncAction.DeleteLocal, args);
                                        workItems[i] = workItem;
                                        waitHandles[i] = workItem.HandleExit;
                                        // The logical path is both the key here and the only work
                                        // argument. Keys are removed after the batch wait, so the
                                        // dictionary holds only the paths of the batch in flight.
                                        this.m_workItemDict.Add(logicalPath, workItem);
                                        // The delegate is looked up in ActionMethodDict by action
                                        // and run by the controller's own m_threadPool. The batch
                                        // waits on the item's HandleExit.
                                        this.m_threadPool.SetWorkItem(this.ActionMethodDict[SyncAction.DeleteLocal], args, workItem);
                                        Trace.Debug(string.Format("ServerController, queue action {0}", SyncAction.DeleteLocal.ToString("G")));
                                        processedCount++;
                                        i++;
                                    }
                                    else
                                    {
                                        //skip item
                                        processedCount++;
                                        Trace.Warning("this file is modified when isStop = true, this change is ignored until restart sync");
                                    }
                                }
                                else
                                {
                                    processedCount++;
                                    Trace.Information("item to deleted not exist in local ,this item is removed from structure operation list:" + logicalPath);
                                }
                            }
                            else
                            {
                                Trace.Warning("finish local change calculation as current stage is error or stopped ");
                                // Makes the batch still wait for the work it already queued.
                                processedCount = PROCESS_TOGETHER_COUNT;
                            }
                        } while (i < PROCESS_TOGETHER_COUNT && iterator.MoveNext());

                        if (processedCount > 0)
                        {
                            Trace.Information(string.Format("ServerController, waiting for queueitems"));
                            // Slots left empty by skipped items are null and must be filtered out,
                            // because WaitHandle.WaitAll rejects null handles.
                            WaitHandle[] pendingHandles = Array.FindAll(waitHandles, handle => handle != null);
                            if (pendingHandles.Length > 0)
                            {
                                // WaitAll blocks the calling thread until every queued item in the
                                // batch signals. For Initialize that is the pool thread, and for
                                // server requests it is the caller's thread. Ten handles stay
                                // within WaitAll's limit of 64.
                                WaitHandle.WaitAll(pendingHandles);
                            }
                            Trace.Information(string.Format("ServerController, done, waiting for queueitems"));
                        }

                        bool bErrorOccurred = false;
                        // Only the first i slots hold queued work; processedCount also counts
                        // skipped items.
                        for (int j = 0; j < i; j++)
                        {
                            Trace.Debug(string.Format("ServerController, handling error"));
                            ResetEventWorkItem workItem = workItems[j] as ResetEventWorkItem;
                            // Each queued item's dictionary entry is removed whether it failed or
                            // not.
                            if (workItem != null && this.m_workItemDict.ContainsKey(workItem.LogicalPath))
                            {
                                this.m_workItemDict.Remove(workItem.LogicalPath);
                            }
                            if (workItem != null && !string.IsNullOrEmpty(workItem.Error))
                            {
                                bErrorOccurred = true;
                                // Each failed item raises its own failure, with the action and
                                // error state it recorded.
                                SendTaskFailed(workItem.Action, workItem.Error, workItem.ErrorState);
                            }

                        }

                        if (this.m_state == ControllerState.Error || this.m_state == ControllerState.Stopped)
                        {
                            Trace.Warning("finish local change calculation as current stage is error or stopped");
                            // Returning here skips the rest of the deleted list, the whole updated
                            // list and the Initialize success report. The temp file is still
                            // removed by finally.
                            return;
                        }
                        else 
                        {
                            // The structure operations are saved only when no item in the batch
                            // failed.
                            if (!bErrorOccurred)
                            {                              
                                // processedCount, not i, is passed, so the count given to the data
                                // layer includes skipped entries.
                                DataAccessLayer.Instance.SetStoreStructureOperation(StorageOwner.Current.AccountName, workItems, processedCount);
                            }
                        }
                    }

                    // The updated list starts only after every deleted-list batch has finished, so
                    // all local deletes end before any folder creation or download is queued.
                    xpath = "storage/updatedlist/item";
                    iterator = nav.Select(xpath);
                    Trace.Debug(string.Format("ServerController, total updated items: {0}", iterator.Count));

                    while (iterator.MoveNext() && !ForceStop)
                    {
                        processedCount = 0;
                        workItems = new IWorkItem[PROCESS_TOGETHER_COUNT];
                        waitHandles = new WaitHandle[PROCESS_TOGETHER_COUNT];
                        i = 0;
                        do
                        {
                            XPathNavigator itemNav = iterator.Current;
                            string logicalPath = itemNav.SelectSingleNode("path").Value;
                            string md5 = itemNav.SelectSingleNode("md5code").Value;
                            string isdir = itemNav.SelectSingleNode("isdir").Value;
                            SyncFileInfo info = new SyncFileInfo();
                            info.MediaType = (isdir == "false") ? MediaType.File : MediaType.Folder;
                            info.LogicalPath = logicalPath;

                            string localFullPath = Utils.GetLocalFullPathFromLogicalPath(logicalPath);
                            if (!(this.m_state == ControllerState.Error) && this.m_state != ControllerState.Stopped)
                            {
                                if (!IsInsideSyncDrive(localFullPath))
                                {
                                    processedCount++;
                                    Trace.Warning("item outside of the sync drive is ignored: " + logicalPath);
                                }
                                else if (info.MediaType == MediaType.Folder)
                                {
                                    if (!Directory.Exists(localFullPath))
                                    {
                                        // A local file sitting where the server has a folder is
                                        // only logged. Neither side is changed.
                                        if (File.Exists(localFullPath))
                                        {
                                            Trace.Critical("local and server structure mismatch ");
                                            processedCount++;
                                        }
                                        else if (IsDeleteServerPending(logicalPath))
                                        {
                                            // Deleted here, and still to be deleted on the server.
                                            processedCount++;
                                        }
                                        else
                                        {
                                            Trace.Information(string.Format("need create local folder for below server item: {0}", logicalPath));
                                            // Here the whole SyncFileInfo is the work argument,
                                            // whereas DeleteLocal gets only the path.
                                            object[] args = new object[] { info };
                                            ResetEventWorkItem workItem = new ResetEventWorkItem(SyncAction.CreateLocalFolder, args);
                                            workItems[i] = workItem;
                                            waitHandles[i] = workItem.HandleExit;
                                            this.m_workItemDict.Add(logicalPath, workItem);
                                            this.m_threadPool.SetWorkItem(this.ActionMethodDict[SyncAction.CreateLocalFolder], args, workItem);
                                            Trace.Debug(string.Format("ServerController, queue action {0}", SyncAction.CreateLocalFolder.ToString("G")));
                                            processedCount++;
                                            i++;
                                        }
                                    }
                                    else
                                    {
                                        processedCount++;
                                    }
                                }
                                else
                                {
                                    // The server version is keyed as an MD5 of "path|md5". Stage
                                    // records are compared against that key.
                                    string serverMD5Hash = StageRecordHelper.GetStageMD5(logicalPath, md5);
                                    bool hasSameStageRecord = false;
                                    // Only the returned stage hash is used in the test below. A
                                    // null result counts as different from the server key.
                                    string md5FromStage = StageRecordHelper.Instance.GetStageMD5FromExistingStageRecord(logicalPath, false, ref hasSameStageRecord);
                                    
                                    DateTime localLastWriteTime = LocalFileUtil.Get_LastWriteTime_UTC(localFullPath);
                                    Trace.Information("Local file write time:" + localLastWriteTime.ToString() + "current DateTime.UtcNow: " + DateTime.UtcNow.ToString());
                                    Trace.Information("the minute between : " + localLastWriteTime.Subtract(DateTime.UtcNow).TotalMinutes.ToString());
                                    // Download when the stage record differs from the server and
                                    // the local file is missing or not changed since the last check.
                                    if ((md5FromStage == null || md5FromStage != serverMD5Hash) && //this is a server side download
                                        (!File.Exists(localFullPath) 
                                        || (localLastWriteTime.Subtract(lastCheckTime).TotalMinutes <= 1) //no local modification made during stop
                                        ))
                                    {
                                        Trace.Information(string.Format("need download below server item: {0}", logicalPath));
                                        // The Download action receives the info followed by false.
                                        object[] args = new object[] { info, false };
                                        ResetEventWorkItem workItem = new ResetEventWorkItem(SyncAction.Download, args);
                                        workItems[i] = workItem;
                                        waitHandles[i] = workItem.HandleExit;
                                        this.m_workItemDict.Add(info.LogicalPath, workItem);
                                        this.m_threadPool.SetWorkItem(this.ActionMethodDict[SyncAction.Download], args, workItem);
                                        Trace.Debug(string.Format("ServerController, queue action {0}",
                                                    SyncAction.Download.ToString("G")));
                                        processedCount++;
                                        i++;
                                    }
                                    else
                                    {
                                        //skip item
                                        if ((File.Exists(localFullPath)) &&
                                           	//因为分段上传使得所存储的md5与服务器的不一样，因此对于临时文件不做比较并确认是否为服务端的下载
                                           	!LocalFileUtil.IsLocalFileChangedByMD5(logicalPath, false) &&
                                           	!LocalFileUtil.IsTemporaryFile(localFullPath))
                                        {
                                            Trace.Information("haven't been modified during Stop Sync. Status is forced to Synchronized" + logicalPath);
                                            // The skipped file is reported as a successful
                                            // Download, with its logical and local paths as extra
                                            // parameters.
                                            SendTaskSuccessfully(SyncAction.Download, logicalPath, localFullPath); 
                                        }

                                        processedCount++;

										// The warning reflects only the time test. When the write
										// time is within a minute, the skip came from the hash
										// comparison.
										if(localLastWriteTime.Subtract(lastCheckTime).TotalMinutes > 1)
											Trace.Warning("this file is modified when isStop = true, this change is ignored until restart sync");
                                        else
											Trace.Warning("this file is not changed by MD5 or the server is the same as stage, this change is ignored until restart sync");
                                    }
                                }
                            }
                            else
                            {
                                Trace.Warning("finish server change calculation as current stage is error or stopped ");
                                // As in the deleted-list loop, this keeps the batch waiting on the
                                // work it already queued. The state check after the batch then
                                // ends the run.
                                processedCount = PROCESS_TOGETHER_COUNT;

                            }
                        } while (i < PROCESS_TOGETHER_COUNT && iterator.MoveNext());

                        if (processedCount > 0)
                        {
                            Trace.Information(string.Format("ServerController, waiting for queueitems"));
                            WaitHandle[] pendingHandles = Array.FindAll(waitHandles, handle => handle != null);
                            if (pendingHandles.Length > 0)
                            {
                                // Same batch wait as in the deleted list. Only the non-null slots
                                // that hold queued downloads and folder creations are passed.
                                WaitHandle.WaitAll(pendingHandles);
                            }
                            Trace.Information(string.Format("ServerController, done, waiting for queueitems"));
                        }

                        bool bErrorOccurred = false;
                        for (int j = 0; j < i; j++)
                        {
                            Trace.Debug(string.Format("ServerController, handling error"));
                            ResetEventWorkItem workItem = workItems[j] as ResetEventWorkItem;
                            if (workItem != null)
                            {
                                if (this.m_workItemDict.ContainsKey(workItem.LogicalPath))
                                {
                                    this.m_workItemDict.Remove(workItem.LogicalPath);
                                }

                                if (!string.IsNullOrEmpty(workItem.Error))
                                {
                                    bErrorOccurred = true;
                                    SendTaskFailed(workItem.Action, workItem.Error, workItem.ErrorState);
                                }
                           }
                        }

                        if (this.m_state == ControllerState.Error || this.m_state == ControllerState.Stopped)
                        {
                            Trace.Warning("finish server change calculation as current stage is error or stopped");
                            return;
                        }
                        else
                        {
                            if (!bErrorOccurred)
                            {
                                // As in the deleted list, the structure operations are saved only
                                // when no item in this batch failed.
                                DataAccessLayer.Instance.SetStoreStructureOperation(StorageOwner.Current.AccountName, workItems, processedCount);
                            }
                        }
                    }
                }
                // Success is sent only after both lists are fully processed. An early return on
                // Error or Stopped skips it.
                SendTaskSuccessfully(SyncAction.Initialize);

            }
            catch (WebException wex)
            {
                // The slot order is action, flag, count and last value. The long-retries flag is
                // written by its index from TaskEventArgConstants.
                object[] args = new object[] { SyncAction.Initialize, false, 0, null };
                // The cast assumes the failed request was HTTP. Only status 503 sets long retries.
                if (wex.Response != null && ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    Trace.Error("ServerController, Error when checking updates", wex);
                    // A 503 marks the failure as needing long retries. Every other failure uses
                    // the default args.
                    args[TaskEventArgConstants.LONG_RETRIES_NEEDED_INDEX] = true;
                }
                else
                {
                    Trace.Warning("ServerController, Error when checking updates", wex);
                }
                SendTaskFailed(args);
            }
            catch (Exception ex)
            {
                Trace.Error("ServerController, Error when checking updates", ex);
                // Parse errors, file errors and an unparseable LastSynchTime all end here and are
                // reported with the default args.
                object[] args = new object[] { SyncAction.Initialize, false, 0, null };
                SendTaskFailed(args);          
            }
            finally
            {
                // finally runs on every exit, including the early returns on Error or Stopped and
                // both catch blocks.
                if (File.Exists(changesFilePath))
                {
                    try
                    {                      
                        Trace.Debug("delete temp file: ", changesFilePath);
                        File.Delete(changesFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged. The temp file stays behind, and the
                        // run's result is not changed.
                        Trace.Warning("failed to delete the temp file: ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Requests changes since the last sync time stored in settings. The value is appended
        /// without encoding.
        /// </summary>
        private void DownloadChangesXML(string filename)
        {
            // The same LastSynchTime sets lastCheckTime in CalculateChanges. The server's change
            // window and the local one-minute test therefore share one reference time.
            string checkTime = UserSettings.CurrentSettingInfo.LastSynchTime;
            Trace.Information(string.Format("Server controller, server updates last sync time {0}", checkTime));
            string strRequest = SELRENEXRequest.ACTIONPAGE_CHANNEL + "&act=checkchange" + "&sid=" + StorageOwner.Current.SessionID +
                "&checkdatetime=" + checkTime;
            SELRENEXRequest msgSender = new SELRENEXRequest();
            try
            {
                // A GET with the account cookies. The response is written to the file named by
                // filename rather than returned.
                msgSender.DownloadFile(strRequest, StorageOwner.Current.Cookies,null, "GET", false, filename);
            }
            catch (WebException ex)
            {
                Trace.Error("DownloadChangesXML: Web ex ", ex);
                // The exception is rethrown unchanged, so the WebException handler in
                // CalculateChanges can check for status 503.
                throw;
            }
        }
    }
}
