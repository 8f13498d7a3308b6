/*
 * Uploads queued files to a server in fixed-size parts from a BackgroundWorker loop. Add puts
 * items on an upload list or a cancel queue, and Start launches the worker. The worker cycles over
 * the list by index, applies pending cancels, and sends one part of one file per pass through
 * UploadItem, UploadStart, GetUploadFiles, GetUploadForm and GetUploadResponse. Per-file progress
 * lives in UploadInfoDictionary, keyed by logical path. TaskChangedFeedback raises TaskChanged
 * and, when asked, drops the item from the list, the dictionary and the IO-error list. Stop clears
 * a flag so the loop exits; the completion handler then reports leftover items as suspended,
 * empties the collections, sets Stopped and raises the Stopped event.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElveLor.WebEngine;

using Tracing;

namespace ElveLor.Core.Controllers
{
	// Works in background on its own thread
	// Responsible for uploading task
	internal class UploadController : IController
	{
		/// <summary>
		/// Per-file upload state: how many parts the file needs, how many the server has accepted,
		/// and the names sent in each part's form. UploadItem creates one per logical path on the
		/// first pass for that path.
		/// </summary>
		private class UploadInfo
		{
			private long filePartSum = 0;
			/// <summary>
			/// Count of accepted parts. GetUploadFiles multiplies it by BUFFER_LENGTH to get the
			/// read offset, and GetUploadForm sends it plus one as partno.
			/// </summary>
			private long fileUploadedPart = 0;
			
			public long FilePartSum
			{
				get { return filePartSum; }
			}

			public long FileUploadedPart
			{
				get
				{
					return fileUploadedPart;
				}
				set
				{
					fileUploadedPart = value;
				}
			}

			public string FileName
			{
				get { return fileName; }
			}

			public string DirectoryName
			{
				get { return directoryName; }
			}

			public string FileLogicalFolder
			{
				get { return fileLogicalFolder; }
			}


			string fileName = String.Empty;
			string directoryName = string.Empty;
			string fileLogicalFolder = string.Empty;


			public UploadInfo(SyncFileInfo SyncInfo)
			{
				// Example: a 2621440-byte file with a 1048576-byte buffer gives 2.5, so the
				// ceiling is 3 parts. A zero-length file gives 0 parts.
				filePartSum = (int)Math.Ceiling((double)SyncInfo.FileTotalLength / (double)UploadController.BUFFER_LENGTH);

				Settings.SettingInfo info = Settings.UserSettings.CurrentSettingInfo;
				string computerName = info.ComputerName;
				// Computer name, a colon, then the local directory; for example "PC1" and
				// "C:\docs\x.txt" give "PC1:C:\docs".
				directoryName = computerName + ":" + Path.GetDirectoryName(SyncInfo.LocalFullPath);

				fileName = Path.GetFileName(SyncInfo.LocalFullPath);
				// The folder is the logical path cut before the last occurrence of the local file
				// name; "/a/b/x.txt" gives "/a/b/". If the name is not found, or sits at index 0,
				// the folder stays empty.
				int fileNameIndex = SyncInfo.LogicalPath.LastIndexOf(FileName);
				if (fileNameIndex > 0)
					fileLogicalFolder = SyncInfo.LogicalPath.Remove(fileNameIndex);
			}
		}
		private ControllerState m_state = ControllerState.Stopped;


		private TaskEventHandler m_TaskChangedHandler;
		/// <summary>
		/// The add and remove accessors are marked Synchronized, so subscribing takes a lock on
		/// this instance.
		/// </summary>
		public event TaskEventHandler TaskChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_TaskChangedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_TaskChangedHandler -= value; }
		}

		private ControllerStateChangedHandler m_StoppedHandler;
		public event ControllerStateChangedHandler Stopped
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_StoppedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_StoppedHandler -= value; }
		}

		/// <summary>
		/// Items whose pending upload should be dropped. They are matched against m_itemList by
		/// LogicalPath.
		/// </summary>
		private Queue<SyncFileInfo> CancelQueue = new Queue<SyncFileInfo>();

		private List<SyncFileInfo> m_itemList = new List<SyncFileInfo>();
        /// <summary>
        /// Logical paths whose last part read threw IOException. Such items stay in m_itemList, and
        /// the worker compares the two counts to slow down.
        /// </summary>
        private List<string> m_ioErrorFileList = new List<string>();
		private Dictionary<string, UploadInfo> UploadInfoDictionary = new Dictionary<string, UploadInfo>();

		private BackgroundWorker ThreadWorker = new BackgroundWorker();

		/// <summary>
		/// Zero means the setting has not been read yet; GetUploadResponse fills it on first use.
		/// </summary>
		private int m_uploadTimeout = 0;  // upload timeout in milli-seconds

		/// <summary>
		/// Parsed from the UploadBlock app setting on every access. A missing or non-integer value
		/// gives 1048576 bytes, and any value that parses is returned unchanged.
		/// </summary>
		public static int BUFFER_LENGTH
		{
			get
			{
				string uploadBufferLengthString = ConfigurationManager.AppSettings["UploadBlock"];
				if (string.IsNullOrEmpty(uploadBufferLengthString))
				{
                    return 1 * 1024 * 1024;	//default: 1M, so server botched max limit is 2 * 1024 M
				}
                int uploadBufferLength = 0;
                if (int.TryParse(uploadBufferLengthString, out uploadBufferLength))
                {
                    return uploadBufferLength;
                }
                else
                {
                    return 1 * 1024 * 1024;	//default: 1M, so server botched max limit is 2 * 1024 M
                }
			}
		}

		/// <summary>
		/// Only wires the handlers; nothing runs until Start.
		/// </summary>
		public UploadController()
		{
			ThreadWorker.DoWork += new DoWorkEventHandler(ThreadWorker_DoWork);
			ThreadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ThreadWorker_RunWorkerCompleted);
		}

		#region IController Members

		public bool IsActionSupported(SyncAction action)
		{
			switch (action)
			{
				case SyncAction.Upload:
				case SyncAction.CancelUpload:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Each action goes to its own collection under that collection's lock. Actions other than
		/// Upload and CancelUpload are ignored.
		/// </summary>
		public void Add(SyncFileInfo data, SyncAction action, params object[] addtionalParams)
		{
			switch (action)
			{
				case SyncAction.CancelUpload:
                        lock (CancelQueue)
                        {
							CancelQueue.Enqueue(data);
                        }
					break;
				case SyncAction.Upload:
                        lock (m_itemList)
                        {
                            m_itemList.Add(data);
                        }
					break;
			}
		}

		private bool isUploadContinue = true;
		public void Start()
		{
			// Set here, not in the worker, so a Stop right after Start is kept and a worker still
			// finishing after a Stop goes on.
			isUploadContinue = true;
			// if the thread is not running, start it
			if (!ThreadWorker.IsBusy)
				ThreadWorker.RunWorkerAsync();
			// If the worker was already busy, no second run starts; the running loop keeps going
			// because the flag is true again.
			m_state = ControllerState.Started;
		}

		/// <summary>
		/// The loop ends after its current pass. State stays Started until the completion handler
		/// sets Stopped.
		/// </summary>
		public void Stop()
		{
			// Stop upload thread
			isUploadContinue = false;
		}

		public ControllerState State
		{
			get
			{
				return m_state;
			}
		}
		#endregion




		/// <summary>
		/// Handlers run on the caller's thread: the worker thread for upload results, and the
		/// completion handler's thread for suspensions.
		/// </summary>
		private void RaiseTaskChanged(TaskEventArgs args)
		{
			if (m_TaskChangedHandler != null)
				m_TaskChangedHandler(this, args);
		}


		/// <summary>
		/// Execute a task which uploads 
		/// </summary>
		private void ThreadWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The name is set only once, since a pooled worker thread may already carry it from an
			// earlier run.
			if (System.Threading.Thread.CurrentThread.Name == null)
				System.Threading.Thread.CurrentThread.Name = "UploadThread";

			// The index rotates through m_itemList, so each pending file gets one part per round
			// and large files interleave with small ones.
			int currentProcessItemIndex = 0;

			while (isUploadContinue)
			{
                if (m_itemList.Count == 0)
                {
                    // With nothing to upload, pending cancels are drained under both locks. The
                    // worker then sleeps a second before checking again.
                    if (CancelQueue.Count > 0)//if the  CancelQueue  still exist a sync file that should cancle.
                    {
                        lock (CancelQueue)
                        {
                            lock (m_itemList)
                            {
                                while (CancelQueue.Count > 0)
                                {
                                    SyncFileInfo cancelItem = CancelQueue.Dequeue();
                                    foreach (SyncFileInfo syncFile in m_itemList)
                                    {
                                        if (string.Compare(syncFile.LogicalPath, cancelItem.LogicalPath) == 0)
                                        {
                                            m_itemList.Remove(syncFile);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //there is no new sycn file existing in the m_itemList,nothing to do.
                    Thread.Sleep(1000);
                    continue;
                } 
                else if (currentProcessItemIndex >= m_itemList.Count)
                {
                    // Items were removed since the last pass, so the index wraps to the start.
                    currentProcessItemIndex = 0;
                    continue;
                }
				// A lost connection only delays this pass by a second; the upload is still
				// attempted.
				if (SELRENEXRequest.IsConnectionLost)	//connection lost
				{
					Thread.Sleep(1000);
				}

				// get next file to upload.
                if (CancelQueue.Count == 0)
                {
                    // When every listed item has an IO error, each retry is delayed a second so
                    // the loop does not spin.
                    if (m_itemList.Count == m_ioErrorFileList.Count)
                    {
                        Thread.Sleep(1000);
                    }
                    UploadItem(m_itemList[currentProcessItemIndex]);
                }
                else
                {
                    // Handles one cancel per pass in place of an upload. It removes the first item
                    // with the same logical path and clears its IO-error mark.
                    SyncFileInfo cancelItem;
                    lock (CancelQueue)
                    {
                        cancelItem = CancelQueue.Dequeue();
                    }
                    lock (m_itemList)
                    {
                        foreach (SyncFileInfo syncFile in m_itemList)
                        {
                            if (string.Compare(syncFile.LogicalPath, cancelItem.LogicalPath) == 0)
                            {
                                m_itemList.Remove(syncFile);
                                break;
                            }
                        }
                    }
                    if (m_ioErrorFileList.Contains(cancelItem.LogicalPath))
                        m_ioErrorFileList.Remove(cancelItem.LogicalPath);
                }
                // The index advances even after a removal, so the item that slid into this slot
                // waits until the next round.
                currentProcessItemIndex += 1;
			}
		}

		/// <summary>
		/// suspend when all completed
		/// </summary>
		private void ThreadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            //(1)suspend m_itemList
            int currentProcessItemIndex = 0;
            // Each TaskChangedFeedback call with removal true takes the item out of m_itemList,
            // which is what ends this loop. Example: with three items, the first call removes item
            // 0 and the index moves to 1, which now holds the former third item; after that the
            // index wraps to 0.
            while (m_itemList.Count > 0)
            {
                if (currentProcessItemIndex >= m_itemList.Count)
					currentProcessItemIndex = 0;
				else
				{
					TaskChangedFeedback(m_itemList[currentProcessItemIndex], TaskState.Suspended, "Upload was suspended!", true);
					currentProcessItemIndex++;
				}
            }
            //(2)clear List And Queue
            lock (m_itemList)
            {
                m_itemList.Clear();
            }
            m_ioErrorFileList.Clear();
            lock (CancelQueue)
            {
                CancelQueue.Clear();
            }

			// Set only after the lists are cleared, so a Start made after Stopped is raised begins
			// from empty collections.
			m_state = ControllerState.Stopped;
			if (m_StoppedHandler != null)
				m_StoppedHandler(this);
		}



		/// <summary>
		/// Upload Item, including adding new item to dictionary
		/// </summary>
		/// <param name="item"> the item need to be uploaded, it can be a folder or a file </param>
		private void UploadItem(SyncFileInfo item)
		{
			try
			{
				// First pass for this path: check the size limit, create its UploadInfo and report
				// Started. Later passes go straight to UploadStart.
				if (!UploadInfoDictionary.ContainsKey(item.LogicalPath))
				{
					//1 file length limit exception
					if (item.FileTotalLength > StorageOwner.Current.UploadItemFileSizeMax)
                    {
                        // Removed from the list and dictionary and reported, then the notification
                        // is posted without waiting.
                        TaskChangedFeedback(item, TaskState.UploadSingleFileSize, "the file size exceeded the max limit", true);
						Notification n = new Notification(NotificationCode.FileSizeExcceedMaxServerLimit);
						n.LocalFullPath = item.LocalFullPath;
						NotificationCenter.DefaultCenter.PostAsync(n);
						return;
					}
					UploadInfo uploadInfo = new UploadInfo(item);
					UploadInfoDictionary.Add(item.LogicalPath, uploadInfo);
					TaskChangedFeedback(item, TaskState.Started, "Start the upload!", false);
				}
				UploadStart(item);
			}
			catch (IOException ex)
			{
				TaskChangedFeedback(item, TaskState.Failed, ex.Message, false);
			}
		}

		private void UploadStart(SyncFileInfo item)
		{
			// A missing local file fails and removes the item, so it is not retried.
			if (!File.Exists(item.LocalFullPath))
			{
                TaskChangedFeedback(item, TaskState.Failed, "File Not Exists", true);
				return;
			}
			try
			{
				int partLength = 0;
				// GetUploadFiles sets partLength to the bytes actually read, which GetUploadForm
				// sends as partsize.
				CloudClient.UploadFile[] files = GetUploadFiles(item, ref partLength);
				NameValueCollection form = GetUploadForm(item, partLength);

				//upload
				HttpWebResponse response = GetUploadResponse(files, form);

				//upload result
				using (Stream responseStream = response.GetResponseStream())
				{
					using (StreamReader responseReader = new StreamReader(responseStream))
					{
						string responseContent = responseReader.ReadToEnd();
						ActionResultData adr = ActionResultData.Parse(responseContent);
						// An unparseable reply is reported as an internet error, and the item is
						// removed.
						if (adr == null)
						{
							TaskChangedFeedback(item, TaskState.Error_InternetError, String.Empty, true);
						}
						else if (!adr.IsSucceeded)
						{
							Trace.Error("UploadResult, server returns {0}", responseContent);
							// Every non-success code removes the item; these codes differ only in
							// the state reported, and 50304 also posts a quota notification.
							if (adr.ResultCode == "50204" || adr.ResultCode == "-1")
							{
								TaskChangedFeedback(item, TaskState.Failed, adr.ResultCode, true);
							}
							else if (adr.ResultCode == "50304")
							{
								TaskChangedFeedback(item, TaskState.UploadTotalFileSize, adr.ResultCode, true);
								Notification n = new Notification(NotificationCode.TotalFileExceedQuota);
								n.LocalFullPath = item.LocalFullPath;
								NotificationCenter.DefaultCenter.PostAsync(n);
							}
							else
							{
								TaskChangedFeedback(item, TaskState.Error_InternetError, adr.ResultCode, true);
							}
						}
						else
						{
							UploadInfo info = UploadInfoDictionary[item.LogicalPath];
							if (info != null)
							{
								Trace.Information(string.Format("total {0}, finished {1}", info.FilePartSum, info.FileUploadedPart));
							}
							// Success advances the part counter. Example: with FilePartSum 3, the
							// third accepted part makes the count 3 >= 3, so the file completes
							// and is removed.
							UploadInfoDictionary[item.LogicalPath].FileUploadedPart += 1;
							if (UploadInfoDictionary[item.LogicalPath].FileUploadedPart >= UploadInfoDictionary[item.LogicalPath].FilePartSum)
							{
								TaskChangedFeedback(item, TaskState.SyncCompleted, String.Empty, true);
							}
						}
					}
				}
			}
			catch (WebException wex)
			{
                // Network, IO and socket failures keep the item and its progress, so a later pass
                // resends the same part.
                TaskChangedFeedback(item, TaskState.Error_InternetError, wex.Message, false);
			}
            catch (IOException ioex)
            {
                Trace.Warning("file cannot be accessed...");
                // The path is recorded once, so the worker's count comparison is not inflated by
                // repeats.
                if (!m_ioErrorFileList.Contains(item.LogicalPath))
                {
                    m_ioErrorFileList.Add(item.LogicalPath);
                }
                TaskChangedFeedback(item, TaskState.Error_InternetError, ioex.Message, false);
            }
            catch (System.Net.Sockets.SocketException socketEx)
            {
                TaskChangedFeedback(item, TaskState.Error_InternetError, socketEx.Message, false);
            }
			catch (Exception ex)
			{
				// Any other exception fails the item and removes it.
				Trace.Error("Upload Controller, upload error ", ex);
                TaskChangedFeedback(item, TaskState.Failed, ex.Message, true);
			}
		}

		private CloudClient.UploadFile[] GetUploadFiles(SyncFileInfo item, ref int partLength)
		{
			// The part is read at offset accepted parts × BUFFER_LENGTH; for example part index 2
			// with 1048576 gives 2097152. The last part can be shorter, and the MemoryStream wraps
			// only the bytes read. The sharing flags let other processes keep writing or deleting
			// the file during the read.
			byte[] uploadData = new byte[BUFFER_LENGTH];
			using (FileStream fileStream = new FileStream(item.LocalFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite|FileShare.Read|FileShare.Delete))
			{
				fileStream.Position = UploadInfoDictionary[item.LogicalPath].FileUploadedPart * BUFFER_LENGTH;
				partLength = fileStream.Read(uploadData, 0, BUFFER_LENGTH);
				Stream inputStream = new MemoryStream(uploadData, 0, partLength);
				return new CloudClient.UploadFile[] { new CloudClient.UploadFile(inputStream, item.LocalFullPath) };
			}
		}

		/// <summary>
		/// partno is one-based while FileUploadedPart counts from zero, and partoffset is always
		/// "0". oldmd5 falls back to empty; a missing new MD5 is only traced, and the field is
		/// still set.
		/// </summary>
		private NameValueCollection GetUploadForm(SyncFileInfo item, int partLength)
		{
			NameValueCollection form = new NameValueCollection();
			form["channel"] = "bbipc";
			form["sid"] = StorageOwner.Current.SessionID;
			form["act"] = "uploaditem";
			form["path"] = UploadInfoDictionary[item.LogicalPath].FileLogicalFolder;
			form["orgpath"] = UploadInfoDictionary[item.LogicalPath].DirectoryName;
			form["filename"] = UploadInfoDictionary[item.LogicalPath].FileName;
			form["filesize"] = item.FileTotalLength.ToString();
			form["deviceid"] = Settings.UserSettings.CurrentSettingInfo.DeviceID;
			form["oldmd5"] = !String.IsNullOrEmpty(item.MD5Hash) ? item.MD5Hash : String.Empty;
			if (string.IsNullOrEmpty(item.NewMD5Hash))
			{
				Trace.Error("null new MD5. WHY");
			}
			form["newmd5"] = item.NewMD5Hash;
			form["partno"] = Convert.ToString(UploadInfoDictionary[item.LogicalPath].FileUploadedPart + 1);
			form["totalpart"] = UploadInfoDictionary[item.LogicalPath].FilePartSum.ToString();
			form["partoffset"] = "0";
			form["partsize"] = partLength.ToString();
			return form;
		}

		private HttpWebResponse GetUploadResponse(CloudClient.UploadFile[] files, NameValueCollection form)
		{
			Uri uploadUri = SELRENEXRequest.CreateUploadURL();
			// UploadTimeout is given in seconds and stored in milliseconds; with no setting it is
			// 120 × 1000 = 120000. A value that does not parse throws, and the throw reaches
			// UploadStart's general catch; the field stays 0, so the setting is read again next
			// time.
			if (m_uploadTimeout == 0)
			{
				//initialize only once
				string timeoutString = ConfigurationManager.AppSettings["UploadTimeout"];
				if (string.IsNullOrEmpty(timeoutString))
				{
					m_uploadTimeout = 120 * 1000;
				}
				else
				{
					m_uploadTimeout = int.Parse(timeoutString.Trim()) * 1000;
				}
				Trace.Information("Upload timeout value is {0} millionsec", m_uploadTimeout);
			}

			// The request carries the current session's cookies alongside the sid field in the
			// form.
			HttpWebRequest uploadRequest = ProxyHttpWebRequest.CreateHttpWebRequest(uploadUri, m_uploadTimeout);
			uploadRequest.KeepAlive = true;
			uploadRequest.CookieContainer = StorageOwner.Current.Cookies;
			return CloudClient.HttpUploadHelper.Upload(uploadRequest, files, form);
		}

		/// <summary>
		/// With removal false, the dictionary entry and list position stay, so the next pass
		/// resumes at the same part. With removal true, the item leaves the dictionary, the first
		/// list entry with its logical path is removed, and its IO-error mark is cleared before the
		/// event is raised.
		/// </summary>
		private void TaskChangedFeedback(SyncFileInfo item, TaskState state, string errorString, bool isRemoveItem)
		{
			if (isRemoveItem)
			{
				if (UploadInfoDictionary.ContainsKey(item.LogicalPath))
					UploadInfoDictionary.Remove(item.LogicalPath);
                lock (m_itemList)
                {
                    foreach (SyncFileInfo syncFile in m_itemList)
                    {
                        if (string.Compare(syncFile.LogicalPath, item.LogicalPath) == 0)
                        {
                            m_itemList.Remove(syncFile);
                            break;
                        }
                    }
                }
                if (m_ioErrorFileList.Contains(item.LogicalPath))
                    m_ioErrorFileList.Remove(item.LogicalPath);
			}
			TaskEventArgs e = new TaskEventArgs();
			e.Data = item;
			e.State = state;
			e.ErrorString = errorString;

			RaiseTaskChanged(e);
		}
	}
}
