/*
 * Keeps the synchronised tree on disk and tells the shell what changed. Initialize rebuilds a
 * SyncNode tree from files.xml. After Start, a worker thread waits until the adapter's created,
 * updated or deleted events mark the data dirty. It then rewrites files.xml from the adapter's
 * root, rewrites shell.xml with one status code per path, and notifies every queued path. The
 * event handlers and the flush share m_filesList and m_ischanged under m_locker, and Stop takes
 * the same lock to end the worker and remove shell.xml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Threading;

using Tracing;

namespace ElveLor.Core.Hierachy
{
    internal class SyncTreeDB
    {
        /// <summary>
        /// Logical paths reported by the adapter since the last flush, each held once; the worker
        /// notifies them in list order and then empties the list.
        /// </summary>
        private List<string> m_filesList = null;
        private SyncNodeAdapter m_adapter = null;
        /// <summary>
        /// Guards m_filesList, m_ischanged and m_isworking across the adapter's events, the worker
        /// thread and Stop.
        /// </summary>
        private static object m_locker = null;
        /// <summary>
        /// Held for the whole time files.xml is being written from the adapter's tree.
        /// </summary>
        private static object m_fileLocker = null;

        /// <summary>
        /// Only creates the empty queue and the lock objects; no file is read until Initialize is
        /// called.
        /// </summary>
        internal SyncTreeDB()
        {
            m_filesList = new List<string>();
            m_locker = new object();
            m_fileLocker = new object();
        }

        /// <summary>
        /// Returns the tree saved in files.xml, or null when the file is missing, has no root N
        /// element, or loading fails before the root is built.
        /// </summary>
        internal SyncNode Initialize()
        {
            return GetLastTimeFiles();
        }

        internal SyncNodeAdapter Adapter
        {
            get
            {
                return m_adapter;
            }

            // Replacing the adapter detaches the three handlers from the old one before attaching
            // them to the new one, so a dropped adapter no longer marks this store dirty;
            // assigning null only detaches. Removing with a freshly built delegate works because
            // delegates compare equal by target and method.
            set
            {
                if (m_adapter != null)
                {
                    m_adapter.NodeCreated -= new SyncNodeAdapter.SyncNodeChangedHandler(m_adapter_NodeCreated);
                    m_adapter.NodeDeleted -= new SyncNodeAdapter.SyncNodeChangedHandler(m_adapter_NodeDeleted);
                    m_adapter.NodeUpdated -= new SyncNodeAdapter.SyncNodeChangedHandler(m_adapter_NodeUpdated);
                }

                m_adapter = value;

                if (m_adapter != null)
                {
                    m_adapter.NodeCreated += new SyncNodeAdapter.SyncNodeChangedHandler(m_adapter_NodeCreated);
                    m_adapter.NodeDeleted += new SyncNodeAdapter.SyncNodeChangedHandler(m_adapter_NodeDeleted);
                    m_adapter.NodeUpdated += new SyncNodeAdapter.SyncNodeChangedHandler(m_adapter_NodeUpdated);
                }
            }
        }

        /// <summary>
        /// Moves the path to the end of the queue: an unseen path is appended, and a queued one is
        /// removed and re-added. Each path stays queued once, and the most recently updated ones
        /// are notified last; for example, updating a in [a, b] gives [b, a].
        /// </summary>
        private void m_adapter_NodeUpdated(string logicalPath)
        {
            lock (m_locker)
            {
                if (!m_filesList.Contains(logicalPath))
                    m_filesList.Add(logicalPath);
                else
                {
                    m_filesList.Remove(logicalPath);
                    m_filesList.Add(logicalPath);
                }

                Trace.Information("----SyncDB, node updated at {0}", logicalPath);
                m_ischanged = true;
            }
        }

        /// <summary>
        /// A deleted path leaves the queue, so the next flush sends no notification for it, but the
        /// flag is still set so both files are rewritten.
        /// </summary>
        private void m_adapter_NodeDeleted(string logicalPath)
        {
            lock (m_locker)
            {
                if (m_filesList.Contains(logicalPath))
                    m_filesList.Remove(logicalPath);

                m_ischanged = true;
            }
        }

        /// <summary>
        /// Queues a path only once; creating a path that is already queued keeps its earlier
        /// position.
        /// </summary>
        private void m_adapter_NodeCreated(string logicalPath)
        {
            lock (m_locker)
            {
                if (!m_filesList.Contains(logicalPath))
                    m_filesList.Add(logicalPath);

                m_ischanged = true;
            }
        }

        /// <summary>
        /// Runs Work; it is not joined anywhere, and it ends only when it sees m_isworking cleared.
        /// </summary>
        Thread m_worker = null;
        /// <summary>
        /// Read by the worker at the top of each pass and again under m_locker just before a flush.
        /// </summary>
        private bool m_isworking = false;

        internal void Start()
        {
            // Set before the thread starts, so Work does not exit on its first check.
            m_isworking = true;
            m_worker = new Thread(Work);
            m_worker.Name = "SyncTreeDB Thread";
            m_worker.Start();
        }

        /// <summary>
        /// Removing shell.xml leaves the shell with no status list; the worker thread is not joined
        /// here, but a flush under way ends before the file is removed, and none follows.
        /// </summary>
        internal void Stop()
        {
            lock (m_locker)
            {
                m_isworking = false;

                try
                {
                    // File.Delete does not throw when shell.xml is already absent; other failures,
                    // such as the file being in use, are logged and Stop still returns normally.
                    File.Delete(GetShellXML());
                }
                catch (Exception ex)
                {
                    Trace.Error("Error when deleting shell xml file.", ex);
                }
            }
        }

        /// <summary>
        /// Set by every adapter event and cleared only at the end of a flush, both under m_locker.
        /// An event that arrives during a flush therefore waits for the lock and triggers the
        /// following flush.
        /// </summary>
        private bool m_ischanged = false;
        /// <summary>
        /// Polls every 6 seconds and flushes only when an event has set m_ischanged; a batch being
        /// written when Stop is called is finished first, and none is written after it.
        /// </summary>
        private void Work()
        {
            while (true)
            {
                if (!m_isworking)
                    break;

                // With nothing pending the loop sleeps; right after a flush it loops at once and
                // sleeps only if no new event has arrived.
                if (!m_ischanged)
                {
                    Thread.Sleep(6000);
                    continue;
                }

                lock (m_locker)
                {
                    // Stop may have run while this thread waited for the lock; breaking here
                    // releases the lock and ends the thread without writing anything.
                    if (!m_isworking)
                        break;

                    // Measures how long WriteToFile2 takes and logs the elapsed ticks at warning
                    // level.
                    DateTime t1, t2;
                    t1 = DateTime.Now;
                    Trace.Warning("++++after write -- {0}", t1.ToString("hh:mm:ss.fff"));
                    WriteToFile2();
                    t2 = DateTime.Now;
                    Trace.Warning("++++after write ag -- {0}", DateTime.Now.ToString("hh:mm:ss.fff"));
                    Trace.Warning("++++after ticks -- {0}", (t2 - t1).Ticks);

                    // shell.xml is rewritten before any notification goes out, so whatever reacts
                    // to a notification reads the new status codes.
                    WriteToShellFile();

                    // Enumerated while m_locker is held, so the handlers cannot modify the list
                    // mid-loop.
                    foreach (string logicalPath in m_filesList)
                        NotifyChange(logicalPath);

                    // Clearing the queue and the flag together under the lock means no event can
                    // fall between the notifications and the reset.
                    m_filesList.Clear();

                    m_ischanged = false;
                }
            }
        }

        /// <summary>
        /// Rewrites shell.xml and notifies one path outside the worker cycle. The argument goes
        /// through the same logical-to-local conversion as queued paths, so it must be a logical
        /// path.
        /// </summary>
        internal void ForceRefreshShell(string rootDirectory)
        {
            WriteToShellFile();
            NotifyChange(rootDirectory);
        }

        /// <summary>
        /// Converts the logical path with Utils.GetLocalFullPathFromLogicalPath and hands the
        /// resulting local path to Win32Util.NotifyChange.
        /// </summary>
        private void NotifyChange(string logicalPath)
        {
            string localFullPath = Utils.GetLocalFullPathFromLogicalPath(logicalPath);
            Win32Util.NotifyChange(localFullPath);
        }

        /// <summary>
        /// files.xml sits in the current StorageOwner's application settings directory.
        /// </summary>
        private string GetFileXML()
        {
            string absoluteApplicationSettingDirectory = StorageOwner.Current.ApplicationSettingsDirectory;
            return Path.Combine(absoluteApplicationSettingDirectory, "files.xml");
        }

        /// <summary>
        /// Resolves the same files.xml path as GetFileXML; WriteToFile2 writes through this one.
        /// </summary>
        private string GetFileXML2()
        {
            string absoluteApplicationSettingDirectory = StorageOwner.Current.ApplicationSettingsDirectory;
            return Path.Combine(absoluteApplicationSettingDirectory, "files.xml");
        }

        /// <summary>
        /// shell.xml's directory comes from Configuration.Folders, resolved separately from the
        /// StorageOwner directory used for files.xml.
        /// </summary>
        private string GetShellXML()
        {
            string absoluteApplicationSettingDirectory = Configuration.Folders.GetApplicationSettingsDirectory();
            return Path.Combine(absoluteApplicationSettingDirectory, "shell.xml");
        }

        /// <summary>
        /// Only a document element named N is read. Its Path, IsFile, LastHash and LastModified
        /// attributes build the parentless root, whose LastSyncVersion is always set and holds
        /// empty strings when attributes are missing. Any exception is logged as a warning and the
        /// root built so far is returned. That is null if the failure came first, for example a
        /// missing IsFile that makes bool.Parse throw; otherwise it is a root with only the
        /// children loaded before the failure.
        /// </summary>
        private SyncNode GetLastTimeFiles()
        {
            SyncNode root = null;

            try
            {
                string xmlFile = GetFileXML();
                XPathDocument doc = null;
                XPathNavigator nav = null;

                if (File.Exists(xmlFile))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTD processing is prohibited and no resolver is set, so the reader follows
                    // no DTD or external references in files.xml.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(xmlFile, readerSettings))
                        doc = new XPathDocument(reader);
                    nav = doc.CreateNavigator();
                }

                if (nav != null)
                {
                    XPathNodeIterator it = nav.Select("/N");
                    // '/N' matches at most the document element, so the loop reads one node and
                    // stops.
                    if (it != null && it.Count > 0)
                    {
                        while (it.MoveNext())
                        {
                            XPathNavigator node = it.Current;
                            string path = node.GetAttribute("Path", string.Empty);
                            bool isFile = bool.Parse(node.GetAttribute("IsFile", string.Empty));
                            string lastHash = node.GetAttribute("LastHash", string.Empty);
                            string lastModified = node.GetAttribute("LastModified", string.Empty);

                            root = new SyncNode(path, isFile, null);
                            root.LastSyncVersion = new SyncVersion(lastHash, lastModified);
                            LoadChildren(node, root);
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.Warning("SyncTreeDB, Error when load the file...", ex);
            } 

            return root;
        }

        /// <summary>
        /// Builds a SyncNode under node for each N child of the XML node and recurses into it, so
        /// the tree mirrors the nesting in files.xml, depth first and in document order. State is
        /// required: a missing or unknown name makes Enum.Parse throw, which aborts the load in
        /// GetLastTimeFiles. Names are matched case-insensitively.
        /// </summary>
        private void LoadChildren(XPathNavigator nav, SyncNode node)
        {
            XPathNodeIterator it = nav.SelectChildren("N", string.Empty);
            while (it.MoveNext())
            {
                XPathNavigator currentNode = it.Current;
                string path = currentNode.GetAttribute("Path", string.Empty);
                bool isFile = bool.Parse(currentNode.GetAttribute("IsFile", string.Empty));
                SyncNode subSyncNode = new SyncNode(path, isFile, node);

                // state
                string stateName = currentNode.GetAttribute("State", string.Empty);
                subSyncNode.State = (TaskState)Enum.Parse(typeof(TaskState), stateName, true);

                // action
                string actionName = currentNode.GetAttribute("Action", string.Empty);
                // An empty Action leaves the property at its default, SyncAction.Unknown.
                if (!string.IsNullOrEmpty(actionName))
                    subSyncNode.Action = (SyncAction)Enum.Parse(typeof(SyncAction), actionName, true);

                string lastHash = currentNode.GetAttribute("LastHash", string.Empty);
                string lastModified = currentNode.GetAttribute("LastModified", string.Empty);
                // Unlike the root, a child gets a LastSyncVersion only when both LastHash and
                // LastModified are non-empty.
                if (!string.IsNullOrEmpty(lastHash) && !string.IsNullOrEmpty(lastModified))
                {
                    subSyncNode.LastSyncVersion = new SyncVersion(lastHash, lastModified);
                }

                // last local modified time
                string ticksStr = currentNode.GetAttribute("LastLocal", string.Empty);
                // LastLocal is normally the tick count written by WriteNode2, so "0" yields
                // DateTime.MinValue. Text that is not a long falls back to DateTime.Parse, which
                // throws on unparseable text and aborts the load.
                if (!string.IsNullOrEmpty(ticksStr))
                {
                    long ticks = 0;
                    if (long.TryParse(ticksStr, out ticks))
                        subSyncNode.LastLocalModifiedTime = new DateTime(ticks);
                    else
                        subSyncNode.LastLocalModifiedTime = DateTime.Parse(ticksStr);
                }


                // last local file size
                ticksStr = currentNode.GetAttribute("LS", string.Empty);
                // An LS value that is missing or not a long leaves the size at 0.
                if (!string.IsNullOrEmpty(ticksStr))
                {
                    long size = 0;
                    if (long.TryParse(ticksStr, out size))
                        subSyncNode.LastLocalFileSize = size;
                    else
                        subSyncNode.LastLocalFileSize = 0;
                }

                lastHash = currentNode.GetAttribute("NextHash", string.Empty);
                lastModified = currentNode.GetAttribute("NextModified", string.Empty);
                // NextVersion needs only NextHash; NextModified may be empty and is kept as an
                // empty string.
                if (!string.IsNullOrEmpty(lastHash))
                {
                    subSyncNode.NextVersion = new SyncVersion(lastHash, lastModified);
                }
                
                // AddChild reassigns the same parent and appends, so children keep the order they
                // have in the file.
                node.AddChild(subSyncNode);

                LoadChildren(currentNode, subSyncNode);
            }
        }

        private void WriteToFile()
        {
            string fileXml = GetFileXML();

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "N", string.Empty);
                XmlNode writingNode = doc.AppendChild(rootNode);

                lock (m_fileLocker)
                {
                    SyncNode syncNode = m_adapter.RootNode;

                    XmlAttribute attr = doc.CreateAttribute("Path");
                    attr.Value = syncNode.LogicalPath;
                    writingNode.Attributes.Append(attr);

                    attr = doc.CreateAttribute("IsFile");
                    attr.Value = syncNode.IsFile.ToString();
                    writingNode.Attributes.Append(attr);

                    if (syncNode.LastSyncVersion != null)
                    {
                        attr = doc.CreateAttribute("LastHash");
                        attr.Value = syncNode.LastSyncVersion.HashValue;
                        writingNode.Attributes.Append(attr);

                        attr = doc.CreateAttribute("LastModified");
                        attr.Value = syncNode.LastSyncVersion.ModifiedDateTime;
                        writingNode.Attributes.Append(attr);
                    }

                    WriteNode(doc, writingNode, syncNode);
                }

                using (FileStream fileStream = new FileStream(fileXml, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    doc.Save(fileStream);
                }
            }
            catch (Exception ex)
            {
                Trace.Information("Error when writing xml file ", ex);
            }
        }
  

        /// <summary>
        /// Streams the adapter's tree into files.xml: the root N element carries Path, IsFile and,
        /// when present, the last sync version, and WriteNode2 nests everything below it. The file
        /// is truncated on open, other handles may only read it during the write, and m_fileLocker
        /// is held throughout. Errors are logged at information level and are not rethrown to Work.
        /// </summary>
        private void WriteToFile2()
        {
            string fileXml = GetFileXML2();

            try
            {
                XmlWriterSettings xwSettings = new XmlWriterSettings();
                xwSettings.Encoding = System.Text.Encoding.UTF8;
                // Makes disposing the writer also close the BufferedStream and, through it, the
                // FileStream, flushing buffered output first.
                xwSettings.CloseOutput = true;

                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "N", string.Empty);
                doc.AppendChild(rootNode);

                lock (m_fileLocker)
                {
                    using (FileStream fileStream = new FileStream(fileXml, FileMode.Create, FileAccess.Write, FileShare.Read))
                    using (XmlWriter xw = XmlWriter.Create(new BufferedStream(fileStream), xwSettings))
                    {
                        xw.WriteStartElement("N");

                        SyncNode syncNode = m_adapter.RootNode;


                        // The root gets no State, LastLocal, LS or Action attributes, so it keeps
                        // default values for those when reloaded.
                        xw.WriteAttributeString("Path", syncNode.LogicalPath);
                        xw.WriteAttributeString("IsFile", syncNode.IsFile.ToString());

                        if (syncNode.LastSyncVersion != null)
                        {
                            xw.WriteAttributeString("LastHash", syncNode.LastSyncVersion.HashValue);
                            xw.WriteAttributeString("LastModified", syncNode.LastSyncVersion.ModifiedDateTime);
                        }

                        WriteNode2(xw, syncNode);

                        xw.WriteEndElement();
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.Information("Error when writing xml file ", ex);
            }
        }

        /// <summary>
        /// Writes one N element per child, in list order: Path, IsFile, State, LastLocal, LS, the
        /// optional last and next versions, and Action by enum name. Only folders are recursed
        /// into, so children under a node marked as a file are not saved. Every attribute name here
        /// must match what LoadChildren reads back.
        /// </summary>
        private void WriteNode2(XmlWriter writer, SyncNode syncNode)
        {
            if (syncNode.Children == null)
                return;

            foreach (SyncNode childSyncNode in syncNode.Children)
            {
                writer.WriteStartElement("N");
                writer.WriteAttributeString("Path", childSyncNode.LogicalPath);
                writer.WriteAttributeString("IsFile", childSyncNode.IsFile.ToString());
                writer.WriteAttributeString("State", childSyncNode.State.ToString());
                // Ticks rather than a formatted date let LoadChildren take its long.TryParse path
                // and restore the exact value.
                writer.WriteAttributeString("LastLocal", childSyncNode.LastLocalModifiedTime.Ticks.ToString());
                writer.WriteAttributeString("LS", childSyncNode.LastLocalFileSize.ToString());

                if (childSyncNode.LastSyncVersion != null)
                {
                    writer.WriteAttributeString("LastHash", childSyncNode.LastSyncVersion.HashValue);
                    writer.WriteAttributeString("LastModified", childSyncNode.LastSyncVersion.ModifiedDateTime);
                }

                if (childSyncNode.NextVersion != null)
                {
                    writer.WriteAttributeString("NextHash", childSyncNode.NextVersion.HashValue);
                    writer.WriteAttributeString("NextModified", childSyncNode.NextVersion.ModifiedDateTime);
                }

                writer.WriteAttributeString("Action", childSyncNode.Action.ToString());

                if (!childSyncNode.IsFile)
                    WriteNode2(writer, childSyncNode);

                writer.WriteEndElement(); //N
            }
        }

        private void WriteNode(XmlDocument doc, XmlNode xmlCurrentNode, SyncNode syncNode)
        {
            if (syncNode.Children == null)
                return;

            foreach (SyncNode childSyncNode in syncNode.Children)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "N", string.Empty);
                XmlAttribute attr = doc.CreateAttribute("Path");
                attr.Value = childSyncNode.LogicalPath;
                node.Attributes.Append(attr);

                attr = doc.CreateAttribute("IsFile");
                attr.Value = childSyncNode.IsFile.ToString();
                node.Attributes.Append(attr);

                attr = doc.CreateAttribute("State");
                attr.Value = childSyncNode.State.ToString();
                node.Attributes.Append(attr);

                attr = doc.CreateAttribute("LastLocal");
                attr.Value = childSyncNode.LastLocalModifiedTime.Ticks.ToString();
                node.Attributes.Append(attr);

                attr = doc.CreateAttribute("LS");
                attr.Value = childSyncNode.LastLocalFileSize.ToString();
                node.Attributes.Append(attr);

                if (childSyncNode.LastSyncVersion != null)
                {
                    attr = doc.CreateAttribute("LastHash");
                    attr.Value = childSyncNode.LastSyncVersion.HashValue;
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("LastModified");
                    attr.Value = childSyncNode.LastSyncVersion.ModifiedDateTime;
                    node.Attributes.Append(attr);
                }

                if (childSyncNode.NextVersion != null)
                {
                    attr = doc.CreateAttribute("NextHash");
                    attr.Value = childSyncNode.NextVersion.HashValue;
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute("NextModified");
                    attr.Value = childSyncNode.NextVersion.ModifiedDateTime;
                    node.Attributes.Append(attr);
                }

                attr = doc.CreateAttribute("Action");
                attr.Value = childSyncNode.Action.ToString();
                node.Attributes.Append(attr);

                xmlCurrentNode.AppendChild(node);

                if (!childSyncNode.IsFile)
                    WriteNode(doc, node, childSyncNode);
            }
        }

        /// <summary>
        /// Rewrites shell.xml as a Root element holding one S element per non-root path known to
        /// the adapter; F holds the local full path and S holds a status code. The path collection
        /// is copied into an array first, so the loop works on a snapshot. Failures are logged and
        /// not rethrown.
        /// </summary>
        private void WriteToShellFile()
        {
            string fileXml = GetShellXML();

            try
            {
                // compose xml
                XmlDocument doc = new XmlDocument();

                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "Root", string.Empty);
                XmlNode writingNode = doc.AppendChild(rootNode);

                int count = m_adapter.LogicalPathCollection.Count;
                string[] logicalPathCollection = new string[count];
                m_adapter.LogicalPathCollection.CopyTo(logicalPathCollection, 0);

                foreach (string logicalPath in logicalPathCollection)
                {
                    SyncNode node = m_adapter.GetNode(logicalPath);

                    // The root node is left out of the status list.
                    if (!node.IsRoot)
                    {
                        rootNode = doc.CreateNode(XmlNodeType.Element, "S", string.Empty);

                        XmlAttribute attr = doc.CreateAttribute("F");
                        attr.Value = Utils.GetLocalFullPathFromLogicalPath(logicalPath);
                        rootNode.Attributes.Append(attr);

                        attr = doc.CreateAttribute("S");

                        // SyncCompleted maps to "0"; Failed and the two upload-size states map to
                        // "2"; every other state, such as Started or Suspended, maps to "1".
                        switch (node.State)
                        {
                            case TaskState.SyncCompleted:
                                attr.Value = "0";
                                break;

                            case TaskState.Failed:
                            case TaskState.UploadSingleFileSize:
                            case TaskState.UploadTotalFileSize:
                                attr.Value = "2";
                                break;

                            default:
                                attr.Value = "1";
                                break;
                        }

                        rootNode.Attributes.Append(attr);

                        writingNode.AppendChild(rootNode);
                    }
                }

                using (FileStream fileStream = new FileStream(fileXml, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    doc.Save(fileStream);
                }
            }
            catch (Exception ex)
            {
                Trace.Error("SyncTreeDB: error writing shell file: {0}", ex);
            }
        }
    }
}
