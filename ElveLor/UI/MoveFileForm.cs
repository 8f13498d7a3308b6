/*
 * Moves the synced files to a new storage path with a progress bar, running the file work on a
 * BackgroundWorker. The constructor reads the old and new paths once from
 * UserSettings.CurrentSettingInfo. Shown starts the worker and sets m_isMoving, FormClosing
 * refuses to close while it is set, and RunWorkerCompleted clears it and sets the DialogResult
 * that closes the form. DoWork creates the folder tree, moves files one by one while recording
 * each pair, and on any failure moves the recorded files back. CanMoveFile is a separate public
 * check that the form itself never calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ElveLor.Configuration;
using ElveLor.Settings;
using ElveLor.UI.Langs;

namespace ElveLor.UI
{
    /// <summary>
    /// Moves the synced files from the working folder under LocalDrivePath to the one under
    /// LocalDrivePathNew. The move starts when the form is shown, and the form closes with OK
    /// once every file is moved. If a file cannot be moved, the files already moved are put back
    /// and the form closes with Cancel, so the old path stays in use.
    /// </summary>
    public class MoveFileForm : Form
    {
        private Label label_From;
        private Label label_FromPath;
        private Label label_To;
        private Label label_ToPath;
        private ProgressBar progressBar_Move;
        private BackgroundWorker backgroundWorker_Move;

        private string m_oldPath;
        private string m_oldWorkingDirectory;
        private string m_newPath;
        private bool m_isMoving = false;

        public MoveFileForm()
        {
            // A missing setting becomes an empty string, which CanMoveFile treats as "cannot
            // move".
            m_oldPath = UserSettings.CurrentSettingInfo.LocalDrivePath ?? string.Empty;
            m_oldWorkingDirectory = Path.Combine(m_oldPath, Folders.FOLDER);
            m_newPath = UserSettings.CurrentSettingInfo.LocalDrivePathNew ?? string.Empty;

            this.label_From = new Label();
            this.label_FromPath = new Label();
            this.label_To = new Label();
            this.label_ToPath = new Label();
            this.progressBar_Move = new ProgressBar();
            this.backgroundWorker_Move = new BackgroundWorker();
            this.SuspendLayout();

            this.label_From.AutoSize = true;
            this.label_From.Location = new Point(16, 20);
            this.label_From.Text = Strings.LabelText_Form;

            // AutoEllipsis shortens a long path with "..." inside the fixed 364-pixel width.
            this.label_FromPath.AutoEllipsis = true;
            this.label_FromPath.Location = new Point(80, 20);
            this.label_FromPath.Size = new Size(364, 16);
            this.label_FromPath.Text = m_oldWorkingDirectory;

            this.label_To.AutoSize = true;
            this.label_To.Location = new Point(16, 46);
            this.label_To.Text = Strings.LabelText_To;

            this.label_ToPath.AutoEllipsis = true;
            this.label_ToPath.Location = new Point(80, 46);
            this.label_ToPath.Size = new Size(364, 16);
            this.label_ToPath.Text = Path.Combine(m_newPath, Folders.FOLDER);

            this.progressBar_Move.Location = new Point(16, 80);
            this.progressBar_Move.Size = new Size(428, 20);

            // Without this flag, the ReportProgress calls in DoWork would throw
            // InvalidOperationException.
            this.backgroundWorker_Move.WorkerReportsProgress = true;
            this.backgroundWorker_Move.DoWork += new DoWorkEventHandler(this.backgroundWorker_Move_DoWork);
            this.backgroundWorker_Move.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_Move_ProgressChanged);
            this.backgroundWorker_Move.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_Move_RunWorkerCompleted);

            this.ClientSize = new Size(460, 120);
            this.Controls.Add(this.label_From);
            this.Controls.Add(this.label_FromPath);
            this.Controls.Add(this.label_To);
            this.Controls.Add(this.label_ToPath);
            this.Controls.Add(this.progressBar_Move);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Properties.Resources.app;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Constants.MessageBoxTitle;
            this.Shown += new EventHandler(this.MoveFileForm_Shown);
            this.FormClosing += new FormClosingEventHandler(this.MoveFileForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// True when the old working folder exists, and the drive of the new path exists and has
        /// room for everything in the old working folder.
        /// </summary>
        public bool CanMoveFile()
        {
            if (string.IsNullOrEmpty(m_oldPath) || string.IsNullOrEmpty(m_newPath)
                || !Directory.Exists(m_oldWorkingDirectory))
            {
                return false;
            }

            try
            {
                // GetFullPath resolves a relative new path against the current directory before
                // its root is taken, so "D:\sync\new" gives "D:\".
                string root = Directory.GetDirectoryRoot(Path.GetFullPath(m_newPath));
                if (!Directory.Exists(root))
                {
                    return false;
                }

                long size = 0;
                // Sums the sizes of all files in the tree; with files of 100 and 250 bytes the new
                // drive needs more than 350 free bytes, and exactly 350 is refused.
                foreach (string file in Directory.GetFiles(m_oldWorkingDirectory, "*", SearchOption.AllDirectories))
                {
                    size += new FileInfo(file).Length;
                }
                return new DriveInfo(root).AvailableFreeSpace > size;
            }
            catch (Exception ex)
            {
                // Any failure, such as access denied on a subfolder, a malformed path or a drive
                // that is not ready, is traced and counts as "cannot move".
                Tracing.Trace.Error("MoveFileForm, can not check the new path.", ex);
                return false;
            }
        }

        private void MoveFileForm_Shown(object sender, EventArgs e)
        {
            // Set before the worker starts, so a close attempt is refused from the very start of
            // the move.
            m_isMoving = true;
            backgroundWorker_Move.RunWorkerAsync();
        }

        private void MoveFileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This also catches the title bar's close button, so the user cannot leave a
            // half-finished move.
            if (m_isMoving)
            {
                SELRENEXMessageBox.Show(this, Strings.MSG_MoveFileFormClosingInfo);
                e.Cancel = true;
            }
        }

        private void backgroundWorker_Move_DoWork(object sender, DoWorkEventArgs e)
        {
            string newWorkingDirectory = Folders.GetWorkingDirectory(m_newPath);
            // The file list is taken once, before anything is moved.
            string[] files = Directory.GetFiles(m_oldWorkingDirectory, "*", SearchOption.AllDirectories);
            // Each entry is a moved file as { old path, new path }, kept to undo the move.
            List<string[]> movedFiles = new List<string[]>();

            try
            {
                // Every subfolder is created first because File.Move does not create folders; this
                // also carries empty folders over.
                foreach (string directory in Directory.GetDirectories(m_oldWorkingDirectory, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(newWorkingDirectory, GetRelativePath(directory)));
                }

                for (int i = 0; i < files.Length; i++)
                {
                    string target = Path.Combine(newWorkingDirectory, GetRelativePath(files[i]));
                    // The synced copy wins over a file of the same name already in the new folder.
                    if (File.Exists(target))
                    {
                        File.Delete(target);
                    }
                    File.Move(files[i], target);
                    movedFiles.Add(new string[] { files[i], target });
                    // Progress is an integer percent: with 3 files it reports 33, 66 and 100; with
                    // no files the loop never runs, so there is no division by zero.
                    backgroundWorker_Move.ReportProgress((i + 1) * 100 / files.Length);
                }
            }
            catch (Exception ex)
            {
                Tracing.Trace.Error("MoveFileForm, failed to move the files.", ex);
                // Files go back in the order they were moved; one that cannot be moved back is
                // traced and the rest are still tried. Folders already created under the new path
                // stay there.
                foreach (string[] moved in movedFiles)
                {
                    try
                    {
                        File.Move(moved[1], moved[0]);
                    }
                    catch (Exception undoEx)
                    {
                        Tracing.Trace.Error("MoveFileForm, failed to move back " + moved[1], undoEx);
                    }
                }
                // False makes RunWorkerCompleted show the error and close the form with Cancel.
                e.Result = false;
                return;
            }

            try
            {
                // Runs only after every file was moved, and removes the emptied old folder tree
                // recursively.
                Directory.Delete(m_oldWorkingDirectory, true);
            }
            catch (Exception ex)
            {
                // The files are all moved; an old folder left behind does no harm.
                Tracing.Trace.Warning("MoveFileForm, old folder not deleted: {0}", ex.Message);
            }
            e.Result = true;
        }

        private string GetRelativePath(string path)
        {
            // Cuts the old working folder prefix and any leading separators, so with
            // m_oldWorkingDirectory "C:\d\w" the path "C:\d\w\a\b.txt" gives "a\b.txt".
            return path.Substring(m_oldWorkingDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private void backgroundWorker_Move_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged on the thread that started it, here the UI
            // thread, so the bar can be set directly.
            progressBar_Move.Value = e.ProgressPercentage;
        }

        private void backgroundWorker_Move_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before DialogResult is set, since setting it raises FormClosing, and a set
            // flag would cancel that close.
            m_isMoving = false;
            // e.Error is set only when DoWork throws outside its try blocks, such as GetFiles
            // failing; it is checked first because reading e.Result throws when Error is set.
            if (e.Error == null && (bool)e.Result)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                SELRENEXMessageBox.ShowError(this, Strings.MSG_FileNotSyncCompleted);
                this.DialogResult = DialogResult.Cancel;
            }
        }
    }
}
