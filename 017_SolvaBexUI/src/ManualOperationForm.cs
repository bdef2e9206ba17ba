/*
 * Presents the manual-operation menu as a column of buttons, each with a function-key shortcut.
 * Most handlers pass the module's device driver to a shared CommonUI screen for event log
 * transfer, genset ID, date and time, or flash load. Genset setup goes through the local cached
 * forms instead, and Back closes this dialog so control returns to whoever called ShowDialog.
 */
using System;
using Util;
using Interfaces;
using CommonUI;
using SolvaBex;

namespace SolvaBexUI
{
   class ManualOperationForm : BaseForm
   {
      /// <summary>
      /// Passed as the instructions argument of the flash load screen.
      /// </summary>
      private const string FLASH_LOAD_INSTRUCTIONS = @"Ensure proper connection using the ""Cable-set for Thermo King SG+ Genset"" before starting flash load.";

      private CommonUI.CustomButtonCtrl btnEventLog;
      private System.ComponentModel.IContainer components;

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Each SetChildIndex call moves a button to the front of the control list, so the last
      /// button moved ends up first.
      /// </summary>
      private void InitializeComponent()
      {
         this.btnEventLog = new CommonUI.CustomButtonCtrl();
         this.btnGensetID = new CommonUI.CustomButtonCtrl();
         this.btnGensetTime = new CommonUI.CustomButtonCtrl();
         this.btnBack = new CommonUI.CustomButtonCtrl();
         this.btnFlashLoad = new CommonUI.CustomButtonCtrl();
         this.btnGensetSetup = new CommonUI.CustomButtonCtrl();
         this.SuspendLayout();
         // 
         // btnEventLog
         // 
         this.btnEventLog.Image = global::Resources.ButtonImages.btnEventLog;
         this.btnEventLog.Location = new System.Drawing.Point(5, 40);
         this.btnEventLog.Name = "btnEventLog";
         this.btnEventLog.Shortcut = global::CommonUI.Shortcuts.F3;
         this.btnEventLog.Size = new System.Drawing.Size(230, 40);
         this.btnEventLog.TabIndex = 1;
         this.btnEventLog.Text = "Retrieve Event Log";
         this.btnEventLog.Click += new System.EventHandler(this.btnEventLog_Click);
         // 
         // btnGensetID
         // 
         this.btnGensetID.Image = global::Resources.ButtonImages.btnGensetID;
         this.btnGensetID.Location = new System.Drawing.Point(5, 85);
         this.btnGensetID.Name = "btnGensetID";
         this.btnGensetID.Shortcut = global::CommonUI.Shortcuts.F4;
         this.btnGensetID.Size = new System.Drawing.Size(230, 40);
         this.btnGensetID.TabIndex = 2;
         this.btnGensetID.Text = "Genset ID";
         this.btnGensetID.Click += new System.EventHandler(this.btnGensetID_Click);
         // 
         // btnGensetTime
         // 
         this.btnGensetTime.Image = global::Resources.ButtonImages.btnGensetTime;
         this.btnGensetTime.Location = new System.Drawing.Point(5, 130);
         this.btnGensetTime.Name = "btnGensetTime";
         this.btnGensetTime.Shortcut = global::CommonUI.Shortcuts.F5;
         this.btnGensetTime.Size = new System.Drawing.Size(230, 40);
         this.btnGensetTime.TabIndex = 3;
         this.btnGensetTime.Text = "Genset Time";
         this.btnGensetTime.Click += new System.EventHandler(this.btnGensetTime_Click);
         // 
         // btnBack
         // 
         this.btnBack.Location = new System.Drawing.Point(5, 265);
         this.btnBack.Name = "btnBack";
         this.btnBack.Shortcut = global::CommonUI.Shortcuts.F11;
         this.btnBack.Size = new System.Drawing.Size(230, 40);
         this.btnBack.TabIndex = 5;
         this.btnBack.Text = "Back to Main Menu";
         this.btnBack.Image = global::Resources.ButtonImages.btnBack;
         this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
         // 
         // btnFlashLoad
         // 
         this.btnFlashLoad.Location = new System.Drawing.Point(5, 220);
         this.btnFlashLoad.Name = "btnFlashLoad";
         this.btnFlashLoad.Shortcut = global::CommonUI.Shortcuts.F7;
         this.btnFlashLoad.Size = new System.Drawing.Size(230, 40);
         this.btnFlashLoad.TabIndex = 7;
         this.btnFlashLoad.Text = "Flash Load";
         this.btnFlashLoad.Image = global::Resources.ButtonImages.btnFlashLoad;
         this.btnFlashLoad.Click += new System.EventHandler(this.btnFlashLoad_Click);
         // 
         // btnGensetSetup
         // 
         this.btnGensetSetup.Image = global::Resources.ButtonImages.btnGensetSetup;
         this.btnGensetSetup.Location = new System.Drawing.Point(5, 175);
         this.btnGensetSetup.Name = "btnGensetSetup";
         this.btnGensetSetup.Shortcut = global::CommonUI.Shortcuts.F6;
         this.btnGensetSetup.Size = new System.Drawing.Size(230, 40);
         this.btnGensetSetup.TabIndex = 8;
         this.btnGensetSetup.Text = "Genset Setup";
         this.btnGensetSetup.Click += new System.EventHandler(this.btnGensetSetup_Click);
         // 
         // ManualOperationForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
         this.ClientSize = new System.Drawing.Size(240, 320);
         this.Controls.Add(this.btnGensetSetup);
         this.Controls.Add(this.btnFlashLoad);
         this.Controls.Add(this.btnEventLog);
         this.Controls.Add(this.btnBack);
         this.Controls.Add(this.btnGensetTime);
         this.Controls.Add(this.btnGensetID);

         this.Location = new System.Drawing.Point(0, 0);
         this.Name = "ManualOperationForm";
         this.Text = "Manual Operation";
         this.WindowState = System.Windows.Forms.FormWindowState.Maximized;

         this.Controls.SetChildIndex(this.btnGensetID, 0);
         this.Controls.SetChildIndex(this.btnGensetTime, 0);
         this.Controls.SetChildIndex(this.btnBack, 0);
         this.Controls.SetChildIndex(this.btnEventLog, 0);
         this.Controls.SetChildIndex(this.btnFlashLoad, 0);
         this.Controls.SetChildIndex(this.btnGensetSetup, 0);
         

         this.ResumeLayout(false);

      }
      private CommonUI.CustomButtonCtrl btnGensetID;
      private CommonUI.CustomButtonCtrl btnGensetTime;
      private CommonUI.CustomButtonCtrl btnBack;
      private CommonUI.CustomButtonCtrl btnFlashLoad;
      private CommonUI.CustomButtonCtrl btnGensetSetup;


      public ManualOperationForm()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Only the event log is requested, using the single-type overload.
      /// </summary>
      private void btnEventLog_Click(object sender, EventArgs e)
      {
         CommonUI.Forms.ShowTransferringLogsForm(Module.DeviceDriver, DeviceLogType.EventLog);
      }

      private void btnGensetID_Click(object sender, EventArgs e)
      {
         CommonUI.Forms.ShowGensetIDForm(Module.DeviceDriver);
      }

      private void btnGensetTime_Click(object sender, EventArgs e)
      {
         CommonUI.Forms.ShowDateTimeForm(Module.DeviceDriver);
      }

      private void btnGensetSetup_Click(object sender, EventArgs e)
      {
         // Unqualified Forms resolves to SolvaBexUI.Forms here, not CommonUI.Forms, so the setup
         // form is cached and reused.
         Forms.ShowGensetSetupForm(); // SolvaBexUI.Forms
      }

      private void btnFlashLoad_Click(object sender, EventArgs e)
      {
         CommonUI.Forms.ShowFlashLoadForm(Module.DeviceDriver, FLASH_LOAD_INSTRUCTIONS);
      }

      /// <summary>
      /// This form is itself cached and reopened with ShowDialog, so closing it ends the modal call
      /// rather than discarding the instance.
      /// </summary>
      private void btnBack_Click(object sender, EventArgs e)
      {
         this.Close();
      }
   }
}
