using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using ElveLor.Configuration;
using ElveLor.UI.Langs;

namespace ElveLor.UI
{
    /// <summary>
    /// Shows the product, its version and the copyright.
    /// </summary>
    public class AboutBox : Form
    {
        private PictureBox pictureBox_Logo;
        private Label label_ProductName;
        private Label label_CloudStorage;
        private Label label_Version;
        private Label label_Copyright;
        private Label label_AllRightsReserved;
        private Button button_OK;

        public AboutBox()
        {
            this.pictureBox_Logo = new PictureBox();
            this.label_ProductName = new Label();
            this.label_CloudStorage = new Label();
            this.label_Version = new Label();
            this.label_Copyright = new Label();
            this.label_AllRightsReserved = new Label();
            this.button_OK = new Button();
            // Layout is held until ResumeLayout and PerformLayout at the end, so the many property
            // sets below do not each trigger a layout pass.
            this.SuspendLayout();

            this.pictureBox_Logo.BackColor = Color.Transparent;
            this.pictureBox_Logo.Image = Properties.Resources.logo_32x32;
            this.pictureBox_Logo.Location = new Point(20, 20);
            this.pictureBox_Logo.Size = new Size(32, 32);

            this.label_ProductName.AutoSize = true;
            this.label_ProductName.BackColor = Color.Transparent;
            // The product name uses the form's own font family at 12 points bold; every other
            // label keeps the default font.
            this.label_ProductName.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.label_ProductName.Location = new Point(64, 20);
            this.label_ProductName.Text = Constants.MessageBoxTitle;

            this.label_CloudStorage.AutoSize = true;
            this.label_CloudStorage.BackColor = Color.Transparent;
            this.label_CloudStorage.Location = new Point(66, 50);
            this.label_CloudStorage.Text = Strings.AboutBox_CloudStorage;
            // The text holds an "&", which is not an access key here.
            this.label_CloudStorage.UseMnemonic = false;

            // The version is the one of this program's assembly.
            this.label_Version.AutoSize = true;
            this.label_Version.BackColor = Color.Transparent;
            this.label_Version.Location = new Point(66, 76);
            this.label_Version.Text = string.Format(Strings.AboutBox_Version,
                Assembly.GetExecutingAssembly().GetName().Version.ToString());

            this.label_Copyright.AutoSize = true;
            this.label_Copyright.BackColor = Color.Transparent;
            this.label_Copyright.Location = new Point(66, 112);
            this.label_Copyright.Text = string.Format("{0} {1}", Strings.AboutBox_Copyright, Strings.AboutBox_CompanyName);

            this.label_AllRightsReserved.AutoSize = true;
            this.label_AllRightsReserved.BackColor = Color.Transparent;
            this.label_AllRightsReserved.Location = new Point(66, 134);
            this.label_AllRightsReserved.Text = Strings.AboutBox_AllRightsReserved;

            this.button_OK.DialogResult = DialogResult.OK;
            this.button_OK.Location = new Point(305, 170);
            this.button_OK.Size = new Size(75, 25);
            this.button_OK.Text = "OK";

            this.AcceptButton = this.button_OK;
            // With one button as both accept and cancel button, Enter and Esc both close the
            // dialog with OK.
            this.CancelButton = this.button_OK;
            this.BackgroundImage = Properties.Resources.bg_aboutbox;
            // Stretch scales the background image to the 400 by 210 client area set below.
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(400, 210);
            this.Controls.Add(this.pictureBox_Logo);
            this.Controls.Add(this.label_ProductName);
            this.Controls.Add(this.label_CloudStorage);
            this.Controls.Add(this.label_Version);
            this.Controls.Add(this.label_Copyright);
            this.Controls.Add(this.label_AllRightsReserved);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Properties.Resources.app;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = Strings.CM_About;
            // Applies the held layout once, now that every control has been added.
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
