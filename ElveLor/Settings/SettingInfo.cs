using System;
using System.Linq;
using ElveLor.Configuration;
using System.Xml.Serialization;
using Microsoft.Win32;
namespace ElveLor.Settings
{
    // SettingInfo contains these parameters.
    [Serializable]
    public class SettingInfo
    {
        //Name of the curent computer.
        public string ComputerName { get; set; }

        //Device ID of the current computer.
        public string DeviceID { get; set; }

        //The current language. Which language has been select by user.
        public LanguageType Language { get; set; }
        
        //SelectLanguageIndex represent Language of Write Browser GUI. This has to have value assigned becuase in order to prevent Java error while run writebrowser.
        public int SelectLanguageIndex { get; set; }

        //IsFileSynchronization represent value wheter have any modified file on drive that has modified since last synchronization.
        //If any file on loca disk has never been modified since last synchronization, that file will not be synchronize. This can save tranfer traffic.
        public bool IsFileSynchronization { get; set; }

        //IsCompleteSynchronization represent value wheter the local disk will be synchronize as the same as cloud storage.
        public bool IsCompleteSynchronization { get; set; }

        //IsModifiedSynchronization represent value wheter the local disk will be modified when the file on cloud storage changed.
        public bool IsModifiedSynchronization { get; set; }

        //IsTranferLimited represent value about bandwith management is on (true) or off (false).
        public bool IsTranferLimited { get; set; }

        //These are value of maximum download and upload speed that will be define by user on Option form.
        //That's mean, bandwith management.
        public int MaxDownloadSpeed { get; set; }
        /// <summary>
        /// MaxDownloadSpeed and MaxUploadSpeed are plain ints with no range check here, so zero or
        /// negative values pass through as stored. Both are saved and loaded regardless of
        /// IsTranferLimited, so a limit kept while management is off comes back when it is turned
        /// on again.
        /// </summary>
        public int MaxUploadSpeed { get; set; }

        //Proxy type value.
        public ProxyType Proxy{get;set;}

        //Proxy server's name that has been input on Option form.
        public string Server { get; set; }

        //Proxy server's port that has been input on Option form.
        public int Port { get; set; }

        //IsProxyRequirePassword represent that wheter the proxy server needs password (true) or not (false).
        public bool IsProxyRequirePassword { get; set; }

        //UserName that has connected with the proxy server.
        public string ProxyUserName { get; set; }

        //Password that has connected with the proxy server. The settings file keeps it encrypted, as
        //EncryptedProxyPassword; a file that holds it in clear text under this name is still read.
        public string ProxyPassword { get; set; }
        public bool ShouldSerializeProxyPassword() { return false; }

        //ProxyPassword as the settings file keeps it.
        public string EncryptedProxyPassword
        {
            get { return ElveLor.Core.EncryptString.Encrypt(ProxyPassword); }
            set { ProxyPassword = ElveLor.Core.EncryptString.Decrypt(value); }
        }

        //DriveLetter represents drive letter that currently connected and drive letter that has been select by user on Option form.
        public string DriveLetter { get; set; }

        //DriveLetterNew represents new draive letter value before restart. 
        //The DriveLetter parameter is old value captueed on application startup.
        //DriveLetter will use on this program with current drive value.
        //DriveLetterNew will use to migrate to new setting when restart program.
        public string DriveLetterNew { get; set; }
        
        //LocalDirver represents the local drive path including subfolder path that define by user on first timestart.
        public string LocalDrivePath { get; set; }

        //LocalDirverNew represents the new local drive path including subfolder before restart. 
        //The LocalDrivePath parameter is old value captueed on application startup.
        //LocalDrivePath will use on this program with current drive path value.
        //LocalDrivePathNew will use to migrate to new setting when restart program.
        public string LocalDrivePathNew { get; set; }
        
        //This represents that this program will startup when the computer is startup on not.
        public bool IsStartup { get; set; }

        //UsedStorageOnServer represents userd storage on the server that has recived from server.
        public long UsedStorageOnServer { get; set; }

        //TotalStorageOnServer reprresents total storage subscribed from server.
        public long TotalStorageOnServer { get; set; }

        //LastSynchTime is the time of the last change check (checkchange) that was applied in full.
        public string LastSynchTime { get; set; }

        // ProxyType that has been select on Option form.
        public enum ProxyType
        {
            
            /// <summary>
            /// NOPROXY : Mean Use no proxy server.
            /// </summary>
            NoProxy = 0,
            
            ///<summary>
            /// SYSTEMSETTING : Mean Use the same proxy setting as the setting of the comuter is using.
            ///</summary>
            SystemSetting = 1,
            
            /// <summary>
            /// MANUAL : Mean The proxy has been input manual on Option form.
            /// </summary>
            Manual=2
        }
       
    }
}
