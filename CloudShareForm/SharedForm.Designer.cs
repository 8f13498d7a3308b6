namespace CloudShareForm
{
    partial class SharedForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedForm));
            this.label_SharedFolder = new System.Windows.Forms.Label();
            this.listView_SharedUser = new System.Windows.Forms.ListView();
            this.columnHeader_User = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Privilege = new System.Windows.Forms.ColumnHeader();
            this.button_AddUser = new System.Windows.Forms.Button();
            this.button_RemoveUser = new System.Windows.Forms.Button();
            this.pictureBox_SharedFolder = new System.Windows.Forms.PictureBox();
            this.backgroundWorker_ShareInfo = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SharedFolder)).BeginInit();
            this.SuspendLayout();
            // 
            // label_SharedFolder
            // 
            this.label_SharedFolder.AutoSize = true;
            this.label_SharedFolder.Font = new System.Drawing.Font("Microsoft YaHei", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_SharedFolder.ForeColor = System.Drawing.Color.DimGray;
            this.label_SharedFolder.Location = new System.Drawing.Point(58, 18);
            this.label_SharedFolder.Name = "label_SharedFolder";
            this.label_SharedFolder.Size = new System.Drawing.Size(159, 28);
            this.label_SharedFolder.TabIndex = 0;
            this.label_SharedFolder.Text = "Shared Folder";
            // 
            // listView_SharedUser
            // 
            this.listView_SharedUser.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_User,
            this.columnHeader_Privilege});
            this.listView_SharedUser.Location = new System.Drawing.Point(17, 58);
            this.listView_SharedUser.Name = "listView_SharedUser";
            this.listView_SharedUser.Size = new System.Drawing.Size(300, 159);
            this.listView_SharedUser.TabIndex = 1;
            this.listView_SharedUser.TileSize = new System.Drawing.Size(150, 30);
            this.listView_SharedUser.UseCompatibleStateImageBehavior = false;
            this.listView_SharedUser.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader_User
            // 
            this.columnHeader_User.Text = "User";
            this.columnHeader_User.Width = 198;
            // 
            // columnHeader_Privilege
            // 
            this.columnHeader_Privilege.Text = "Privilege";
            this.columnHeader_Privilege.Width = 108;
            // 
            // button_AddUser
            // 
            this.button_AddUser.Image = ((System.Drawing.Image)(resources.GetObject("button_AddUser.Image")));
            this.button_AddUser.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_AddUser.Location = new System.Drawing.Point(54, 227);
            this.button_AddUser.Name = "button_AddUser";
            this.button_AddUser.Size = new System.Drawing.Size(110, 23);
            this.button_AddUser.TabIndex = 2;
            this.button_AddUser.Text = "Add User";
            this.button_AddUser.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button_AddUser.UseVisualStyleBackColor = true;
            this.button_AddUser.Click += new System.EventHandler(this.button_AddUser_Click);
            // 
            // button_RemoveUser
            // 
            this.button_RemoveUser.Image = ((System.Drawing.Image)(resources.GetObject("button_RemoveUser.Image")));
            this.button_RemoveUser.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_RemoveUser.Location = new System.Drawing.Point(182, 227);
            this.button_RemoveUser.Name = "button_RemoveUser";
            this.button_RemoveUser.Size = new System.Drawing.Size(110, 23);
            this.button_RemoveUser.TabIndex = 3;
            this.button_RemoveUser.Text = "Remove User";
            this.button_RemoveUser.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button_RemoveUser.UseVisualStyleBackColor = true;
            this.button_RemoveUser.Click += new System.EventHandler(this.button_RemoveUser_Click);
            // 
            // pictureBox_SharedFolder
            // 
            this.pictureBox_SharedFolder.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_SharedFolder.Image")));
            this.pictureBox_SharedFolder.Location = new System.Drawing.Point(17, 16);
            this.pictureBox_SharedFolder.Name = "pictureBox_SharedFolder";
            this.pictureBox_SharedFolder.Size = new System.Drawing.Size(35, 30);
            this.pictureBox_SharedFolder.TabIndex = 4;
            this.pictureBox_SharedFolder.TabStop = false;
            // 
            // backgroundWorker_ShareInfo
            // 
            this.backgroundWorker_ShareInfo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_ShareInfo_DoWork);
            this.backgroundWorker_ShareInfo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_ShareInfo_RunWorkerCompleted);
            // 
            // SharedForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 262);
            this.Controls.Add(this.pictureBox_SharedFolder);
            this.Controls.Add(this.button_RemoveUser);
            this.Controls.Add(this.button_AddUser);
            this.Controls.Add(this.listView_SharedUser);
            this.Controls.Add(this.label_SharedFolder);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(350, 300);
            this.MinimumSize = new System.Drawing.Size(350, 300);
            this.Name = "SharedForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Share";
            this.Load += new System.EventHandler(this.SharedForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SharedFolder)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_SharedFolder;
        private System.Windows.Forms.ListView listView_SharedUser;
        private System.Windows.Forms.ColumnHeader columnHeader_User;
        private System.Windows.Forms.ColumnHeader columnHeader_Privilege;
        private System.Windows.Forms.Button button_AddUser;
        private System.Windows.Forms.Button button_RemoveUser;
        private System.Windows.Forms.PictureBox pictureBox_SharedFolder;
        private System.ComponentModel.BackgroundWorker backgroundWorker_ShareInfo;

    }
}
