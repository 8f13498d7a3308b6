/*
 * Asks the server about single items and reads its XML replies. Each server call URL-encodes the
 * logical path and builds an iteminfo request carrying the current owner's session id. It sends
 * the request with the owner's cookies through SELRENEXRequest and passes the reply text to one of
 * two private parsers. IsFileExists reads only the result code, while ParseFileInfoResponse turns
 * a successful reply into a ServerFileInfo. The two existence checks differ in how they fail: one
 * lets web errors through and reports false for other errors, the other reports true for any
 * error. GetServerFileFolder is a string helper with no server call.
 */
using System;
using System.IO;
using System.Web;
using ElveLor.WebEngine;
using System.Xml.XPath;
using System.Xml;
using System.Net;
using ElveLor.Core.Hierachy;
using Tracing;

namespace ElveLor.Core
{
    public class ServerUtil
    {
        /// <summary>
        /// Returns null when the reply is not a success, has no clouditem, marks the item
        /// unavailable or cannot be parsed, because ParseFileInfoResponse catches its own errors.
        /// Web failures while sending are traced and rethrown to the caller.
        /// </summary>
        public static ServerFileInfo GetServerFileInfo(string logicalPath)
        {
           
            try
            {
               
                
                string query = HttpUtility.UrlEncode(logicalPath);
                string strRequest = string.Format("{0}&act=iteminfo&path={1}&sid={2}", SELRENEXRequest.QUERY_CHANNEL, query, StorageOwner.Current.SessionID);
                SELRENEXRequest msgSender = new SELRENEXRequest();
                string response = msgSender.SendRequest(strRequest, StorageOwner.Current.Cookies);
                return ParseFileInfoResponse(response);
            }
            catch (WebException wex)
            {
                Trace.Warning("GetServerFileInfo, web ex", wex.Message);
                throw;
            }
        }

        /// <summary>
        /// A WebException reaches the caller. Any other failure, such as a reply with no result
        /// code or malformed XML, is traced and reported as the file being absent.
        /// </summary>
        internal static bool IsServerFileExists(string logicalPath)
        {
            try
            {
                string query = HttpUtility.UrlEncode(logicalPath);
                string strRequest = string.Format("{0}&act=iteminfo&path={1}&sid={2}", SELRENEXRequest.QUERY_CHANNEL, query, StorageOwner.Current.SessionID);
                SELRENEXRequest msgSender = new SELRENEXRequest();
                string response = msgSender.SendRequest(strRequest, StorageOwner.Current.Cookies);
                return IsFileExists(response);
            }
            catch (WebException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.Warning("IsServerFileExists, ex", ex);
                return false;
            }
        }



        /// <summary>
        /// Unlike IsServerFileExists, every failure, network errors included, gives true.
        /// SyncManager deletes a file from its tree when this returns false, so that happens only
        /// when the server actually answered not found.
        /// </summary>
        internal static bool IsServerFileExistsForDownloadChecking(string logicalPath)
        {
            try
            {
                string query = HttpUtility.UrlEncode(logicalPath);
                string strRequest = string.Format("{0}&act=iteminfo&path={1}&sid={2}", SELRENEXRequest.QUERY_CHANNEL, query, StorageOwner.Current.SessionID);
                SELRENEXRequest msgSender = new SELRENEXRequest();
                string response = msgSender.SendRequest(strRequest, StorageOwner.Current.Cookies);
                return IsFileExists(response);
            }
            catch (Exception ex)
            {
                Trace.Warning("IsServerFileExists for download, ex", ex);
                return true;
            }
        }

        /// <summary>
        /// On basis of logical path of file get its parent logical path
        /// </summary>
        /// <param name="logicalPath"></param>
        /// <returns></returns>
        public static string GetServerFileFolder(string logicalPath)
        {
            bool found = false;
            int lastSlashPosInPath = 0;

            if (string.IsNullOrEmpty(logicalPath))
            {
                return null;
            }
            // Scans backwards for the last '/' and returns the text before it. For example,
            // "/a/b/c.txt" gives "/a/b" and "/x" gives the empty string. A path with no slash, and
            // a null or empty path, both give null.
            for (int i = logicalPath.Length - 1; i >= 0; i--)
            {
                if (logicalPath[i] == '/')
                {
                    found = true;
                    lastSlashPosInPath = i;
                    break;
                }
            }

            if (found)
            {
                return logicalPath.Substring(0, lastSlashPosInPath);
            }
            return null;
        }


        /// <summary>
        /// Result code 50202 means not found, and any other code, success or error, counts as
        /// found. A reply with no result code throws ArgumentException, and malformed XML throws
        /// from the reader. Only WebException is caught here, so both of those reach the caller.
        /// </summary>
        private static bool IsFileExists(string strXML)
        {
            bool isFileExist = true;
            try
            {

                using (StringReader reader = new StringReader(strXML))
                {
                    // XmlResolver is null, so the reader does not fetch external DTDs or entities
                    // named in the reply.
                    XPathDocument xdoc = new XPathDocument(new XmlTextReader(reader) { XmlResolver = null });
                    XPathNavigator nav = xdoc.CreateNavigator();
                    XPathNavigator resultPath = nav.SelectSingleNode("//actionresult/resultcode");
                    if (resultPath == null)
                    {
                        throw new ArgumentException("Missing result code in response xml");
                    }
                    ActionResultData resultData = new ActionResultData(resultPath.Value);
                    if (resultData.ResultCode== "50202")
                    {
                        isFileExist = false;
                    }
                    else
                    {
                        isFileExist = true;
                    }
                }
                
            }
            catch (WebException ex)
            {
                Trace.Error("IsFileExists: Web ex ", ex);
                throw;
            }

            return isFileExist;      
        }
        /// <summary>
        /// info stays null unless the result code is a success, a clouditem element exists and its
        /// availability equals YES, ignoring case. Otherwise the method falls through to return
        /// null without an exception.
        /// </summary>
        private static ServerFileInfo ParseFileInfoResponse(string strXML)
        {

            ServerFileInfo info = null;

            try 
            {                
                using (StringReader reader = new StringReader(strXML))
                {
                    XPathDocument xdoc = new XPathDocument(new XmlTextReader(reader) { XmlResolver = null });
                    XPathNavigator nav = xdoc.CreateNavigator();
                    XPathNavigator resultPath = nav.SelectSingleNode("//actionresult/resultcode");
                    if (resultPath == null)
                    {
                        throw new ArgumentException("Missing result code in response xml");
                    }
                    ActionResultData resultData = new ActionResultData(resultPath.Value);
                    if (resultData.IsSucceeded)
                    {
                        XPathNavigator fileInfoPathNav = nav.SelectSingleNode("//clouditem");
                        if (fileInfoPathNav != null)
                        {
                            // SelectSingleNode returns null for a missing child, so a missing
                            // availability element makes .Value throw here, and the catch below
                            // turns that into null.
                            string availability = fileInfoPathNav.SelectSingleNode("availability").Value;
                            if (string.IsNullOrEmpty(availability) || string.Compare(availability, "YES", true) != 0)
                            {
                                Trace.Information("Get server updates, availability is not YES");
                            }
                            else
                            {
                                info = new ServerFileInfo();
                                // logicalpath, name, structuraltype and id are required in the
                                // same way: any one missing throws, and the whole result becomes
                                // null.
                                string logicalPath = fileInfoPathNav.SelectSingleNode("logicalpath").Value;
                                string fileName = fileInfoPathNav.SelectSingleNode("name").Value;
                                string structuraltype = fileInfoPathNav.SelectSingleNode("structuraltype").Value;
                                string ID = fileInfoPathNav.SelectSingleNode("id").Value;
                                info.Name = fileName;
                                info.ID = ID;
                                info.LogicalPath = logicalPath;
                                XPathNavigator md5Nav = fileInfoPathNav.SelectSingleNode("md5code");
                                // Version is set only when a non-empty md5 is present. Otherwise
                                // case MD5Hash returns an empty string.
                                if (md5Nav != null && !string.IsNullOrEmpty(md5Nav.Value))
                                {
                                    // updatedate is read only inside this branch. A reply with an
                                    // md5code but no updatedate therefore fails as a whole.
                                    info.Version = new SyncVersion(md5Nav.Value,
                                   fileInfoPathNav.SelectSingleNode("updatedate").Value);
                                }

                                // The comparison ignores case, so "folder" and "FOLDER" both give
                                // Folder. Any other value, including an empty one, is treated as a
                                // file.
                                if (string.Compare(structuraltype, "FOLDER", true) == 0)
                                {
                                    info.MediaType = MediaType.Folder;
                                }
                                else
                                {
                                    info.MediaType = MediaType.File;
                                    // File size is parsed only for non-folders. A missing or
                                    // non-numeric value throws, and the catch below then returns
                                    // null.
                                    info.FileTotalLength = Convert.ToInt64(fileInfoPathNav.SelectSingleNode("filesize").Value);
                                }
                            }
                        
                        }

                    }

                }
            }
            catch (Exception ex)
            {       
                // Every parsing failure ends here: missing result code, bad XML, missing elements
                // or a bad file size. Callers only see null.
                Trace.Error("ServerUtil: Error getting item info", ex);
                info = null;
            }
            return info;
        }
    }
}
