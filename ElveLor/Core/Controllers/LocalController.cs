/*
 * Queues local file-system tasks, either deleting a path or creating a folder, and carries them
 * out one at a time on a background thread. Add appends tasks to a shared list under m_lock. Start
 * launches Monitor, which checks that list every 500 ms and works through it in order, calling
 * DeleteLocal or CreateDirectory for each task. Each worker raises TaskChanged once with Started
 * and again with SyncCompleted or Failed, and returns success so Monitor can requeue a task that
 * failed. Stop clears a flag, after which Monitor leaves its loop, sets the state to Stopped and
 * raises Stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Threading;
using Tracing;

namespace ElveLor.Core.Controllers
{
    internal sealed class LocalController : IController
    {
        /// <summary>
        /// Pairs a file record with the action to perform on it; Monitor picks the worker from
        /// Action and passes Data to it.
        /// </summary>
        private class SimpleLocalTask
        {
            public SyncFileInfo Data;
            public SyncAction Action;
            public string NewFullPath;

            internal SimpleLocalTask(SyncFileInfo data, SyncAction action, string newFullPath)
            {
                this.Data = data;
                this.Action = action;
                NewFullPath = newFullPath;
            }
        }

        #region Members
        
        /// <summary>
        /// Guards m_tasks; Add and Monitor's drain loop both take it before touching the list.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Worked in FIFO order: Monitor always takes index 0 and puts failed tasks back at the
        /// end.
        /// </summary>
        private List<SimpleLocalTask> m_tasks = new List<SimpleLocalTask>();
        
        #endregion

        #region IController Members

        public event TaskEventHandler TaskChanged;
        public event ControllerStateChangedHandler Stopped;

        /// <summary>
        /// Returns true for exactly the two actions that Add queues and Monitor can run.
        /// </summary>
        public bool IsActionSupported(SyncAction action)
        {
            switch (action)
            {
                case SyncAction.DeleteLocal:
                case SyncAction.CreateLocalFolder:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Any other action is dropped without notice, and addtionalParams is ignored. Tasks are
        /// only queued here and run later on the Monitor thread, so this can be called before or
        /// after Start.
        /// </summary>
        public void Add(SyncFileInfo data, SyncAction action, params object[] addtionalParams)
        {
            SimpleLocalTask stask = null;
            switch (action)
            {
                case SyncAction.DeleteLocal:
                case SyncAction.CreateLocalFolder:
                    stask = new SimpleLocalTask(data, action, string.Empty);
                    lock (m_lock)
                    {
                        m_tasks.Add(stask);
                    }
                    break;
            }
           
        }


        /// <summary>
        /// Each call creates a new thread. The flag is set before the thread starts so that
        /// Monitor's first loop check passes.
        /// </summary>
        public void Start()
        {
            m_isworking = true;
            m_thread = new Thread(new ThreadStart(Monitor));
            m_thread.Name = "LocalController";
            m_thread.Start();
            m_state = ControllerState.Started;
        }

        public void Stop()
        {
            // Monitor sees the cleared flag only after its current sleep or drain ends, and raises
            // Stopped when it exits.
            m_isworking = false;
        }

        public ControllerState State
        {
            get
            {
                return m_state;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called from the Monitor thread while it holds m_lock, so handlers run on that thread.
        /// </summary>
        private void OnTaskChanged(TaskEventArgs args, params object[] addtionalParams)
        {
            if (this.TaskChanged != null)
                this.TaskChanged(this, args, addtionalParams);
        }

        private bool m_isworking;
        private Thread m_thread;
        private ControllerState m_state;

        private void Monitor()
        {

            while (m_isworking)
            {

                // An empty list means a 500 ms wait before the next check, which keeps the loop
                // from spinning.
                if (m_tasks.Count == 0)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    SimpleLocalTask task;
                    bool successful = true;
                    lock (m_lock)
                    {
                        // Runs under m_lock until the list is empty or a task fails. A task that
                        // fails goes to the end of the list and is tried again after a wait, with
                        // the lock let go, so Add and Stop are not held up.
                        while (m_tasks.Count > 0)
                        {
                            task = m_tasks[0];
                            // Example: with the queue [A, B], if A fails it is removed and
                            // appended to give [B, A]. The drain stops, the thread sleeps 500 ms,
                            // and the next pass starts with B.
                            successful = false;
                            switch (task.Action)
                            {
                                case SyncAction.DeleteLocal:
                                    successful = DeleteLocal(task.Data);
                                    break;
                                case SyncAction.CreateLocalFolder:
                                    successful = CreateDirectory(task.Data);
                                    break;
                                default:
                                    successful = true;
                                    break;
                            }
                            // The task is removed only after its worker returns, so it stays at
                            // the head of the list while in progress.
                            m_tasks.RemoveAt(0);
                            if (!successful)
                            {
                                m_tasks.Add(task);
                                break;
                            }
                        }
                    }
                    // successful starts true, so a pass that empties the list with no failure
                    // skips this wait.
                    if (!successful)
                        Thread.Sleep(500);
                }
            }

            // Reached only after Stop clears m_isworking; any tasks still in m_tasks stay queued.
            m_state = ControllerState.Stopped;
            if (this.Stopped != null)
                Stopped(this);
        }

        /// <summary>
        /// When LocalFullPath is null or empty, the path is built from LogicalPath instead. A
        /// folder that already exists counts as success. Any exception reports Failed and returns
        /// false, which makes Monitor requeue the task.
        /// </summary>
        private bool CreateDirectory(SyncFileInfo data)
        {
            bool result = false;
            TaskEventArgs tevents = new TaskEventArgs();
            tevents.Action = SyncAction.CreateLocalFolder;
            tevents.Data = data;
            tevents.State = TaskState.Started;
            OnTaskChanged(tevents);
            string localPath = data.LocalFullPath;
            try
            {
                if (string.IsNullOrEmpty(localPath)) localPath = Utils.GetLocalFullPathFromLogicalPath(data.LogicalPath);
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
                tevents.State=TaskState.SyncCompleted;
                Trace.Information("Create: created local at {0}", data.LogicalPath);   
                result = true;
            }
            catch (Exception ex)
            {
                tevents.State = TaskState.Failed;
                Trace.Warning("Create: Failed at {0}, error {1}", data.LogicalPath, ex);
            }
            OnTaskChanged(tevents);
            return result;
        }


        /// <summary>
        /// Deletes either a single file or a whole directory tree at the resolved path. A path that
        /// is neither a file nor a directory still counts as success, so deleting something already
        /// gone is not retried.
        /// </summary>
        private bool DeleteLocal(SyncFileInfo data)
        {
            bool result = false;
            TaskEventArgs tevents = new TaskEventArgs();
            tevents.Action = SyncAction.DeleteLocal;
            tevents.Data = data;
            tevents.State = TaskState.Started;
            OnTaskChanged(tevents, null);
            try
            {
                string localPath = data.LocalFullPath;
                if (string.IsNullOrEmpty(localPath)) localPath = Utils.GetLocalFullPathFromLogicalPath(data.LogicalPath);
                if (File.Exists(localPath))
                {
                    FileInfo fileInfo = new FileInfo(localPath);
                    // Setting the attributes to Normal clears ReadOnly, which would otherwise make
                    // Delete throw.
                    fileInfo.Attributes = FileAttributes.Normal;
                    fileInfo.Delete();
                }
                else if (Directory.Exists(localPath))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(localPath);
                    // A recursive Delete fails on read-only files inside the tree, so SetNormal
                    // first clears the attributes of every nested file.
                    SetNormal(directoryInfo);
                    directoryInfo.Delete(true);
                }
                tevents.State = TaskState.SyncCompleted;
                Trace.Information("Delete: deleted local at {0}", data.LogicalPath);
                result = true;
            }
            catch (System.IO.IOException ex)
            {
                tevents.State = TaskState.Failed;
                Trace.Warning("Delete: Failed to delete local at {0}, error {1}", data.LogicalPath, ex);
            }
            catch (Exception ex)
            {
                tevents.State = TaskState.Failed;
                Trace.Warning("Delete: Failed to delete local at {0}, error {1}", data.LogicalPath, ex);
            }
            tevents.Data = data;
            OnTaskChanged(tevents, null);
            return result;
        }
        /// <summary>
        /// Walks the tree depth-first and sets each file's attributes to Normal; the attributes of
        /// the directories themselves are left as they are.
        /// </summary>
        private void SetNormal(DirectoryInfo dirInfo)
        {
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                fi.Attributes = FileAttributes.Normal;
            }
            foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
            {
                SetNormal(subDirInfo);
            }
        }
        #endregion

    }
}
