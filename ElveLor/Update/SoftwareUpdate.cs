/*
 * Checks a server for a newer client installer on a background thread, downloads it on request and
 * opens it only after its MD5 hash matches. Callers take the single instance from GetInstance,
 * subscribe to SoftwareUpdateEvent and call Start. Update then fetches the message list and the
 * version record and reports NoUpdate, NoInternet, FoundOnWeb or FoundInLocal. After FoundOnWeb,
 * DownloadSoftwareUpdate starts a Download on another thread; that download reports progress and
 * records the finished file in LatestUpdate.txt. InstallTheUpdateFiles opens the verified file.
 * The static fields carry state between these steps.
 */
namespace ElveLor.Update
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Threading;
    using ElveLor.Configuration;
    using Tracing;

    public class SoftwareUpdate
    {
        /// <summary>
        /// Shared by Update, DownloadSoftwareUpdate, InstallTheUpdateFiles and DownloadProgress. It
        /// is null until a check has run, and IsForceUpgrade reads false while it is null.
        /// </summary>
        private static UpdateResponse m_myResponse = null;

        /// <summary>
        /// Path of the installer to verify and open. Update sets it when it reuses a recorded local
        /// file, and DownloadFile sets it before a new download.
        /// </summary>
        private static string newFilePath = null;

        /// <summary>
        /// Unknown until a download reports; DownloadProgress moves it to Downloading and then
        /// Downloaded, and DownloadError or a missing file name moves it to Error.
        /// </summary>
        public enum DownloadState
        {
            Unknown = 0,
            Downloading,
            Downloaded,
            Error
        }

        private SoftwareUpdateEventHandler softwareUpdateEvent;

        private DownloadProgressHandler downloadProgressEvent;

        /// <summary>
        /// Subscriptions are made under a lock on the instance. Update and DownloadFile raise this
        /// event on their own threads, so handlers must not assume the caller's thread.
        /// </summary>
        public event SoftwareUpdateEventHandler SoftwareUpdateEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.softwareUpdateEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.softwareUpdateEvent -= value; }
        }

        public event DownloadProgressHandler DownloadProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.downloadProgressEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.downloadProgressEvent -= value; }
        }

        /// <summary>
        /// Stays -1 until a check has asked the server for the installer's size. A value of 0
        /// afterwards means the size could not be read or no newer version exists.
        /// </summary>
        private long m_updateWebFileLength = -1;
        private string m_updateVersion;
        private static Download m_downloader;

        private DownloadState m_downloadState = DownloadState.Unknown;

        private static SoftwareUpdate m_softwareUpdate = null;

        private Thread m_downloadThread = null;
        private Thread m_checkThread = null;
        /// <summary>
        /// Copied from the server's interval value during a check; it stays 0 if the check ends
        /// before reaching that point.
        /// </summary>
        private int m_checkInterval = 0;

        /// <summary>
        /// Get the singleton object
        /// </summary>
        /// <returns></returns>
        public static SoftwareUpdate GetInstance()
        {
            // Creates the instance on the first call and returns the same one after that. The
            // constructor is private, so this is the only way to obtain an instance.
            if (m_softwareUpdate == null)
            {
                m_softwareUpdate = new SoftwareUpdate();
            }

            return m_softwareUpdate;
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SoftwareUpdate" /> class.
        /// </summary>
        private SoftwareUpdate()
        {
        }

        /// <summary>
        /// Gets current client version, defined in AssemblyVersion element in AssemblyInfo file
        /// </summary>
        private string CurrentVersion
        {
            get
            {
                // Reads the entry assembly, so this is the version of the running executable.
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        private string UpdatePath
        {
            get
            {
                // Creates the Update folder under the application settings directory on any read
                // where it is missing, so callers can write into it directly.
                string directory = Folders.GetApplicationSettingsDirectory();
                string updatePath = Path.Combine(directory, "Update");

                if (!Directory.Exists(updatePath))
                {
                    Directory.CreateDirectory(updatePath);
                }

                return updatePath;
            }
        }

        /// <summary>
        /// Gets the update record.
        /// </summary>
        /// <value>The update record.</value>
        private string UpdateRecord
        {
            get
            {
                // DownloadProgress writes this record when a download completes, with the file
                // name, the force-upgrade flag and the MD5 hash on separate lines.
                // GetLocalLatestUpdateFile reads only the first line.
                return Path.Combine(this.UpdatePath, "LatestUpdate.txt");
            }
        }


        public DownloadState State
        {
            get
            {
                return m_downloadState;
            }
        }

        /// <summary>
        /// Gets the update web file length.
        /// </summary>
        /// <value>The length of the update web file.</value>
        public long UpdateWebFileLength
        {
            get
            {
                return m_updateWebFileLength;
            }
        }

        /// <summary>
        /// False before any check, and false when the server's forceupgrade value is not Y.
        /// </summary>
        public bool IsForceUpgrade
        {
            get
            {
                return (m_myResponse != null && m_myResponse.IsForceUpgrade);
            }
        }

        public int CheckInterval
        {
            get
            {
                return m_checkInterval;
            }
        }

        /// <summary>
        /// Set this before Start. Update passes it to both MessageList and Request to choose
        /// between their two server addresses.
        /// </summary>
        public static bool IsUAT
        {
            private get;
            set;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Each call runs Update on a new thread, and its results arrive only through
            // SoftwareUpdateEvent.
            m_checkThread = new Thread(new ThreadStart(Update));
            m_checkThread.Name = "SoftwareUpdateThread";
            m_checkThread.Start();
        }

        /// <summary>
        /// Check for software update.
        /// </summary>
        private void Update()
        {
            // download message list first
            try
            {
                // The message list is fetched first. Its failures are only traced, so they never
                // stop the version check.
                MessageList messageList = new MessageList();
                messageList.IsUAT = SoftwareUpdate.IsUAT;
                messageList.GetMessageList();
            }
            catch (Exception e)
            {
                Tracing.Trace.Error("Failed to get message list", e);
            }

            try
            {
                PortableExecutableKinds p = PortableExecutableKinds.Required32Bit;
                ImageFileMachine i = ImageFileMachine.I386;
                // GetPEKind overwrites both placeholder values with this module's real kind, which
                // decides whether the x86 or x64 build is requested.
                this.GetType().Module.GetPEKind(out p, out i);

                m_myResponse = Request.SendSoftwareUpdateRequest(p, null, null, SoftwareUpdate.IsUAT);
                // A reply with a non-zero result code keeps Effective at its default of false and
                // is reported as NoUpdate. An empty reply leaves m_myResponse null, so reading
                // Effective throws and the catch below reports NoInternet.
                if (!m_myResponse.Effective)
                {
                    if (this.softwareUpdateEvent != null)
                    {
                        this.softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure in this block, including XML parse errors, is reported as NoInternet
                // with the exception attached.
                Tracing.Trace.Error("Error when check software update..", ex);
                if (this.softwareUpdateEvent != null)
                {
                    this.softwareUpdateEvent(this, SoftwareUpdateState.NoInternet, ex);
                }

                return;
            }

            try
            {
                FileVersionInfo localUpdateFile = this.GetLocalLatestUpdateFile();
                // A reply without a version or a URL cannot lead to a download, so it is reported
                // as NoUpdate.
                if (m_myResponse == null
                    || m_myResponse.Version == null || m_myResponse.Version.Length == 0
                    || m_myResponse.Url == null || m_myResponse.Url.Length == 0)
                {
                    if (this.softwareUpdateEvent != null)
                    {
                        this.softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                    }

                    return;
                }

                // First case: the installer named in LatestUpdate.txt has the same version that
                // the server offers. If its FileVersion is null, IsVersionEqual returns false and
                // the else branch runs instead.
                if (localUpdateFile != null && this.IsVersionEqual(m_myResponse.Version, localUpdateFile.FileVersion))
                {
                    m_checkInterval = m_myResponse.IntervalInSecond;
                    // A matching local file is still ignored when the offered version is not newer
                    // than the running one.
                    if (!this.IsVersionNewer(m_myResponse.Version))
                    {
                        if (this.softwareUpdateEvent != null)
                        {
                            this.softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                        }

                        return;
                    }
                    else
                    {
                        // Points newFilePath at the recorded installer so that
                        // InstallTheUpdateFiles can open it without a new download.
                        newFilePath = localUpdateFile.FileName;
                        // The web size is used to judge whether the local file is complete; a
                        // local file of equal length is then checked against the server's MD5.
                        m_updateWebFileLength = this.GetUpdateFileSize(m_myResponse.Url);

                        FileInfo localFile = new FileInfo(newFilePath);
                        // FileInfo.Length throws if the file has disappeared since the record was
                        // read, and the catch then reports NoInternet.
                        long localFileLength = localFile.Length;

                        // the size is retrieved, the file downloaded good.
                        if (m_updateWebFileLength > 0)
                        {
                            // the more updated version file exists, and it is downloaded already.
                            if (localFileLength == m_updateWebFileLength)
                            {
                                // check MD5; a file that does not match is downloaded again.
                                string md5 = this.GetFileMD5(newFilePath);
                                if (softwareUpdateEvent != null)
                                {
                                    // GetFileMD5 returns lower-case hex, so the server value is
                                    // compared while ignoring case. FoundInLocal lets the existing
                                    // file be installed directly.
                                    softwareUpdateEvent(this, 0 == string.Compare(md5, m_myResponse.MD5Hash, StringComparison.OrdinalIgnoreCase) ? SoftwareUpdateState.FoundInLocal : SoftwareUpdateState.FoundOnWeb, null);
                                }
                            }
                            else if (softwareUpdateEvent != null)
                            {
                                // A different length means a partial or different file, so the
                                // installer is fetched again.
                                softwareUpdateEvent(this, SoftwareUpdateState.FoundOnWeb, null);
                            }
                        }
                        else if (softwareUpdateEvent != null)
                        {
                            softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                        }

                        return;
                    }
                }
                else
                {
                    if (localUpdateFile == null)
                    {
                        // Second case: there is no usable record or file, so the result depends
                        // only on the offered version and on whether the server reports a size.
                        m_checkInterval = m_myResponse.IntervalInSecond;
                        // check may client version, if greater than current version, download the latest client version
                        if (!this.IsVersionNewer(m_myResponse.Version))
                        {
                            if (this.softwareUpdateEvent != null)
                            {
                                this.softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                            }

                            return;
                        }
                        else
                        {
                            // check Update Url
                            m_updateWebFileLength = this.GetUpdateFileSize(m_myResponse.Url);

                            // the file length length retrieved, begin to download.
                            if (m_updateWebFileLength > 0)
                            {
                                if (softwareUpdateEvent != null)
                                {
                                    softwareUpdateEvent(this, SoftwareUpdateState.FoundOnWeb, null);
                                }
                            }
                            else if (softwareUpdateEvent != null)
                            {
                                softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                            }
                        }

                        return;

                    }
                    else
                    {
                        m_checkInterval = m_myResponse.IntervalInSecond;
                        // Third case: a local file exists but for another version. The size
                        // request is skipped when the offered version is not newer, which leaves 0
                        // and leads to NoUpdate.
                        m_updateWebFileLength = this.IsVersionNewer(m_myResponse.Version) ? this.GetUpdateFileSize(m_myResponse.Url) : 0;

                        // the file length length retrieved, begin to download.
                        if (m_updateWebFileLength > 0)
                        {
                            if (softwareUpdateEvent != null)
                            {
                                softwareUpdateEvent(this, SoftwareUpdateState.FoundOnWeb, null);
                            }
                        }
                        else if (softwareUpdateEvent != null)
                        {
                            softwareUpdateEvent(this, SoftwareUpdateState.NoUpdate, null);
                        }

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed version strings, file errors and network errors from this block all
                // end here and are reported as NoInternet.
                Tracing.Trace.Error("Error when check software update 2..", ex);
                if (this.softwareUpdateEvent != null)
                {
                    this.softwareUpdateEvent(this, SoftwareUpdateState.NoInternet, ex);
                }
            }
        }

        /// <summary>
        /// Check whether the remote version is newer than the current one.
        /// </summary>
        /// <param name="versionString"></param>
        /// <returns></returns>
        private bool IsVersionNewer(string versionString)
        {
            Version currentVersion = Assembly.GetCallingAssembly().GetName().Version;

            // remove the possible leading and tailing " in the string.
            string normalizedVersionString = versionString;
            if (!string.IsNullOrEmpty(versionString))
            {
                normalizedVersionString = versionString.Trim();
                normalizedVersionString = normalizedVersionString.TrimEnd(new char[] { '\"' });
            }

            // A null, empty or malformed string makes the Version constructor throw; Update
            // catches that and reports NoInternet.
            Version v = new Version(normalizedVersionString);

            if (currentVersion.CompareTo(v) < 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// determine if two version strings are equal.
        /// </summary>
        /// <param name="versionString1"></param>
        /// <param name="versionString2"></param>
        /// <returns></returns>
        private bool IsVersionEqual(string versionString1, string versionString2)
        {
            string normalizedVersionString1 = versionString1;
            if (!string.IsNullOrEmpty(versionString1))
            {
                normalizedVersionString1 = versionString1.Trim();
                normalizedVersionString1 = normalizedVersionString1.TrimEnd(new char[] { '\"' });
            }

            string normalizedVersionString2 = versionString2;
            if (!string.IsNullOrEmpty(versionString2))
            {
                normalizedVersionString2 = versionString2.Trim();
                normalizedVersionString2 = normalizedVersionString2.TrimEnd(new char[] { '\"' });
            }

            // Only null inputs return false here. Empty or malformed strings reach the Version
            // constructor, which throws.
            if (normalizedVersionString1 == null || normalizedVersionString2 == null)
            {
                return false;
            }

            Version v1 = new Version(normalizedVersionString1);
            Version v2 = new Version(normalizedVersionString2);

            // Version comparison treats missing components as lower, so "1.2" and "1.2.0" are not
            // equal.
            if (v1.CompareTo(v2) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Invoked by the UI when user agree to download updated software
        /// </summary>
        public void DownloadSoftwareUpdate()
        {
            // Call this only after a check has reported FoundOnWeb, because it reads m_myResponse
            // and m_updateWebFileLength as Update left them. A null m_myResponse throws here. The
            // download always starts from zero local bytes.
            long localFileSize = 0;
            long webFileSize = m_updateWebFileLength;

            m_updateVersion = m_myResponse.Version;
            m_downloadThread = new Thread(new ParameterizedThreadStart(DownloadFile));

            DownloadParameter parameter = new DownloadParameter()
            {
                WebFileSize = webFileSize,
                LocalFileSize = localFileSize,
                Response = m_myResponse
            };
            // DownloadFile runs on a new thread so that this method returns at once; progress and
            // errors arrive through the events.
            m_downloadThread.Start(parameter);
        }

        public void Stop()
        {
            try
            {
                // Any exception from stopping is traced as a warning and not rethrown.
                this.StopCheck();
                this.StopDownload();
            }
            catch (Exception e)
            {
                Tracing.Trace.Warning("error when stop download the software.", e);
            }
        }

        /// <summary>
        /// Installs the update files.
        /// </summary>
        public void InstallTheUpdateFiles()
        {
            try
            {
                // The file at newFilePath is hashed before anything is opened. A missing file
                // hashes to an empty string and is refused.
                string md5 = this.GetFileMD5(newFilePath);
                if (m_myResponse == null
                    || string.IsNullOrEmpty(md5)
                    || !string.Equals(md5, m_myResponse.MD5Hash, StringComparison.OrdinalIgnoreCase))
                {
                    Tracing.Trace.Warning("Software update file {0} does not match the expected MD5 hash", newFilePath);
                    return;
                }

                // This is reached only when the file's hash equals the server's value, ignoring
                // case.
                Shell.Open(newFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// start download file.
        /// </summary>
        /// <param name="parameterObject"></param>
        private void DownloadFile(object parameterObject)
        {
            DownloadParameter parameter = (DownloadParameter)parameterObject;
            UpdateResponse response = parameter.Response;
            // GetFilename sends a separate request only to read Content-Disposition. An empty name
            // takes the DownloadFailed branch below.
            string filename = GetFilename(response.Url);

            // the file is kept in the update folder: a name such as ".." would leave it.
            if (!string.IsNullOrEmpty(filename) && Path.GetDirectoryName(Path.GetFullPath(Path.Combine(UpdatePath, filename))) == Path.GetFullPath(UpdatePath))
            {
                newFilePath = Path.Combine(UpdatePath, filename);

                // clean up the file first before start the downloading.
                if (File.Exists(newFilePath))
                {
                    // A file left earlier under the same name is removed, so the download starts
                    // from an empty file, which matches the zero local size given to Download.
                    File.Delete(newFilePath);
                }

                // The downloader is kept in the static m_downloader so that StopDownload and
                // DownloadError can reach it.
                m_downloader = new Download(response.Url, newFilePath, false, parameter.WebFileSize, parameter.LocalFileSize);

                // register the download events
                m_downloader.DownloadProgress += this.DownloadProgress;
                // These handlers update State, forward progress, and write the record when the
                // download finishes, or report the failure.
                m_downloader.DownloadError += this.DownloadError;

                // start the download file.
                m_downloader.Start();
            }
            else
            {
                // Setting Error lets callers that poll State see the failure without listening to
                // the event.
                m_downloadState = DownloadState.Error;
                if (this.softwareUpdateEvent != null)
                {
                    this.softwareUpdateEvent(this, SoftwareUpdateState.DownloadFailed, new WebException("No file name for the software update at " + response.Url));
                }
            }
        }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <returns></returns>
        private string GetFilename(string url)
        {
            string filename = string.Empty;
            try
            {
                // Only WebException is swallowed, which returns the empty name; any other
                // exception leaves the method.
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                // Sends an HTTP/1.0 GET with a 5-second timeout and the downloader's user agent,
                // and reads only the headers.
                httpRequest.ProtocolVersion = HttpVersion.Version10;
                httpRequest.Timeout = 5000; // 5 seconds
                httpRequest.Method = "GET";
                httpRequest.UserAgent = Download.UserAgent;

                using (WebResponse httpResponse = httpRequest.GetResponse())
                {
                    string cdValue = httpResponse.Headers["Content-Disposition"];
                    if (!string.IsNullOrEmpty(cdValue))
                    {
                        // Content-Disposition: attachment; filename="ElveLor-2.3.21.5-Installer.exe"; 
                        int fileNameIndex = cdValue.IndexOf("filename");
                        // Index 0 is not accepted, so the header must have text before "filename",
                        // as in the usual attachment; filename=... form.
                        if (fileNameIndex > 0)
                        {
                            string fname = cdValue.Substring(fileNameIndex + "filename".Length);

                            int quoteIndex = fname.IndexOf('"');
                            int lastQuoteIndex = fname.LastIndexOf('"');
                            // With quotes, the text between the first and the last quote is taken,
                            // so ="a.exe" gives a.exe. Without quotes, the text up to the next ';'
                            // is trimmed of spaces and '=', so =a.exe; size=5 also gives a.exe.
                            fname = quoteIndex < lastQuoteIndex ? fname.Substring(quoteIndex + 1, lastQuoteIndex - quoteIndex - 1) : fname.Split(';')[0].Trim(' ', '=');

                            // only the name: directory parts from the server are dropped.
                            filename = Path.GetFileName(fname);
                        }
                    }
                }
            }
            catch (WebException)
            {
            }

            return filename;
        }

        /// <summary>
        /// Determines whether the current process is admin user.
        /// </summary>
        /// <returns></returns>
        private bool IsAdminUser()
        {
            // Any failure while reading the Windows identity counts as not admin.
            bool isAdmin = false;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                isAdmin = false;
            }

            return isAdmin;
        }

        /// <summary>
        /// Gets the local latest update file.
        /// </summary>
        /// <returns></returns>
        private FileVersionInfo GetLocalLatestUpdateFile()
        {
            if (File.Exists(this.UpdateRecord))
            {
                using (StreamReader reader = new StreamReader(this.UpdateRecord))
                {
                    // Only the first line, the file name written by DownloadProgress, is used, and
                    // it is resolved inside the update folder. If that file is missing the method
                    // returns null, which Update treats as having no local installer.
                    string line = reader.ReadLine();
                    string filepath = Path.Combine(this.UpdatePath, line);
                    if (File.Exists(filepath))
                    {
                        // The installer's version resource is what Update compares with the
                        // offered version.
                        return FileVersionInfo.GetVersionInfo(filepath);
                    }

                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the upgrade file size.
        /// </summary>
        /// <returns></returns>
        private long GetUpdateFileSize(string url)
        {
            // Returns the server's Content-Length, or 0 when it cannot be read after the retries.
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);

            long contentLength = 0;

            httpRequest.ProtocolVersion = HttpVersion.Version10;
            httpRequest.Timeout = 5000; // 5 seconds
            httpRequest.Method = "GET";
            httpRequest.UserAgent = Download.UserAgent;

            // Makes up to three attempts, 1.5 seconds apart, for as long as the length is 0 or
            // less.
            int retryCount = 3;

            try
            {
                while (contentLength <= 0)
                {
                    if (retryCount == 0)
                    {
                        break;
                    }

                    try
                    {
                        using (WebResponse httpResponse = httpRequest.GetResponse())
                        {
                            if (httpResponse != null)
                            {
                                string contentLengthString = httpResponse.Headers[HttpResponseHeader.ContentLength];
                                // A missing or non-numeric header, or a length too large for int,
                                // makes int.Parse throw a non-web exception. The outer catch turns
                                // that into 0 with no further retries.
                                contentLength = int.Parse(contentLengthString);
                            }
                        }
                    }
                    catch (WebException)
                    {
                    }
                    finally
                    {
                        // Runs after every attempt, whether it succeeded or not, so the loop ends
                        // after three tries. The pause is skipped once a length is known.
                        retryCount--;

                        if (contentLength <= 0)
                        {
                            Thread.Sleep(1500);
                        }
                    }
                }
            }
            catch (Exception)
            {
                contentLength = 0;
            }

            return contentLength;
        }

        private void GetCMSAssemblyAttributes(out string company, out string product)
        {
            string iw_Company = string.Empty;
            string iw_Product = string.Empty;

            // Reads the company and product from this assembly's attributes; each value stays
            // empty when its attribute is absent.
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            object[] customAttributes = thisAssembly.GetCustomAttributes(false);

            if (customAttributes != null)
            {
                foreach (object attString in customAttributes)
                {
                    if (attString is AssemblyCompanyAttribute)
                    {
                        iw_Company = (attString as AssemblyCompanyAttribute).Company;
                    }
                    else if (attString is AssemblyProductAttribute)
                    {
                        iw_Product = (attString as AssemblyProductAttribute).Product;
                    }
                }
            }

            company = iw_Company;
            product = iw_Product;
        }

        /// <summary>
        /// Handles the DownloadProgress event of the DownLoader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="receviedBytes">The recevied bytes.</param>
        /// <param name="totalBytes">The total bytes.</param>
        /// <param name="rate">The rate.</param>
        private void DownloadProgress(object sender, long receviedBytes, long totalBytes, double rate)
        {
            // Progress is a whole-number percentage from integer division: 512 of 2048 bytes gives
            // 25. The totalBytes value comes from the downloader.
            long progress = receviedBytes * 100 / totalBytes;
            // Reaching 100 marks the state as Downloaded before listeners receive the progress
            // value.
            m_downloadState = (progress >= 100) ? DownloadState.Downloaded : DownloadState.Downloading;

            if (this.downloadProgressEvent != null)
            {
                this.downloadProgressEvent(this, progress);
            }

            // Only a report of exactly 100 writes LatestUpdate.txt, replacing any earlier record,
            // so the next check can find and reuse this file.
            if (progress == 100)
            {
                // write to file
                using (StreamWriter writer = new StreamWriter(this.UpdateRecord, false))
                {
                    Download client = sender as Download;
                    string filename = Path.GetFileName(client.DestinationFile);

                    writer.WriteLine(filename);
                    writer.WriteLine(m_myResponse.IsForceUpgrade);
                    writer.WriteLine(m_myResponse.MD5Hash);
                }
            }
        }

        /// <summary>
        /// Handles the DownloadError event of the DownLoader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        private void DownloadError(object sender, Exception ex)
        {
            // Stops the shared downloader before reporting, and sets Error so that State reflects
            // the failure.
            m_downloader.Stop();
            m_downloadState = DownloadState.Error;
            if (this.softwareUpdateEvent != null)
            {
                this.softwareUpdateEvent(this, SoftwareUpdateState.DownloadFailed, ex);
            }
        }

        private void StopCheck()
        {
        }

        private void StopDownload()
        {
            // There is nothing to stop when no download has been started.
            if (m_downloader != null)
            {
                m_downloader.Stop();
            }
        }

        private string GetFileMD5(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }

            try
            {
                // FileShare.ReadWrite allows the file to be hashed even while another handle still
                // has it open for writing.
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    HashAlgorithm algorithm = MD5.Create();
                    // Produces 32 lower-case hex digits without dashes, so hash bytes shown as
                    // 0A-1B become 0a1b. A read failure gives an empty string, which
                    // InstallTheUpdateFiles refuses.
                    return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
            catch (Exception ex)
            {
                Tracing.Trace.Warning("Failed to get MD5 hash for software update file {0}, {1}", fileName, ex.Message);
                return string.Empty;
            }
        }
    }
}
