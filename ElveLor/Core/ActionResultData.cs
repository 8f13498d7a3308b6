using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace ElveLor.Core
{
    /// <summary>
    /// The actionresult part of a server reply: a result code ("0" is success) and a message.
    /// </summary>
    public class ActionResultData
    {
        public ActionResultData(string resultCode)
        {
            ResultCode = resultCode;
        }

        public string ResultCode { get; private set; }
        public string Message { get; private set; }

        public bool IsSucceeded
        {
            get { return ResultCode == "0"; }
        }

        /// <summary>
        /// Returns null when the reply is not XML or has no result code.
        /// </summary>
        public static ActionResultData Parse(string xml)
        {
            try
            {
                using (StringReader reader = new StringReader(xml))
                {
                    XPathNavigator nav = new XPathDocument(new XmlTextReader(reader) { XmlResolver = null }).CreateNavigator();
                    XPathNavigator code = nav.SelectSingleNode("//actionresult/resultcode");
                    if (code == null)
                        return null;
                    ActionResultData data = new ActionResultData(code.Value.Trim());
                    XPathNavigator message = nav.SelectSingleNode("//actionresult/message");
                    data.Message = message != null ? message.Value : string.Empty;
                    return data;
                }
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
