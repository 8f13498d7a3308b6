/*
 * Runs as a hidden, minimized window that owns the tray icon and drives the program's startup and
 * shutdown. On load it starts the software-update check, and the update event either closes the
 * program for an install or calls InitEverything on the form's thread. InitEverything runs the
 * setup wizard or logs in, creates the virtual drive, builds the tray menu and starts a
 * SyncManager. Sync, notification and console-setting events come back here to update the tray
 * icon, and m_followSyncAction, set before every StopManager call, tells the SyncStopped handler
 * whether to quit, unlink, log in again and resume, or do nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using ElveLor.Core;
using ElveLor.UI.Langs;
using ElveLor.Configuration;
using System.Globalization;
using ElveLor.Update;
using Tracing;
using Trace = Tracing.Trace;
using System.Net;

using ElveLor.Settings;
using System.Threading;
using System.Resources;
using CloudConsoleForm;

namespace ElveLor.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Chosen before the manager is asked to stop, and read by Manager_SyncStopped to decide
        /// what follows the stop.
        /// </summary>
        private enum FollowActions
        {
            None = 0,
            Quit,
            Stop,
            Resume,
            QuitForUnlink
        }

        private System.ComponentModel.IContainer components;

        private ContextMenuStrip contextMenuStrip1;

        /// <summary>
        /// Read once when the form is built and sent as the uuid parameter of both the launch and
        /// the exit event requests.
        /// </summary>
        private string uuid = Utils.GetLocalStringSettingFromRegistry("uuid");

        /// <summary>
        /// ExitApp sets Quit, so InitEverything also reads this after CreateDrive to learn that a
        /// failed drive has already begun shutting the program down.
        /// </summary>
        private FollowActions m_followSyncAction = FollowActions.None;

        /// <summary>
        /// Null until InitSync creates one. Handlers test it to choose between starting a new
        /// manager, resuming the current one, or finishing a stop or unlink without one.
        /// </summary>
        private SyncManager m_manager = null;
        private DriveManager m_driveManager = null;

        private CloudConsoleForm.ConsoleForm m_consoleForm = null;

        /// <summary>
        /// Non-null only while a login retry is pending. StartLoginTimer creates it and
        /// StopLoginTimer disposes it and sets it back to null.
        /// </summary>
        private System.Timers.Timer m_loginTimer = null;

        /// <summary>
        /// Copied from the update checker at the top of every update event. Startup continues only
        /// from that event, so InitSync receives the checker's interval.
        /// </summary>
        private int m_checkInterval;

        /// <summary>
        /// Null until InitTray runs, which is why the sync and notification handlers check it
        /// before updating the icon.
        /// </summary>
        private TrayIcon m_trayIcon;

        /// <summary>
        /// The path the program was started with, shared once logged in.
        /// </summary>
        private string m_fileToShare;

        #region User interface...
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        #region Event handlers...

        /// <summary>
        /// Only stores the path to share and sets up the window. The real startup begins in
        /// MainForm_Load and continues when the update check reports back.
        /// </summary>
        public MainForm(string fileToShare)
        {
            InitializeComponent();
            m_fileToShare = fileToShare;
            this.WindowState = FormWindowState.Minimized;
            // On thread exit, an update download that is still running is stopped.
            Application.ThreadExit += new EventHandler(Application_ThreadExit);
        }

        /// <summary>
        /// Stops an update download that is still in progress when the UI thread ends. Any error is
        /// only logged, because the thread is exiting anyway.
        /// </summary>
        private void Application_ThreadExit(object sender, EventArgs e)
        {
            try
            {
                SoftwareUpdate softwareUpdate = SoftwareUpdate.GetInstance();

                if (softwareUpdate.State == SoftwareUpdate.DownloadState.Downloading)
                {
                    softwareUpdate.Stop();
                }
            }
            catch (Exception ex)
            {
                Trace.Error("Main form, thread exit.", ex);
            }
        }

        /// <summary>
        /// Hides the form every time it is activated, so the window never shows and the tray icon
        /// is the only visible UI.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Hide();
        }

        /// <summary>
        /// IsUAT is set from the stored account name before the update checker is fetched and
        /// started. The handler is attached before Start, and the rest of startup runs from that
        /// handler. The DriveManager is created here, but the drive itself is only made in
        /// CreateDrive.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Trace.TraceLevel = TraceLevel.Info;

            StorageOwner snsowner = StorageOwner.Current;
            if (snsowner!= null && !string.IsNullOrEmpty( snsowner.AccountName))
            {
                SoftwareUpdate.IsUAT = CheckInfoFormat.IsUAT(snsowner.AccountName);
            }

            SoftwareUpdate softwareUpdate = SoftwareUpdate.GetInstance();
            softwareUpdate.SoftwareUpdateEvent += new SoftwareUpdateEventHandler(softwareUpdate_SoftwareUpdateEvent);
            softwareUpdate.Start();

            m_driveManager = new DriveManager();

        }

        /// <summary>
        /// Runs once after the update check, on the form's thread. Without a linked user the setup
        /// wizard must finish; cancelling it exits. With a linked user the tray is built with the
        /// Web UI item disabled, and Login enables it. In both cases the drive is created before
        /// sync starts. Sync starts only when file synchronization is on, and otherwise the icon
        /// shows paused.
        /// </summary>
        private void InitEverything()
        {
            StorageOwner owner = StorageOwner.Current;
            owner.UnlinkCurrentUser += new UnlinkCurrentUserHandler(Current_UnlinkCurrentUser);

            // The response is opened and disposed unread; only the request matters. A WebException
            // is logged and startup continues without the event.
            string launchEventUrl = string.Format("https://files.sync-provider.example/cloud/xml?channel=bbipc&act=eventlog&uuid={0}&event=CLIENT-LAUNCH", uuid);
            try
            {
                HttpWebRequest req = WebRequest.Create(launchEventUrl) as HttpWebRequest;
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                }
            }
            catch (WebException wex)
            {
                Trace.Error("Failed to send launch event.", wex);
            }

            if (!StorageOwner.Current.HasUserLinked) 
            {
                CloudSettingWizard.SettingWizard wizard = new CloudSettingWizard.SettingWizard();
                DialogResult result = wizard.ShowDialog();
                if (result == DialogResult.Cancel)
                {
                    Application.Exit();
                    return;
                }
                else
                {
                    // InitTray receives true here, so the Web UI item starts enabled right after
                    // the wizard.
                    InitTray(true);
                    CreateDrive();
                    // A drive that could not be made has closed the program; nothing more starts.
                    if (m_followSyncAction == FollowActions.Quit)
                    {
                        return;
                    }
                    // The wizard path does not go through Login, so the share window is opened
                    // here directly.
                    ShowSharedForm();
                    if (UserSettings.CurrentSettingInfo.IsFileSynchronization)
                    {
                        // Sync starts only if the owner is logged in once the wizard has closed.
                        // No login is tried here.
                        if (StorageOwner.Current.IsLogined)
                        {
                            InitSync();
                        }
                    }
                    else
                    {
                        if (m_trayIcon != null)
                        {
                            m_trayIcon.UpdateTrayIcon(NotifyIconStatus.SyncPaused, true);
                        }
                    }
                }


            }
            else
            {
              
                InitTray(false);
                CreateDrive();
                if (m_followSyncAction == FollowActions.Quit)
                {
                    return;
                }
                if (UserSettings.CurrentSettingInfo.IsFileSynchronization)
                {
                    // The true argument shows the network-error box. After a network failure Login
                    // has started the retry timer, and a later tick can still call InitSync.
                    if (Login(true))
                    {
                        InitSync();
                    }
                }
                else
                {
                    if (m_trayIcon != null)
                    {
                        m_trayIcon.UpdateTrayIcon(NotifyIconStatus.SyncPaused, true);
                    }
                }
            }
        }

        /// <summary>
        /// Only FailedToCreateVirtualDrive is handled: a message box is shown and ExitApp runs,
        /// which sets FollowActions.Quit for the caller to check. Other codes of this exception are
        /// ignored and startup goes on. Other exception types reach the caller.
        /// </summary>
        private void CreateDrive()
        {
            try
            {
                if (m_driveManager != null)
                {
                    m_driveManager.CreateDrive();
                }
            }
            catch (IXBEFENException pex)
            {
                if (pex.ErrorCode == IXBEFENErrorCode.FailedToCreateVirtualDrive)
                {
                    SELRENEXMessageBox.Show(this, Strings.MSG_CreateVDFail);
                    Tracing.Trace.Information("Failed to create virtual drive.Exit application.");
                    ExitApp();
                }
            }
        }

        private delegate void NoArgumentDelegate();
        /// <summary>
        /// The update event can arrive off the form's thread. Invoke waits while this method runs
        /// again on the UI thread, where InvokeRequired is false. An IOException during setup is
        /// logged and ends the process with exit code 0.
        /// </summary>
        private void InitEverythingAfterUpdateCheck()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new NoArgumentDelegate(InitEverythingAfterUpdateCheck));
            }
            else
            {
                try
                {
                    InitEverything();
                }
                catch (IOException ex)
                {
                    Tracing.Trace.Error("Exception when init, ", ex);
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Each state ends the update check in one of three ways. The program closes for an
        /// install, startup continues through InitEverythingAfterUpdateCheck, or nothing further
        /// happens. DownloadFailed only logs. For a local update, a forced upgrade closes the
        /// program whether the user answers Yes or No. An optional one closes only on Yes, and on
        /// No startup continues. A web update starts its download and then startup continues.
        /// </summary>
        private void softwareUpdate_SoftwareUpdateEvent(object sender, SoftwareUpdateState state, Exception ex)
        {
            SoftwareUpdate softUpdate = sender as SoftwareUpdate;
            m_checkInterval = softUpdate.CheckInterval;

            switch (state)
            {
                case SoftwareUpdateState.DownloadFailed:
                    Tracing.Trace.Error("Software update download failed.", ex);
                    break;
                case SoftwareUpdateState.FoundInLocal:
                    Tracing.Trace.Information("Software update found in local.");
                    if (softUpdate.IsForceUpgrade)
                    {
                        if (DialogResult.Yes == SELRENEXMessageBox.ShowWithYesNo(this, Strings.MSG_InstallSoftwareForceUpdate, MessageBoxDefaultButton.Button1))
                        {
                            // The install runs on its own thread, so this handler can go on and
                            // close the application through Invoke.
                            Thread thread = new Thread(new ThreadStart(softUpdate.InstallTheUpdateFiles));
                            thread.Start();
                        }
                        // Invoke runs CloseApp on the form's thread, because this handler may be
                        // running on the update checker's thread.
                        this.Invoke(new NoArgumentDelegate(CloseApp));
                    }
                    else
                    {
                        if (DialogResult.Yes == SELRENEXMessageBox.ShowWithYesNo(this, Strings.MSG_InstallSoftwareUpdate, MessageBoxDefaultButton.Button1))
                        {
                            Thread thread = new Thread(new ThreadStart(softUpdate.InstallTheUpdateFiles));
                            thread.Start();
                            this.Invoke(new NoArgumentDelegate(CloseApp));
                        }
                        else
                        {
                            InitEverythingAfterUpdateCheck();
                        }
                    }
                    break;
                case SoftwareUpdateState.FoundOnWeb:
                    Tracing.Trace.Information("Software update found in web.");
                    softUpdate.DownloadSoftwareUpdate();
                    InitEverythingAfterUpdateCheck();
                    break;
                case SoftwareUpdateState.NoInternet:
                    Tracing.Trace.Information("No internet connection found.");
                    InitEverythingAfterUpdateCheck();
                    break;
                case SoftwareUpdateState.NoUpdate:
                    Tracing.Trace.Information("No software update found.");
                    InitEverythingAfterUpdateCheck();
                    break;
            }
        }

        private void CloseApp()
        {
            Application.Exit();
        }

        #region TrayIcon

        #region Context Menu

        /// <summary>
        /// Clears and rebuilds the tray menu. Items are added with empty text, and the text is
        /// filled in later by TrayIcon.RefreshContextMenuText. Each Tag holds a ContextMenuType,
        /// which EnableContextMenuItem uses to find the Web UI item. The order is open drive, web
        /// UI, recent files, console, about, exit.
        /// </summary>
        private void InitializeContextMenu(ContextMenuStrip contextMenuStrip, bool isLogined)
        {
            if (contextMenuStrip == null) return;

            contextMenuStrip.Items.Clear();

            ToolStripItem item = contextMenuStrip.Items.Add(string.Empty, null, new EventHandler(ContextMenuOpenCloudFileClicked));
            item.Tag = ContextMenuType.OpenCloudDrive;

            item = contextMenuStrip.Items.Add(string.Empty, null, new EventHandler(ContextMenuLaunchCloudWebUIClicked));
            item.Tag = ContextMenuType.LaunchWebUI;
            if (!isLogined)
            {
                // The Web UI entry stays disabled until a successful Login calls
                // EnableContextMenuItem.
                item.Enabled = false;
            }

            item = contextMenuStrip.Items.Add(string.Empty, null, new EventHandler(ContextMenuRecentChangedFileClicked));
            item.Tag = ContextMenuType.RecentChangedFiles;
            ((ToolStripMenuItem)item).DropDownItemClicked += (sender, e) => ContextMenuRecentChangedFileClicked(e.ClickedItem, e);

            item = contextMenuStrip.Items.Add(string.Empty, null, new EventHandler(ContextMenuCloudConsoleClicked));
            item.Tag = ContextMenuType.CloudConsole;

            item = contextMenuStrip.Items.Add(string.Empty, null, new EventHandler(ContextMenuAboutClicked));
            item.Tag = ContextMenuType.About;

            item = contextMenuStrip.Items.Add(string.Empty, null, new EventHandler(ContextMenuExitClicked));
            item.Tag = ContextMenuType.Exit;
        }


        #endregion

        /// <summary>
        /// Creates the console form and tray icon, then applies pending changes saved in the
        /// settings file before saving it again. A pending drive path is moved only if the move
        /// form allows it and the user confirms. Cancelling resets the pending path back to the
        /// current one. A pending drive letter is always adopted.
        /// </summary>
        private void InitTray(bool isLogined)
        {
            m_consoleForm = new CloudConsoleForm.ConsoleForm();


            m_consoleForm.SettingChanged += new CloudConsoleForm.ConsoleForm.ConsoleSettingChangedEventHandler(m_consoleForm_SettingChanged);
            m_trayIcon = new TrayIcon(this);
            InitializeContextMenu(this.contextMenuStrip1, isLogined);
            m_trayIcon.ContextMenu = contextMenuStrip1;
            Trace.Information("Initialize context menu.");

            string rootPath = StorageOwner.Current.ApplicationSettingsDirectory;
            if (UserSettings.IsSettingsFileExists(rootPath))
            {
                UserSettings.Load();
                String oldPath = UserSettings.CurrentSettingInfo.LocalDrivePath;

                String newPath = UserSettings.CurrentSettingInfo.LocalDrivePathNew;
                // Only a non-empty new path that differs from the current one counts as a pending
                // move. If CanMoveFile returns false, both values are left as they are.
                if (!string.IsNullOrEmpty(newPath) && (String.Compare(oldPath, newPath) != 0))
                {
                    MoveFileForm moveFile = new MoveFileForm();
                    if (moveFile.CanMoveFile())
                    {
                        if (moveFile.ShowDialog() == DialogResult.OK)
                        {
                            UserSettings.CurrentSettingInfo.LocalDrivePath = newPath;
                        }
                        else
                        {
                            UserSettings.CurrentSettingInfo.LocalDrivePathNew = oldPath;
                        }
                    }
                }


                String letter = UserSettings.CurrentSettingInfo.DriveLetter;
                String newLetter = UserSettings.CurrentSettingInfo.DriveLetterNew;
                // String.Compare counts two nulls as equal, so a missing letter on both sides
                // leaves DriveLetter untouched.
                if (String.Compare(letter, newLetter) != 0)
                {
                    UserSettings.CurrentSettingInfo.DriveLetter = newLetter;
                }
                UserSettings.Save(UserSettings.CurrentSettingInfo);
                // The culture is set before RefreshContextMenuText so the menu is filled in the
                // saved language. LanguageChanged is subscribed only when a settings file exists.
                ResourceCulture.Language = UserSettings.CurrentSettingInfo.Language;
                SetResourcesCulture(ResourceCulture.Language);

                // update context menu text.
                m_trayIcon.RefreshContextMenuText();
                ResourceCulture.LanguageChanged += new ResourceCulture.LanguageChangedHandler(ResourceCulture_LanguageChanged);
            }
            else
            {
                // update context menu text.
                m_trayIcon.RefreshContextMenuText();
            }


        }

          #endregion

        /// <summary>
        /// The retry timer is stopped first so a timer tick cannot run during this attempt. A
        /// result of "0" is success. "50001" shows the authentication-failure box and a login form,
        /// where OK counts as success. Any other code is shown in the unknown-error box. A
        /// WebException restarts the retry timer. OperationFail exits the program. On success the
        /// Web UI item is enabled and the share window opened.
        /// </summary>
        private bool Login(bool showNetworkError)
        {
            bool loginSucceed = false;
            try
            {
                StopLoginTimer();
                string result = StorageOwner.Current.Login();
                if (string.Compare(result, "0") == 0)
                {
                    // login succeed, do nothing.
                    Tracing.Trace.Information(string.Format("Logined with user {0}.", StorageOwner.Current.AccountName));
                    loginSucceed = true;
                }
                else if (result.CompareTo("50001")==0)
                {
                    SELRENEXMessageBox.Show(this, Strings.MSG_LoginFailAuthen);
                    ElveLor.UI.LoginForm loginForm = new LoginForm();
                    loginForm.Account = StorageOwner.Current.AccountName;
                    loginForm.Owner = this;
                    if (loginForm.ShowDialog() == DialogResult.OK)
                    {
                        loginSucceed = true; 
                    }
                    else
                    {
                        // Application.Exit returns here, so Login still finishes and returns false
                        // to its caller.
                        Application.Exit();
                    }
                }
                else
                {
                    SELRENEXMessageBox.Show(this, String.Format(Strings.MSG_LoginUnknownError, result)); 
                }
            }
            catch (System.Net.WebException)
            {
                if (showNetworkError)
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginNetworkError);
                }
                loginSucceed = false;
                // This is the only path that re-arms the retry timer, so retries keep going only
                // while failures are network errors.
                StartLoginTimer();
            }
            catch (IXBEFENException pex)
            {
                StopLoginTimer();

                // Only OperationFail exits. Other codes of this exception just return false
                // without starting a retry.
                if (pex.ErrorCode == IXBEFENErrorCode.OperationFail)
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginFail);
                    Application.Exit();
                }
                loginSucceed = false;
            }

            if (loginSucceed)
            {
                EnableContextMenuItem(ContextMenuType.LaunchWebUI, true);
                ShowSharedForm();
            }

            return loginSucceed;
        }

        /// <summary>
        /// Opens the share window for the path the program was started with, once.
        /// </summary>
        private void ShowSharedForm()
        {
            // Marshals to the form's thread when needed. The path is cleared after the window
            // opens, so the later call from Login or the wizard path does not open it again.
            if (this.InvokeRequired)
            {
                this.Invoke(new NoArgumentDelegate(ShowSharedForm));
            }
            else if (!string.IsNullOrEmpty(m_fileToShare))
            {
                new CloudShareForm.SharedForm(m_fileToShare).Show();
                m_fileToShare = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so the
        /// retry is passed to the form's thread, where login shows its message boxes and window.
        /// </summary>
        private void LoginTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Timers.ElapsedEventHandler(LoginTimer_Elapsed), sender, e);
            }
            else if (!StorageOwner.Current.IsLogined)
            {
                // Login disposes this timer on entry and creates a new one only on another network
                // failure. A failure of any other kind ends the retries.
                if (Login(false))
                {
                    Tracing.Trace.Information("Login succeeded after retried.");
                    InitSync();
                }
                else
                {
                    Tracing.Trace.Information("Login failed after retried.");
                }
            }
        }

        private void StartLoginTimer()
        {
            if (m_loginTimer == null)
            {
                // The interval is 5.0 * 1000 = 5000 ms, so retries come every 5 seconds. Login
                // stops the timer before each attempt, so attempts never overlap.
                m_loginTimer = new System.Timers.Timer(5.0 * 1000);
                m_loginTimer.Elapsed += new System.Timers.ElapsedEventHandler(LoginTimer_Elapsed);
                m_loginTimer.Start();
            }
        }

        private void StopLoginTimer()
        {
            if (m_loginTimer!=null)
            {
                // The handler is detached before Stop and Dispose, so no further Elapsed tick
                // reaches the form through this subscription.
                m_loginTimer.Elapsed -= new System.Timers.ElapsedEventHandler(LoginTimer_Elapsed);
                m_loginTimer.Stop();
                m_loginTimer.Dispose();
                m_loginTimer = null;
            }
        }

        /// <summary>
        /// When sync is switched on, a logged-in owner gets a new manager or the paused one
        /// resumed, and otherwise Login runs first. When sync is switched off, the Stop action is
        /// set before stopping, so SyncStopped does nothing further. A proxy change, while sync is
        /// on, stops a running manager with the Resume action, so SyncStopped logs in again and
        /// resumes it.
        /// </summary>
        private void m_consoleForm_SettingChanged(ConsoleForm.ConsoleSettingsChangedArgs args)
        {
            Trace.Warning("MainForm, setting changed,  sync {0} - new {1}, proxy {2}", args.IsSyncChanged, args.IsSyncEnabled, args.IsProxyChanged);
            if (args.IsSyncChanged)
            {
                if (args.IsSyncEnabled)
                {
                    if (StorageOwner.Current.IsLogined)
                    {
                        if (m_manager == null)
                        {
                            InitSync();
                        }
                        else
                        {
                            m_manager.Resume();
                        }
                    }
                    else
                    {
                        Tracing.Trace.Warning("---------------------Not logined");
                        if (Login(true))
                        {
                            InitSync();
                        }
                    }
                }
                else
                {
                    if (m_manager != null)
                    {
                        m_followSyncAction = FollowActions.Stop;
                        StopManager();
                    }
                    // The icon is set to paused even when no manager existed.
                    m_trayIcon.UpdateTrayIcon(NotifyIconStatus.SyncPaused, false);
                }
            }
            else if (args.IsProxyChanged)
            {
                if (!UserSettings.CurrentSettingInfo.IsFileSynchronization)
                    return;

                if (m_manager != null)
                {
                    m_followSyncAction = FollowActions.Resume;
                    StopManager();
                }
                else 
                {
                    m_followSyncAction = FollowActions.None;
                }
            }
        }

        private void ResourceCulture_LanguageChanged(LanguageType newType)
        {
            SetResourcesCulture(newType);

            // Refresh menu item 
            m_trayIcon.RefreshContextMenuText();
            m_trayIcon.RefreshBalloonText();
        }

       

        /// <summary>
        /// Sets the culture used by the Strings resources. Only English and Chinese are mapped, and
        /// any other value leaves Strings.Culture unchanged.
        /// </summary>
        private void SetResourcesCulture(LanguageType type)
        {
            switch (type)
            {
                case LanguageType.English:
                    Strings.Culture = new CultureInfo("en-US");
                    break;
                case LanguageType.Chinese:
                    Strings.Culture = new CultureInfo("zh-HK");
                    break;
                default:
                    break;
            }
        }

        #region Thread manager


        /// <summary>
        /// Builds a new SyncManager with the interval from the update check. All of its events are
        /// attached before Sync is called, and notifications are subscribed afterwards. A failed
        /// virtual drive exits the program. Any other failure shows a message and re-enables the
        /// context menu.
        /// </summary>
        private void InitSync()
        {
            Trace.Information("Main Form: Start sync");

            try
            {
                m_manager = new SyncManager(m_checkInterval);

                m_manager.Initialized += new SyncHandler(Manager_Initialized);
                m_manager.SyncStarted += new SyncHandler(Manager_SyncStarted);
                m_manager.SyncCompleted += new SyncHandler(Manager_SyncCompleted);
                m_manager.TaskCompleted += new TaskCompletedHandler(Manager_TaskCompleted);
                m_manager.SyncCheckingUpdates += new SyncHandler(Manager_SyncCheckingUpdates);
                m_manager.SyncStopped += new SyncHandler(Manager_SyncStopped);
                m_manager.SyncError += new SyncHandler(Manager_SyncError);
                m_manager.Sync();

                // The subscription is added after Sync returns, so notifications arrive only once
                // sync start-up has succeeded.
                NotificationCenter.DefaultCenter.NotificationReceived += new NotificationCenter.NotificationHandler(this.DefaultCenter_NotificationReceived);
            }
            catch (IXBEFENException pex)
            {
                if (pex.ErrorCode == IXBEFENErrorCode.FailedToCreateVirtualDrive)
                {
                    SELRENEXMessageBox.Show(this, Strings.MSG_CreateVDFail);
                    Tracing.Trace.Information("Failed to create virtual drive.Exit application.");
                    ExitApp();
                }
                else
                {
                    SELRENEXMessageBox.Show(this, pex.Message);
                    contextMenuStrip1.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                contextMenuStrip1.Enabled = true;
                SELRENEXMessageBox.ShowError(this, Strings.MSG_SyncStartError);
                Tracing.Trace.Error("Exception when start the sync thread, ", ex);
            }
        }

        #endregion

        #region NotificationCenter

        /// <summary>
        /// Reacts to notifications from the sync engine. A duplicate device shows an error and
        /// starts the unlink on the form's thread. Disk-full and connection changes update the
        /// icon. A lost session stops the manager with the Resume action, so SyncStopped logs in
        /// again. The size and quota cases show error boxes.
        /// </summary>
        private void DefaultCenter_NotificationReceived(ElveLor.Core.Notification notification)
        {
            string message;
            switch (notification.Code)
            {
                case NotificationCode.DeviceIDNotExistsDuringSyncCheck:
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                        {
                            SELRENEXMessageBox.ShowError(this, Strings.MSG_ComputerNameRepeated);
                            StorageOwner.Current.PrepareUnlink();
                        }));
                    }
                    break;
                case NotificationCode.SyncDiskFreeSpaceNotEnough:
                    if (m_trayIcon != null)
                    {
                        m_trayIcon.UpdateTrayIcon(NotifyIconStatus.DiskFull, true);
                    }
                    break;
                case NotificationCode.ServerConnectionLost:
                    if (notification.IsConnectionLost)
                    {
                        if (m_trayIcon != null)
                        {
                            Tracing.Trace.Information("MainForm: connection lost");
                            m_trayIcon.UpdateTrayIcon(NotifyIconStatus.ConnectionLost, false);
                        }
                    }
                    else
                    {
                        if (m_trayIcon != null)
                        {
                            Tracing.Trace.Information("MainForm: connection recovered...");
                            m_trayIcon.RefreshOnNetworkRecovered();
                        }
                    }
                    break;
                case NotificationCode.SessionNotFound:
                    Tracing.Trace.Information("MainForm: Session not found, relogin.");
                    if (m_manager != null)
                    {
                        m_followSyncAction = FollowActions.Resume;
                        StopManager();
                    }
                    else
                    {
                        m_followSyncAction = FollowActions.None;
                    }
                    break;
                case NotificationCode.FileSizeExcceedMaxServerLimit:
                    // The limit comes from StorageOwner.UploadItemFileSizeMax, which
                    // FileSizeConverter formats with a unit for the message.
                    message = String.Format(Strings.MSG_MaxFileUploadEachFile, FileSizeConverter.GetStorageWithUnit(StorageOwner.Current.UploadItemFileSizeMax, false));
                    SELRENEXMessageBox.ShowError(this, message);
                    break;
                case NotificationCode.TotalFileExceedQuota:
                    message = Strings.MSG_TotalFileExceedQuota;
                    SELRENEXMessageBox.ShowError(this, message);
                    break;
            }
        }

        

        /// <summary>
        /// Lets EnableContextMenuItem be passed to Invoke with its two arguments.
        /// </summary>
        private delegate void EnableContextMenuItemDelegate(ContextMenuType type, bool enable);


       
        #endregion

        #region SyncManager Events

        private void Manager_SyncCheckingUpdates(SyncEventArgs args)
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.UpdateTrayIcon(NotifyIconStatus.CheckUpdates, args.ShowNotification);
            }
        }

        /// <summary>
        /// Finishes whatever action was set before the stop. Quit ends the manager and closes the
        /// application on the form's thread. QuitForUnlink runs UnlinkUser there. Resume logs in
        /// again and either starts a manager or resumes the current one. None and Stop leave
        /// everything as it is.
        /// </summary>
        private void Manager_SyncStopped(SyncEventArgs args)
        {
            Trace.Error("SyncManager Stopped");
            switch (m_followSyncAction)
            {
                case FollowActions.Quit:
                    if (m_manager != null)
                    {
                        m_manager.Quit();
                    }
                    // Stopped arrives on a controller's thread; Mono ends the application only
                    // when Exit runs on the form's own thread.
                    this.Invoke(new NoArgumentDelegate(CloseApp));
                    break;
                case FollowActions.QuitForUnlink:
                    // The tray icon can only be taken down on the form's thread under Mono.
                    this.Invoke(new NoArgumentDelegate(UnlinkUser));
                    break;
                case FollowActions.Resume:
                    try
                    {
                        // This calls StorageOwner.Login directly, not the form's Login, so no
                        // dialogs open and no retry timer starts. A network failure only shows a
                        // balloon.
                        string result = StorageOwner.Current.Login();
                        // Only "0" counts as success here. Any other result leaves sync stopped
                        // without a message.
                        if (result.CompareTo("0") == 0)
                        {
                            if (m_manager == null)
                            {
                                 InitSync();
                            }
                            else
                            {
                                 m_manager.Resume();
                            }
                        }
                    }
                    catch (System.Net.WebException wex)
                    {
                        if (m_trayIcon != null)
                        {
                            m_trayIcon.ShowBalloonText(Strings.MSG_LoginNetworkError);
                        }
                        Trace.Error("WebException when sync stopped", wex);
                    }
                    catch (Exception ex)
                    {
                        Trace.Error("Exception when sync stopped", ex);
                    }
                    break;
                case FollowActions.None:
                case FollowActions.Stop:
                    break;
                default:
                    break;
            }
        }

        private void Manager_SyncError(SyncEventArgs args)
        {
            Tracing.Trace.Warning("SYNC ERROR ==================");
            if (m_trayIcon != null)
            {
                m_trayIcon.UpdateTrayIcon(NotifyIconStatus.SyncError, args.ShowNotification);
            }
        }

        /// <summary>
        /// Passes the finished task's logical path and name to the tray icon, which can use them
        /// for the recent-files entries that the drop-down handler opens.
        /// </summary>
        private void Manager_TaskCompleted(SyncTaskSimpleArgs args)
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.UpdateMenuItems(args.LogicalPath, args.Name);
            }
        }

        private void Manager_SyncCompleted(SyncEventArgs args)
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.UpdateTrayIcon(NotifyIconStatus.AllFileSynchronized, args.ShowNotification);
            }
        }

        private void Manager_SyncStarted(SyncEventArgs args)
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.UpdateTrayIcon(NotifyIconStatus.SyncStarted, args.ShowNotification);
            }
        }

        private void Manager_Initialized(SyncEventArgs args)
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.UpdateTrayIcon(NotifyIconStatus.SyncInitialized, args.ShowNotification);
            }
        }

        #endregion

        #region Storage Handler
        /// <summary>
        /// Runs when the owner raises UnlinkCurrentUser. Stops login retries and marks the stop as
        /// QuitForUnlink. If a manager exists, stopping it lets SyncStopped call UnlinkUser.
        /// Otherwise the unlink runs at once.
        /// </summary>
        private void Current_UnlinkCurrentUser()
        {
            Tracing.Trace.Information("Unlink");
            StopLoginTimer();

            m_followSyncAction = FollowActions.QuitForUnlink;
            if (m_manager != null)
            {
                StopManager();
            }
            else
            {
                UnlinkUser();
            }
        }

        #endregion

        #region Unlink
        /// <summary>
        /// Deletes the settings XML, unlinks the owner, ends the drive and sync managers, then
        /// removes the tray icon. Environment.Exit ends the process without the usual form
        /// shutdown, so the icon must be released before it. The catch is reached only if Release
        /// or Exit throws.
        /// </summary>
        private void UnlinkUser()
        {
            if (File.Exists(UserSettings.SettingXmlPath))
            {
                File.Delete(UserSettings.SettingXmlPath);
            }

            StorageOwner.Current.Unlink(false);

            if (m_driveManager != null)
            {
                m_driveManager.Quit();
            }

            if (m_manager != null)
            {
                m_manager.Quit();
            }

            try
            {
                if (m_trayIcon != null)
                {
                    m_trayIcon.Release();
                }
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Tracing.Trace.Error("Exception when exit....", ex);
            }
        }

        #endregion

        #region Context Menu Event Handler for Tray

        /// <summary>
        /// The console opens as a modal dialog, and only when it is not already visible.
        /// </summary>
        private void ContextMenuCloudConsoleClicked(object sender, EventArgs args)
        {
            if (m_consoleForm == null)
            {
                Trace.Information("m_console form is null");
            }
            else
            {
                Trace.Information("Visible {0}", m_consoleForm.Visible);
            }

            if (m_consoleForm != null && !m_consoleForm.Visible)
            {
                m_consoleForm.ShowDialog();
            }
        }

        private void ContextMenuAboutClicked(object sender, EventArgs args)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.StartPosition = FormStartPosition.CenterScreen;
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// Exits only after the user answers Yes to the quit question.
        /// </summary>
        private void ContextMenuExitClicked(object sender, EventArgs args)
        {
            if (DialogResult.Yes == SELRENEXMessageBox.ShowWithYesNo(this, Strings.MSG_AppQuit, MessageBoxDefaultButton.Button1))
            {
                Tracing.Trace.Information("User select Quit menu.");
                ExitApp();
            }
        }


        /// <summary>
        /// Sets the Quit action, sends the exit event, and stops the retry timer directly. When a
        /// manager exists, shutdown finishes in Manager_SyncStopped, which quits the manager and
        /// calls CloseApp. Without one, Application.Exit runs right away.
        /// </summary>
        private void ExitApp()
        {
            m_followSyncAction = FollowActions.Quit;

            // As with the launch event, the response is disposed unread, and a WebException is
            // only logged so exit goes on.
            string exitEventUrl = string.Format("https://files.sync-provider.example/cloud/xml?channel=bbipc&act=eventlog&uuid={0}&event=CLIENT-EXIT", uuid);
            try
            {
                HttpWebRequest req = WebRequest.Create(exitEventUrl) as HttpWebRequest;
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                }
            }
            catch (WebException wex)
            {
                Trace.Error("Failed to send exit event.", wex);
            }

            if (m_loginTimer != null)
            {
                m_loginTimer.Stop();
                m_loginTimer.Dispose();
                m_loginTimer = null;
            }
            
            if (m_manager != null)
            {
                StopManager();
            }
            else
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Only asks the manager to stop. What happens next is decided by Manager_SyncStopped from
        /// m_followSyncAction, so callers set that field first.
        /// </summary>
        private void StopManager()
        {
            if (m_manager != null)
            {
                m_manager.Stop();
            }
        }
        
        #endregion
        /// <summary>
        /// Public cleanup that releases the tray icon and stops the manager. It does not change
        /// m_followSyncAction, so the SyncStopped handler acts on whatever action is already set.
        /// </summary>
        public void ClearUp()
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.Release();
            }

            if (m_manager != null)
            {
                m_manager.Stop();
            }
        }

        /// <summary>
        /// Removes the tray icon when the form closes.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_trayIcon != null)
            {
                m_trayIcon.Release();
            }
        }

        #endregion

        #region Context Menu Event Handler
        private void ContextMenuOpenCloudFileClicked(object sender, EventArgs args)
        {
            TrayIcon.OpenCloudDrive();
        }

        private void ContextMenuLaunchCloudWebUIClicked(object sender, EventArgs args)
        {
            if (StorageOwner.Current.IsLogined)
            {
                // Opens the web UI at the path "/SPACE/CLOUD/", and only while the owner is logged
                // in.
                StorageOwner.Current.LaunchCloudStorageWeb("/SPACE/CLOUD/");
            }
        }
        private void ContextMenuRecentChangedFileClicked(object sender, EventArgs args)
        {
            // A recent file's item holds its logical path; the item above them holds its type.
            string logicalPath = ((ToolStripItem)sender).Tag as string;
            if (logicalPath != null)
            {
                // The Tag holds a logical path, which Utils turns into a local full path before
                // the shell opens it.
                Shell.Open(Utils.GetLocalFullPathFromLogicalPath(logicalPath));
            }
        }

        private void ContextMenuCurrentEventLogClicked(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// Marshals to the form's thread when needed. It then walks the menu items, each created as
        /// a ToolStripMenuItem by Items.Add, until it finds the one tagged LaunchWebUI, enables it,
        /// and stops.
        /// </summary>
        private void EnableContextMenuItem(ContextMenuType type, bool enable)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EnableContextMenuItemDelegate(EnableContextMenuItem), type, true);
            }
            else
            {
                foreach (ToolStripMenuItem item in contextMenuStrip1.Items)
                {
                    if (item.Tag != null && item.Tag.GetType() == typeof(ContextMenuType))
                    {
                        if ((ContextMenuType)item.Tag == ContextMenuType.LaunchWebUI)
                        {
                            item.Enabled = true;
                            break;
                        }
                    }
                }
            }
        }
        #endregion


    }

    class TrayContextMenu
    {
        public TrayContextMenu()
        { }
    }



}
