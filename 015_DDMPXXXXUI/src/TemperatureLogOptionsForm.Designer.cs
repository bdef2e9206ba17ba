namespace DDMPXXXXUI {
	partial class TemperatureLogOptionsForm {
		System.ComponentModel.IContainer components;
		CommonUI.CustomButtonCtrl btnFromTripStart;
		CommonUI.CustomButtonCtrl btnFromDate;
		CommonUI.CustomButtonCtrl btnAllData;
		CommonUI.CustomButtonCtrl btnClose;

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
			this.btnFromTripStart = new CommonUI.CustomButtonCtrl();
			this.btnFromDate = new CommonUI.CustomButtonCtrl();
			this.btnAllData = new CommonUI.CustomButtonCtrl();
			this.btnClose = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();
			// 
			// btnFromTripStart
			// 
			this.btnFromTripStart.Image = Resources.ButtonImages.Right;
			this.btnFromTripStart.Location = new System.Drawing.Point( 5, 40 );
			this.btnFromTripStart.Name = "btnFromTripStart";
			this.btnFromTripStart.Shortcut = CommonUI.Shortcuts.F2;
			this.btnFromTripStart.Size = new System.Drawing.Size( 230, 40 );
			this.btnFromTripStart.TabIndex = 2;
			this.btnFromTripStart.Text = "From Trip Start";
			this.btnFromTripStart.Click += new System.EventHandler(btnFromTripStart_Click);
			// 
			// btnFromDate
			// 
			this.btnFromDate.Image = Resources.ButtonImages.Left;
			this.btnFromDate.Location = new System.Drawing.Point( 5, 85 );
			this.btnFromDate.Name = "btnFromDate";
			this.btnFromDate.Shortcut = CommonUI.Shortcuts.F3;
			this.btnFromDate.Size = new System.Drawing.Size( 230, 40 );
			this.btnFromDate.TabIndex = 3;
			this.btnFromDate.Text = "From Date";
			this.btnFromDate.Click += new System.EventHandler(btnFromDate_Click);
			// 
			// btnAllData
			// 
			this.btnAllData.Image = Resources.ButtonImages.Up;
			this.btnAllData.Location = new System.Drawing.Point( 5, 130 );
			this.btnAllData.Name = "btnAllData";
			this.btnAllData.Shortcut = CommonUI.Shortcuts.F4;
			this.btnAllData.Size = new System.Drawing.Size( 230, 40 );
			this.btnAllData.TabIndex = 4;
			this.btnAllData.Text = "All Data";
			this.btnAllData.Click += new System.EventHandler(btnAllData_Click);
			// 
			// btnClose
			// 
			this.btnClose.Image = Resources.ButtonImages.BackArrow;
			this.btnClose.Location = new System.Drawing.Point( 5, 175 );
			this.btnClose.Name = "btnClose";
			this.btnClose.Shortcut = CommonUI.Shortcuts.F11;
			this.btnClose.Size = new System.Drawing.Size( 230, 40 );
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "Back";
			this.btnClose.Click += new System.EventHandler(btnClose_Click);
			// 
			// TemperatureLogOptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size( 240, 320 );
			this.Controls.Add( this.btnClose );
			this.Controls.Add( this.btnAllData );
			this.Controls.Add( this.btnFromDate );
			this.Controls.Add( this.btnFromTripStart );
			this.Location = new System.Drawing.Point( 0, 0 );
			this.Name = "TemperatureLogOptionsForm";
			this.Text = "Temperature Log Options";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.TemperatureLogOptionsForm_Load);
			this.Controls.SetChildIndex( this.btnFromTripStart, 0 );
			this.Controls.SetChildIndex( this.btnFromDate, 0 );
			this.Controls.SetChildIndex( this.btnAllData, 0 );
			this.Controls.SetChildIndex( this.btnClose, 0 );
			this.ResumeLayout( false );
		}

		#endregion
	}
}
