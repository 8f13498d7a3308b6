/*
 * Keeps a path-keyed index over a tree of SyncNode objects and tracks which nodes are still
 * unfinished or in error during a sync. Callers register nodes, either directly, under a given
 * parent, or from a SyncFileInfo that first creates any missing folders. They then report progress
 * through Update, which marks ancestors Started or rolls finished and failed states up toward the
 * root through RefreshStatesFromNode. Adds, renames and deletes keep the dictionary, the two path
 * lists and their running counts in step. AreAllCompleted and AreAllError read only those counts,
 * and listeners get the affected logical path through three events raised synchronously from these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tracing;

namespace ElveLor.Core.Hierachy
{
    #region SyncNodeAdapter
    internal class SyncNodeAdapter
    {
        #region Delegates/Events
        /// <summary>
        /// Handlers get only the logical path and run inside the method that raised them, so they
        /// see the node's own change already applied.
        /// </summary>
        public delegate void SyncNodeChangedHandler(string logicalPath);
        public event SyncNodeChangedHandler NodeCreated;
        public event SyncNodeChangedHandler NodeUpdated;
        public event SyncNodeChangedHandler NodeDeleted;

        #endregion
        #region Fields

        /// <summary>
        /// The tree's top node. It is never put in the uncompleted or error lists, and
        /// AddNode(SyncFileInfo) falls back to it.
        /// </summary>
        private SyncNode m_rootNode;
        /// <summary>
        /// Every registered node keyed by its LogicalPath, the root included, so one path maps to
        /// at most one node.
        /// </summary>
        private Dictionary<string, SyncNode> m_dict;
        /// <summary>
        /// Paths of nodes not yet finished. Each Add is guarded by Contains so a path appears once,
        /// and m_uncompletedCount moves with every add and remove so the properties can read the
        /// count.
        /// </summary>
        private List<string> m_uncompletedList;
        private object m_uncompletedListLocker;
        private int m_uncompletedCount;
        /// <summary>
        /// Paths of nodes that were in an error state when recorded. m_errorCount mirrors it, and
        /// AreAllError compares it with m_uncompletedCount.
        /// </summary>
        private List<string> m_errorList;
        private int m_errorCount;

        #endregion
        #region Properties & Method

        private object m_dictLocker = new object();

        /// <summary>
        /// Only the root is indexed here; nodes already hanging below it stay unknown until they
        /// are added.
        /// </summary>
        public SyncNodeAdapter(SyncNode rootNode)
        {
            this.m_rootNode = rootNode;
            this.m_dict = new Dictionary<string, SyncNode>();
            this.m_dict.Add(rootNode.LogicalPath, rootNode);
            this.m_uncompletedList = new List<string>();
            this.m_uncompletedListLocker = new object();
            this.m_uncompletedCount = 0;
            this.m_errorList = new List<string>();
            this.m_errorCount = 0;
        }

        public SyncNodeAdapter(SyncNode rootNode, bool reload)
        {
            this.m_rootNode = rootNode;
            this.m_dict = new Dictionary<string, SyncNode>();
            this.m_dict.Add(rootNode.LogicalPath, rootNode);
            this.m_uncompletedList = new List<string>();
            this.m_uncompletedListLocker = new object();
            this.m_uncompletedCount = 0;
            this.m_errorList = new List<string>();
            this.m_errorCount = 0;

            // With reload true, the existing tree is walked so every descendant is indexed and
            // unfinished or failed ones are counted.
            if (reload)
            {
                ReloadDict(this.m_rootNode);
            }
        }

        /// <summary>
        /// Recursive depth-first walk. The root's own state is never counted, only its
        /// descendants'.
        /// </summary>
        private void ReloadDict(SyncNode node)
        {
            if (node == null || node.Children == null)
            {
                return;
            }

            foreach (SyncNode child in node.Children)
            {
                if (child.State != TaskState.SyncCompleted)
                {
                    if (!this.m_uncompletedList.Contains(child.LogicalPath))
                    {
                        this.m_uncompletedList.Add(child.LogicalPath);
                        this.m_uncompletedCount += 1;

                        // A node is counted as an error only when it is newly counted as
                        // unfinished; a path already in the uncompleted list is not rechecked.
                        if (IsNodeError(child))
                        {
                            if (!this.m_errorList.Contains(child.LogicalPath))
                            {
                                this.m_errorList.Add(child.LogicalPath);
                                this.m_errorCount += 1;
                            }
                        }
                    }
                }

                // The walk descends only into folders whose path was not yet indexed, so a path
                // that is already present cuts off that branch.
                if (!this.m_dict.ContainsKey(child.LogicalPath))
                {
                    this.m_dict.Add(child.LogicalPath, child);
                    if (!child.IsFile)
                    {
                        ReloadDict(child);
                    }
                }
            }
        }

        /// <summary>
        /// Error defination
        /// </summary>
        private bool IsNodeError(SyncNode node)
        {
            // Failed and the two upload size states count as errors; Started, NotStarted and any
            // other state do not.
            if (node.State == TaskState.Failed ||
                node.State == TaskState.UploadSingleFileSize ||
                node.State == TaskState.UploadTotalFileSize)
            {
                return true;
            }

            return false;
        }

        internal SyncNode RootNode
        {
            get { return this.m_rootNode; }
        }

        public string LastSyncDateTime
        {
            // Each get and set goes through Utils with the "LastSync" name; nothing is cached in
            // the adapter.
            get { return Utils.GetLocalStringSettingFromRegistry("LastSync");}
            set {Utils.SaveLocalSettingToRegistry("LastSync", value);}
        }

        /// <summary>
        /// Both overloads test only the path key; isFile takes no part in the lookup.
        /// </summary>
        internal bool HasNode(string logicalPath, bool isFile)
        {
            return this.m_dict.ContainsKey(logicalPath);
        }

        internal bool HasNode(string logicalPath)
        {
            return this.m_dict.ContainsKey(logicalPath);
        }

        internal SyncNode GetNode(string logicalPath)
        {
            if (this.m_dict.ContainsKey(logicalPath))
            {
                return this.m_dict[logicalPath];
            }

            // Unknown paths give null rather than throwing, which the path overload of Update
            // relies on.
            return null;
        }

        /// <summary>
        /// Registers an existing node without attaching it to a parent or indexing its children. It
        /// is counted as unfinished whatever its state, so a SyncCompleted node passed here still
        /// raises m_uncompletedCount. NodeCreated fires only when the path was new.
        /// </summary>
        internal void AddNode(SyncNode node)
        {
            if (!this.m_uncompletedList.Contains(node.LogicalPath))
            {
                this.m_uncompletedList.Add(node.LogicalPath);
                this.m_uncompletedCount += 1;

                if (IsNodeError(node))
                {
                    if (!this.m_errorList.Contains(node.LogicalPath))
                    {
                        this.m_errorList.Add(node.LogicalPath);
                        this.m_errorCount += 1;
                    }
                }
            }

            if (!this.m_dict.ContainsKey(node.LogicalPath))
            {
                this.m_dict.Add(node.LogicalPath, node);
                if (this.NodeCreated != null)
                {
                    this.NodeCreated(node.LogicalPath);
                }
            }
        }

        internal SyncNode AddNode(SyncNode parentNode, string logicalPath, bool isFile, SyncAction action)
        {
            // The node is attached to the parent before it is indexed, and it is counted like any
            // other added node.
            SyncNode newNode = new SyncNode(logicalPath, isFile, parentNode);
            newNode.Action = action;
            parentNode.AddChild(newNode);

            if (!this.m_uncompletedList.Contains(newNode.LogicalPath))
            {
                this.m_uncompletedList.Add(newNode.LogicalPath);
                this.m_uncompletedCount += 1;

                if (IsNodeError(newNode))
                {
                    if (!this.m_errorList.Contains(newNode.LogicalPath))
                    {
                        this.m_errorList.Add(newNode.LogicalPath);
                        this.m_errorCount += 1;
                    }
                }
            }

            // Dictionary.Add throws ArgumentException for a key already present, so logicalPath
            // must not be indexed yet.
            this.m_dict.Add(logicalPath, newNode);
            if (this.NodeCreated != null)
            {
                this.NodeCreated(logicalPath);
            }

            return newNode;
        }

        /// <summary>
        /// Finds the deepest existing ancestor of info.LogicalPath, adds a folder node for each
        /// missing path segment, then adds the item itself. Folders are keyed without a trailing
        /// slash, as Utils gives their paths; only the root has one. For example, with only
        /// "/SPACE/CLOUD/a" present, "/SPACE/CLOUD/a/b/c.txt" adds the folder "/SPACE/CLOUD/a/b"
        /// and then the file.
        /// </summary>
        internal SyncNode AddNode(SyncFileInfo info, SyncAction action)
        {
            bool isFile = info.MediaType == MediaType.File;

            // Folders and files share the same walk; isFile only decides the kind of the final
            // node.
            string logicalPath = info.LogicalPath;
            string ancestorPath = logicalPath;
            // A trailing slash is stripped so the lookups below compare against slash-free folder
            // keys.
            if (ancestorPath.LastIndexOf("/") == (ancestorPath.Length - 1))
            {
                ancestorPath = ancestorPath.Remove(ancestorPath.Length - 1, 1);
            }

            SyncNode parentNode = null;
            while (true)
            {
                // The first pass tests the full path itself, and later passes test each shorter
                // ancestor after one segment is cut off.
                if (this.m_dict.ContainsKey(ancestorPath))
                {
                    parentNode = this.m_dict[ancestorPath];
                    break;
                }
                else
                {
                    int slashIndex = ancestorPath.LastIndexOf("/");
                    if (slashIndex > 0)
                    {
                        ancestorPath = ancestorPath.Remove(slashIndex);
                        // The stripped root path cannot match the root's slash-ended key, so
                        // reaching it maps straight to m_rootNode.
                        if (string.Compare(ancestorPath, "/SPACE/CLOUD") == 0)
                        {
                            parentNode = this.m_rootNode;
                            break;
                        }
                    }
                }
            }

            if (parentNode != null)
            {
                string parentPath = parentNode.LogicalPath;
                if (parentPath.EndsWith("/"))
                {
                    parentPath = parentPath.Remove(parentPath.Length - 1);
                }

                // With parentPath "/SPACE/CLOUD/a" and the doc's example, restPath becomes
                // "/b/c.txt", keeping its leading slash.
                string restPath = info.LogicalPath.Remove(0, parentPath.Length);
                while (restPath.IndexOf("/") >= 0)
                {
                    string newPath = string.Empty;
                    string tempPath = restPath;
                    if (tempPath.StartsWith("/"))
                    {
                        tempPath = tempPath.Remove(0, 1);
                    }

                    // tempPath has no leading slash, so its slash index plus one is the length of
                    // "/segment" in restPath. For "/b/c.txt", tempPath is "b/c.txt", the index is
                    // 1 and the substring is "/b".
                    string currPathSegment = restPath.Substring(0, tempPath.IndexOf("/") + 1);
                    if (string.IsNullOrEmpty(currPathSegment))
                    {
                        // The last segment has no slash after it, so this happens at the item's
                        // own name: "/c.txt" gives tempPath "c.txt", index -1 and an empty
                        // segment.
                        break;
                    }

                    newPath = parentPath + currPathSegment;

                    SyncNode newNode = AddNode(parentNode, newPath, false, SyncAction.Unknown);
                    parentNode = newNode;

                    // The rest is recut from the full path after each new folder, so
                    // "/SPACE/CLOUD/a/b" leaves "/c.txt".
                    restPath = logicalPath.Remove(0, newPath.Length);
                    parentPath = newPath;
                }

                // The item goes under the deepest folder found or created, or under the root for
                // "/SPACE/CLOUD/x.txt".
                return AddNode(parentNode, info.LogicalPath, isFile, action);
            }

            return null;
        }

        internal Dictionary<string, SyncNode>.KeyCollection LogicalPathCollection
        {
            get
            {
                // This is a live view of the dictionary keys, so adding or deleting nodes while it
                // is enumerated throws InvalidOperationException.
                return this.m_dict.Keys;
            }
        }

        /// <summary>
        /// Stores the state and action, raises NodeUpdated for the node, then acts by state:
        /// Started marks the ancestors, SyncCompleted clears the node and rolls completion upward,
        /// and an error state records and rolls failure upward. It returns true in every case.
        /// </summary>
        internal bool Update(SyncNode node, TaskState state, SyncAction action)
        {
            node.State = state;
            node.Action = action;

            if (this.NodeUpdated != null)
            {
                this.NodeUpdated(node.LogicalPath);
            }

            if (state == TaskState.Started)
            {
                // Walks up to, but not into, the root. For "/SPACE/CLOUD/a/b/c.txt" it marks b and
                // then a, and stops when it reaches the root.
                while (node.Parent != null)
                {
                    // Only a top-level node under an Upload is forced Started and counted here;
                    // nodes deeper down are counted only as ancestors below.
                    if (node.Parent.IsRoot && action == SyncAction.Upload)
                    {
                        if (node.State != TaskState.Started)
                        {
                            node.State = TaskState.Started;
                        }

                        if (!this.m_uncompletedList.Contains(node.LogicalPath))
                        {
                            this.m_uncompletedList.Add(node.LogicalPath);
                            this.m_uncompletedCount += 1;
                        }

                        if (this.NodeUpdated != null)
                        {
                            this.NodeUpdated(node.LogicalPath);
                        }
                    }

                    node = node.Parent;
                    if (node.IsRoot)
                    {
                        break;
                    }

                    // Ancestors already Started are skipped without an event, but the walk still
                    // continues above them.
                    if (node.State != TaskState.Started)
                    {
                        node.State = TaskState.Started;
                        if (!this.m_uncompletedList.Contains(node.LogicalPath))
                        {
                            this.m_uncompletedList.Add(node.LogicalPath);
                            this.m_uncompletedCount += 1;
                        }

                        if (IsNodeError(node))
                        {
                            if (!this.m_errorList.Contains(node.LogicalPath))
                            {
                                this.m_errorList.Add(node.LogicalPath);
                                this.m_errorCount += 1;
                            }
                        }

                        if (this.NodeUpdated != null)
                        {
                            this.NodeUpdated(node.LogicalPath);
                        }
                    }
                }
            }
            else if (state == TaskState.SyncCompleted)
            {
                // A finished node keeps no pending action.
                node.Action = SyncAction.Unknown;

                if (!node.IsFile)
                {
                    // A folder stays SyncCompleted only if all its children are. It still leaves
                    // both lists below even when this turns it back to Started.
                    node.State = GetTaskStateFromChildrenOnNodeCompleted(node);
                }
                else if (node.State == TaskState.SyncCompleted)
                {
                    // The state was just set to SyncCompleted, so every completed file records its
                    // local write time and size.
                    UpdateFileNodeLastLocalTime(node);
                }

                if (this.m_uncompletedList.Contains(node.LogicalPath))
                {
                    this.m_uncompletedList.Remove(node.LogicalPath);
                    this.m_uncompletedCount -= 1;
                }

                if (this.m_errorList.Contains(node.LogicalPath))
                {
                    this.m_errorList.Remove(node.LogicalPath);
                    this.m_errorCount -= 1;
                }

                // Parents are re-evaluated now that this child is done, and each one that
                // completes raises NodeUpdated.
                RefreshStatesFromNode(node, true);
            }
            else
            {
                // Non-error states such as NotStarted are only stored and announced; the lists and
                // ancestors are left as they were.
                if (IsNodeError(node))
                {
                    if (!this.m_uncompletedList.Contains(node.LogicalPath))
                    {
                        this.m_uncompletedList.Add(node.LogicalPath);
                        this.m_uncompletedCount += 1;
                    }

                    if (!this.m_errorList.Contains(node.LogicalPath))
                    {
                        this.m_errorList.Add(node.LogicalPath);
                        this.m_errorCount += 1;
                    }

                    RefreshStatesFromNode(node, true);
                }
            }

            return true;
        }

        /// <summary>
        /// A folder with children in the states SyncCompleted, Started and SyncCompleted yields
        /// Started. A folder with no children, or only completed ones, yields SyncCompleted.
        /// </summary>
        private TaskState GetTaskStateFromChildrenOnNodeCompleted(SyncNode node)
        {
            TaskState taskState = TaskState.SyncCompleted;
            if (node.Children != null && node.Children.Count > 0)
            {
                foreach (SyncNode child in node.Children)
                {
                    if (child.State != taskState)
                    {
                        taskState = TaskState.Started;
                        break;
                    }
                }
            }

            return taskState;
        }

        /// <summary>
        /// Climbs level by level, judging each parent by all its children. If all are complete, the
        /// parent completes and leaves the lists. If every unfinished child is in error, the parent
        /// becomes Failed and joins both lists. Any other mix stops the climb. For example,
        /// siblings in SyncCompleted and Failed make the folder Failed.
        /// </summary>
        private void RefreshStatesFromNode(SyncNode node, bool notifyUpdate)
        {
            while (node.Parent != null)
            {
                bool allCompleted = true;
                bool allError = true;
                foreach (SyncNode item in node.Parent.Children)
                {
                    // The starting node is matched by path and judged by its own state.
                    if (item.LogicalPath == node.LogicalPath)
                    {
                        if (node.State != TaskState.SyncCompleted)
                        {
                            allCompleted = false;

                            if (!IsNodeError(item))
                            {
                                allError = false;
                            }
                        }
                    }
                    else
                    {
                        if (item.State != TaskState.SyncCompleted)
                        {
                            allCompleted = false;

                            // The scan goes on past children in error and stops at the first other
                            // unfinished child that is not.
                            node.Parent.State = TaskState.Started;

                            if (!IsNodeError(item))
                            {
                                allError = false;
                                break;
                            }
                        }
                    }
                }

                // notifyUpdate only controls the NodeUpdated event; the state and list changes
                // happen either way.
                if (allCompleted)
                {
                    node.Parent.State = TaskState.SyncCompleted;

                    if (this.m_uncompletedList.Contains(node.Parent.LogicalPath))
                    {
                        this.m_uncompletedList.Remove(node.Parent.LogicalPath);
                        this.m_uncompletedCount -= 1;
                    }

                    if (this.m_errorList.Contains(node.Parent.LogicalPath))
                    {
                        this.m_errorList.Remove(node.Parent.LogicalPath);
                        this.m_errorCount -= 1;
                    }

                    if (notifyUpdate)
                    {
                        if (this.NodeUpdated != null)
                        {
                            this.NodeUpdated(node.Parent.LogicalPath);
                        }
                    }

                    node = node.Parent;
                    if (node == null)
                    {
                        break;
                    }

                    // The root's state is set above, but the climb stops there, so the root is
                    // never counted.
                    if (node.IsRoot)
                    {
                        return;
                    }
                }
                else
                {
                    // When some unfinished child is merely in progress, the parent is left as the
                    // scan set it and nothing higher changes.
                    if (!allError)
                    {
                        break;
                    }

                    // The parent is marked Failed before the root check, so a root whose children
                    // all failed also ends Failed.
                    node.Parent.State = TaskState.Failed;
                    node = node.Parent;
                    if (node == null)
                    {
                        break;
                    }

                    if (node.IsRoot)
                    {
                        return;
                    }

                    if (!this.m_uncompletedList.Contains(node.LogicalPath))
                    {
                        this.m_uncompletedList.Add(node.LogicalPath);
                        this.m_uncompletedCount += 1;
                    }

                    if (!this.m_errorList.Contains(node.LogicalPath))
                    {
                        this.m_errorList.Add(node.LogicalPath);
                        this.m_errorCount += 1;
                    }
                }
            }
        }

        internal bool Update(string logicalPath, TaskState state, SyncAction action)
        {
            SyncNode node = GetNode(logicalPath);
            if (node == null)
            {
                // False only for a path that was never indexed; otherwise the node overload
                // decides, and it returns true.
                return false;
            }

            return Update(node, state, action);
        }

        /// <summary>
        /// Marks the node and every descendant for a server delete, resets them to NotStarted and
        /// counts each one as unfinished. The error list is not changed.
        /// </summary>
        internal void PrepareDeleteServer(string logicalPath)
        {
            Tracing.Trace.Warning("Preparing delete server {0}", logicalPath);
            if (!this.m_dict.ContainsKey(logicalPath))
            {
                return;
            }

            SyncNode objNode = this.m_dict[logicalPath];
            objNode.Action = SyncAction.DeleteServer;
            objNode.State = TaskState.NotStarted;
            if (!this.m_uncompletedList.Contains(objNode.LogicalPath))
            {
                this.m_uncompletedList.Add(objNode.LogicalPath);
                this.m_uncompletedCount += 1;
            }

            // Every descendant is marked, each folder's children in turn.
            Queue<SyncNode> folders = new Queue<SyncNode>();
            folders.Enqueue(objNode);
            while (folders.Count > 0)
            {
                foreach (SyncNode node in folders.Dequeue().Children)
                {
                    node.Action = SyncAction.DeleteServer;
                    node.State = TaskState.NotStarted;
                    folders.Enqueue(node);
                    if (!this.m_uncompletedList.Contains(node.LogicalPath))
                    {
                        this.m_uncompletedList.Add(node.LogicalPath);
                        this.m_uncompletedCount += 1;
                    }
                }
            }

            // Only one event is raised, for the top path; descendants changed above raise none.
            if (this.NodeUpdated != null)
            {
                this.NodeUpdated(logicalPath);
            }
        }

        /// <summary>
        /// Marks the same descendants as PrepareDeleteServer but raises no event.
        /// </summary>
        internal void PrepareDeleteLocal(string logicalPath)
        {
            // Unknown paths are ignored before anything is logged.
            if (!this.m_dict.ContainsKey(logicalPath))
            {
                return;
            }

            Trace.Information("Adapter, prepare delete local from, {0}", logicalPath);

            SyncNode objNode = this.m_dict[logicalPath];
            objNode.Action = SyncAction.DeleteLocal;
            objNode.State = TaskState.NotStarted;

            if (!this.m_uncompletedList.Contains(objNode.LogicalPath))
            {
                this.m_uncompletedList.Add(objNode.LogicalPath);
                this.m_uncompletedCount += 1;
            }

            Queue<SyncNode> folders = new Queue<SyncNode>();
            folders.Enqueue(objNode);
            while (folders.Count > 0)
            {
                foreach (SyncNode node in folders.Dequeue().Children)
                {
                    node.Action = SyncAction.DeleteLocal;
                    node.State = TaskState.NotStarted;
                    // Each descendant is traced one by one, unlike PrepareDeleteServer, which logs
                    // only the top path.
                    Trace.Information("Adapter, prepare delete local, {0}", node.LogicalPath);
                    if (!this.m_uncompletedList.Contains(node.LogicalPath))
                    {
                        this.m_uncompletedList.Add(node.LogicalPath);
                        this.m_uncompletedCount += 1;
                    }

                    folders.Enqueue(node);
                }
            }
        }

        /// <summary>
        /// Deletes the subtree depth-first, so descendants leave the dictionary, lists and tree
        /// first and each raises NodeDeleted before the node itself does.
        /// </summary>
        internal void DeleteNode(string logicalPath)
        {
            if (!this.m_dict.ContainsKey(logicalPath))
            {
                return;
            }

            SyncNode node = this.m_dict[logicalPath];
            if (node.Children != null)
            {
                // Each recursive call removes that child from this list, which shrinks Count until
                // the loop ends.
                while (node.Children.Count > 0)
                {
                    DeleteNode(node.Children[0].LogicalPath);
                }
            }

            if (node.Parent != null)
            {
                node.Parent.Children.Remove(node);
            }

            this.m_dict.Remove(logicalPath);

            if (this.m_uncompletedList.Contains(logicalPath))
            {
                this.m_uncompletedList.Remove(logicalPath);
                this.m_uncompletedCount -= 1;
            }

            if (this.m_errorList.Contains(logicalPath))
            {
                this.m_errorList.Remove(logicalPath);
                this.m_errorCount -= 1;
            }

            // The node is already out of its parent's child list, so the parent is judged by its
            // remaining children; a folder left with only completed children becomes
            // SyncCompleted.
            RefreshStatesFromNode(node, true);

            if (this.NodeDeleted != null)
            {
                this.NodeDeleted(logicalPath);
            }
        }

        internal void RenameNode(string logicalPath, string newLogicalPath)
        {
            RenameNodeInternal(logicalPath, logicalPath, newLogicalPath);
        }

        /// <summary>
        /// rawLogicalPath is the current key of the node being moved, and logicalPath and
        /// newLogicalPath are the old and new prefixes shared by the whole subtree.
        /// </summary>
        private void RenameNodeInternal(string rawLogicalPath, string logicalPath, string newLogicalPath)
        {
            if (!this.m_dict.ContainsKey(rawLogicalPath))
            {
                return;
            }

            SyncNode node = this.m_dict[rawLogicalPath];
            string renamedPath = rawLogicalPath;
            // The old prefix is swapped for the new one. Renaming "/SPACE/CLOUD/a" to
            // "/SPACE/CLOUD/z" maps "/SPACE/CLOUD/a/b.txt" to "/SPACE/CLOUD/z/b.txt".
            renamedPath = renamedPath.Remove(0, logicalPath.Length);
            renamedPath = renamedPath.Insert(0, newLogicalPath);

            // Another node already at the new path is replaced, as the rename replaced its item.
            if (renamedPath != rawLogicalPath)
            {
                DeleteNode(renamedPath);
            }

            node.Rename(renamedPath);

            this.m_dict.Remove(rawLogicalPath);
            // The key is moved so later lookups by the new path find the same node.
            this.m_dict.Add(renamedPath, node);

            // The counted lists follow the node to its new path.
            if (this.m_uncompletedList.Remove(rawLogicalPath))
            {
                // The path is swapped in place, so m_uncompletedCount and m_errorCount stay
                // correct without adjustment.
                this.m_uncompletedList.Add(renamedPath);
            }

            if (this.m_errorList.Remove(rawLogicalPath))
            {
                this.m_errorList.Add(renamedPath);
            }

            if (this.NodeUpdated != null)
            {
                this.NodeUpdated(renamedPath);
            }

            if (node.Children != null)
            {
                // Each child is renamed through its own current LogicalPath with the same pair of
                // prefixes.
                foreach (SyncNode child in node.Children)
                {
                    RenameNodeInternal(child.LogicalPath, logicalPath, newLogicalPath);
                }
            }
        }

        internal bool AreAllCompleted
        {
            get
            {
                bool allCompleted = true;
                // Reads only the running count, so it is true whenever the count is zero or below.
                if (this.m_uncompletedCount > 0)
                {
                    allCompleted = false;
                }
                return allCompleted;
            }
        }

        internal bool AreAllError
        {
            // With 3 unfinished and 3 errors this is true; with 0 and 0 it is false, so an empty
            // sync never counts as all-error.
            get { return (this.m_uncompletedCount > 0) && (this.m_uncompletedCount == this.m_errorCount); }
        }

        /// <summary>
        /// Changes no state; it only raises NodeUpdated for the given path.
        /// </summary>
        internal void EndUpdate(string logicalPath)
        {
            if (this.NodeUpdated != null)
            {
                this.NodeUpdated(logicalPath);
            }
        }

        /// <summary>
        /// Two passes over every indexed node: the first rolls states upward without raising
        /// events, and the second drops every SyncCompleted node from both lists. Neither pass adds
        /// or removes dictionary keys, which enumerating Keys requires.
        /// </summary>
        internal void RefreshWholeTree()
        {
            Tracing.Trace.Warning("refresh start {0} {1}", this.m_uncompletedList.Count, this.m_uncompletedCount);
            foreach (string key in this.m_dict.Keys)
            {
                SyncNode node = this.m_dict[key];
                if (node == null)
                {
                    continue;
                }

                RefreshStatesFromNode(node, false);
            }

            foreach (string key in this.m_dict.Keys)
            {
                SyncNode node = this.m_dict[key];
                if (node == null)
                {
                    continue;
                }

                if (node.State == TaskState.SyncCompleted)
                {
                    if (this.m_uncompletedList.Contains(node.LogicalPath))
                    {
                        this.m_uncompletedList.Remove(node.LogicalPath);
                        this.m_uncompletedCount -= 1;
                    }

                    if (this.m_errorList.Contains(node.LogicalPath))
                    {
                        this.m_errorList.Remove(node.LogicalPath);
                        this.m_errorCount -= 1;
                    }
                }
            }

            // The list size and the running count are logged side by side, followed by each path
            // still left unfinished.
            Tracing.Trace.Warning("refresh end {0} {1}", this.m_uncompletedList.Count, this.m_uncompletedCount);
            foreach (string s in this.m_uncompletedList)
            {
                Tracing.Trace.Warning(s);
            }

        }

        /// <summary>
        /// Does nothing for folders. For files it maps the logical path to a local path through
        /// Utils.
        /// </summary>
        private void UpdateFileNodeLastLocalTime(SyncNode node)
        {
            if (!node.IsFile)
            {
                return;
            }
            try
            {
                string localFile = Utils.GetLocalFullPathFromLogicalPath(node.LogicalPath);
                // A missing local file leaves the earlier time and size in place, and any
                // exception is only logged.
                if (File.Exists(localFile))
                {
                    node.LastLocalModifiedTime = File.GetLastWriteTime(localFile);
                    node.LastLocalFileSize = new FileInfo(localFile).Length;
                }
            }
            catch (Exception e)
            {
                Tracing.Trace.Warning("Failed to update file node last local time at {0} with ex {1}", node.LogicalPath, e.Message);
            }
        }

        #endregion
    }

    #endregion
}
