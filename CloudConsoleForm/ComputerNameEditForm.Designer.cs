using System;

namespace CloudConsoleForm
{
    partial class ComputerNameEditForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComputerNameEditForm));
            this.textBox_ComputerName = new System.Windows.Forms.TextBox();
            this.label_ComputerName = new System.Windows.Forms.Label();
            this.button_Submit = new System.Windows.Forms.Button();
            this.toolTip_ComputerName = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // textBox_ComputerName
            // 
            this.textBox_ComputerName.Location = new System.Drawing.Point(38, 56);
            this.textBox_ComputerName.MaxLength = 15;
            this.textBox_ComputerName.Name = "textBox_ComputerName";
            this.textBox_ComputerName.Size = new System.Drawing.Size(215, 20);
            this.textBox_ComputerName.TabIndex = 0;
            // 
            // label_ComputerName
            // 
            this.label_ComputerName.AutoSize = true;
            this.label_ComputerName.Location = new System.Drawing.Point(33, 23);
            this.label_ComputerName.Name = "label_ComputerName";
            this.label_ComputerName.Size = new System.Drawing.Size(111, 13);
            this.label_ComputerName.TabIndex = 1;
            this.label_ComputerName.Text = "New Computer Name:";
            // 
            // button_Submit
            // 
            this.button_Submit.Location = new System.Drawing.Point(110, 110);
            this.button_Submit.Name = "button_Submit";
            this.button_Submit.Size = new System.Drawing.Size(75, 23);
            this.button_Submit.TabIndex = 2;
            this.button_Submit.Text = "OK";
            this.button_Submit.UseVisualStyleBackColor = true;
            this.button_Submit.Click += new System.EventHandler(this.button_Submit_Click);
            // 
            // ComputerNameEditForm
            // 
            this.AcceptButton = this.button_Submit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 157);
            this.Controls.Add(this.button_Submit);
            this.Controls.Add(this.label_ComputerName);
            this.Controls.Add(this.textBox_ComputerName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(300, 181);
            this.MinimumSize = new System.Drawing.Size(300, 181);
            this.Name = "ComputerNameEditForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Computer Name";
            this.Load += new System.EventHandler(this.ComputerNameEditForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBox_ComputerName;
        private System.Windows.Forms.Label label_ComputerName;
        private System.Windows.Forms.Button button_Submit;
        private System.Windows.Forms.ToolTip toolTip_ComputerName;
    }
}
