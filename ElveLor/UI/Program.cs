/*
 * Starts the client: it takes an optional first argument as a file path, trims old logs, sets up
 * Windows Forms and process-wide exception handlers, then builds the main form with that path and
 * hands it to SingleApp.SingleApplication.Run. The form sits in a static field so the domain-level
 * handler can show an error over it and call ClearUp before exiting.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace ElveLor.UI
{
    internal static class Program
    {
        private static MainForm m_mainForm;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A path in the cloud drive, when given, gets its share window once logged in.
            string fileToShare = args.Length > 0 ? args[0] : string.Empty;
            Tracing.Trace.RemoveRedundantLogs();
            Tracing.Trace.Information("Application starts...");
            Application.EnableVisualStyles();
            // This must run before any window is created, so it comes before the main form is
            // built.
            Application.SetCompatibleTextRenderingDefault(false);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);            
            try
            {
                m_mainForm = new MainForm(fileToShare);                
                SingleApp.SingleApplication.Run(m_mainForm);
            }
            catch (Exception ex)
            {
                Tracing.Trace.Error("Unhandled exception: ", ex);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                Tracing.Trace.Error("Unhanded exception", ex);
                if (ex.InnerException != null)
                    Tracing.Trace.Error("Inner exception", ex.InnerException.ToString());

                ElveLor.Configuration.SELRENEXMessageBox.ShowError(m_mainForm, "An error occurred. Cloud Storage will close.");
                // The field is still null if the failure came from the MainForm constructor, and
                // cleanup is skipped then.
                if (m_mainForm != null && !m_mainForm.Disposing)
                    m_mainForm.ClearUp();
            }
            finally
            {
                // This is in finally so the process ends with exit code 0 even if the message box
                // or cleanup throws.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// UI-thread exceptions are only logged, so the message loop carries on.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Tracing.Trace.Error("Unhandled thread exception: ", e.Exception);
        }
    }
}
