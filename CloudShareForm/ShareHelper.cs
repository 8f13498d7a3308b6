/*
 * Manages who an item is shared with: it lists, adds and removes share entries by sending
 * query-string commands on the SELRENEXRequest channel, using the current StorageOwner's session
 * ID and cookies. Every command goes through GetShareOperatingXml, which sends the request, checks
 * the parsed ActionResultData and reports failure through its ref arguments. GetShareList turns
 * the returned XML into ShareInfo objects. CreateShareItem and RemoveShareItem send one request
 * per email, collect the failures and show them together in a single message box at the end. A
 * network or session failure ends a batch at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ElveLor.WebEngine;
using ElveLor.Core;
using System.Xml;
using Tracing;
using System.Windows.Forms;

namespace CloudShareForm
{
    class ShareHelper
    {
        /// <summary>
        /// Returns an empty list, never null, when the request fails, the XML cannot be read or no
        /// sharee is listed. The error code and message from the request are not used here.
        /// </summary>
        public List<ShareInfo> GetShareList(string itemID)
        {
            string command = string.Format("{0}&sid={1}&act=retrievesharelist&itemid={2}",
                                    SELRENEXRequest.QUERY_CHANNEL,
                                    StorageOwner.Current.SessionID,
                                    itemID
                                    );

            bool isNetworkError = false;
            string errorCode = string.Empty;
            string errorMessage = string.Empty;
            string shareXml = GetShareOperatingXml(command, ref isNetworkError, ref errorCode, ref errorMessage);

            List<ShareInfo> shareInfoList = new List<ShareInfo>();

            if (string.IsNullOrEmpty(shareXml))
            {
                return shareInfoList;
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(shareXml);
                string total = xmldoc.SelectSingleNode("//shareelist/total").InnerText;
                // Compares the total as text, so only the exact string "0" skips reading sharee
                // nodes.
                if (total !="0")
                {
                    XmlNodeList shareNodeList = xmldoc.SelectNodes("//sharees/sharee");
                    for (int i = 0; i < shareNodeList.Count; i++)
                    {
                        shareInfoList.Add(GetShareInfo(shareNodeList[i]));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Warning("Failed to get share list {0}", ex);
                // Returns a new empty list instead of the partly filled one, so a failure on one
                // sharee yields no entries at all.
                return new List<ShareInfo>();
            }

            return shareInfoList;
        }

        /// <summary>
        /// SelectSingleNode gives null for a missing email or permission child, so InnerText
        /// throws; GetShareList catches that and returns an empty list.
        /// </summary>
        private ShareInfo GetShareInfo(XmlNode node)
        {
            ShareInfo info = new ShareInfo();
            info.Email = node.SelectSingleNode("email").InnerText;
            info.Permission = node.SelectSingleNode("permission").InnerText;
            return info;
        }

        /// <summary>
        /// Sends one addshare request per entry, in list order. The email is URL-encoded but the
        /// permission is inserted as given. An empty list sends nothing and shows no message.
        /// </summary>
        public void CreateShareItem(string itemID, List<ShareInfo> shareInfoList)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ShareInfo info in shareInfoList)
            {
                string command = string.Format("{0}&sid={1}&act=addshare&itemid={2}&email={3}&permission={4}",
                                                SELRENEXRequest.QUERY_CHANNEL,
                                                StorageOwner.Current.SessionID,
                                                itemID,
                                                SELRENEXRequest.UrlEncode(info.Email),
                                                info.Permission
                                                );

                bool isNetworkError = false;
                string errorCode = string.Empty;
                string errorMessage = string.Empty;

                string shareXml = GetShareOperatingXml(command, ref isNetworkError, ref errorCode, ref errorMessage);

                //not network error, but something unkonw
                if (isNetworkError)
                {
                    // Returning here skips the summary box, so failures already collected for
                    // earlier emails are never shown. The user has already seen the network or
                    // re-login message from GetShareOperatingXml.
                    return; //break loop quickly
                }

                if (string.IsNullOrEmpty(shareXml))
                {
                    // An empty code means no failed server result supplied one, as when a non-web
                    // exception was caught while sending.
                    if(string.IsNullOrEmpty(errorCode))
                    {
                        sb.AppendFormat("{0} Exception Occurs\n", info.Email);
                    }
                    else
                    {
                        sb.AppendFormat("{0} Error Code:{1} Error Message:{2}\n", info.Email, errorCode, errorMessage);
                    }
                }
            }

            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                MessageBox.Show(sb.ToString(), "Error to create share item", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Works like CreateShareItem but sends a deleteshare command for each email. The same
        /// stop-on-network-error and collected-error rules apply.
        /// </summary>
        public void RemoveShareItem(string itemID, List<string> removeEmailList)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string email in removeEmailList)
            {
                string command = string.Format("{0}&sid={1}&act=deleteshare&itemid={2}&email={3}",
                                                SELRENEXRequest.QUERY_CHANNEL,
                                                StorageOwner.Current.SessionID,
                                                itemID,
                                                SELRENEXRequest.UrlEncode(email)
                                                );

                bool isNetworkError = false;
                string errorCode = string.Empty;
                string errorMessage = string.Empty;
                string shareXml = GetShareOperatingXml(command, ref isNetworkError, ref errorCode, ref errorMessage);

                //not network error, but something unkonw
                if (isNetworkError)
                {
                    return; //break loop quickly
                }

                if (string.IsNullOrEmpty(shareXml))
                {
                    if (string.IsNullOrEmpty(errorCode))
                    {
                        sb.AppendFormat("{0} Exception Occurs\n", email);
                    }
                    else
                    {
                        sb.AppendFormat("{0} Error Code:{1} Error Message:{2}\n", email, errorCode, errorMessage);
                    }
                }
            }

            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                MessageBox.Show(sb.ToString(), "Error to remove share item", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the raw result XML on success and an empty string on any failure. It sets
        /// isNetworkError for a WebException or a session-not-found result, so the caller's loop
        /// stops. errorCode and errorMessage are written only when a server result reports failure,
        /// so callers pass in empty strings.
        /// </summary>
        private string GetShareOperatingXml(string query, ref bool isNetworkError, ref string errorCode, ref string errorMessage)
        {
            // Resets the flag so a true value can only come from this call.
            isNetworkError = false;
            SELRENEXRequest request = new SELRENEXRequest();
            string shareActionResultXml = string.Empty;
            try
            {
                shareActionResultXml = request.SendRequest(query, StorageOwner.Current.Cookies);
            }
            catch (System.Net.WebException ex)
            {
                //for some time will appear, so trace a warning message, no other operation
                Trace.Warning("Failed to get share xml ,web exception {0}", ex.Message);

                //some times web request will throw web exception, suppose it is network problem.
                //must inform end user. besides this, the total loop will stop
                MessageBox.Show("Please check your network connection.", "Netword Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Callers check this flag and return at once, so a lost connection raises only one
                // message instead of one per email.
                isNetworkError = true;

                return string.Empty;               
            }
            catch (Exception ex)
            {
                Trace.Warning("Failed to get share xml {0}", ex.Message);       
                return string.Empty;
            }

            // Parsing happens outside the try, so an exception thrown by Parse reaches the caller.
            // In GetShareList it is caught, but CreateShareItem and RemoveShareItem do not catch
            // it.
            ActionResultData result = ActionResultData.Parse(shareActionResultXml);
            if (!result.IsSucceeded)
            {
                //Session Not found, need relogin
                if (result.ResultCode == "50021")
                {
                    //inform end user will relogin
                    MessageBox.Show("Please login again.", "SESSION NOT FOUND", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    //make loop stop quickly
                    isNetworkError = true; 
                }

                // Set for every failed result, including the session case, so callers can report
                // the server's code and message.
                errorCode = result.ResultCode;
                errorMessage = result.Message;

                return string.Empty;
            }

            return shareActionResultXml;
        }
    }

    /// <summary>
    /// Holds one share entry as plain strings. It is filled from the sharee XML and sent back to
    /// the server as the email and permission query values.
    /// </summary>
    class ShareInfo
    {
        public string Email
        {
            get;
            set;
        }

        public string Permission
        {
            get;
            set;
        }

    }
}
