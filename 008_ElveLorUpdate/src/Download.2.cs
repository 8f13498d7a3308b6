using System;

namespace ElveLor.Update {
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
