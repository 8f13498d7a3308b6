/*
 * Declares the callback shape for reporting a download failure along with its exception.
 */
using System;

namespace ElveLor.Update {
    public delegate void DownloadErrorEventHandler(object sender, Exception ex);
}
