/*
 * Mounts a single virtual drive over a per-account local working folder and keeps its reported
 * capacity in step with the account's storage. CreateDrive chooses the saved drive letter, or else
 * the first free letter, which it then saves back to the settings. It creates and opens the drive
 * and only then subscribes to storage changes. The shared m_drive field gates everything:
 * CreateDrive returns early once it is set, while the storage handler and Quit act only when it is
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ElveLor.Settings;
using ElveLor.WebEngine;
using ElveLor.Configuration;

using ElveLor.VirtualDriveEngine;

using Tracing;
using Trace = Tracing.Trace;
using System.IO;

namespace ElveLor.Core
{
    public class DriveManager
    {
        private VirtualDriveSameAsSample m_drive = null;

        public void CreateDrive()
        {
            if (m_drive != null)
            {
                // already created
                return;
            }

            string letter = UserSettings.CurrentSettingInfo.DriveLetter;
            List<string> freeDriveLetters = ResourceCulture.FreeDriveLetters;
            if (!freeDriveLetters.Contains(letter))
            {
                // no longer in list!
                letter = freeDriveLetters[0];
                UserSettings.CurrentSettingInfo.DriveLetter = letter;
            }

            // Create receives the bare letter, and the separator is added back at the Shell.Open
            // call so that the drive root is opened.
            letter = Folders.RemoveDirSeperator(letter);

            Trace.Information(string.Format("Trying to create drive at {0}",  letter));

            string localFolder = Folders.GetWorkingDirectory(UserSettings.CurrentSettingInfo.LocalDrivePath, StorageOwner.Current.AccountName);

            Trace.Information(string.Format("Trying to create drive to {0}", localFolder));

            try
            {
                m_drive = new VirtualDriveSameAsSample();
                // For example, total 1000 and used 300 gives a free space of 700. The storage
                // handler below recomputes it the same way.
                m_drive.FreeSpace = StorageOwner.Current.TotalStorage - StorageOwner.Current.UsedStorage;
                m_drive.TotalSpace = StorageOwner.Current.TotalStorage;
                m_drive.Create(localFolder, letter);
                Shell.Open(letter + Path.DirectorySeparatorChar);

                // Subscribed only after Create succeeds, so a failed mount leaves no handler
                // behind.
                StorageOwner.Current.StorageChanged += new UserStorageChangedHandler(Current_StorageChanged);
            }
            catch (Exception ex)
            {
                Trace.Warning("CreateDrive", ex);
                // A failed mount leaves no drive, so a later call tries again.
                m_drive = null;
                // The original exception is wrapped with a specific error code, so callers can
                // tell a mount failure apart from other failures.
                throw new IXBEFENException("Failed to create drive", ex, IXBEFENErrorCode.FailedToCreateVirtualDrive);
            }

            Trace.Information(string.Format("Drive created at {0}.", letter));
        }

        /// <summary>
        /// Events that arrive while no drive exists are ignored.
        /// </summary>
        void Current_StorageChanged(long usedStorage, long totalStorage)
        {
            if (m_drive != null)
            {
                this.m_drive.FreeSpace = totalStorage - usedStorage;
                this.m_drive.TotalSpace = totalStorage;
            }
        }

        /// <summary>
        /// m_drive is not cleared here, so a later CreateDrive call returns without mounting again.
        /// </summary>
        public void Quit()
        {
            if (m_drive != null)
            {
                m_drive.Quit();
            }
        }
    }
}
