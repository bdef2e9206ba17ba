namespace DDMPXXXXUI {
	partial class TransferLogsForm {
		System.ComponentModel.IContainer components;
		CommonUI.CustomButtonCtrl btnTemperatureLog;
		CommonUI.CustomButtonCtrl btnEventLog;
		CommonUI.CustomButtonCtrl btnClose;
		CommonUI.CustomButtonCtrl btnPTIlog;

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnTemperatureLog = new CommonUI.CustomButtonCtrl();
			this.btnEventLog = new CommonUI.CustomButtonCtrl();
			this.btnClose = new CommonUI.CustomButtonCtrl();
			this.btnPTIlog = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();
			// 
			// btnTemperatureLog
			// 
			this.btnTemperatureLog.Image = Resources.ButtonImages.MermLocationQuery;
			this.btnTemperatureLog.Location = new System.Drawing.Point( 5, 40 );
			this.btnTemperatureLog.Name = "btnTemperatureLog";
			this.btnTemperatureLog.Shortcut = CommonUI.Shortcuts.F2;
			this.btnTemperatureLog.Size = new System.Drawing.Size( 230, 40 );
			this.btnTemperatureLog.TabIndex = 1;
			this.btnTemperatureLog.Text = "Retrieve Temperature Log";
			this.btnTemperatureLog.Click += new System.EventHandler(this.btnTemperatureLog_Click);
			// 
			// btnEventLog
			// 
			this.btnEventLog.Image = Resources.ButtonImages.EventLog;
			this.btnEventLog.Location = new System.Drawing.Point( 5, 85 );
			this.btnEventLog.Name = "btnEventLog";
			this.btnEventLog.Shortcut = CommonUI.Shortcuts.F3;
			this.btnEventLog.Size = new System.Drawing.Size( 230, 40 );
			this.btnEventLog.TabIndex = 2;
			this.btnEventLog.Text = "Retrieve Event Log";
			this.btnEventLog.Click += new System.EventHandler(this.btnEventLog_Click);
			// 
			// btnClose
			// 
			this.btnClose.Image = Resources.ButtonImages.BackArrow;
			this.btnClose.Location = new System.Drawing.Point( 5, 175 );
			this.btnClose.Name = "btnClose";
			this.btnClose.Shortcut = CommonUI.Shortcuts.F11;
			this.btnClose.Size = new System.Drawing.Size( 230, 40 );
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Back";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// btnPTIlog
			// 
			this.btnPTIlog.Image = Resources.ButtonImages.Horn;
			this.btnPTIlog.Location = new System.Drawing.Point( 5, 130 );
			this.btnPTIlog.Name = "btnPTIlog";
			this.btnPTIlog.Shortcut = CommonUI.Shortcuts.F4;
			this.btnPTIlog.Size = new System.Drawing.Size( 230, 40 );
			this.btnPTIlog.TabIndex = 4;
			this.btnPTIlog.Text = "Retrieve PTI Log";
			this.btnPTIlog.Click += new System.EventHandler(this.btnPTIlog_Click);
			// 
			// TransferLogsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size( 240, 320 );
			this.Controls.Add( this.btnPTIlog );
			this.Controls.Add( this.btnClose );
			this.Controls.Add( this.btnEventLog );
			this.Controls.Add( this.btnTemperatureLog );
			this.Location = new System.Drawing.Point( 0, 0 );
			this.Name = "TransferLogsForm";
			this.Text = "Transfer Logs";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Controls.SetChildIndex( this.btnTemperatureLog, 0 );
			this.Controls.SetChildIndex( this.btnEventLog, 0 );
			this.Controls.SetChildIndex( this.btnClose, 0 );
			this.Controls.SetChildIndex(this.btnPTIlog, 0);
			this.ResumeLayout( false );
		}

		#endregion
	}
}
