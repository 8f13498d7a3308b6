/*
 * Fetches a table of result-code messages in English and Chinese from one of two server addresses
 * and answers lookups from it. GetMessageList picks the address by IsUAT, sends the request
 * through Request.SendRequest with an 8-second timeout, and parses the XML reply into a dictionary
 * keyed by result code. Only a reply whose own result code is "0" replaces the stored table.
 * GetMessage reads from that table, so it returns empty strings until a fetch has succeeded.
 */
namespace ElveLor.Update
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web;
    using System.Xml.XPath;
    using ElveLor.Configuration;

    public class MessageList
    {
        /// <summary>
        /// GetMessageList uses this address when IsUAT is true and PRO_MESSAGELIST_URL otherwise.
        /// </summary>
        private static string UAT_MESSAGELIST_URL = "http://uat.storage.example:8080/cloud/xml?channel=bbipc&act=messagelist";
        private static string PRO_MESSAGELIST_URL = "https://storage.example/cloud/xml?channel=bbipc&act=messagelist";

        /// <summary>
        /// Null until a fetch succeeds; GetMessage treats null as having no messages and returns
        /// empty strings.
        /// </summary>
        private Dictionary<string, MessageBody> m_messageDictionary;

        private string SendRequest(string url, int timeout, string username, string password)
        {
            return Request.SendRequest(url, timeout, username, password);
        }

        /// <summary>
        /// Parses the specified response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private Dictionary<string, MessageBody> Parse(string response)
        {
            // Malformed XML makes XPathDocument throw, and a missing result code or list node
            // throws ArgumentException. A result code other than "0" returns null, which
            // GetMessageList takes as keeping the old table.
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

                // The value is compared as text, so "00" also counts as a failure.
                if (node.Value != "0")
                {
                    return null;
                }

                // parse MessageList
                node = nav.SelectSingleNode("/spaceapi/cloudmessage/list");
                if (node != null)
                {
                    Dictionary<string, MessageBody> dic = new Dictionary<string, MessageBody>();
                    // Each element child of the list is one entry: its own resultcode child
                    // becomes the key, and messageen and messagecn fill the body.
                    XPathNodeIterator iterator = node.SelectChildren(XPathNodeType.Element);
                    while (iterator.MoveNext())
                    {
                        MessageBody body = new MessageBody();
                        XPathNavigator child = iterator.Current;
                        string key = XPathUtil.SafeGetStringFromSingleNode(child, "resultcode");

                        body.EnglishMessage = XPathUtil.SafeGetStringFromSingleNode(child, "messageen");
                        body.ChineseMessage = XPathUtil.SafeGetStringFromSingleNode(child, "messagecn");

                        // Entries without a key are dropped. A repeated key overwrites the earlier
                        // entry, so the last one in document order wins: two children that both
                        // carry resultcode 12 leave only the second child's messages.
                        if (!string.IsNullOrEmpty(key))
                        {
                            dic[key] = body;
                        }
                    }

                    return dic;
                }
                else
                {
                    throw new ArgumentException("Missing clientversion info in response xml");
                }
            }
        }

        /// <summary>
        /// There is no public getter; callers set it before calling GetMessageList, which reads it
        /// to choose the server address.
        /// </summary>
        public bool IsUAT
        {
            private get;
            set;
        }

        /// <summary>
        /// Gets the messages from web service and save to local for future use.
        /// </summary>
        public void GetMessageList()
        {
            // Only WebException is caught here; XML and parse errors from Parse leave this method
            // and reach the caller.
            try
            {
                string url = PRO_MESSAGELIST_URL;
                if (IsUAT)
                {
                    url = UAT_MESSAGELIST_URL;
                }

                string result = SendRequest(url, 8000, string.Empty, string.Empty);
                Dictionary<string, MessageBody> messages = Parse(result);
                // A null result, meaning a non-zero result code, leaves any earlier table in
                // place.
                if (messages != null)
                {
                    // save to local.
                    SaveDictionaryToFile(result);
                    m_messageDictionary = messages;
                }
            }
            catch (WebException)
            {
            }

            // This runs after both success and a WebException, so the local fallback is tried only
            // when no table has been loaded yet.
            if (m_messageDictionary == null)
            {
                GetLocalSavedMessageList();
            }
        }

        /// <summary>
        /// Loads the local saved message list.
        /// </summary>
        private void GetLocalSavedMessageList()
        {
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <param name="resultcode">The resultcode.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        public string GetMessage(string resultcode, LanguageType language)
        {
            // A lookup made before a successful fetch, or with a null or empty code, yields an
            // empty string rather than null.
            if (m_messageDictionary == null || string.IsNullOrEmpty(resultcode))
            {
                return string.Empty;
            }

            MessageBody body;
            // TryGetValue leaves body null for an unknown code, and that case falls through to the
            // empty-string return.
            m_messageDictionary.TryGetValue(resultcode, out body);
            if (body != null)
            {
                // Any LanguageType other than English or Chinese also falls through to the empty
                // string.
                switch (language)
                {
                    case LanguageType.English:
                        return body.EnglishMessage;
                    case LanguageType.Chinese:
                        return body.ChineseMessage;
                }
            }

            return string.Empty;
        }

        private void SaveDictionaryToFile(string result)
        {
        }

        /// <summary>
        /// Holds the two language texts for one result code. The class is private, so only
        /// MessageList creates or reads it.
        /// </summary>
        private class MessageBody
        {
            public string ChineseMessage { get; set; }

            public string EnglishMessage { get; set; }
        }
    }
}
