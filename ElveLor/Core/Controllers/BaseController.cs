using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ElveLor.Settings;
using ElveLor.WebEngine;
using Tracing;

namespace ElveLor.Core.Controllers
{
    /// <summary>
    /// A task of a controller: the action and the arguments it is carried out with.
    /// </summary>
    interface IWorkItem
    {
        SyncAction Action { get; }
        object Args { get; }
    }

    /// <summary>
    /// A task run on the pool; HandleExit is set when it has finished, and Error tells why it
    /// failed.
    /// </summary>
    class ResetEventWorkItem : IWorkItem
    {
        public ResetEventWorkItem(SyncAction action, object[] args)
        {
            Action = action;
            Args = args;
            HandleExit = new ManualResetEvent(false);
            SyncFileInfo data = args[0] as SyncFileInfo;
            LogicalPath = data != null ? data.LogicalPath : args[0] as string;
        }

        public SyncAction Action { get; private set; }
        public object Args { get; private set; }
        public string LogicalPath { get; private set; }
        public ManualResetEvent HandleExit { get; private set; }
        public string Error { get; set; }
        public TaskState ErrorState { get; set; }
    }

    /// <summary>
    /// The new place of a renamed item: the name the server gets and the path the tree gets.
    /// </summary>
    class RenameArgs
    {
        public string NewVirtualPath { get; set; }
        public string NewLogicalPath { get; set; }
    }

    static class TaskEventArgConstants
    {
        /// <summary>
        /// In the arguments of a failed change check: true when the server asked to be left alone
        /// for a while (503).
        /// </summary>
        public const int LONG_RETRIES_NEEDED_INDEX = 1;
    }

    /// <summary>
    /// Runs work on the system thread pool.
    /// </summary>
    class ThreadPool
    {
        public delegate void DoWork(object state);

        private readonly List<ResetEventWorkItem> m_failed = new List<ResetEventWorkItem>();

        public class UserWorkItem
        {
            public UserWorkItem(DoWork work)
            {
                Work = work;
            }

            public DoWork Work { get; private set; }
        }

        public static void QueueUserWorkItem(UserWorkItem workItem, object state)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(s => workItem.Work(s), state);
        }

        /// <summary>
        /// Runs the work with the arguments; an exception becomes the work item's error. The
        /// work item's HandleExit is set in every case.
        /// </summary>
        public void SetWorkItem(DoWork work, object[] args, ResetEventWorkItem workItem)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    work(args);
                }
                catch (Exception ex)
                {
                    Trace.Warning("Work {0} failed at {1}", workItem.Action, workItem.LogicalPath, ex);
                    workItem.Error = ex.Message;
                    workItem.ErrorState = TaskState.Failed;
                    lock (m_failed)
                    {
                        m_failed.Add(workItem);
                    }
                }
                finally
                {
                    workItem.HandleExit.Set();
                }
            });
        }

        /// <summary>
        /// Takes back the failed work item of that action and error, so its failure can be
        /// reported with its item; null when there is none.
        /// </summary>
        public ResetEventWorkItem TakeFailed(SyncAction action, string error)
        {
            lock (m_failed)
            {
                ResetEventWorkItem workItem = m_failed.FirstOrDefault(w => w.Action == action && ReferenceEquals(w.Error, error));
                m_failed.Remove(workItem);
                return workItem;
            }
        }
    }

    /// <summary>
    /// The common part of the controllers that carry out their tasks one at a time on their own
    /// thread: a task waits in the processing list until it is due, is run through RetryTask, and
    /// stays listed until it is reported done. A failed task is run again after a wait.
    /// </summary>
    abstract class BaseController : IController
    {
        private static readonly TimeSpan RetryWait = TimeSpan.FromSeconds(30);

        private class PendingTask : IWorkItem
        {
            public SyncAction Action { get; set; }
            public object Args { get; set; }
            public DateTime Due;
            // Listed when the controller stopped; the merge at the next start hands on again what is still to do.
            public bool FromBeforeStop;
        }

        protected ControllerState m_state = ControllerState.Stopped;
        protected Dictionary<string, IWorkItem> m_workItemDict = new Dictionary<string, IWorkItem>();
        protected ThreadPool m_threadPool = new ThreadPool();
        protected Dictionary<SyncAction, ThreadPool.DoWork> ActionMethodDict;

        private readonly List<PendingTask> m_pending = new List<PendingTask>();

        /// <summary>
        /// The item of the task being run on this thread.
        /// </summary>
        [ThreadStatic]
        private static SyncFileInfo m_currentData;

        public event TaskEventHandler TaskChanged;
        public event ControllerStateChangedHandler Stopped;

        protected BaseController()
        {
            ActionMethodDict = new Dictionary<SyncAction, ThreadPool.DoWork>
            {
                { SyncAction.DeleteLocal, DeleteLocal },
                { SyncAction.CreateLocalFolder, CreateLocalFolder },
                { SyncAction.Download, Download },
            };
            Thread worker = new Thread(Work);
            worker.Name = GetType().Name;
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// While false, a failed task is dropped instead of waiting for its next try.
        /// </summary>
        protected bool ReAddToListAfterFinishWaiting { get; set; }

        protected bool ForceStop
        {
            get { return m_state == ControllerState.Stopped; }
        }

        public ControllerState State
        {
            get { return m_state; }
        }

        public abstract void Initialize();
        public abstract void Start();
        public abstract void Stop();
        public abstract void Release();
        protected abstract void RetryTask(IWorkItem workItem);

        public bool IsActionSupported(SyncAction action)
        {
            switch (action)
            {
                case SyncAction.CreateServerFolder:
                case SyncAction.CreateServerFile:
                case SyncAction.DeleteServer:
                case SyncAction.RenameServer:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The item and the extra arguments of the action become the task's arguments.
        /// </summary>
        public void Add(SyncFileInfo data, SyncAction action, params object[] addtionalParams)
        {
            lock (m_pending)
            {
                m_pending.Add(new PendingTask { Action = action, Args = new object[] { data }.Concat(addtionalParams).ToArray(), Due = DateTime.Now });
            }
        }

        /// <summary>
        /// Lists a failed task for its next try.
        /// </summary>
        protected void AddToProcessingList(SyncAction action, params object[] args)
        {
            if (!ReAddToListAfterFinishWaiting)
            {
                return;
            }
            lock (m_pending)
            {
                m_pending.Add(new PendingTask { Action = action, Args = args, Due = DateTime.Now + RetryWait, FromBeforeStop = m_state == ControllerState.Stopped });
            }
        }

        /// <summary>
        /// Drops the tasks left from before a stop, and keeps those handed on since.
        /// </summary>
        protected void ClearRunningTasks()
        {
            lock (m_pending)
            {
                m_pending.RemoveAll(t => t.FromBeforeStop);
            }
        }

        private void Work()
        {
            while (true)
            {
                PendingTask task = null;
                lock (m_pending)
                {
                    if (m_state != ControllerState.Stopped)
                    {
                        task = m_pending.FirstOrDefault(t => t.Due <= DateTime.Now);
                        m_pending.Remove(task);
                    }
                }

                if (task == null)
                {
                    Thread.Sleep(500);
                    continue;
                }

                object[] args = task.Args as object[];
                m_currentData = args != null && args.Length > 0 ? args[0] as SyncFileInfo : null;
                try
                {
                    RetryTask(task);
                }
                catch (Exception ex)
                {
                    Trace.Error("{0}, task {1} failed", GetType().Name, task.Action, ex);
                }
                m_currentData = null;
            }
        }

        /// <summary>
        /// Reports the task done and drops it from the processing list. A Download reported from
        /// a change check names its item: logical path and local path. The change check itself
        /// (Initialize) records when it ran.
        /// </summary>
        protected void SendTaskSuccessfully(SyncAction action, params object[] args)
        {
            if (action == SyncAction.Initialize)
            {
                UserSettings.CurrentSettingInfo.LastSynchTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                UserSettings.Save(UserSettings.CurrentSettingInfo);
                return;
            }

            SyncFileInfo data = m_currentData;
            if (action == SyncAction.Download)
            {
                data = new SyncFileInfo { LogicalPath = (string)args[0], LocalFullPath = (string)args[1], Name = Path.GetFileName((string)args[1]), MediaType = MediaType.File };
                args = new object[0];
            }
            else
            {
                lock (m_pending)
                {
                    m_pending.RemoveAll(t => t.Action == action && t.Args is object[] && ((object[])t.Args).Length > 0 && ((object[])t.Args)[0] == data);
                }
            }
            RaiseTaskChanged(data, action, TaskState.SyncCompleted, string.Empty, args);
        }

        /// <summary>
        /// args: the action, then either the error text and the state to report, or (for a
        /// task to try again) whether it needs long waits, a retry count and a related path. A
        /// failed change check (Initialize) has no item: its time stays, so the next check asks
        /// again from there.
        /// </summary>
        protected void SendTaskFailed(params object[] args)
        {
            SyncAction action = (SyncAction)args[0];
            if (action == SyncAction.Initialize)
            {
                Trace.Warning("{0}, change check failed", GetType().Name);
                return;
            }

            SyncFileInfo data = m_currentData;
            string error = args.Length > 1 ? args[1] as string : null;
            TaskState state = TaskState.Error_InternetError;
            if (args.Length > 2 && args[2] is TaskState)
            {
                state = (TaskState)args[2];
                ResetEventWorkItem work = m_threadPool.TakeFailed(action, error);
                if (work != null)
                {
                    data = ((object[])work.Args)[0] as SyncFileInfo ?? new SyncFileInfo { LogicalPath = work.LogicalPath, Name = Path.GetFileName(work.LogicalPath) };
                }
            }

            if (data == null)
            {
                Trace.Warning("{0}, {1} failed: {2}", GetType().Name, action, error);
                return;
            }
            RaiseTaskChanged(data, action, state, error);
        }

        private void RaiseTaskChanged(SyncFileInfo data, SyncAction action, TaskState state, string error, params object[] addtionalParams)
        {
            if (TaskChanged != null)
            {
                TaskChanged(this, new TaskEventArgs { Data = data, Action = action, State = state, ErrorString = error }, addtionalParams);
            }
        }

        protected void RaiseStateChangedEvent(ControllerState state)
        {
            if (state == ControllerState.Stopped)
            {
                lock (m_pending)
                {
                    m_pending.ForEach(t => t.FromBeforeStop = true);
                }
                if (Stopped != null)
                {
                    Stopped(this);
                }
            }
        }

        protected string GetTempFolder()
        {
            return UserSettings.TempFolderPath;
        }

        private static string LocalPath(object[] args)
        {
            SyncFileInfo data = args[0] as SyncFileInfo;
            return Utils.GetLocalFullPathFromLogicalPath(data != null ? data.LogicalPath : (string)args[0]);
        }

        private void DeleteLocal(object state)
        {
            string path = LocalPath((object[])state);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        private void CreateLocalFolder(object state)
        {
            Directory.CreateDirectory(LocalPath((object[])state));
        }

        /// <summary>
        /// Fetches the whole file into the temp folder, notes its MD5 in the item, then puts it in
        /// place.
        /// </summary>
        private void Download(object state)
        {
            object[] args = (object[])state;
            SyncFileInfo data = (SyncFileInfo)args[0];
            string query = string.Format("{0}&sid={1}&path={2}", SELRENEXRequest.QUERY_CHANNEL, StorageOwner.Current.SessionID, SELRENEXRequest.UrlEncode(data.LogicalPath));
            HttpWebRequest request = ProxyHttpWebRequest.CreateHttpWebRequest(SELRENEXRequest.CreateDownloadURL(query));
            request.CookieContainer = StorageOwner.Current.Cookies;
            string tempFile = Path.Combine(GetTempFolder(), Guid.NewGuid().ToString("N"));
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(tempFile))
                {
                    input.CopyTo(output);
                }
                data.MD5Hash = EncryptString.GetFileMD5(tempFile);

                string path = LocalPath(args);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(tempFile, path);
            }
            finally
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }
    }
}
