/*
 * Downloads remote files in ranged chunks on a background worker and moves each finished file into
 * place after checking its MD5. Add queues download or cancel requests, and Start launches the
 * worker loop plus a ten-minute retry timer. The loop visits ItemList round-robin and fetches one
 * chunk per visit, so many files advance in turn. Each chunk is appended to a hidden temp file
 * that a DownloadInfo entry in DownloadInfoDictionary tracks. Items that get no data after ten
 * tries go to FailedList, and the timer puts them back. Stop only clears the loop flag; the
 * worker's completion handler reports the leftover items as suspended, clears all state and raises
 * Stopped.
 */
namespace ElveLor.Core.Controllers
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using HttpUtility = System.Web.HttpUtility;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Timers;
    

    using Settings;
    using Tracing;

    internal class DownloadController : IController
    {
        /// <summary>
        /// Requests to cancel downloads. Each loop pass takes out at most one of them, and that
        /// pass downloads nothing.
        /// </summary>
        private Queue<SyncFileInfo> CancelQueue = new Queue<SyncFileInfo>();
        /// <summary>
        /// The downloads in progress, which the worker visits in turn by index. Add, the retry
        /// timer and TaskChangedFeedback lock this list before changing it.
        /// </summary>
        private List<SyncFileInfo> ItemList = new List<SyncFileInfo>();
        private BackgroundWorker ThreadWorker = new BackgroundWorker();
        /// <summary>
        /// Loop flag for ThreadWorker_DoWork. Start sets it and Stop clears it; the worker reads it
        /// once per pass.
        /// </summary>
        private bool isDownloadContinue=true;
        /// <summary>
        /// Keyed by LogicalPath. An entry is created on an item's first visit and holds its temp
        /// stream and progress until the item is removed, fails for good, or the worker finishes.
        /// </summary>
        private Dictionary<string,DownloadInfo> DownloadInfoDictionary=new Dictionary<string,DownloadInfo>();
        /// <summary>
        /// Items that reached ten attempts without data. The timer moves them back to ItemList.
        /// </summary>
        private List<SyncFileInfo> FailedList = new List<SyncFileInfo>();
        /// <summary>
        /// Every Start call creates a new timer.
        /// </summary>
        private System.Timers.Timer download_timer;

        #region Events
        private event TaskEventHandler taskChanged;
        /// <summary>
        /// Raised for each change in an item's state: start, completion, suspension, cancellation
        /// and the error states.
        /// </summary>
        public event TaskEventHandler TaskChanged
        {
            add
            {
                this.taskChanged += value;
            }

            remove
            {
                this.taskChanged -= value;
            }
        }

        private event ControllerStateChangedHandler stopped;
        /// <summary>
        /// Raised when the worker finishes, and also when a web request comes back as canceled.
        /// </summary>
        public event ControllerStateChangedHandler Stopped
        {
            add
            {
                this.stopped += value;
            }

            remove
            {
                this.stopped -= value;
            }
        }
        #endregion

        public DownloadController()
        {
            //(0)设置线程ThreadWorker和事件
            ThreadWorker.DoWork += new DoWorkEventHandler(ThreadWorker_DoWork);
            ThreadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ThreadWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Only Download and CancelDownload are handled; Add ignores every other action.
        /// </summary>
        public bool IsActionSupported(SyncAction action)
        {
            switch (action)
            {
                case SyncAction.CancelDownload:
                    return true;
                case SyncAction.Download:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Add does not check for duplicates. Adding the same logical path twice gives two list
        /// entries that share one DownloadInfo entry, because the dictionary is keyed by path.
        /// </summary>
        public void Add(SyncFileInfo data,SyncAction action,params object[] addtionalParams)
        {
            switch(action)
            {
                case SyncAction.CancelDownload:
                    lock (CancelQueue)
                    {
                        CancelQueue.Enqueue(data);
                    }
                    break;
                case SyncAction.Download:
                    lock (ItemList)
                    {
                        Trace.Information("DownloadController, add download at {0}", data.LogicalPath);
                        ItemList.Add(data);
                    }
                    break;
            }
        }

        //2:将ThreadWorker线程开始标志为真，并开始该线程运行
        public void Start()
        {
            // Set here, not in the worker, so a Stop right after Start is kept and a worker still
            // finishing after a Stop goes on.
            this.isDownloadContinue = true;
            // If an earlier worker is still running after a Stop, it is not started again.
            // Resetting the flag above lets that loop keep going.
            if (!ThreadWorker.IsBusy)
            {
                ThreadWorker.RunWorkerAsync();
                
            }
            this.m_state = ControllerState.Started  ;
            // 10 * 60 * 1000 = 600000 ms, so failed items come back every ten minutes.
            this.download_timer = new System.Timers.Timer(10*60*1000);
            download_timer.Elapsed += new ElapsedEventHandler(download_timer_Elapsed);
            this.download_timer.Start();
        }

        /// <summary>
        /// The timer fires on a thread-pool thread, so this locks ItemList. MoveDownloadedFile
        /// changes FailedList under the same lock.
        /// </summary>
        void download_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (ItemList)
            {
                if (FailedList != null && FailedList.Count > 0)
                {
                    foreach (SyncFileInfo failed in FailedList)
                    {
                        ItemList.Add(failed);
                    }
                    FailedList.Clear();
                }
            }
        }

        /// <summary>
        /// The worker sees the flag at its next pass, after the current chunk ends. The timer is
        /// only created in Start, so Start must run before Stop.
        /// </summary>
        public void Stop()
        {
            this.isDownloadContinue=false;
            this.download_timer.Stop();
        }

        

        //3:设置状态
        private ControllerState m_state;
        public ControllerState State
        {
            get { return this.m_state; }
        }

        private void RaiseTaskChanged(TaskEventArgs args)
        {
            if (this.taskChanged != null)
            {
                this.taskChanged(this, args);
            }
        }

        //5:线程ThreadWorker开始要完成的任务--下载任务主线程
        private void ThreadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //5.1:判断是否开始标志为True（可以随时设置标志为即停）

            if (Thread.CurrentThread.Name == null)
            {
                // The worker may run on a reused pool thread that already has a name, and a
                // thread's name can only be set once.
                Thread.CurrentThread.Name = "DownloadThread";
            }

            // Position in ItemList for the round-robin. It wraps to zero when it passes the end.
            int index = 0;

            while (isDownloadContinue)
            {
                // With nothing to download, this sleeps one second so the loop does not spin.
                if (ItemList.Count == 0)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                // The list can shrink while this runs, so the index is wrapped. Continuing
                // re-checks the flag and the count before the next access.
                if (index >= ItemList.Count)
                {
                    index = 0;
                    continue;
                }

                // This only pauses one second. The chunk is still tried afterwards.
                if (ElveLor.WebEngine.SELRENEXRequest.IsConnectionLost)
                {
                    Thread.Sleep(1000);
                }

                // Cancels come first. Index still advances afterwards, so the item at this index
                // waits for the next round.
                if (CancelQueue.Count == 0)
                {
                    //5.1.1:得到文件并下载（一块块的下载）
                    DownloadItem(ItemList[index]);

                }
                else
                {
                    //如果取消队列不为空
                    SyncFileInfo cancelItem;
                    lock (CancelQueue)
                    {
                        cancelItem = CancelQueue.Dequeue();
                    }
                    // Removing the item here closes its stream, deletes its temp file because the
                    // state is Cancel, and takes it out of ItemList.
                    TaskChangedFeedback(cancelItem, TaskState.Cancel, "Download was suspended from dowork!", true);
                }
                index++;
            }

        }

        //6:线程work完成后要做的操作(具体下载文件要做的操作)
        private void ThreadWorker_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e)
        {
            // Each call below removes one item, so the loop ends when the list is empty. For
            // example, with [A,B,C]: index 0 removes A, leaving [B,C]; index 1 removes C; index 2
            // wraps to 0 and removes B.
            int index = 0;

            while (ItemList.Count > 0)
            {
                if (index >= ItemList.Count)
                {
                    index = 0;
                }

                //若正在下载时服务器被关闭
                TaskChangedFeedback(ItemList[index], TaskState.Suspended, "Download was suspended!", true);
                index++;
            }


            // Cleared again under lock in case items were added while the list was being drained.
            lock (ItemList)
            {
                ItemList.Clear();
            }
            lock (CancelQueue)
            {
                CancelQueue.Clear();
            }
            // Streams of listed items were already closed by the removals above.
            DownloadInfoDictionary.Clear();
            Trace.Information("DownloadController stopped.");
            // State becomes Stopped only here, so it stays Started between Stop and the end of the
            // worker.
            this.m_state = ControllerState.Stopped;

            if (this.stopped != null)
            {
                this.stopped(this);
            }
        }

        //5.1.1:得到文件并下载（一块块的下载）
        private void DownloadItem(SyncFileInfo item)
        {
            // On an item's first visit this creates its DownloadInfo, which opens or resumes the
            // temp file. An IOException there reports Failed and removes the item.
            try
            {
                if (!DownloadInfoDictionary.ContainsKey(item.LogicalPath))
                {
                    DownloadInfoDictionary.Add(item.LogicalPath, new DownloadInfo(item));
                    TaskChangedFeedback(item, TaskState.Started, "Start download!",false);
                }
            }
           
            catch (IOException ex)
            {
                Trace.Warning("downloaditem, ioex", ex);
                TaskChangedFeedback(item, TaskState.Failed, ex.Message,true);
                return;
            }

            // Each call is timed so that, with the transfer limit on, one call takes at least a
            // second. For example, with MaxDownloadSpeed 100 the chunk is 102400 bytes; if it
            // takes 300 ms, the worker sleeps 700 ms.
            DateTime d1 = DateTime.Now;

            DownloadStart(item);

            DateTime d2 = DateTime.Now;

            int interval = (int)(d2 - d1).TotalMilliseconds;

            bool isLimited = ElveLor.Settings.UserSettings.CurrentSettingInfo.IsTranferLimited;
            if (interval < 1000)
            {
                if (isLimited)
                {
                    System.Threading.Thread.Sleep(1000 - interval);
                }
            }
        }
        
        /// <summary>
        /// Fetches one byte range for the item, starting at its DownloadedLength. If the file is
        /// not yet complete, the method returns and the item waits for its next turn.
        /// </summary>
        private void DownloadStart(SyncFileInfo item)
        {
            // For example, with no limit and a 512000-byte patch starting at 0, the range is 0 to
            // 511999 (AddRange ends are inclusive).
            int rangeLength = GetRangeLength(DownloadInfoDictionary[item.LogicalPath].PatchSize);
            long beginPos = DownloadInfoDictionary[item.LogicalPath].DownloadedLength;
            long endPos = Math.Min(beginPos + rangeLength - 1, item.FileTotalLength);

            // This also covers a temp file that was already full length when it was resumed. It
            // goes straight to hash checking and moving.
            if (beginPos >= item.FileTotalLength)//通过比较文件已经下载的长度和总长度 
            {
                MoveDownloadedFile(item);
                return;
            }
            // After ten tries in a row with no data, MoveDownloadedFile takes its failure branch.
            if (item.downloadTimes >= 10)
            {
                MoveDownloadedFile(item);
                return;//如果10次下载都不能成功则结束
            }

            // The path is URL-encoded before CreateDownloadQuery puts it into the query string.
            string encodedPath = HttpUtility.UrlEncode(item.LogicalPath);
            string downloadQueryURL = CreateDownloadQuery(encodedPath);

            Uri downloadURI = ElveLor.WebEngine.SELRENEXRequest.CreateDownloadURL(downloadQueryURL);
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            Stream webStream;
            byte[] readByteArray;
            int readByteLength;

            try
            {
                // The attempt is counted before the request. The counter goes back to zero once
                // any bytes arrive, so the limit of ten counts only tries that got nothing.
                item.downloadTimes += 1;

                webRequest = ElveLor.WebEngine.ProxyHttpWebRequest.CreateHttpWebRequest(downloadURI);
                webRequest.AddRange(beginPos, endPos);

                webResponse = webRequest.GetResponse() as HttpWebResponse;

                webStream = webResponse.GetResponseStream();
                readByteArray = new byte[DownloadInfoDictionary[item.LogicalPath].PatchSize];
                readByteLength = 0;

                // The stream position is set before every write, so each buffer lands at the
                // tracked offset whatever position the stream had before.
                while ((readByteLength = webStream.Read(readByteArray, 0, DownloadInfoDictionary[item.LogicalPath].PatchSize)) > 0)
                {
                    item.downloadTimes = 0;
                    DownloadInfoDictionary[item.LogicalPath].DownloadStream.Position = DownloadInfoDictionary[item.LogicalPath].DownloadedLength;
                    DownloadInfoDictionary[item.LogicalPath].DownloadStream.Write(readByteArray, 0, readByteLength);
                    DownloadInfoDictionary[item.LogicalPath].DownloadedLength += readByteLength;
                }

                if (DownloadInfoDictionary[item.LogicalPath].DownloadedLength >= item.FileTotalLength)
                {
                    // DownloadCompleted keeps the item in the list. MoveDownloadedFile then
                    // reports the final outcome and removes the item.
                    TaskChangedFeedback(item, TaskState.DownloadCompleted, "",false);
                    MoveDownloadedFile(item);
                    return;
                }


            }
            catch (WebException webex)
            {
                // A canceled request raises Stopped and does not report the item. It stays in the
                // list with its progress kept.
                if (webex.Status == WebExceptionStatus.RequestCanceled)
                {
                    Trace.Warning("download start, webex, request canceled", webex);
                    if (this.stopped != null)
                    {
                        this.stopped(this);
                    }
                }
                else
                {
                    Trace.Warning("download start, webex", webex);
                    TaskChangedFeedback(item, TaskState.Error_InternetError, webex.Message,false);
                }

                Trace.Information("webException--DownloadStart.downloadTimes:{0},{1}", item.Name, item.downloadTimes);
            }
            catch (IOException ioEx)
            {
                Trace.Warning("download ioEx. Overwrite current downloaded length~~~~~~~");
                // The length goes back to where this chunk started, so any part of the chunk
                // already written is fetched and written again.
                DownloadInfoDictionary[item.LogicalPath].DownloadedLength = beginPos;
                // Keeps the low 16 bits of the HRESULT, which hold the Win32 error code. The two
                // codes checked are the ones treated as a full disk.
                long HR = Marshal.GetHRForException(ioEx) & ((1 << 16) - 1);
                if (HR == 39 || HR == 112)
                {
                    //磁盘满
                    Trace.Warning("out of disk space.......");
                    // A full disk removes the item. Other IO errors keep it for another try.
                    TaskChangedFeedback(item, TaskState.Error_DiskIsFull, ioEx.Message,true);
                }
                else
                {
                    TaskChangedFeedback(item, TaskState.Error_InternetError, ioEx.Message,false);
                }
                return;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Trace.Warning("download socketEx. Overwrite current downloaded length~~~~~~~", ex);

                DownloadInfoDictionary[item.LogicalPath].DownloadedLength = beginPos;
                TaskChangedFeedback(item, TaskState.Error_InternetError, ex.Message,false);
                return;
            }
            catch (Exception ex)
            {
                Trace.Warning("download ex", ex);
                // Any other exception reports Failed and drops the item. Its temp file is kept.
                TaskChangedFeedback(item, TaskState.Failed, ex.Message,true);
            }
            finally
            {
                // An open response keeps its connection, and the host's few connections run out.
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
        }

        /// <summary>
        /// When isRemoveItem is true, this drops the item's DownloadInfo and its ItemList entry
        /// first. The event is raised in every case, on whichever thread made the call.
        /// </summary>
        private void TaskChangedFeedback(SyncFileInfo item, TaskState state, string errorString, bool isRemoveItem)
        {
            if (isRemoveItem)
            {
                if (DownloadInfoDictionary.ContainsKey(item.LogicalPath))
                {
                    DownloadInfo di=null;
                    try
                    {
                        di = DownloadInfoDictionary[item.LogicalPath];
                        di.StreamClose();

                        // The temp file is deleted only for Cancel. After suspension or failure it
                        // stays, so the DownloadInfo constructor can resume from its length.
                        if (state == TaskState.Cancel && File.Exists(di.TempPath))
                        {
                            File.Delete(di.TempPath);
                        }

                        DownloadInfoDictionary.Remove(item.LogicalPath);
                    }
                    catch (Exception ex)
                    {
                        // Errors while closing or deleting are only logged, so the list removal
                        // and the event still happen.
                        Trace.Warning("DownloadController, error feedback", ex);
                    }
                }

                lock (ItemList)
                {
                    // Only the first entry with a matching path is removed. The break is needed
                    // because changing a list during foreach throws on the next step.
                    foreach (SyncFileInfo si in ItemList)
                    {
                        if (String.Compare(si.LogicalPath, item.LogicalPath) == 0)
                        {
                            this.ItemList.Remove(si);
                            Trace.Information("DownloadController, removed item at {0}", item.LogicalPath);
                            break;
                        }
                    }
                }
            }

            TaskEventArgs args = new TaskEventArgs();
            args.Data = item;
            args.State = state;
            args.ErrorString = errorString;
            this.RaiseTaskChanged(args);
        }

        /// <summary>
        /// With the limit on, the range is MaxDownloadSpeed KB and PatchSize is ignored; for
        /// example, 200 gives 204800 bytes. Without the limit it is PatchSize.
        /// </summary>
        private int GetRangeLength(int PatchSize)
        {
            int RangeLength;
            int MaxDownSpeed = ElveLor.Settings.UserSettings.CurrentSettingInfo.MaxDownloadSpeed;

            if (ElveLor.Settings.UserSettings.CurrentSettingInfo.IsTranferLimited)
            {
                RangeLength = MaxDownSpeed * 1024;
            }
            else
            {
                RangeLength = PatchSize;
            }

            return RangeLength;
        }

        /// <summary>
        /// Builds "QUERY_CHANNEL&amp;sid=&lt;session&gt;&amp;path=&lt;path&gt;". The path passed in
        /// is already URL-encoded.
        /// </summary>
        private string CreateDownloadQuery(string LogicalPath)
        {
            StringBuilder queryString = new StringBuilder();

            queryString.Append(ElveLor.WebEngine.SELRENEXRequest.QUERY_CHANNEL);
            queryString.Append("&sid=");
            queryString.Append(StorageOwner.Current.SessionID);
            queryString.Append("&path=");
            queryString.Append(LogicalPath); 

            return queryString.ToString();
        }

        //6.0:文件下载完后要做的操作
        private void MoveDownloadedFile(SyncFileInfo item)
        {
            string DownloadTempPath = ElveLor.Settings.UserSettings.TempFolderPath;
            // Built the same way as DownloadInfo.TempPath, from the MD5 of the logical path in the
            // temp folder, so it names the same file.
            string DownloadFilePath = Path.Combine(DownloadTempPath, EncryptString.GetStringMD5(item.LogicalPath));

            string localFullPath = Utils.GetLocalFullPathFromLogicalPath(item.LogicalPath);
            Trace.Information("MoveDownloadedFile, get virtual path: {0}", localFullPath);

            // Fewer than ten attempts means the success path: check the hash and move the file.
            if (item.downloadTimes < 10)
            {
                Trace.Information("MoveFile at {0}", DownloadFilePath);
                if (!Directory.Exists(DownloadTempPath))
                {
                    Directory.CreateDirectory(DownloadTempPath);
                }

                if (!File.Exists(DownloadFilePath))
                {
                    // An empty file is created so that hashing has something to read.
                    using (File.Create(DownloadFilePath))
                    {
                    }

                    Trace.Warning("MoveDownloadedFile, file does not exist at {0} for {1}", DownloadFilePath, item.LogicalPath);
                }

                // The stream is closed before hashing and moving so that no open handle is left on
                // the temp file.
                DownloadInfoDictionary[item.LogicalPath].StreamClose();

                string localFileMD5 = EncryptString.GetFileMD5(DownloadFilePath);
                // When the hash comes back null or empty, neither branch runs and the item stays
                // in ItemList.
                if (!String.IsNullOrEmpty(localFileMD5))
                {
                    // On a mismatch, the temp file is deleted, progress goes back to zero and the
                    // stream is reopened as a new empty file. The item stays in the list and
                    // downloads from the start.
                    if (!localFileMD5.Equals(item.MD5Hash))//校验正在下载的临时文件和原服务器文件是否一样
                    {
                        Trace.Warning("{0} download error,start over!!!!!!!!!!", item.LogicalPath);
                        File.Delete(DownloadFilePath);
                        DownloadInfoDictionary[item.LogicalPath].DownloadedLength = 0;
                        DownloadInfoDictionary[item.LogicalPath].StreamRestart();
                        TaskChangedFeedback(item, TaskState.Started, "", false);
                        return;//如果文件不一样则重新下载
                    }

                    try
                    {
                        Trace.Information("MoveDownloadedFile, trying to move from {0} to {1}", DownloadFilePath, localFullPath);

                        string folder = Path.GetDirectoryName(localFullPath);
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        // The existing local file is deleted first because File.Move does not
                        // overwrite a destination.
                        if (File.Exists(localFullPath))
                        {
                            File.Delete(localFullPath);
                        }

                        File.Move(DownloadFilePath, localFullPath);
                        // Success removes the item. Its DownloadInfo stream is already closed.
                        TaskChangedFeedback(item, TaskState.SyncCompleted, "", true);
                    }
                    catch (IOException ex)
                    {
                        Trace.Error("MoveDownloadedFile failed at {0}, {1}", item.LogicalPath, ex);
                        TaskChangedFeedback(item, TaskState.Failed, ex.Message, true);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Trace.Error("MoveDownloadedFile failed at {0}, UnauthorizedAccessException {1}", item.LogicalPath, ex);
                        TaskChangedFeedback(item, TaskState.Failed, ex.Message, true);
                    }
                }
            }
            else
            {
                // Failure branch: the item leaves ItemList for FailedList with its counter back at
                // zero.
                DownloadInfoDictionary[item.LogicalPath].StreamClose();
                // Its temp file is deleted, so the item starts afresh when the timer brings it back.
                DownloadInfoDictionary.Remove(item.LogicalPath);

                Trace.Information("Failed--MoveDownloadedFile at {0}", item.LogicalPath);
                File.Delete(DownloadFilePath);
                item.downloadTimes = 0;
                lock (ItemList)
                {
                    ItemList.Remove(item);
                    FailedList.Add(item);
                }
                return;//如果10次下载都不能成功则结束
            }
        }


        /// <summary>
        /// Holds one item's download state: the temp file path, the bytes written so far, the open
        /// write stream and the chunk size.
        /// </summary>
        private class DownloadInfo
        {
            private string tempPath = String.Empty;
            private long downloadedLength = 0;
            private System.IO.Stream downloadStream;
            /// <summary>
            /// Default chunk size of 512000 bytes. The constructor raises it for large files.
            /// </summary>
            private int patchSize = 512000;

            public string TempPath
            {
                get
                {
                    return this.tempPath;
                }
            }

            public long DownloadedLength
            {
                get
                {
                    return this.downloadedLength;
                }

                set
                {
                    this.downloadedLength = value;
                }
            }

            public Stream DownloadStream
            {
                get
                {
                    return this.downloadStream;
                }
            }

            public int PatchSize
            {
                get
                {
                    return this.patchSize;
                }
            }

            /// <summary>
            /// the file does not be deleted, just close the filestream, create it again and dispose the old one.
            /// </summary>
            public void StreamRestart()
            {
                this.StreamClose();
                // Reopens the file at the same path. OpenOrCreate makes a new empty file if the
                // old one was deleted.
                this.downloadStream =
                    new FileStream(this.tempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }

            /// <summary>
            /// Setting the stream to null makes repeated calls harmless.
            /// </summary>
            public void StreamClose()
            {
                if (this.downloadStream != null)
                {
                    this.downloadStream.Close();
                    this.downloadStream.Dispose();
                    this.downloadStream = null;
                }
            }

            /// <summary>
            /// Opens or resumes the temp file for an item and picks a chunk size from the file's
            /// total length.
            /// </summary>
            public DownloadInfo(SyncFileInfo item)
            {
                if (!Directory.Exists(Settings.UserSettings.TempFolderPath))
                {
                    Directory.CreateDirectory(Settings.UserSettings.TempFolderPath);
                    //Make directory to hidden.
                    DirectoryInfo di = new DirectoryInfo(Settings.UserSettings.TempFolderPath);
                    // The temp folder is hidden only when this constructor creates it.
                    di.Attributes |= FileAttributes.Hidden;
                }

                // Use md5 for the name of the temporary file name. 
                string md5Name = EncryptString.GetStringMD5(item.LogicalPath);

                this.tempPath =
                    Path.Combine(Settings.UserSettings.TempFolderPath,
                    md5Name);

                this.downloadedLength = 0;//必须要重新赋值，否则会有累加

                // An existing temp file is resumed from its length unless the item is a new
                // download.
                if (File.Exists(this.tempPath))
                {
                    if (item.NewDownload)
                    {
                        File.Delete(this.tempPath);
                    }
                    else
                    {
                        this.downloadedLength = new FileInfo(this.tempPath).Length;
                    }
                }

                // A temp file that is already full length gets no stream. DownloadStart then sees
                // beginPos at least the total length and goes straight to the move.
                if (this.downloadedLength == item.FileTotalLength)
                {
                    this.downloadStream = null;
                }
                else
                {
                    this.downloadStream =
                        new FileStream(this.tempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                }


                // Over 500 MB uses 5 MB chunks; over 200 MB uses 2 MB. For example, a 300 MB file
                // gets 2097152-byte chunks and a 100 MB file keeps 512000.
                if (item.FileTotalLength > 1024 * 1024 * 500)
                {
                    this.patchSize = 5 * 1024 * 1024;
                }
                else if (item.FileTotalLength > 1024 * 1024 * 200)
                {
                    this.patchSize = 2 * 1024 * 1024;
                }

                // Creates an empty file, and its folder, at the item's local path if it does not
                // exist yet.
                if (!File.Exists(item.LocalFullPath))
                {
                    string folder = Path.GetDirectoryName(item.LocalFullPath);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    using (File.Create(item.LocalFullPath))
                    {
                    }
                }

                Trace.Information("Create download info, logical path {0}, file {1}", item.LogicalPath, md5Name);
            }
        }

    }
}
