/*
 * Drives the application's notification-area icon, showing a sync-status icon, tooltip and balloon
 * popups, relabelling a context menu from localized strings and keeping a short list of recently
 * changed files in that menu. Most public methods check InvokeRequired and re-enter themselves
 * through the host form's Invoke, so the NotifyIcon is only touched on the form's thread. A status
 * change picks an icon and a localized text, then either pops a balloon or only replaces the
 * tooltip. Tooltips longer than the public setter allows are written through reflection on
 * NotifyIcon's private members. ConnectionLost freezes the status until RefreshOnNetworkRecovered
 * restores the status saved before it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Tracing;
using ElveLor.Settings;
using System.IO;

namespace ElveLor.UI
{
    /// <summary>
    /// Context menu item types
    /// </summary>
    enum ContextMenuType
    {
        /// <summary>
        /// Each value is both the Tag that UpdateContextMenuText reads from a top-level menu item
        /// and, for RecentChangedFiles, the index UpdateMenuItems uses into the strip's Items, so
        /// the menu must be built in this order.
        /// </summary>
        OpenCloudDrive = 0,
        LaunchWebUI = 1,
        RecentChangedFiles = 2,
        CloudConsole = 3,
        About = 4,
        Exit = 5
    };

    /// <summary>
    /// Final NotifyIcon Status
    /// </summary>
    enum NotifyIconStatus
    {
        /// <summary>
        /// Each status maps to a text in GetNotifcationText, and all but DiskFull map to an icon in
        /// UpdateTrayIconInternal.
        /// </summary>
        AllFileSynchronized,
        SyncStarted,
        SyncInitialized,
        ConnectionLost,
        SyncPaused,
        CheckUpdates,
        SyncError,
        DiskFull
    };

    /// <summary>
    /// Handle the Tray Icon
    ///     Double click & ContextMenuStrip
    /// </summary>
    class TrayIcon
    {
        #region Fields

        private NotifyIcon m_notifyIcon = null;
        private Form m_hostForm = null;
        private ContextMenuStrip m_contextMenuStrip = null;
        /// <summary>
        /// Current status, read by UpdateTrayIcon to block changes while ConnectionLost and by
        /// RefreshBalloonText to pick the text to redisplay.
        /// </summary>
        private NotifyIconStatus m_notifyIconStatus = NotifyIconStatus.SyncInitialized;
        /// <summary>
        /// Saved when ConnectionLost is applied; because UpdateTrayIcon refuses new statuses while
        /// the connection is lost, a second ConnectionLost cannot overwrite it with ConnectionLost
        /// itself.
        /// </summary>
        private NotifyIconStatus m_lastStatusBeforeNetworkLost = NotifyIconStatus.SyncInitialized;

        #endregion

        #region Construct & Destruct

        /// <summary>
        /// Ctor
        /// </summary>
        public TrayIcon(Form hostForm)
        {
            m_hostForm = hostForm;
            // The icon is visible with the default app icon as soon as the object exists; the menu
            // is attached later through the ContextMenu property.
            m_notifyIcon = new NotifyIcon(); 
            m_notifyIcon.Icon = Properties.Resources.app;  
	        m_notifyIcon.Visible = true;
            m_notifyIcon.DoubleClick += new EventHandler(m_notifyIcon_DoubleClick);
        }

        /// <summary>
        /// Handle Tray Icon Double Click
        /// </summary>
        private void m_notifyIcon_DoubleClick(object sender, EventArgs e)
        { 
            Trace.Warning("Tray icon double clicked");
            // A double click behaves like the open-drive command and does nothing if the drive is
            // not present.
            OpenCloudDrive();
        }

        /// <summary>
        /// Open cloud drive folder
        /// </summary>
        public static void OpenCloudDrive()
        { 
            try
            {
                // Static, so it can be called without a TrayIcon instance; it reads the drive
                // letter from the current user settings each time rather than caching it.
                string driveLetter = UserSettings.CurrentSettingInfo.DriveLetter;
                driveLetter = Configuration.Folders.AppendDirSeperator(driveLetter);
                // When the path does not exist nothing is opened and nothing is logged; only
                // exceptions reach the trace.
                if (Directory.Exists(driveLetter))
                {
                    Configuration.Shell.Open(driveLetter);
                }
            }
            catch (Exception exc)
            {
                Trace.Error("Failed to open cloud drive", exc); 
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// ContextMenu strip setter
        /// </summary>
        public ContextMenuStrip ContextMenu
        {
            set 
            {
                // The strip is kept so UpdateMenuItems and RefreshContextMenuText can reach it
                // later; assigning null detaches nothing from the icon if the icon is gone and
                // skips relabelling.
                m_contextMenuStrip = value;
                if (m_notifyIcon != null)
                {
                    m_notifyIcon.ContextMenuStrip = value;
                }

                // Labels are applied on assignment, so each top-level item must already carry its
                // ContextMenuType Tag.
                UpdateContextMenuText(m_contextMenuStrip);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Update the tray icon's tooltip text
        /// </summary>
        /// <param name="msg"></param>
        public void UpdateTrayIconTooltipText(string msg)
        { 
            // Re-invokes itself on the form's thread; unlike the balloon paths this uses the
            // public Text setter directly, so it stays within that setter's length limit.
            if (m_hostForm.InvokeRequired)
            {
                m_hostForm.Invoke(new ShowBalloonTextDelegate(this.UpdateTrayIconTooltipText),msg);
            }
            else
            { 
                if (m_notifyIcon != null)
                {
                    m_notifyIcon.Text = msg;
                }                
            }
        }

        /// <summary>
        /// Update the tray icon
        /// </summary>
        /// <param name="status">New status</param>
        /// <param name="showNotification">Show the notification popup</param>
        public void UpdateTrayIcon(NotifyIconStatus status, bool showNotification)
        {
            // This check runs on the calling thread before marshalling; only
            // RefreshOnNetworkRecovered, which calls UpdateTrayIconInternal directly, can leave
            // the ConnectionLost state.
            if (m_notifyIconStatus == NotifyIconStatus.ConnectionLost)
            {
                // If network is lost, can't be changed except network recovered by event
                return;
            }

            if (m_hostForm.InvokeRequired)
            {
                m_hostForm.Invoke(new UpdateTrayIconDelegate(this.UpdateTrayIconInternal),status,showNotification);
            }
            else
            {
                UpdateTrayIconInternal(status, showNotification);
            }
        }

        /// <summary>
        /// Update Tray Icon Implement
        /// </summary>
        /// <param name="status"></param>
        /// <param name="showNotification"></param>
        private void UpdateTrayIconInternal(NotifyIconStatus status, bool showNotification)
        {
            Icon icon = null;
            // The text is computed before the switch so DiskFull, which has no icon case, still
            // gets its message shown.
            string text = GetNotifcationText(status);

            switch (status)
            {
                case NotifyIconStatus.ConnectionLost:
                    // Must be captured before m_notifyIconStatus is overwritten below, otherwise
                    // recovery would restore ConnectionLost.
                    m_lastStatusBeforeNetworkLost = m_notifyIconStatus;
                    icon = Properties.Resources.app;  
                    break;
                case NotifyIconStatus.SyncPaused:
                    icon = Properties.Resources.app;  
                    break;
                case NotifyIconStatus.SyncInitialized:
                    icon = Properties.Resources.app;  
                    break;
                case NotifyIconStatus.AllFileSynchronized:
                    icon = Properties.Resources.appsynched;  
                    break;
                case NotifyIconStatus.SyncStarted:
                    icon = Properties.Resources.appsynching;  
                    break;
                case NotifyIconStatus.CheckUpdates:
                    icon = Properties.Resources.appsynching;  
                    break;
                case NotifyIconStatus.SyncError:
                    icon = Properties.Resources.apperror;  
                    break;
                default:
                    break;
            }

            //Change the icon
            m_notifyIconStatus = status;
            // A null icon, as for DiskFull, leaves whatever icon was shown before while the status
            // itself still changes.
            if (m_notifyIcon != null && icon != null)
            {
                m_notifyIcon.Icon = icon;
            }

            // An empty text, from a status with no case in GetNotifcationText, changes only the
            // icon and the stored status.
            if (!string.IsNullOrEmpty(text))
            {
                if (showNotification)
                { 
                    // Popup text
                    ShowBalloonTextInternal(text);
                }
                else
                { 
                    // update only
                    UpdateBalloonText(text);
                }
            }
        }

        /// <summary>
        /// Get notifcation text
        /// </summary>
        private string GetNotifcationText(NotifyIconStatus status)
        {           
            // Returns an empty string for any status not listed; SyncInitialized and SyncStarted
            // insert the message box title into their localized format.
            string text = string.Empty;
            switch (status)
            {
                case NotifyIconStatus.ConnectionLost:
                    text = Langs.Strings.BLN_ConnectionLost;
                    break;
                case NotifyIconStatus.SyncPaused:
                    text = Langs.Strings.BLN_SyncDisabled;
                    break;
                case NotifyIconStatus.SyncInitialized:
                    text = string.Format(Langs.Strings.BLN_SyncInitialized, Configuration.Constants.MessageBoxTitle);
                    break;
                case NotifyIconStatus.AllFileSynchronized:
                    text = Langs.Strings.BLN_AllFileSynchronized;
                    break;
                case NotifyIconStatus.SyncStarted:
                    text = string.Format(Langs.Strings.BLN_SyncStarted, Configuration.Constants.MessageBoxTitle);
                    break;
                case NotifyIconStatus.CheckUpdates:
                    text = Langs.Strings.BLN_SyncCheckingUpdates;
                    break;
                case NotifyIconStatus.SyncError:
                    text = Langs.Strings.BLN_SyncError;
                    break;
                case NotifyIconStatus.DiskFull:
                    text = Langs.Strings.MSG_FreeDiskNotEnough;
                    break;
                default:
                    break;
            }

            return text;
        }

        /// <summary>
        /// Show the notification popup
        /// </summary>
        /// <param name="text"></param>
        public void ShowBalloonText(string text)
        {
            // Public entry for arbitrary popup text; it does not change the stored status or icon.
            if (m_hostForm.InvokeRequired)
            {
                m_hostForm.Invoke(new ShowBalloonTextDelegate(this.ShowBalloonTextInternal), text);
            }
            else
            {
                ShowBalloonTextInternal(text);
            }
        }

        /// <summary>
        /// Show notification popup, internal implementation
        /// </summary>
        /// <param name="text"></param>
        private void ShowBalloonTextInternal(string text)
        {
            if (m_notifyIcon != null)
            {
                // Long text will throw exception, not work in service mode
                SetNotifyIconText(m_notifyIcon, text);
                // The tooltip is set to the same text first, so hovering after the balloon closes
                // shows the same message; the balloon has an empty title, an info icon and a 1000
                // ms timeout.
                m_notifyIcon.ShowBalloonTip(1000, string.Empty, text, ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Update balloon text,no popup
        /// </summary>
        /// <param name="text"></param>
        private void UpdateBalloonText(string text)
        {
            // Only called from UpdateTrayIconInternal, which already runs on the form's thread, so
            // the Invoke branch is normally not taken.
            if (m_hostForm.InvokeRequired)
            {
                m_hostForm.Invoke(new ShowBalloonTextDelegate(this.UpdateBalloonTextInternal), text);
            }
            else
            {
                UpdateBalloonTextInternal(text);
            }
        }

        /// <summary>
        /// Update balloon text,no popup, internal implementation
        /// </summary>
        /// <param name="text"></param>
        private void UpdateBalloonTextInternal(string text)
        {
            if (m_notifyIcon != null)
            {
                // Long text will throw exception, not work in service mode
                SetNotifyIconText(m_notifyIcon, text);                
                // After the reflection write above, the public setter is applied as well with the
                // same text.
                m_notifyIcon.Text = text;
            }
        }

        /// <summary>
        /// Update recent changed file
        /// </summary>
        /// <param name="logicalPath"></param>
        /// <param name="name"></param>
        public void UpdateMenuItems(string logicalPath, string name)
        {
            if (m_hostForm.InvokeRequired)
            {
                m_hostForm.Invoke(new UpdateLastFilesDelegate(this.UpdateMenuItems), logicalPath, name);
            }
            else
            {
                // The recent files item must exist and must be a drop-down item, or the cast below throws.
                if (m_contextMenuStrip != null && m_contextMenuStrip.Items.Count > (int)ContextMenuType.RecentChangedFiles)
                {                    
                    // The drop-down keeps the newest entry at index 0 and holds at most five
                    // entries.
                    ToolStripDropDownItem recentFiles = (ToolStripDropDownItem)m_contextMenuStrip.Items[(int)ContextMenuType.RecentChangedFiles];
                    ToolStripItemCollection addedItemCollection = recentFiles.DropDownItems;

                    // With five entries the oldest, at index 4, is dropped before the new one is
                    // added. Example: A,B,C,D,E with F arriving becomes A,B,C,D, then F is
                    // appended and moved to the front, giving F,A,B,C,D.
                    if (addedItemCollection.Count == 5)
                    {
                        addedItemCollection.RemoveAt(4);
                    }

                    ToolStripItem addNewItem = addedItemCollection.Add(name);
                    // The logical path rides in Tag for whatever click handler reads it; entries
                    // are not checked for an existing one with the same path, so repeating a file
                    // adds another entry.
                    addNewItem.Tag = logicalPath;

                    // remove and re-add
                    addedItemCollection.Remove(addNewItem);
                    // Add appends at the end, so the item is removed and reinserted at index 0 to
                    // make it the newest.
                    addedItemCollection.Insert(0, addNewItem);
                }
            }
        }

        /// <summary>
        /// Awake context menu text
        /// </summary>
        public void RefreshContextMenuText()
        {
            Trace.Warning("-----------refresh context menu text");
            // Reapplies the localized labels to the top-level items, for example after a language
            // change; drop-down entries under the recent files item keep their file names.
            UpdateContextMenuText(m_contextMenuStrip);
        }

        /// <summary>
        /// Update notifcation when language changed
        /// </summary>
        public void RefreshBalloonText()
        {
            if (m_hostForm.InvokeRequired)
            {
                m_hostForm.Invoke(new NoArgumentDelegate(this.RefreshBalloonText));
            }
            else
            { 
                // Only the tooltip is rewritten with the text for the current status in the new
                // language; no balloon is shown and the icon is unchanged.
                string text = GetNotifcationText(m_notifyIconStatus);
                if (!string.IsNullOrEmpty(text))
                {
                    // Texts run past the 63 characters that the public setter takes.
                    SetNotifyIconText(m_notifyIcon, text);
                }
            }
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Release()
        {
            try
            {
                if (m_notifyIcon != null)
                {
                    // Hiding before disposing removes the icon from the notification area; any
                    // exception is logged instead of propagating to the caller during shutdown.
                    m_notifyIcon.Visible = false;
                    m_notifyIcon.Dispose();
                }
            }
            catch (Exception exc)
            {
                Trace.Error("Error when release notify icon", exc);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancate the balloon text
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private string ComposeBallonText(string format, string arg)
        {
            // When the formatted text reaches 128 characters the argument is cut so the result
            // fits. Example: format "Synced {0}" has length 10, so len is 128 - 10 - 3 = 115, and
            // an argument longer than 115 is cut to its first 115 characters, giving 7 + 115 = 122
            // characters. Every other case, including a text under 128 characters, returns an
            // empty string.
            string text = string.Format(format, arg);
            if (text.Length >= 128)
            {
                int len = 128 - format.Length - 3; // 128-format.Length - "...".Length
                if (len > 0 && arg.Length > len)
                {
                    string sArg = arg.Substring(0, len);
                    return string.Format(format, sArg);
                }
            }
            return string.Empty;

        }

        /// <summary>
        /// Set the Notifyicon tooltip text through the framework's private fields
        /// </summary>
        /// <returns></returns>
        private void SetNotifyIconText(NotifyIcon ni, string text)
        {
            // Texts of 128 characters or more throw here; shorter texts are written to the private
            // "text" field, which skips the shorter limit checked by the public Text setter.
            if (text.Length >= 128)
                throw new ArgumentOutOfRangeException("Text limited to 127 characters");
            Type t = typeof(NotifyIcon);
            BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            // GetField returns null when the field name is absent, so SetValue would then throw a
            // NullReferenceException.
            t.GetField("text", hidden).SetValue(ni, text);
            // "added" is true only once the icon is registered with the shell. Until then the
            // stored text is picked up when the icon is added, so no refresh is needed. Mono's
            // NotifyIcon has no such field; its private "Recalculate" shows the stored text.
            FieldInfo added = t.GetField("added", hidden);
            if (added == null)
                t.GetMethod("Recalculate", hidden).Invoke(ni, null);
            else if ((bool)added.GetValue(ni))
                t.GetMethod("UpdateIcon", hidden).Invoke(ni, new object[] { true });
        }

        /// <summary>
        /// Update context menu item text
        /// </summary>
        /// <param name="strip"></param>
        private void UpdateContextMenuText(ContextMenuStrip strip)
        {                      
            // A null strip is skipped, which lets the ContextMenu setter run before any menu
            // exists.
            if (strip != null)
            {
                foreach (ToolStripItem item in strip.Items)
                {
                    // Unboxing requires every top-level item's Tag to be a ContextMenuType; a null
                    // Tag throws NullReferenceException and a Tag of another type throws
                    // InvalidCastException, including for separators.
                    ContextMenuType type = (ContextMenuType)item.Tag;
                    switch (type)
                    {
                        case ContextMenuType.OpenCloudDrive:
                            item.Text = Langs.Strings.CM_OpenCloudFile;
                            break;
                        case ContextMenuType.LaunchWebUI:
                            item.Text = Langs.Strings.CM_LaunchCloudWebUI;
                            break;
                        case ContextMenuType.RecentChangedFiles:
                            item.Text = Langs.Strings.CM_RecentChangedFile;
                            break;
                        case ContextMenuType.CloudConsole:
                            item.Text = Langs.Strings.CM_CloudConsole;
                            break;
                        case ContextMenuType.About:
                            item.Text = Langs.Strings.CM_About;
                            break;
                        case ContextMenuType.Exit:
                            item.Text = Langs.Strings.CM_Exit;
                            break;
                        default:
                            break;
                    }
                }               
            } 
        }

        /// <summary>
        /// Refresh tray icon text for network recovered
        /// </summary>
        public void RefreshOnNetworkRecovered()
        {
            if (m_hostForm.InvokeRequired)
            {
                // Restores the saved status without a popup; because UpdateTrayIconInternal
                // bypasses the ConnectionLost guard in UpdateTrayIcon, this is how the frozen
                // state is left.
                m_hostForm.Invoke(new UpdateTrayIconDelegate(this.UpdateTrayIconInternal), m_lastStatusBeforeNetworkLost, false);
            }
            else
            {
                UpdateTrayIconInternal(m_lastStatusBeforeNetworkLost, false);
            }
        }

        #endregion

        #region Delegate

        /// <summary>
        /// Delegate types used with Control.Invoke; their signatures match the methods they wrap so
        /// arguments are passed through unchanged.
        /// </summary>
        private delegate void UpdateTrayIconDelegate(NotifyIconStatus status, bool showNotification);
        private delegate void ShowBalloonTextDelegate(string text);
        private delegate void UpdateLastFilesDelegate(string logicalPath, string name);
        private delegate void NoArgumentDelegate();
        private delegate void EnableContextMenuHandler(bool enable);

        #endregion
    }
}
