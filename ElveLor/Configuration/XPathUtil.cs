using System.Xml.XPath;

namespace ElveLor.Configuration
{
    public class XPathUtil
    {
        /// <summary>
        /// attr is an XPath expression evaluated relative to nav; only the first match is read.
        /// </summary>
        public static string SafeGetStringFromSingleNode(XPathNavigator nav, string attr)
        {
            XPathNavigator node = nav.SelectSingleNode(attr);

            //if node is null, return an empty string
            string ret = node != null ? node.Value : string.Empty;

            return ret;
        }
    }
}
