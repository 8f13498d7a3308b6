using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElveLor.Core;
using ElveLor.Update;

namespace CloudStorage.Tests
{
    /// <summary>
    /// Runs a window on a thread of its own with a message loop, as the program runs its windows,
    /// and answers the message boxes shown on the way.
    /// </summary>
    sealed class Ui : IDisposable
    {
        public Form Form;

        /// <summary>
        /// Message boxes seen, and the answer each gets.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult Answer = DialogResult.Yes;

        /// <summary>
        /// All windows live on one thread, as in the program: Mono delivers the work of
        /// background workers to the first thread that had windows.
        /// </summary>
        private static readonly Control host;

        static Ui()
        {
            Thread watcher = new Thread(AnswerMessageBoxes) { IsBackground = true };
            watcher.Start();
            Control created = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                ready.Set();
                // Application.Exit, as the program's Exit calls it, ends a loop; the next one
                // starts at once.
                while (true)
                    Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            host = created;
        }

        public Ui(Func<Form> create)
        {
            Desktop.Use();
            lock (Messages)
                Messages.Clear();
            ManualResetEvent shown = new ManualResetEvent(false);
            Do(() =>
            {
                Form = create();
                Form.Shown += (sender, e) => shown.Set();
                Form.Show();
            });
            shown.WaitOne(20000);
        }

        public bool Running
        {
            get { return Do(() => !Form.IsDisposed); }
        }

        public T Do<T>(Func<T> action)
        {
            return (T)host.Invoke(action);
        }

        public void Do(Action action)
        {
            host.Invoke(action);
        }

        /// <summary>
        /// Runs the action on the windows' thread without waiting, for actions that open modal
        /// windows.
        /// </summary>
        public void Post(Action action)
        {
            host.BeginInvoke(action);
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static Form Open(string typeName)
        {
            return Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>
        /// Whether a message box said the text since the window opened; each box counts once.
        /// </summary>
        public static bool Said(string text)
        {
            lock (Messages)
            {
                int index = Messages.FindIndex(m => m.Contains(text));
                if (index >= 0)
                    Messages.RemoveAt(index);
                return index >= 0;
            }
        }

        public void Dispose()
        {
            // The program's sync would go on after its window.
            SyncManager manager = Form is ElveLor.UI.MainForm ? Get<SyncManager>(Form, "m_manager") : null;
            if (manager != null)
            {
                bool stopped = false;
                manager.SyncStopped += args => stopped = true;
                // A follow-up left by the test (a resume after a lost session) would start sync again.
                FieldInfo follow = Form.GetType().GetField("m_followSyncAction", BindingFlags.NonPublic | BindingFlags.Instance);
                Do(() => follow.SetValue(Form, Enum.Parse(follow.FieldType, "None")));
                manager.Stop();
                Standin.WaitFor(() => stopped, 30);
            }
            Do(() =>
            {
                if (!Form.IsDisposed)
                    Form.Close();
            });
            // The program's singletons would otherwise call back into windows that are gone.
            typeof(SoftwareUpdate).GetField("softwareUpdateEvent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SoftwareUpdate.GetInstance(), null);
            typeof(NotificationCenter).GetField("NotificationReceived", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(NotificationCenter.DefaultCenter, null);
            typeof(StorageOwner).GetField("UnlinkCurrentUser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(StorageOwner.Current, null);
            typeof(StorageOwner).GetField("StorageChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(StorageOwner.Current, null);
            typeof(ElveLor.Configuration.ResourceCulture).GetField("languageChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static void AnswerMessageBoxes()
        {
            while (true)
            {
                Thread.Sleep(200);
                Form box;
                try
                {
                    box = Open("MessageBoxForm");
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                if (box == null || !box.IsHandleCreated)
                    continue;
                // A box counts as seen as it is closed, before the call that showed it returns; the
                // window under it then takes clicks again.
                string text = Get<string>(box, "msgbox_text");
                try
                {
                    box.Invoke(new Action(() => { lock (Messages) Messages.Add(text); box.DialogResult = Answer; box.Close(); }));
                }
                catch (Exception)
                {
                    lock (Messages)
                        Messages.Add(text);
                }
            }
        }
    }
}
