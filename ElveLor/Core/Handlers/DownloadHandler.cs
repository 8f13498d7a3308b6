using System;

using ElveLor.Core.Hierachy;
using ElveLor.Core.Controllers;

using Tracing;

using ElveLor.WebEngine;


namespace ElveLor.Core.Handlers
{
    /// <summary>
    /// Marks itself as the Download handler type, but refuses Do; the type is still used to look
    /// the handler up.
    /// </summary>
    internal class DownloadHandler :BaseHandler
    {
        public DownloadHandler()
            : base()
        {
            m_type = HandlerType.Download;
        }

        /// <summary>
        /// Not supported: downloads are handled by the download controller only
        /// </summary>
        public override HandlerErrorCode Do(FileChange fc, params object[] additional)
        {
            // we don't want to do download on our own
            // callers have to use the download controller (a uniform framework to handle download actions) directly
            throw new NotSupportedException("Do in DownloadHandler not supported. Call DownloadController directly");
        }
    }
}
