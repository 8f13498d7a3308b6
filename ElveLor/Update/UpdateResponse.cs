/*
 * Parses the service's client-version XML into a record holding the version, installer URL, MD5,
 * force flag, effective flag and check interval. Parse first requires a result code. A non-zero
 * code returns a record holding only that code; a zero code also requires the clientversion node
 * and throws without it. Instances come only from Parse, because the constructor is private.
 */
namespace ElveLor.Update
{
    using System;
    using System.IO;
    using System.Xml.XPath;
    using ElveLor.Configuration;

    public class UpdateResponse
    {
        public string Version { get; internal set; }

        public string Url { get; internal set; }

        /// <summary>
        /// False unless the reply's effective value is Y; Update treats false as meaning no update
        /// is available.
        /// </summary>
        public bool Effective { get; internal set; }

        /// <summary>
        /// Seconds between checks; the value is 60 when missing or not a number.
        /// </summary>
        public int IntervalInSecond { get; internal set; }

        public string ResultCode { get; internal set; }

        public bool IsForceUpgrade { get; internal set; }

        /// <summary>
        /// Compared, ignoring case, with the local file's hash before installing.
        /// </summary>
        public string MD5Hash { get; internal set; }
        /// <summary>
        /// Parses the specified response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public static UpdateResponse Parse(string response)
        {
            UpdateResponse result = null;
            // Malformed XML makes XPathDocument throw, and a missing result code or clientversion
            // node throws ArgumentException.
            using (StringReader sr = new StringReader(response))
            {
                XPathDocument xp = new XPathDocument(sr);
                XPathNavigator nav = xp.CreateNavigator();

                // check result code
                XPathNavigator node = nav.SelectSingleNode("//actionresult/resultcode");
                if (node == null)
                {
                    throw new ArgumentException("Missing result code in response xml");
                }

                result = new UpdateResponse();
                result.ResultCode = node.Value;
                // A non-zero code returns early, so Version and Url stay null and Effective stays
                // false; Update reports that as NoUpdate.
                if (result.ResultCode != "0")
                {
                    return result;
                }

                // check the client version now, use clientversion API call.
                node = nav.SelectSingleNode("/spaceapi/clientversion");
                if (node != null)
                {
                    result.Version = XPathUtil.SafeGetStringFromSingleNode(node, "version");
                    result.Url = XPathUtil.SafeGetStringFromSingleNode(node, "url");
                    // Both flags use the Y convention of GetBoolValue.
                    result.Effective = GetBoolValue(XPathUtil.SafeGetStringFromSingleNode(node, "effective"));
                    result.IsForceUpgrade = GetBoolValue(XPathUtil.SafeGetStringFromSingleNode(node, "forceupgrade"));
                    result.MD5Hash = XPathUtil.SafeGetStringFromSingleNode(node, "md5");
                    result.IntervalInSecond = GetIntervalInt32Value(XPathUtil.SafeGetStringFromSingleNode(node, "interval"));
                }
                else
                {
                    throw new ArgumentException("Missing clientversion info in response xml");
                }
            }

            return result;
        }

        private static bool GetBoolValue(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return false;
            }

            // Only Y, in either case, counts as true; values such as "yes", "1" or "true" all give
            // false.
            if (string.Compare(v, "Y", true) == 0)
            {
                return true;
            }

            return false;
        }

        private static int GetIntervalInt32Value(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return 60;
            }

            int intervalInt32 = 60;
            // Example: "300" gives 300 and "5m" gives 60. Zero and negative numbers parse
            // successfully and are returned unchanged.
            if (int.TryParse(v, out intervalInt32))
            {
                return intervalInt32;
            }

            return 60;
        }

        private UpdateResponse()
        {
        }
    }
}
