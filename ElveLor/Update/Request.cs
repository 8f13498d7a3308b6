/*
 * Sends HTTP GET requests to the update service, returns the reply as text, and builds the
 * client-version query for the running build's architecture. SendRequest reads the whole body as
 * UTF-8 and URL-decodes it. SendSoftwareUpdateRequest adds the arch parameter, calls SendRequest
 * with an 8-second timeout, and passes any non-empty text to UpdateResponse.Parse.
 */
namespace ElveLor.Update
{
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Web;

    public class Request
    {
        /// <summary>
        /// SendSoftwareUpdateRequest uses SOFTWAREURL when isUAT is true and SOFTWAREURLPROD
        /// otherwise. Both are public static fields, so other code can reassign them.
        /// </summary>
        public static string SOFTWAREURL = "http://uat.storage.example:8080/cloud/xml?channel=bbipc&act=clientversion";
        public static string SOFTWAREURLPROD = "https://storage.example/cloud/xml?channel=bbipc&act=clientversion";

        public Request()
        {
        }
        private static string GetUpdateHost()
        {
            // Returns the "update_host" appSettings value when it is present and non-empty,
            // otherwise SOFTWAREURL.
            string hostUrl = ConfigurationManager.AppSettings.Get("update_host");

            if (hostUrl != null && hostUrl.Length > 0)
            {
                return hostUrl;
            }

            return SOFTWAREURL;
        }

        internal static HttpWebResponse SendHttpWebRequest(string url, int timeout, string username, string password)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // The timeout is in milliseconds. GetResponse throws WebException on a timeout or an
            // error status, and that exception reaches the caller.
            request.Timeout = timeout;
            return request.GetResponse() as HttpWebResponse;
        }

        internal static string SendRequest(string url, int timeout, string username, string password)
        {
            HttpWebResponse response = SendHttpWebRequest(url, timeout, username, password);
            string result;

            // the response is closed also when reading it fails, so its connection is let go.
            using (response)
            {
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);

                result = reader.ReadToEnd();

                reader.Close();
                responseStream.Close();
                response.Close();
            }

            // The whole body is URL-decoded before any XML parsing, so '+' becomes a space and %xx
            // sequences become characters; for example "a%3Cb" turns into "a<b".
            return HttpUtility.UrlDecode(result);
        }

        internal static UpdateResponse SendSoftwareUpdateRequest(PortableExecutableKinds p, string username, string password, bool isUAT)
        {
            string arch = "x86";

            // PE32Plus marks a 64-bit image. Every other kind, including IL-only and
            // Required32Bit, requests the x86 build.
            if ((p & PortableExecutableKinds.PE32Plus) == PortableExecutableKinds.PE32Plus)
            {
                arch = "x64";
            }
            else
            {
                arch = "x86";
            }

            string softwareUrl = SOFTWAREURL;
            if (!isUAT)
            {
                softwareUrl = SOFTWAREURLPROD;
            }

            // The base URL already carries a query string, hence the '&'. With arch x64 the URL
            // ends in "&arch=x64".
            string url = string.Format("{0}&arch={1}", softwareUrl, arch);

            // checking Software Update configured to exist on download Urls.
            string result = SendRequest(url, 8000, username, password);
            UpdateResponse response = null;
            // An empty reply returns null, which callers must check before reading any member.
            if (!string.IsNullOrEmpty(result))
            {
                response = UpdateResponse.Parse(result);
            }

            return response;
        }
    }
}
