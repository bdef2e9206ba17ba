namespace LogManIIPCApp
{
    partial class LogViewCtrl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbFreeze = new System.Windows.Forms.CheckBox();
            this.cbInfo = new System.Windows.Forms.CheckBox();
            this.cbDebug = new System.Windows.Forms.CheckBox();
            this.pnlList = new System.Windows.Forms.Panel();
            this.list = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.btnClear = new System.Windows.Forms.Button();
            this.pnlControl = new System.Windows.Forms.Panel();
            this.btnLogFiles = new System.Windows.Forms.Button();
            this.cbLogToFile = new System.Windows.Forms.CheckBox();
            this.pnlList.SuspendLayout();
            this.pnlControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbFreeze
            // 
            this.cbFreeze.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbFreeze.Location = new System.Drawing.Point(96, 8);
            this.cbFreeze.Name = "cbFreeze";
            this.cbFreeze.Size = new System.Drawing.Size(72, 24);
            this.cbFreeze.TabIndex = 3;
            this.cbFreeze.Text = "Freeze";
            this.cbFreeze.CheckedChanged += new System.EventHandler(this.cbFreeze_CheckedChanged);
            // 
            // cbInfo
            // 
            this.cbInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbInfo.Location = new System.Drawing.Point(256, 8);
            this.cbInfo.Name = "cbInfo";
            this.cbInfo.Size = new System.Drawing.Size(72, 24);
            this.cbInfo.TabIndex = 2;
            this.cbInfo.Text = "Info";
            this.cbInfo.CheckedChanged += new System.EventHandler(this.cbInfo_CheckedChanged);
            // 
            // cbDebug
            // 
            this.cbDebug.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbDebug.Location = new System.Drawing.Point(176, 8);
            this.cbDebug.Name = "cbDebug";
            this.cbDebug.Size = new System.Drawing.Size(72, 24);
            this.cbDebug.TabIndex = 1;
            this.cbDebug.Text = "Debug";
            this.cbDebug.CheckedChanged += new System.EventHandler(this.cbDebug_CheckedChanged);
            // 
            // pnlList
            // 
            this.pnlList.Controls.Add(this.list);
            this.pnlList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlList.Location = new System.Drawing.Point(0, 40);
            this.pnlList.Name = "pnlList";
            this.pnlList.Size = new System.Drawing.Size(910, 378);
            this.pnlList.TabIndex = 4;
            // 
            // list
            // 
            this.list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.list.Dock = System.Windows.Forms.DockStyle.Fill;
            this.list.Font = new System.Drawing.Font("Courier New", 8.25F);
            this.list.FullRowSelect = true;
            this.list.GridLines = true;
            this.list.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.list.Location = new System.Drawing.Point(0, 0);
            this.list.Name = "list";
            this.list.Size = new System.Drawing.Size(910, 378);
            this.list.TabIndex = 0;
            this.list.UseCompatibleStateImageBehavior = false;
            this.list.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Timestamp";
            this.columnHeader1.Width = 152;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Level";
            this.columnHeader2.Width = 76;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Message";
            this.columnHeader3.Width = 475;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Where";
            this.columnHeader4.Width = 180;
            // 
            // btnClear
            // 
            this.btnClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnClear.Location = new System.Drawing.Point(8, 8);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(75, 23);
            this.btnClear.TabIndex = 0;
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // pnlControl
            // 
            this.pnlControl.Controls.Add(this.btnLogFiles);
            this.pnlControl.Controls.Add(this.cbLogToFile);
            this.pnlControl.Controls.Add(this.cbFreeze);
            this.pnlControl.Controls.Add(this.cbInfo);
            this.pnlControl.Controls.Add(this.cbDebug);
            this.pnlControl.Controls.Add(this.btnClear);
            this.pnlControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlControl.Location = new System.Drawing.Point(0, 0);
            this.pnlControl.Name = "pnlControl";
            this.pnlControl.Size = new System.Drawing.Size(910, 40);
            this.pnlControl.TabIndex = 3;
            // 
            // btnLogFiles
            // 
            this.btnLogFiles.Location = new System.Drawing.Point(425, 8);
            this.btnLogFiles.Name = "btnLogFiles";
            this.btnLogFiles.Size = new System.Drawing.Size(75, 23);
            this.btnLogFiles.TabIndex = 5;
            this.btnLogFiles.Text = "Log files...";
            this.btnLogFiles.UseVisualStyleBackColor = true;
            this.btnLogFiles.Click += new System.EventHandler(this.btnLogFiles_Click);
            // 
            // cbLogToFile
            // 
            this.cbLogToFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbLogToFile.Location = new System.Drawing.Point(334, 8);
            this.cbLogToFile.Name = "cbLogToFile";
            this.cbLogToFile.Size = new System.Drawing.Size(72, 24);
            this.cbLogToFile.TabIndex = 4;
            this.cbLogToFile.Text = "Log to file";
            this.cbLogToFile.CheckedChanged += new System.EventHandler(this.cbLogToFile_CheckedChanged);
            // 
            // LogViewCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlList);
            this.Controls.Add(this.pnlControl);
            this.Name = "LogViewCtrl";
            this.Size = new System.Drawing.Size(910, 418);
            this.Load += new System.EventHandler(this.LogViewCtrl_Load);
            this.pnlList.ResumeLayout(false);
            this.pnlControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox cbFreeze;
        private System.Windows.Forms.CheckBox cbInfo;
        private System.Windows.Forms.CheckBox cbDebug;
        private System.Windows.Forms.Panel pnlList;
        private System.Windows.Forms.ListView list;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Panel pnlControl;
        private System.Windows.Forms.CheckBox cbLogToFile;
        private System.Windows.Forms.Button btnLogFiles;
    }
}
