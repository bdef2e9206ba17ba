namespace DDMPXXXXUI {
	partial class ContainerSetupForm {
		System.ComponentModel.IContainer components;
		CommonUI.CustomButtonCtrl btnTripStart;
		CommonUI.CustomButtonCtrl btnCorrectionFactor;
		CommonUI.CustomButtonCtrl btnClose;
		CommonUI.CustomButtonCtrl btnPortOfLoadDischarge;
		CommonUI.CustomButtonCtrl btnReeferUnitComments;
		CommonUI.CustomButtonCtrl btnProbeCalibration;
		CommonUI.CustomButtonCtrl btnContainerInformation;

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
			this.btnTripStart = new CommonUI.CustomButtonCtrl();
			this.btnCorrectionFactor = new CommonUI.CustomButtonCtrl();
			this.btnClose = new CommonUI.CustomButtonCtrl();
			this.btnPortOfLoadDischarge = new CommonUI.CustomButtonCtrl();
			this.btnReeferUnitComments = new CommonUI.CustomButtonCtrl();
			this.btnProbeCalibration = new CommonUI.CustomButtonCtrl();
			this.btnContainerInformation = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();
			// 
			// btnTripStart
			// 
			this.btnTripStart.Image = Resources.ButtonImages.TripStart;
			this.btnTripStart.Location = new System.Drawing.Point( 5, 40 );
			this.btnTripStart.Name = "btnTripStart";
			this.btnTripStart.Shortcut = CommonUI.Shortcuts.F2;
			this.btnTripStart.Size = new System.Drawing.Size( 230, 40 );
			this.btnTripStart.TabIndex = 1;
			this.btnTripStart.Text = "Trip Start";
			this.btnTripStart.Click += new System.EventHandler( this.btnTripStart_Click );
			// 
			// btnCorrectionFactor
			// 
			this.btnCorrectionFactor.Image = Resources.ButtonImages.LastTripFlash;
			this.btnCorrectionFactor.Location = new System.Drawing.Point( 5, 175 );
			this.btnCorrectionFactor.Name = "btnCorrectionFactor";
			this.btnCorrectionFactor.Shortcut = CommonUI.Shortcuts.F5;
			this.btnCorrectionFactor.Size = new System.Drawing.Size( 230, 40 );
			this.btnCorrectionFactor.TabIndex = 2;
			this.btnCorrectionFactor.Text = "Correction Factor";
			this.btnCorrectionFactor.Click += new System.EventHandler( this.btnCorrectionFactor_Click );
			// 
			// btnClose
			// 
			this.btnClose.Image = Resources.ButtonImages.BackArrow;
			this.btnClose.Location = new System.Drawing.Point( 5, 265 );
			this.btnClose.Name = "btnClose";
			this.btnClose.Shortcut = CommonUI.Shortcuts.F11;
			this.btnClose.Size = new System.Drawing.Size( 230, 40 );
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Back";
			this.btnClose.Click += new System.EventHandler( this.btnClose_Click );
			// 
			// btnPortOfLoadDischarge
			// 
			this.btnPortOfLoadDischarge.Image = Resources.ButtonImages.SetupLocation;
			this.btnPortOfLoadDischarge.Location = new System.Drawing.Point( 5, 85 );
			this.btnPortOfLoadDischarge.Name = "btnPortOfLoadDischarge";
			this.btnPortOfLoadDischarge.Shortcut = CommonUI.Shortcuts.F3;
			this.btnPortOfLoadDischarge.Size = new System.Drawing.Size( 230, 40 );
			this.btnPortOfLoadDischarge.TabIndex = 4;
			this.btnPortOfLoadDischarge.Text = "Port Of Load/Discharge";
			this.btnPortOfLoadDischarge.Click += new System.EventHandler( this.btnPortOfLoadDischarge_Click );
			// 
			// btnReeferUnitComments
			// 
			this.btnReeferUnitComments.Image = Resources.ButtonImages.ReeferUnitComment;
			this.btnReeferUnitComments.Location = new System.Drawing.Point( 5, 130 );
			this.btnReeferUnitComments.Name = "btnReeferUnitComments";
			this.btnReeferUnitComments.Shortcut = CommonUI.Shortcuts.F4;
			this.btnReeferUnitComments.Size = new System.Drawing.Size( 230, 40 );
			this.btnReeferUnitComments.TabIndex = 5;
			this.btnReeferUnitComments.Text = "Reefer Unit Comment";
			this.btnReeferUnitComments.Click += new System.EventHandler( this.btnReeferUnitComments_Click );
			// 
			// btnProbeCalibration
			// 
			this.btnProbeCalibration.Image = Resources.ButtonImages.TimeFormat;
			this.btnProbeCalibration.Location = new System.Drawing.Point( 5, 220 );
			this.btnProbeCalibration.Name = "btnProbeCalibration";
			this.btnProbeCalibration.Shortcut = CommonUI.Shortcuts.F6;
			this.btnProbeCalibration.Size = new System.Drawing.Size( 230, 40 );
			this.btnProbeCalibration.TabIndex = 6;
			this.btnProbeCalibration.Text = "Probe Calibration";
			this.btnProbeCalibration.Click += new System.EventHandler( this.btnProbeCalibration_Click );
			// 
			// btnContainerInformation
			// 
			this.btnContainerInformation.Image = Resources.ButtonImages.OperationHeader;
			this.btnContainerInformation.Location = new System.Drawing.Point( 5, 240 );
			this.btnContainerInformation.Name = "btnContainerInformation";
			this.btnContainerInformation.Shortcut = CommonUI.Shortcuts.F7;
			this.btnContainerInformation.Size = new System.Drawing.Size( 230, 40 );
			this.btnContainerInformation.TabIndex = 6;
			this.btnContainerInformation.Text = "Container Information";
			this.btnContainerInformation.Visible = false;
			this.btnContainerInformation.Click += new System.EventHandler( this.btnContainerInformation_Click );
			// 
			// ContainerSetupForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size( 240, 320 );
			this.Controls.Add( this.btnContainerInformation );
			this.Controls.Add( this.btnProbeCalibration );
			this.Controls.Add( this.btnReeferUnitComments );
			this.Controls.Add( this.btnPortOfLoadDischarge );
			this.Controls.Add( this.btnClose );
			this.Controls.Add( this.btnCorrectionFactor );
			this.Controls.Add( this.btnTripStart );
			this.Location = new System.Drawing.Point( 0, 0 );
			this.Name = "ContainerSetupForm";
			this.Text = "Container Setup";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Controls.SetChildIndex( this.btnTripStart, 0 );
			this.Controls.SetChildIndex( this.btnCorrectionFactor, 0 );
			this.Controls.SetChildIndex( this.btnClose, 0 );
			this.Controls.SetChildIndex( this.btnPortOfLoadDischarge, 0 );
			this.Controls.SetChildIndex( this.btnReeferUnitComments, 0 );
			this.Controls.SetChildIndex( this.btnProbeCalibration, 0 );
			this.Controls.SetChildIndex( this.btnContainerInformation, 0 );
			this.ResumeLayout( false );
		}

		#endregion
	}
}
