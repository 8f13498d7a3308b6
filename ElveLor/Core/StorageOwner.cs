using System;
using System.IO;
using System.Net;
using System.Xml;
using ElveLor.Configuration;
using ElveLor.Settings;
using ElveLor.WebEngine;
using Tracing;

namespace ElveLor.Core
{
    /// <summary>
    /// The account this computer is linked to, and its session with the server. The link (account
    /// name and password) is kept in the registry, so it survives a restart.
    /// </summary>
    public class StorageOwner
    {
        private const string AccountValue = "Account";
        private const string PasswordValue = "Password";

        private static readonly StorageOwner current = new StorageOwner();

        public static StorageOwner Current
        {
            get { return current; }
        }

        public event UserStorageChangedHandler StorageChanged;
        public event UnlinkCurrentUserHandler UnlinkCurrentUser;

        private long m_uploadItemFileSizeMax;

        internal StorageOwner()
        {
            Cookies = new CookieContainer();
            AccountName = Utils.GetLocalStringSettingFromRegistry(AccountValue);
            SELRENEXRequest.IsUat = CheckInfoFormat.IsUAT(AccountName);
        }

        public string AccountName { get; private set; }
        public string SessionID { get; private set; }
        public CookieContainer Cookies { get; private set; }
        public long TotalStorage { get; private set; }
        public long UsedStorage { get; private set; }

        public bool HasUserLinked
        {
            get { return !string.IsNullOrEmpty(Utils.GetLocalStringSettingFromRegistry(AccountValue)); }
        }

        public bool IsLogined
        {
            get { return !string.IsNullOrEmpty(SessionID); }
        }

        public string ApplicationSettingsDirectory
        {
            get { return GetApplicationSettingsDirectoryByName(AccountName); }
        }

        /// <summary>
        /// The settings folder of one account; it exists on return.
        /// </summary>
        public static string GetApplicationSettingsDirectoryByName(string user)
        {
            string path = Path.Combine(Folders.GetApplicationSettingsDirectory(), user ?? string.Empty);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Logs in with the linked account's stored password.
        /// </summary>
        public string Login()
        {
            return Login(AccountName, EncryptString.Decrypt(Utils.GetLocalStringSettingFromRegistry(PasswordValue)));
        }

        /// <summary>
        /// Returns the server's result code: "0" logged in, "50001" wrong name or password. A
        /// WebException means the server cannot be reached; a reply that cannot be read throws
        /// IXBEFENException. A new password of the linked account is stored.
        /// </summary>
        public string Login(string user, string pwd)
        {
            SELRENEXRequest.IsUat = CheckInfoFormat.IsUAT(user);
            string query = string.Format("{0}&act=login&username={1}&password={2}", SELRENEXRequest.QUERY_CHANNEL,
                SELRENEXRequest.UrlEncode(user), SELRENEXRequest.UrlEncode(pwd));
            CookieContainer cookies = new CookieContainer();
            string response = new SELRENEXRequest().SendRequest(query, cookies);
            ActionResultData result = ActionResultData.Parse(response);
            if (result == null)
            {
                throw new IXBEFENException("Login reply cannot be read", null, IXBEFENErrorCode.OperationFail);
            }

            if (result.IsSucceeded)
            {
                XmlDocument doc = LoadXml(response);
                SessionID = doc.SelectSingleNode("//session/sid").InnerText;
                Cookies = cookies;
                AccountName = user;
                if (string.Equals(Utils.GetLocalStringSettingFromRegistry(AccountValue), user))
                {
                    Utils.SaveLocalSettingToRegistry(PasswordValue, EncryptString.Encrypt(pwd));
                }
                ReadStorage(doc);
                GetUploadItemFileSizeMax();
                Trace.Information("Logged in as {0}", user);
            }

            return result.ResultCode;
        }

        public void Link(string user, string pwd, string computerName)
        {
            Utils.SaveLocalSettingToRegistry(AccountValue, user);
            Utils.SaveLocalSettingToRegistry(PasswordValue, EncryptString.Encrypt(pwd));
            AccountName = user;
            Trace.Information("Linked {0} as {1}", user, computerName);
        }

        /// <summary>
        /// Forgets the account, its session, the time of its last sync and its sync records, so a
        /// new link starts from the server's content. With deleteDevice the computer is also
        /// removed from the account on the server.
        /// </summary>
        public void Unlink(bool deleteDevice)
        {
            if (deleteDevice)
            {
                DeleteDeviceID(UserSettings.CurrentSettingInfo.ComputerName);
            }
            File.Delete(Path.Combine(ApplicationSettingsDirectory, "files.xml"));
            DataAccessLayer.Instance.DeleteRecords(AccountName);
            Utils.SaveLocalSettingToRegistry(AccountValue, string.Empty);
            Utils.SaveLocalSettingToRegistry(PasswordValue, string.Empty);
            Utils.SaveLocalSettingToRegistry("LastSync", string.Empty);
            SessionID = null;
            Cookies = new CookieContainer();
        }

        public void PrepareUnlink()
        {
            if (UnlinkCurrentUser != null)
            {
                UnlinkCurrentUser();
            }
        }

        /// <summary>
        /// Asks the server for the account's used and total storage.
        /// </summary>
        public void GetStorageInfo()
        {
            string response = SendAccountRequest("act=storageinfo");
            ActionResultData result = ActionResultData.Parse(response);
            if (result != null && result.IsSucceeded)
            {
                ReadStorage(LoadXml(response));
            }
        }

        /// <summary>
        /// The largest file the server takes; asked for once, when first needed.
        /// </summary>
        public long UploadItemFileSizeMax
        {
            get
            {
                if (m_uploadItemFileSizeMax == 0)
                {
                    GetUploadItemFileSizeMax();
                }
                return m_uploadItemFileSizeMax;
            }
        }

        /// <summary>
        /// Returns 0 when the server cannot be reached.
        /// </summary>
        public long GetUploadItemFileSizeMax()
        {
            try
            {
                string response = new SELRENEXRequest().SendRequest(SELRENEXRequest.QUERY_CHANNEL + "&act=uploadlimit", null);
                m_uploadItemFileSizeMax = ReadUploadLimit(response);
            }
            catch (WebException ex)
            {
                Trace.Warning("Upload limit not read", ex);
                m_uploadItemFileSizeMax = 0;
            }
            return m_uploadItemFileSizeMax;
        }

        /// <summary>
        /// Registers this computer under the name; returns its device id. resultCode is "50006"
        /// when the account already has a computer of that name.
        /// </summary>
        public string CreateDeviceID(string computerName, out string resultCode)
        {
            string response = SendDeviceRequest("act=createdevice&devicename=" + SELRENEXRequest.UrlEncode(computerName), out resultCode);
            return resultCode == "0" ? LoadXml(response).SelectSingleNode("//device/deviceid").InnerText : string.Empty;
        }

        public bool DeleteDeviceID(string computerName)
        {
            string resultCode;
            SendDeviceRequest("act=deletedevice&devicename=" + SELRENEXRequest.UrlEncode(computerName), out resultCode);
            return resultCode == "0";
        }

        /// <summary>
        /// Returns the result code: "0" renamed, "50006" the name is taken.
        /// </summary>
        public string ChangeDeviceName(string deviceID, string newName)
        {
            string resultCode;
            SendDeviceRequest(string.Format("act=renamedevice&deviceid={0}&devicename={1}", SELRENEXRequest.UrlEncode(deviceID), SELRENEXRequest.UrlEncode(newName)), out resultCode);
            return resultCode;
        }

        /// <summary>
        /// True when the server answers through the given proxy.
        /// </summary>
        public bool isProxyOK(string server, string port, string user, string pwd)
        {
            try
            {
                UriBuilder builder = new UriBuilder(SELRENEXRequest.CreateUploadURL());
                builder.Query = SELRENEXRequest.QUERY_CHANNEL + "&act=uploadlimit";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
                request.Timeout = 15000;
                request.UserAgent = SELRENEXRequest.USER_AGENT;
                request.Proxy = new WebProxy(server, Convert.ToInt32(port));
                if (!string.IsNullOrEmpty(user))
                {
                    request.Proxy.Credentials = new NetworkCredential(user, pwd);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return ReadUploadLimit(reader.ReadToEnd()) > 0;
                }
            }
            catch (Exception ex)
            {
                Trace.Warning("Proxy test failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the web pages of the account at the path, signed in through a one-time token.
        /// </summary>
        public void LaunchCloudStorageWeb(string path)
        {
            try
            {
                SELRENEXRequest request = new SELRENEXRequest();
                string response = request.SendRequestForTempSession(string.Format("{0}&sid={1}&path={2}",
                    SELRENEXRequest.QUERY_CHANNEL, SessionID, SELRENEXRequest.UrlEncode(path)), Cookies);
                string token = LoadXml(response).SelectSingleNode("//token").InnerText;
                Uri url = request.GetFullURLToLaunchCloudWeb(string.Format("token={0}&path={1}", SELRENEXRequest.UrlEncode(token), SELRENEXRequest.UrlEncode(path)));
                Shell.Open(url.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Trace.Error("Failed to launch the cloud web", ex);
            }
        }

        private string SendAccountRequest(string action)
        {
            string query = string.Format("{0}&{1}&sid={2}", SELRENEXRequest.QUERY_CHANNEL, action, SessionID);
            return new SELRENEXRequest().SendRequest(query, Cookies);
        }

        /// <summary>
        /// A device request that cannot reach the server gives the result code "-1".
        /// </summary>
        private string SendDeviceRequest(string action, out string resultCode)
        {
            try
            {
                string response = SendAccountRequest(action);
                ActionResultData result = ActionResultData.Parse(response);
                resultCode = result != null ? result.ResultCode : "-1";
                return response;
            }
            catch (WebException ex)
            {
                Trace.Warning("Device request failed", ex);
                resultCode = "-1";
                return string.Empty;
            }
        }

        private void ReadStorage(XmlDocument doc)
        {
            UsedStorage = Convert.ToInt64(doc.SelectSingleNode("//user/storageusage").InnerText);
            TotalStorage = Convert.ToInt64(doc.SelectSingleNode("//user/accountquota").InnerText);
            if (StorageChanged != null)
            {
                StorageChanged(UsedStorage, TotalStorage);
            }
        }

        private static long ReadUploadLimit(string response)
        {
            ActionResultData result = ActionResultData.Parse(response);
            if (result == null || !result.IsSucceeded)
            {
                return 0;
            }
            return Convert.ToInt64(LoadXml(response).SelectSingleNode("//upload/filesizemax").InnerText);
        }

        private static XmlDocument LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            return doc;
        }
    }
}
