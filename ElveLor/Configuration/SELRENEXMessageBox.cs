/*
 * Shows the program's standard message boxes from any thread by running them on the thread that
 * owns the given control. When InvokeRequired is true, each method wraps itself in a matching
 * private delegate and calls Control.Invoke. Invoke reruns the same method on the UI thread,
 * blocks the caller until the user closes the box, and passes back the DialogResult. The control
 * only decides the thread and is not given to MessageBox as its owner.
 */
using System.Windows.Forms;

namespace ElveLor.Configuration
{
    public class SELRENEXMessageBox
    {
        /// <summary>
        /// There is one delegate per parameter list, matching each method's signature so it can be
        /// passed back through Invoke.
        /// </summary>
        private delegate DialogResult ShowDelegate(Control control, string text);
        private delegate DialogResult ShowYesNoDelegate(Control control, string text, MessageBoxDefaultButton defaultButton);
        private delegate DialogResult ShowYesNoTitleDelegate(Control control, string title, string text, MessageBoxDefaultButton defaultButton);

        public static DialogResult Show(Control control, string text)
        {
            if (control.InvokeRequired)
            {
                ShowDelegate @delegate = new ShowDelegate(Show);
                // Invoke returns object, so the result is unboxed to DialogResult. On the UI
                // thread the nested call sees InvokeRequired as false and takes the else branch.
                return (DialogResult)control.Invoke(@delegate, control, text);
            }
            else
            {
                return MessageBox.Show(text, Configuration.Constants.MessageBoxTitle, 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        public static DialogResult ShowError(Control control, string text)
        {
            if (control.InvokeRequired)
            {
                ShowDelegate @delegate = new ShowDelegate(ShowError);
                return (DialogResult)control.Invoke(@delegate, control, text);
            }
            else
            {
                return MessageBox.Show(text, Configuration.Constants.MessageBoxTitle, 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static DialogResult ShowWithYesNo(Control control, string text, MessageBoxDefaultButton defaultButton)
        {
            if (control.InvokeRequired)
            {
                ShowYesNoDelegate @delegate = new ShowYesNoDelegate(ShowWithYesNo);
                return (DialogResult)control.Invoke(@delegate, control, text, defaultButton);
            }
            else
            {
                return MessageBox.Show(text, Configuration.Constants.MessageBoxTitle, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
            }
        }

        /// <summary>
        /// Works like ShowWithYesNo, except the caller supplies the caption instead of
        /// Constants.MessageBoxTitle.
        /// </summary>
        public static DialogResult ShowWithYesNoTitle(Control control, string title, string text, MessageBoxDefaultButton defaultButton)
        {
            if (control.InvokeRequired)
            {
                ShowYesNoTitleDelegate @delegate = new ShowYesNoTitleDelegate(ShowWithYesNoTitle);
                return (DialogResult)control.Invoke(@delegate, control, title, text, defaultButton);
            }
            else
            {
                return MessageBox.Show(text, title, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
            }
        }
    }
}
