namespace ElveLor.Update
{
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Tracing;

    public class Download
    {
        public const string UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
        private DownloadProgressEventHandler downloadProgress;
        private DownloadErrorEventHandler downloadError;

        private string m_downloadUrl;
        private string m_destFile;
        private Thread m_thread;
        private ManualResetEvent m_done;
        private bool m_setConnectionLimit;
        private long m_localFileSize;
        private long m_webFileSize;

        /// <summary>
        /// Occurs when [download progress].
        /// </summary>
        public event DownloadProgressEventHandler DownloadProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.downloadProgress += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.downloadProgress -= value; }
        }

        /// <summary>
        /// Occurs when [download error].
        /// </summary>
        public event DownloadErrorEventHandler DownloadError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.downloadError += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.downloadError -= value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Download" /> class.
        /// </summary>
        /// <param name="downloadUrl">The download URL.</param>
        /// <param name="destFile">The name of the destination file which will be created.</param>
        /// <param name="setConnectionLimit">When true, the maximum allowed connections for the service point that manages the HTTP request will be set to 30.</param>
        /// <param name="webFileSize">web file size on server.</param>
        /// <param name="localFileSize">The local file size.</param>
        public Download(string downloadUrl, string destFile, bool setConnectionLimit, long webFileSize, long localFileSize)
        {
            m_downloadUrl = downloadUrl;
            m_destFile = destFile;
            m_setConnectionLimit = setConnectionLimit;
            m_done = new ManualResetEvent(false);
            m_localFileSize = localFileSize;
            m_webFileSize = webFileSize;
        }

        public string DownloadUrl
        {
            get
            {
                return this.m_downloadUrl;
            }
        }

        public string DestinationFile
        {
            get
            {
                return this.m_destFile;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            m_thread = new Thread(new ThreadStart(DownloadFile));
            m_thread.Start();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (this.m_thread != null && this.m_thread.IsAlive)
                {
                    m_thread.Abort();
                    m_thread = null;

                    // Will unblock threads waiting on the ManualResetEvent object
                    m_done.Set();
                }
            }
            catch (Exception ex)
            {
                Trace.Warning("Download - Error in stopping the download thread, url={0}, error={1}", this.m_downloadUrl, ex.Message);
            }
        }

        /// <summary>
        /// cleanup the web response, its stream and the file stream.
        /// </summary>
        /// <param name="requestState">State of the request.</param>
        private void CleanUp(RequestState requestState)
        {
            if (requestState != null)
            {
                try
                {
                    if (requestState.FromStream != null)
                    {
                        requestState.FromStream.Close();
                    }

                    if (requestState.WebResp != null)
                    {
                        requestState.WebResp.Close();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (requestState.ToStream != null)
                    {
                        requestState.ToStream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Raises the download error.
        /// </summary>
        /// <param name="requestState">State of the request.</param>
        /// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
        private void RaiseDownloadError(RequestState requestState, Exception ex)
        {
            CleanUp(requestState);

            // Stop may clear m_thread meanwhile, so it is read once.
            Thread thread = this.m_thread;
            if (this.downloadError != null && thread != null && thread.IsAlive)
            {
                this.downloadError(this, ex);
            }

            // Will unblock threads waiting on the ManualResetEvent object
            m_done.Set();
        }

        /// <summary>
        /// Downloads the file.
        /// </summary>
        private void DownloadFile()
        {
            RequestState requestState = null;
            try
            {
                this.m_done.Reset();

                // Request for file
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(this.m_downloadUrl);
                httpRequest.ProtocolVersion = HttpVersion.Version10;
                httpRequest.UserAgent = UserAgent;

                if (this.m_localFileSize > 0)
                {
                    httpRequest.AddRange(this.m_localFileSize);
                }

                httpRequest.Timeout = 30 * 1000; // 30 seconds timeout

                if (this.m_setConnectionLimit)
                {
                    if (httpRequest.ServicePoint != null)
                    {
                        httpRequest.ServicePoint.ConnectionLimit = 30;
                    }
                }

                FileStream fs = new FileStream(this.m_destFile, FileMode.Append, FileAccess.Write);
                requestState = new RequestState(httpRequest, fs);

                // retry for three times to get the web response that has content so the file size can be correctly retrieved.
                int retryCount = 3;
                long contentLength = 0;

                WebResponse webResponse = httpRequest.GetResponse();
                requestState.WebResp = webResponse;
                contentLength = webResponse.ContentLength;
                while (webResponse.ContentLength < 0)
                {
                    if (retryCount == 0)
                    {
                        break;
                    }

                    requestState.WebResp = webResponse = httpRequest.GetResponse();
                    contentLength = webResponse.ContentLength;

                    if (contentLength > 0)
                    {
                        break;
                    }

                    retryCount--;
                    Thread.Sleep(1000);
                }

                requestState.TotalBytes = m_webFileSize;

                // if failed to get content length from the web response, use the file length retrieved at check software update time.
                if (contentLength <= 0)
                {
                    Tracing.Trace.Information("Download - Total number of bytes invalid. {0}, url={1}. Use the length from previous check {2}", contentLength, requestState.WebReq.RequestUri, this.m_webFileSize);
                    requestState.TotalBytesToDownload = m_webFileSize - m_localFileSize;
                }
                else
                {
                    requestState.TotalBytesToDownload = contentLength;
                }

                requestState.StartTime = DateTime.Now;
                Trace.Information("Download - Total number of bytes is {0}, url={1}", requestState.TotalBytes, requestState.WebReq.RequestUri);

                // Get Response and dataStream to receive data until complete
                Stream readStream = webResponse.GetResponseStream();
                requestState.FromStream = readStream;

                // Begin reading content asynchronously
                readStream.BeginRead(requestState.DataBuffer, 0, RequestState.BUFFER_SIZE, ReadCallBack, requestState);

                // The ManualResetEvent blocks the calling thread until a set call is issued
                this.m_done.WaitOne();
            }
            catch (ThreadAbortException ex)
            {
                this.RaiseDownloadError(requestState, ex);
            }
            catch (Exception ex)
            {
                this.RaiseDownloadError(requestState, ex);
            }
        }

        /// <summary>
        /// read call back.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void ReadCallBack(IAsyncResult asyncResult)
        {
            RequestState requestState = (RequestState)asyncResult.AsyncState;
            Stream readStream = requestState.FromStream;

            try
            {
                // retrieve the data by calling EndRead.
                if (readStream == null)
                {
                    return;
                }

                int bytesRead = readStream.EndRead(asyncResult);
                while (bytesRead > 0)
                {
                    try
                    {
                        requestState.ToStream.Write(requestState.DataBuffer, 0, bytesRead);
                        requestState.ToStream.Flush();
                        requestState.ReceviedBytes += bytesRead;

                        // calculate the rate
                        TimeSpan elapsed = DateTime.Now - requestState.StartTime;
                        double rate = 0;
                        if (elapsed.TotalSeconds > 2)
                        {
                            rate = (Convert.ToDouble(requestState.ReceviedBytes) / 1024) / elapsed.TotalSeconds;
                        }
                        
                        if (requestState.ReceviedBytes == requestState.TotalBytesToDownload)
                        {
                            requestState.ToStream.Close();
                            requestState.ToStream = null;
                        }

                        if (this.downloadProgress != null)
                        {
                            this.downloadProgress(this, requestState.ReceviedBytes + this.m_localFileSize, requestState.TotalBytes, rate);
                        }

                        if (readStream.CanTimeout)
                        {
                            readStream.ReadTimeout = 120000;
                        }

                        bytesRead = readStream.Read(requestState.DataBuffer, 0, RequestState.BUFFER_SIZE);
                    }
                    catch (Exception ex)
                    {
                        RaiseDownloadError(requestState, ex);
                        m_done.Set();
                        return;
                    }
                }

                readStream.Close();
                if (requestState.ToStream != null)
                {
                    requestState.ToStream.Close();
                    requestState.ToStream = null;
                }

                if (requestState.ReceviedBytes < requestState.TotalBytesToDownload)
                {
                    RaiseDownloadError(requestState, new Exception("cannot receive the whole file, show internet access problem"));
                    return;
                }

                m_done.Set();
            }
            catch (WebException ex)
            {
                Thread thread = m_thread;
                if (thread != null && thread.IsAlive)
                {
                    RaiseDownloadError(requestState, ex);
                }
            }
            catch (Exception ex)
            {
                Thread thread = m_thread;
                if (thread != null && thread.IsAlive)
                {
                    RaiseDownloadError(requestState, ex);
                }
            }
        }
    }

    /// <summary>
    /// Represents the method that ws called in events of Progress when downloading.
    /// </summary>
    /// <param name="sender">Work object.</param>
    /// <param name="receviedBytes">Bytes transfered totally.</param>
    /// <param name="totalBytes">Total bytes transfered.</param>
    /// <param name="rate">Bytes trasfered per second.</param>
    public delegate void DownloadProgressEventHandler(object sender, long receviedBytes, long totalBytes, double rate);

    /// <summary>
    /// Represents the method that will handle to progress for downloading or uploading files in %.
    /// </summary>
    /// <param name="sender">Work object</param>
    /// <param name="percentage">Percentage</param>
    public delegate void DownloadProgressHandler(object sender, double percentage);

    #region DownloadParameter struct

    /// <summary>
    /// Groups the local and remote file sizes with the server reply so one value can be handed
    /// around during an update. As a struct it is copied on assignment, so changes to a copy do not
    /// reach the caller's value.
    /// </summary>
    public struct DownloadParameter
    {
        /// <summary>
        /// Size of the file already held locally; left unset it defaults to zero.
        /// </summary>
        public long LocalFileSize;
        /// <summary>
        /// Size of the same file as reported by the server.
        /// </summary>
        public long WebFileSize;
        public UpdateResponse Response;
    }

    #endregion
}
