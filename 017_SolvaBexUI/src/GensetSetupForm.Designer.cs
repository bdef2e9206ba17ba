namespace SolvaBexUI
{
	partial class GensetSetupForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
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
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnUnitSerial = new CommonUI.CustomButtonCtrl();
			this.btnHourMeter = new CommonUI.CustomButtonCtrl();
			this.btnFuelTankSize = new CommonUI.CustomButtonCtrl();
			this.btnBack = new CommonUI.CustomButtonCtrl();
			this.btnLowFuelWarningLevel = new CommonUI.CustomButtonCtrl();
			this.btnOptions = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();
			// 
			// btnUnitSerial
			// 
			this.btnUnitSerial.Image = Resources.ButtonImages.UnitSerial;
			this.btnUnitSerial.Location = new System.Drawing.Point(5, 40);
			this.btnUnitSerial.Name = "btnUnitSerial";
			this.btnUnitSerial.Shortcut = CommonUI.Shortcuts.Key1;
			this.btnUnitSerial.Size = new System.Drawing.Size(230, 40);
			this.btnUnitSerial.TabIndex = 0;
			this.btnUnitSerial.Text = "Unit Serial";
			this.btnUnitSerial.Click += new System.EventHandler(this.btnUnitSerial_Click);
			// 
			// btnHourMeter
			// 
			this.btnHourMeter.Image = Resources.ButtonImages.HourMeter;
			this.btnHourMeter.Location = new System.Drawing.Point(5, 85);
			this.btnHourMeter.Name = "btnHourMeter";
			this.btnHourMeter.Shortcut = CommonUI.Shortcuts.Key2;
			this.btnHourMeter.Size = new System.Drawing.Size(230, 40);
			this.btnHourMeter.TabIndex = 1;
			this.btnHourMeter.Text = "Hour Meter";
			this.btnHourMeter.Click += new System.EventHandler(this.btnHourMeter_Click);
			// 
			// btnFuelTankSize
			// 
			this.btnFuelTankSize.Image = Resources.ButtonImages.FuelTankSize;
			this.btnFuelTankSize.Location = new System.Drawing.Point(5, 130);
			this.btnFuelTankSize.Name = "btnFuelTankSize";
			this.btnFuelTankSize.Shortcut = CommonUI.Shortcuts.Key3;
			this.btnFuelTankSize.Size = new System.Drawing.Size(230, 40);
			this.btnFuelTankSize.TabIndex = 2;
			this.btnFuelTankSize.Text = "Fuel Tank Size";
			this.btnFuelTankSize.Click += new System.EventHandler(this.btnFuelTankSize_Click);
			// 
			// btnBack
			// 
			this.btnBack.Image = Resources.ButtonImages.Back;
			this.btnBack.Location = new System.Drawing.Point(5, 265);
			this.btnBack.Name = "btnBack";
			this.btnBack.Shortcut = CommonUI.Shortcuts.Escape;
			this.btnBack.Size = new System.Drawing.Size(230, 40);
			this.btnBack.TabIndex = 5;
			this.btnBack.Text = "Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnLowFuelWarningLevel
			// 
			this.btnLowFuelWarningLevel.Image = Resources.ButtonImages.LowFuelWarningLevel;
			this.btnLowFuelWarningLevel.Location = new System.Drawing.Point(5, 175);
			this.btnLowFuelWarningLevel.Name = "btnLowFuelWarningLevel";
			this.btnLowFuelWarningLevel.Shortcut = CommonUI.Shortcuts.Key4;
			this.btnLowFuelWarningLevel.Size = new System.Drawing.Size(230, 40);
			this.btnLowFuelWarningLevel.TabIndex = 3;
			this.btnLowFuelWarningLevel.Text = "Low Fuel Warning Level";
			this.btnLowFuelWarningLevel.Click += new System.EventHandler(this.btnLowFuelWarningLevel_Click);
			// 
			// btnOptions
			// 
			this.btnOptions.Image = Resources.ButtonImages.Options;
			this.btnOptions.Location = new System.Drawing.Point(5, 220);
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Shortcut = CommonUI.Shortcuts.Key5;
			this.btnOptions.Size = new System.Drawing.Size(230, 40);
			this.btnOptions.TabIndex = 4;
			this.btnOptions.Text = "Options";
			this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// GensetSetupForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.btnOptions);
			this.Controls.Add(this.btnLowFuelWarningLevel);
			this.Controls.Add(this.btnUnitSerial);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnFuelTankSize);
			this.Controls.Add(this.btnHourMeter);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "GensetSetupForm";
			this.Text = "Genset Setup";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Controls.SetChildIndex(this.btnHourMeter, 0);
			this.Controls.SetChildIndex(this.btnFuelTankSize, 0);
			this.Controls.SetChildIndex(this.btnBack, 0);
			this.Controls.SetChildIndex(this.btnUnitSerial, 0);
			this.Controls.SetChildIndex(this.btnLowFuelWarningLevel, 0);
			this.Controls.SetChildIndex(this.btnOptions, 0);
			this.ResumeLayout(false);
		}

		#endregion

		private CommonUI.CustomButtonCtrl btnUnitSerial;
		private CommonUI.CustomButtonCtrl btnHourMeter;
		private CommonUI.CustomButtonCtrl btnFuelTankSize;
		private CommonUI.CustomButtonCtrl btnBack;
		private CommonUI.CustomButtonCtrl btnLowFuelWarningLevel;
		private CommonUI.CustomButtonCtrl btnOptions;
	}
}
