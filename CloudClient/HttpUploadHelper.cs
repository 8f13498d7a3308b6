/*
 * Builds a multipart/form-data POST in memory from form fields and file streams, sends it on the
 * given request and returns the server's reply. Upload writes every field part, then every file
 * part, then the closing boundary line, all through Write, which encodes text as UTF-8. The whole
 * body is buffered first so its length is known before the request stream is opened. UploadFile
 * keeps only the name part of the path it is given.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace CloudClient
{
    /// <summary>
    /// One file part of a multipart upload.
    /// </summary>
    public class UploadFile
    {
        public UploadFile(Stream data, string fileName)
        {
            Data = data;
            // Path.GetFileName drops any folder part, so "C:\docs\a.txt" becomes "a.txt" in the
            // part header.
            FileName = Path.GetFileName(fileName);
        }

        public Stream Data { get; private set; }
        public string FileName { get; private set; }
    }

    public static class HttpUploadHelper
    {
        /// <summary>
        /// POSTs the form fields and the files as multipart/form-data and returns the reply.
        /// </summary>
        public static HttpWebResponse Upload(HttpWebRequest request, UploadFile[] files, NameValueCollection form)
        {
            // Every part opens with "--" plus this boundary, and the body ends with "--" plus it
            // plus "--".
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            using (MemoryStream body = new MemoryStream())
            {
                foreach (string name in form.AllKeys)
                {
                    Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, name, form[name]));
                }
                foreach (UploadFile file in files)
                {
                    Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, file.FileName));
                    // CopyTo reads from the stream's current position to its end; the stream is
                    // neither rewound nor closed here.
                    file.Data.CopyTo(body);
                    Write(body, "\r\n");
                }
                Write(body, "--" + boundary + "--\r\n");

                // ContentLength has to be set before GetRequestStream is called, which is why the
                // body is built in a MemoryStream first.
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    body.WriteTo(requestStream);
                }
            }
            return (HttpWebResponse)request.GetResponse();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
