namespace SolvaBexUI
{
	partial class FuelTankSizeForm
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
			this.lblCurrentTxt = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.progressCtrl = new CommonUI.ProgressCtrl();
			this.lblCurrent = new System.Windows.Forms.Label();
			this.lblHelp = new System.Windows.Forms.Label();
			this.lbNewFuelTankSize = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// btnApply
			// 
			this.btnApply.Enabled = false;
			this.btnApply.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnClose
			// 
			this.btnClose.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// lblCurrentTxt
			// 
			this.lblCurrentTxt.BackColor = System.Drawing.Color.Transparent;
			this.lblCurrentTxt.Location = new System.Drawing.Point(5, 40);
			this.lblCurrentTxt.Name = "lblCurrentTxt";
			this.lblCurrentTxt.Size = new System.Drawing.Size(200, 20);
			this.lblCurrentTxt.Text = "Current fuel tank size / level:";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(5, 95);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(230, 20);
			this.label2.Text = "New fuel tank size:";
			// 
			// progressCtrl
			// 
			this.progressCtrl.BackColor = System.Drawing.Color.Transparent;
			this.progressCtrl.Location = new System.Drawing.Point(5, 220);
			this.progressCtrl.Name = "progressCtrl";
			this.progressCtrl.Size = new System.Drawing.Size(230, 40);
			this.progressCtrl.TabIndex = 16;
			// 
			// lblCurrent
			// 
			this.lblCurrent.BackColor = System.Drawing.SystemColors.Info;
			this.lblCurrent.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.lblCurrent.Location = new System.Drawing.Point(5, 60);
			this.lblCurrent.Name = "lblCurrent";
			this.lblCurrent.Size = new System.Drawing.Size(230, 18);
			this.lblCurrent.Text = "lblCurrent";
			// 
			// lblHelp
			// 
			this.lblHelp.Location = new System.Drawing.Point(5, 185);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(230, 50);
			this.lblHelp.Text = "lblHelp";
			// 
			// lbNewFuelTankSize
			// 
			this.lbNewFuelTankSize.Location = new System.Drawing.Point(5, 113);
			this.lbNewFuelTankSize.Name = "lbNewFuelTankSize";
			this.lbNewFuelTankSize.Size = new System.Drawing.Size(230, 72);
			this.lbNewFuelTankSize.TabIndex = 24;
			this.lbNewFuelTankSize.SelectedIndexChanged += new System.EventHandler(this.lbNewFuelTankSize_SelectedIndexChanged);
			// 
			// FuelTankSizeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.lbNewFuelTankSize);
			this.Controls.Add(this.lblHelp);
			this.Controls.Add(this.lblCurrent);
			this.Controls.Add(this.progressCtrl);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblCurrentTxt);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "FuelTankSizeForm";
			this.Text = "Fuel Tank Size";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FuelTankSizeForm_Closing);
			this.Load += new System.EventHandler(this.FuelTankSizeForm_Load);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.btnClose, 0);
			this.Controls.SetChildIndex(this.lblCurrentTxt, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.progressCtrl, 0);
			this.Controls.SetChildIndex(this.lblCurrent, 0);
			this.Controls.SetChildIndex(this.lblHelp, 0);
			this.Controls.SetChildIndex(this.lbNewFuelTankSize, 0);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label lblCurrentTxt;
		private System.Windows.Forms.Label label2;
		private CommonUI.ProgressCtrl progressCtrl;
		private System.Windows.Forms.Label lblCurrent;
		private System.Windows.Forms.Label lblHelp;
		private System.Windows.Forms.ListBox lbNewFuelTankSize;
	}
}
