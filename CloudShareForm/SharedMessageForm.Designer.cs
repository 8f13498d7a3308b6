namespace CloudShareForm
{
    partial class SharedMessageForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedMessageForm));
            this.label_To = new System.Windows.Forms.Label();
            this.label_Subject = new System.Windows.Forms.Label();
            this.label_Message = new System.Windows.Forms.Label();
            this.textBox_Subject = new System.Windows.Forms.TextBox();
            this.richTextBox_To = new System.Windows.Forms.RichTextBox();
            this.richTextBoxMessage = new System.Windows.Forms.RichTextBox();
            this.label_Privilege = new System.Windows.Forms.Label();
            this.radioButton_Read = new System.Windows.Forms.RadioButton();
            this.radioButton_ReadWrite = new System.Windows.Forms.RadioButton();
            this.button_Share = new System.Windows.Forms.Button();
            this.backgroundWorker_AddShare = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // label_To
            // 
            this.label_To.AutoSize = true;
            this.label_To.Location = new System.Drawing.Point(29, 12);
            this.label_To.Name = "label_To";
            this.label_To.Size = new System.Drawing.Size(20, 13);
            this.label_To.TabIndex = 0;
            this.label_To.Text = "To";
            // 
            // label_Subject
            // 
            this.label_Subject.AutoSize = true;
            this.label_Subject.Location = new System.Drawing.Point(29, 86);
            this.label_Subject.Name = "label_Subject";
            this.label_Subject.Size = new System.Drawing.Size(43, 13);
            this.label_Subject.TabIndex = 1;
            this.label_Subject.Text = "Subject";
            // 
            // label_Message
            // 
            this.label_Message.AutoSize = true;
            this.label_Message.Location = new System.Drawing.Point(30, 125);
            this.label_Message.Name = "label_Message";
            this.label_Message.Size = new System.Drawing.Size(50, 13);
            this.label_Message.TabIndex = 2;
            this.label_Message.Text = "Message";
            // 
            // textBox_Subject
            // 
            this.textBox_Subject.Location = new System.Drawing.Point(32, 102);
            this.textBox_Subject.Name = "textBox_Subject";
            this.textBox_Subject.Size = new System.Drawing.Size(218, 20);
            this.textBox_Subject.TabIndex = 2;
            // 
            // richTextBox_To
            // 
            this.richTextBox_To.Location = new System.Drawing.Point(33, 32);
            this.richTextBox_To.Name = "richTextBox_To";
            this.richTextBox_To.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.richTextBox_To.Size = new System.Drawing.Size(217, 51);
            this.richTextBox_To.TabIndex = 1;
            this.richTextBox_To.Text = "";
            // 
            // richTextBoxMessage
            // 
            this.richTextBoxMessage.Location = new System.Drawing.Point(33, 141);
            this.richTextBoxMessage.Name = "richTextBoxMessage";
            this.richTextBoxMessage.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.richTextBoxMessage.Size = new System.Drawing.Size(217, 51);
            this.richTextBoxMessage.TabIndex = 3;
            this.richTextBoxMessage.Text = "";
            // 
            // label_Privilege
            // 
            this.label_Privilege.AutoSize = true;
            this.label_Privilege.Location = new System.Drawing.Point(30, 200);
            this.label_Privilege.Name = "label_Privilege";
            this.label_Privilege.Size = new System.Drawing.Size(47, 13);
            this.label_Privilege.TabIndex = 6;
            this.label_Privilege.Text = "Privilege";
            // 
            // radioButton_Read
            // 
            this.radioButton_Read.AutoSize = true;
            this.radioButton_Read.Checked = true;
            this.radioButton_Read.Location = new System.Drawing.Point(100, 198);
            this.radioButton_Read.Name = "radioButton_Read";
            this.radioButton_Read.Size = new System.Drawing.Size(51, 17);
            this.radioButton_Read.TabIndex = 4;
            this.radioButton_Read.TabStop = true;
            this.radioButton_Read.Text = "Read";
            this.radioButton_Read.UseVisualStyleBackColor = true;
            // 
            // radioButton_ReadWrite
            // 
            this.radioButton_ReadWrite.AutoSize = true;
            this.radioButton_ReadWrite.Location = new System.Drawing.Point(169, 198);
            this.radioButton_ReadWrite.Name = "radioButton_ReadWrite";
            this.radioButton_ReadWrite.Size = new System.Drawing.Size(81, 17);
            this.radioButton_ReadWrite.TabIndex = 5;
            this.radioButton_ReadWrite.Text = "Read/Write";
            this.radioButton_ReadWrite.UseVisualStyleBackColor = true;
            // 
            // button_Share
            // 
            this.button_Share.Location = new System.Drawing.Point(100, 227);
            this.button_Share.Name = "button_Share";
            this.button_Share.Size = new System.Drawing.Size(75, 23);
            this.button_Share.TabIndex = 6;
            this.button_Share.Text = "Share";
            this.button_Share.UseVisualStyleBackColor = true;
            this.button_Share.Click += new System.EventHandler(this.button_Share_Click);
            // 
            // backgroundWorker_AddShare
            // 
            this.backgroundWorker_AddShare.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_AddShare_DoWork);
            this.backgroundWorker_AddShare.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_AddShare_RunWorkerCompleted);
            // 
            // SharedMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.button_Share);
            this.Controls.Add(this.radioButton_ReadWrite);
            this.Controls.Add(this.radioButton_Read);
            this.Controls.Add(this.label_Privilege);
            this.Controls.Add(this.richTextBoxMessage);
            this.Controls.Add(this.richTextBox_To);
            this.Controls.Add(this.textBox_Subject);
            this.Controls.Add(this.label_Message);
            this.Controls.Add(this.label_Subject);
            this.Controls.Add(this.label_To);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(300, 300);
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "SharedMessageForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Share";
            this.Load += new System.EventHandler(this.SharedMessageForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_To;
        private System.Windows.Forms.Label label_Subject;
        private System.Windows.Forms.Label label_Message;
        private System.Windows.Forms.TextBox textBox_Subject;
        private System.Windows.Forms.RichTextBox richTextBox_To;
        private System.Windows.Forms.RichTextBox richTextBoxMessage;
        private System.Windows.Forms.Label label_Privilege;
        private System.Windows.Forms.RadioButton radioButton_Read;
        private System.Windows.Forms.RadioButton radioButton_ReadWrite;
        private System.Windows.Forms.Button button_Share;
        private System.ComponentModel.BackgroundWorker backgroundWorker_AddShare;

    }
}
