namespace DDMPXXXXUI {
	partial class ManualOperationForm {
		System.ComponentModel.IContainer components;
		CommonUI.CustomButtonCtrl btnTransferLogs;
		CommonUI.CustomButtonCtrl btnContainerID;
		CommonUI.CustomButtonCtrl btnContainerTime;
		CommonUI.CustomButtonCtrl btnContainerSetup;
		CommonUI.CustomButtonCtrl btnBack;
		CommonUI.CustomButtonCtrl btnFlashLoad;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnTransferLogs = new CommonUI.CustomButtonCtrl();
			this.btnContainerID = new CommonUI.CustomButtonCtrl();
			this.btnContainerTime = new CommonUI.CustomButtonCtrl();
			this.btnContainerSetup = new CommonUI.CustomButtonCtrl();
			this.btnBack = new CommonUI.CustomButtonCtrl();
			this.btnFlashLoad = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();
			// 
			// btnTransferLogs
			// 
			this.btnTransferLogs.Image = Resources.ButtonImages.PrintHeader;
			this.btnTransferLogs.Location = new System.Drawing.Point( 5, 40 );
			this.btnTransferLogs.Name = "btnTransferLogs";
			this.btnTransferLogs.Shortcut = CommonUI.Shortcuts.F2;
			this.btnTransferLogs.Size = new System.Drawing.Size( 230, 40 );
			this.btnTransferLogs.TabIndex = 1;
			this.btnTransferLogs.Text = "Transfer Logs";
			this.btnTransferLogs.Click += new System.EventHandler( this.btnTransferLogs_Click );
			// 
			// btnContainerID
			// 
			this.btnContainerID.Image = Resources.ButtonImages.OperationHeader;
			this.btnContainerID.Location = new System.Drawing.Point( 5, 85 );
			this.btnContainerID.Name = "btnContainerID";
			this.btnContainerID.Shortcut = CommonUI.Shortcuts.F3;
			this.btnContainerID.Size = new System.Drawing.Size( 230, 40 );
			this.btnContainerID.TabIndex = 2;
			this.btnContainerID.Text = "Container ID";
			this.btnContainerID.Click += new System.EventHandler( this.btnContainerID_Click );
			// 
			// btnContainerTime
			// 
			this.btnContainerTime.Image = Resources.ButtonImages.TimeHeader;
			this.btnContainerTime.Location = new System.Drawing.Point( 5, 130 );
			this.btnContainerTime.Name = "btnContainerTime";
			this.btnContainerTime.Shortcut = CommonUI.Shortcuts.F4;
			this.btnContainerTime.Size = new System.Drawing.Size( 230, 40 );
			this.btnContainerTime.TabIndex = 3;
			this.btnContainerTime.Text = "Container Time";
			this.btnContainerTime.Click += new System.EventHandler( this.btnContainerTime_Click );
			// 
			// btnContainerSetup
			// 
			this.btnContainerSetup.Image = Resources.ButtonImages.SetupHeader;
			this.btnContainerSetup.Location = new System.Drawing.Point( 5, 175 );
			this.btnContainerSetup.Name = "btnContainerSetup";
			this.btnContainerSetup.Shortcut = CommonUI.Shortcuts.F5;
			this.btnContainerSetup.Size = new System.Drawing.Size( 230, 40 );
			this.btnContainerSetup.TabIndex = 4;
			this.btnContainerSetup.Text = "Container Setup";
			this.btnContainerSetup.Click += new System.EventHandler( this.btnContainerSetup_Click );
			// 
			// btnBack
			// 
			this.btnBack.Image = Resources.ButtonImages.Home;
			this.btnBack.Location = new System.Drawing.Point( 5, 265 );
			this.btnBack.Name = "btnBack";
			this.btnBack.Shortcut = CommonUI.Shortcuts.F11;
			this.btnBack.Size = new System.Drawing.Size( 230, 40 );
			this.btnBack.TabIndex = 5;
			this.btnBack.Text = "Back to Main Menu";
			this.btnBack.Click += new System.EventHandler( this.btnBack_Click );
			// 
			// btnFlashLoad
			// 
			this.btnFlashLoad.Image = Resources.ButtonImages.BackLight;
			this.btnFlashLoad.Location = new System.Drawing.Point( 5, 220 );
			this.btnFlashLoad.Name = "btnFlashLoad";
			this.btnFlashLoad.Shortcut = CommonUI.Shortcuts.F6;
			this.btnFlashLoad.Size = new System.Drawing.Size( 230, 40 );
			this.btnFlashLoad.TabIndex = 6;
			this.btnFlashLoad.Text = "Flash Load";
			this.btnFlashLoad.Click += new System.EventHandler( this.btnFlashLoad_Click );
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size( 240, 320 );
			this.Controls.Add( this.btnFlashLoad );
			this.Controls.Add( this.btnContainerSetup );
			this.Controls.Add( this.btnTransferLogs );
			this.Controls.Add( this.btnBack );
			this.Controls.Add( this.btnContainerTime );
			this.Controls.Add( this.btnContainerID );
			this.Location = new System.Drawing.Point( 0, 0 );
			this.Name = "ManualOperationForm";
			this.Text = "Manual Operation";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Controls.SetChildIndex( this.btnContainerID, 0 );
			this.Controls.SetChildIndex( this.btnContainerTime, 0 );
			this.Controls.SetChildIndex( this.btnBack, 0 );
			this.Controls.SetChildIndex( this.btnTransferLogs, 0 );
			this.Controls.SetChildIndex( this.btnContainerSetup, 0 );
			this.Controls.SetChildIndex( this.btnFlashLoad, 0 );
			this.ResumeLayout( false );
		}

		#endregion
	}
}
