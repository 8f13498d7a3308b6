/*
 * Talks to a fixed cloud storage server whose host, port and scheme switch between a UAT set and a
 * production set through the static IsUat flag. The URL helpers build addresses on that server,
 * and the instance SendRequest and DownloadFile methods route into GetResponseXml, which creates
 * the request through ProxyHttpWebRequest, optionally writes a UTF-8 body and returns the whole
 * reply as a string. GetResponseXml updates the static IsConnectionLost flag, which raises
 * ConnectionStatusChanged only when its value flips; the flag, the event and IsUat are shared by
 * all instances.
 */
using System;
using System.IO;
using System.Net;
using System.Configuration;
using System.Web;

using Tracing;

namespace ElveLor.WebEngine
{
    public class SELRENEXRequest
    {
        /// <summary>
        /// ProxyHttpWebRequest sends this as the User-Agent on each request it creates.
        /// </summary>
        public static readonly string USER_AGENT = "SELRENEX_PC_WIN";
        private static bool isUat = false;
        
        public static string QUERY_CHANNEL
        {
            get
            {
                // Read from the "channeltype" appSettings key on every access; the fallback
                // applies when the key is missing or empty.
                string channelType = ConfigurationManager.AppSettings["channeltype"];
                if (string.IsNullOrEmpty(channelType))
                    channelType = "channel=bbipc";
                return channelType;
            }
        }

        /// <summary>
        /// Prefix of the queries sent to the action page, the same endpoint as QUERY_CHANNEL.
        /// </summary>
        public static string ACTIONPAGE_CHANNEL
        {
            get { return QUERY_CHANNEL; }
        }

        public delegate void ConnectionStatusChangedHandler(bool isConnectionLost);
        public static event ConnectionStatusChangedHandler ConnectionStatusChanged;

        /// <summary>
        /// The URL properties read this on every build, so changing it affects only URLs built
        /// afterwards, not ones already created.
        /// </summary>
        public static bool IsUat
        {
            get { return isUat; }
            set { isUat = value; }
        }
        
        private static int ServerPort
        {
            get
            {
                int serverPort = 0;
                // UAT uses 8080 over http and production uses 443 over https, matching
                // ServerScheme.
                if (IsUat)
                    serverPort = 8080;
                else
                    serverPort = 443;
                return serverPort;
            }
        }

        private static string ServerHost
        {
            get
            {
                string serverHost = string.Empty;
                if (IsUat)
                    serverHost = "storageuat.cloudstore.example";
                else
                    serverHost = "storage.cloudstore.example";
                return serverHost;
            }
        }

        private static string ServerScheme
        {
            get
            {
                if (IsUat)
                    return "http";
                else
                    return "https";
            }
        }

        /// <summary>
        /// Always true, so a cookie container passed in is used whenever it is not null.
        /// </summary>
        public bool IsCookieSupported
        {
            get { return true; }
        }

        public static string UrlEncode(string value)
        {
            return HttpUtility.UrlEncode(value);
        }
        private static string UrlDecode(string value)
        {
            return HttpUtility.UrlDecode(value);
        }

        /// <summary>
        /// GetResponseXml and CreateUploadURL use the "cloud/xml" path as is; CreateDownloadURL
        /// replaces it.
        /// </summary>
        private static UriBuilder CreateUriBuilder()
        {
            UriBuilder builder = new UriBuilder();
            builder.Host = ServerHost;
            builder.Port = ServerPort;
            builder.Path = "cloud/xml";
            builder.Scheme = ServerScheme;

            return builder;
        }
      
        public static Uri CreateDownloadURL(string query)
        {
            UriBuilder builder = CreateUriBuilder();
            builder.Path = "cloud/filedownload";
            // The query text is used unchanged as the URL's query part.
            builder.Query = query;

            return builder.Uri;
        }

        public static Uri CreateUploadURL()
        {
            return CreateUriBuilder().Uri;
        }

        /// <summary>
        /// Starts false, so the first failure raises the event with true, while the first success
        /// raises nothing.
        /// </summary>
        private static bool m_isConnectionLost = false;
        public static bool IsConnectionLost
        {
            get
            {
                return m_isConnectionLost;
            }
            private set
            {
                bool oldValue = m_isConnectionLost;
                m_isConnectionLost = value;
                // Only a real change fires the event, so ten failures in a row raise it once;
                // handlers run on the thread that made the request.
                if (oldValue != m_isConnectionLost && ConnectionStatusChanged != null)
                    ConnectionStatusChanged(m_isConnectionLost);
            }
        }

        /// <summary>
        /// Same server as CreateUriBuilder, but the path is "cloud/pcclienttoken", used only by
        /// SendRequestForTempSession.
        /// </summary>
        private static UriBuilder CreateUriBuilderForTempSession()
        {
            UriBuilder builder = new UriBuilder();
            builder.Host = ServerHost;
            builder.Port = ServerPort;
            builder.Path = "cloud/pcclienttoken";
            builder.Scheme = ServerScheme;

            return builder;
        }

        /// <summary>
        /// Same server, path "cloud/validatepcclient.jsp", used only to build a launch URL.
        /// </summary>
        private static UriBuilder CreateUriBuilderForLaunchCloud()
        {
            UriBuilder builder = new UriBuilder();
            builder.Host = ServerHost;
            builder.Port = ServerPort;
            builder.Path = "cloud/validatepcclient.jsp";
            builder.Scheme = ServerScheme;

            return builder;
        }

        public string SendRequest(string query, CookieContainer cookieContainer)
        {
            return GetResponseXml(query, cookieContainer);
        }

        public string SendRequest(string query)
        {
            return GetResponseXml(query, null);
        }

        /// <summary>
        /// Sends the body with a POST.
        /// </summary>
        public string SendRequest(string query, CookieContainer cookieContainer, string body, string contentType)
        {
            // For example, a body of "<a/>" with content type "text/xml" is posted as its UTF-8
            // bytes.
            return GetResponseXml(query, cookieContainer, body, contentType, "POST");
        }

        /// <summary>
        /// Saves the reply to destFile, replacing it or appending to it.
        /// </summary>
        public void DownloadFile(string query, CookieContainer cookieContainer, string body, string method, bool append, string destFile)
        {
            // The content type is null here, so a request that has a body goes out with a null
            // ContentType.
            string content = GetResponseXml(query, cookieContainer, body, null, method);
            // AppendAllText creates the file if it is missing; WriteAllText overwrites it; both
            // use File's default encoding.
            if (append)
                File.AppendAllText(destFile, content);
            else
                File.WriteAllText(destFile, content);
        }
        
        /// <summary>
        /// Defaults to a GET with no body against the "cloud/xml" path.
        /// </summary>
        private string GetResponseXml(string query, CookieContainer cookieContainer, string body = null, string contentType = null, string method = "GET")
        {
            UriBuilder builder = CreateUriBuilder();
            builder.Query = query;
            
            Uri requestUrl = builder.Uri;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string xmlContent = string.Empty;

            try
            {
                request = ProxyHttpWebRequest.CreateHttpWebRequest(requestUrl);
                if (IsCookieSupported && cookieContainer != null)
                    request.CookieContainer = cookieContainer;
                request.Method = method;
                // The body must be written before GetResponse is called; a null body sends
                // nothing, while an empty string still opens the stream and writes zero bytes.
                if (body != null)
                {
                    byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(body);
                    request.ContentType = contentType;
                    using (Stream requestStream = request.GetRequestStream())
                        requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                }

                response = request.GetResponse() as HttpWebResponse;
                // The flag is cleared only after a response arrives; a timeout, name failure or
                // HTTP error status raises WebException, which sets it to true before the
                // exception is rethrown.
                IsConnectionLost = false;
                using (System.IO.Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        // StreamReader picks the encoding from a byte order mark and otherwise
                        // reads UTF-8.
                        xmlContent = reader.ReadToEnd();
                    }
                }               
            }
            catch (WebException)
            {
                IsConnectionLost = true;
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closing the response frees its connection; it is still null if GetResponse
                // threw.
                if (response != null)
                    response.Close();
            }

            return xmlContent;
        }

        /// <summary>
        /// Works like GetResponseXml but always issues a GET with no body to the token path, and it
        /// never changes IsConnectionLost.
        /// </summary>
        public string SendRequestForTempSession(string query, CookieContainer cookieContainer)
        {
            UriBuilder builder = CreateUriBuilderForTempSession();
            builder.Query = query;

            Uri requestUrl = builder.Uri;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string xmlContent = string.Empty;

            try
            {
                request = ProxyHttpWebRequest.CreateHttpWebRequest(requestUrl);
                if (IsCookieSupported && cookieContainer != null)
                    request.CookieContainer = cookieContainer;

                response = request.GetResponse() as HttpWebResponse;

                using (System.IO.Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        xmlContent = reader.ReadToEnd();
                    }
                }
            }
            catch (WebException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }

            return xmlContent;
        }

        /// <summary>
        /// Only builds the URL; nothing is sent.
        /// </summary>
        public Uri GetFullURLToLaunchCloudWeb(string query)
        {
            UriBuilder builder = CreateUriBuilderForLaunchCloud();
            builder.Query = query;

            return builder.Uri;
        }
    }
}
