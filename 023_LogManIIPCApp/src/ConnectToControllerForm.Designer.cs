namespace LogManIIPCApp {
    partial class ConnectToControllerForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.progressCtrl = new CommonUI.ProgressCtrl();
            this.btnCancel = new CommonUI.CustomButtonCtrl();
            this.btnConnect = new CommonUI.CustomButtonCtrl();
            this.lblHelp = new System.Windows.Forms.Label();
            this.lbControllerType = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // progressCtrl
            // 
            this.progressCtrl.BackColor = System.Drawing.SystemColors.Window;
            this.progressCtrl.Location = new System.Drawing.Point(5, 220);
            this.progressCtrl.Name = "progressCtrl";
            this.progressCtrl.Size = new System.Drawing.Size(230, 40);
            this.progressCtrl.TabIndex = 2;
            this.progressCtrl.TabStop = false;
            this.progressCtrl.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Image = Resources.ButtonImages.Small;
            this.btnCancel.Location = new System.Drawing.Point(125, 275);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 40);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.TabStop = false;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnConnect
            // 
            this.btnConnect.Image = Resources.ButtonImages.Small;
            this.btnConnect.Location = new System.Drawing.Point(5, 275);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(110, 40);
            this.btnConnect.TabIndex = 5;
            this.btnConnect.TabStop = false;
            this.btnConnect.Text = "Connect";
            this.btnConnect.Shortcut = CommonUI.Shortcuts.F4;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lblHelp
            // 
            this.lblHelp.BackColor = System.Drawing.Color.Transparent;
            this.lblHelp.Location = new System.Drawing.Point(5, 185);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(230, 32);
            this.lblHelp.TabIndex = 8;
            this.lblHelp.Text = "Use the up and down arrows to select a controller type.";
            // 
            // lbControllerType
            // 
            this.lbControllerType.Location = new System.Drawing.Point(5, 40);
            this.lbControllerType.Name = "lbControllerType";
            this.lbControllerType.Size = new System.Drawing.Size(230, 134);
            this.lbControllerType.TabIndex = 7;
            this.lbControllerType.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbControllerType_MouseDoubleClick);
            // 
            // ConnectToControllerForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.lbControllerType);
            this.Controls.Add(this.lblHelp);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressCtrl);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ConnectToControllerForm";
            this.Text = "Connect To Controller";
            this.Activated += new System.EventHandler(this.ConnectToControllerForm_Activated);
            this.Load += new System.EventHandler(this.ConnectToControllerForm_Load);
            this.Controls.SetChildIndex(this.progressCtrl, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.btnConnect, 0);
            this.Controls.SetChildIndex(this.lblHelp, 0);
            this.Controls.SetChildIndex(this.lbControllerType, 0);
            this.ResumeLayout(false);

        }

        #endregion

        private CommonUI.ProgressCtrl progressCtrl;
        private CommonUI.CustomButtonCtrl btnCancel;
        private CommonUI.CustomButtonCtrl btnConnect;
        private System.Windows.Forms.Label lblHelp;
        private System.Windows.Forms.ListBox lbControllerType;





    }
}
