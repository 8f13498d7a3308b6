/*
 * Plain data holders for sync. ServerFileInfo describes one server item as read from an item-info
 * reply, and its hash comes from the attached version. ServerUpdate groups changed and removed
 * items. The Core types hold a user's account figures and a session id.
 */
using System;
using System.Collections.Generic;
using ElveLor.WebEngine;
using ElveLor.Core;
using Tracing;

namespace ElveLor.Core.Hierachy
{
    public class ServerFileInfo
    {
        public MediaType MediaType { get; set; }
        public string Name { get; set;}
        public string ID { get; set; } 
        public string LogicalPath { get; set; }
        /// <summary>
        /// Reads through Version, so it gives the empty string, never null, until a version is set.
        /// </summary>
        public string MD5Hash
        {
            get
            {
                if (Version != null)
                {
                    return Version.HashValue;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public SyncVersion Version { get; set; }
        public long FileTotalLength { get; set; }
    }

    class ServerUpdate
    {
        internal List<ServerFileInfo> UpdatedFiles { get; set; }
        internal List<ServerFileInfo> DeletedFiles { get; set; }
        internal String CheckDateTime { get; set; }

 
    }
}

namespace ElveLor.Core
{
    class UserData
    {
        public string HomePath { get; set; }
        public string Email { get; set; }
        public string NickName { get; set; }
        public long AccountQuota {get; set;}
        public long StorageUsage { get; set; }
    }

    class UserMedata
    {
    }

    class SessionData
    {
         public string SessionID { get; set; }
    }

}
