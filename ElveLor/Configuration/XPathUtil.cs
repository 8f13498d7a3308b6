using System.Xml.XPath;

namespace ElveLor.Configuration
{
    public class XPathUtil
    {
        /// <summary>
        /// xpath is evaluated relative to nav; only the first match is read.
        /// </summary>
        public static string SafeGetStringFromSingleNode(XPathNavigator nav, string xpath)
        {
            XPathNavigator node = nav.SelectSingleNode(xpath);

            //if node is null, return an empty string
            return node != null ? node.Value : string.Empty;
        }
    }
}
