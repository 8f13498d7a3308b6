/*
 * Bundles one download's request, destination file stream, 102,400-byte read buffer and byte
 * counters so they travel together between download steps. The constructor sets only the buffer,
 * request and destination; the other fields start at their default values.
 */
namespace ElveLor.Update
{
    using System;
    using System.IO;
    using System.Net;

    public class RequestState
    {
        public const int BUFFER_SIZE = 102400; // 100 KB

        public byte[] DataBuffer;
        public long ReceviedBytes;
        public long TotalBytes;
        public long TotalBytesToDownload;
        public FileStream ToStream;
        public Stream FromStream;
        public WebRequest WebReq;
        public WebResponse WebResp;
        public DateTime StartTime;

        public RequestState(WebRequest req, FileStream fs)
        {
            DataBuffer = new byte[BUFFER_SIZE];
            WebReq = req;
            ToStream = fs;
        }
    }
}
