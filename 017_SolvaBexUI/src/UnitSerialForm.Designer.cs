namespace SolvaBexUI
{
	partial class UnitSerialForm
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
			this.label1 = new System.Windows.Forms.Label();
			this.progressCtrl = new CommonUI.ProgressCtrl();
			this.lblCurrentUnitSerial = new System.Windows.Forms.Label();
			this.lblHelp = new System.Windows.Forms.Label();
			this.tbNewUnitSerial = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lblValidation = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnApply
			// 
			this.btnApply.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnClose
			// 
			this.btnClose.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(5, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 20);
			this.label1.Text = "Current unit serial:";
			// 
			// progressCtrl
			// 
			this.progressCtrl.BackColor = System.Drawing.Color.Transparent;
			this.progressCtrl.Location = new System.Drawing.Point(5, 220);
			this.progressCtrl.Name = "progressCtrl";
			this.progressCtrl.Size = new System.Drawing.Size(230, 40);
			this.progressCtrl.TabIndex = 16;
			// 
			// lblCurrentUnitSerial
			// 
			this.lblCurrentUnitSerial.BackColor = System.Drawing.SystemColors.Info;
			this.lblCurrentUnitSerial.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.lblCurrentUnitSerial.Location = new System.Drawing.Point(5, 60);
			this.lblCurrentUnitSerial.Name = "lblCurrentUnitSerial";
			this.lblCurrentUnitSerial.Size = new System.Drawing.Size(230, 18);
			this.lblCurrentUnitSerial.Text = "lblCurrentUnitSerial";
			// 
			// lblHelp
			// 
			this.lblHelp.Location = new System.Drawing.Point(5, 156);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(230, 79);
			this.lblHelp.Text = "lblHelp";
			// 
			// tbNewUnitSerial
			// 
			this.tbNewUnitSerial.AcceptsReturn = true;
			this.tbNewUnitSerial.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.tbNewUnitSerial.Location = new System.Drawing.Point(5, 120);
			this.tbNewUnitSerial.MaxLength = 11;
			this.tbNewUnitSerial.Name = "tbNewUnitSerial";
			this.tbNewUnitSerial.Size = new System.Drawing.Size(230, 23);
			this.tbNewUnitSerial.TabIndex = 23;
			this.tbNewUnitSerial.Text = "0123456789";
			this.tbNewUnitSerial.TextChanged += new System.EventHandler(this.tbNewUnitSerial_TextChanged);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(5, 100);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(230, 20);
			this.label2.Text = "New unit serial:";
			// 
			// lblValidation
			// 
			this.lblValidation.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
			this.lblValidation.Location = new System.Drawing.Point(5, 156);
			this.lblValidation.Name = "lblValidation";
			this.lblValidation.Size = new System.Drawing.Size(230, 18);
			this.lblValidation.Text = "lblValidation";
			// 
			// UnitSerialForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.lblValidation);
			this.Controls.Add(this.lblHelp);
			this.Controls.Add(this.tbNewUnitSerial);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblCurrentUnitSerial);
			this.Controls.Add(this.progressCtrl);
			this.Controls.Add(this.label1);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "UnitSerialForm";
			this.Text = "Unit Serial";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.UnitSerialForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.UnitSerialForm_Closing);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.btnClose, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.progressCtrl, 0);
			this.Controls.SetChildIndex(this.lblCurrentUnitSerial, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.tbNewUnitSerial, 0);
			this.Controls.SetChildIndex(this.lblHelp, 0);
			this.Controls.SetChildIndex(this.lblValidation, 0);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label label1;
		private CommonUI.ProgressCtrl progressCtrl;
		private System.Windows.Forms.Label lblCurrentUnitSerial;
		private System.Windows.Forms.Label lblHelp;
		private System.Windows.Forms.TextBox tbNewUnitSerial;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblValidation;
	}
}
