/*
 * Manual operation menu for the MLX controller. Log retrieval and container setup open sub-menus
 * through MLXForms, which reuses one instance of each, while container ID and time go straight to
 * the shared Forms dialogs with the module's device driver. The buttons map to F3 through F6 from
 * top to bottom, and Escape returns to the main menu by closing this dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.IsolatedStorage;
using SyteTo;
using Interfaces;
using CommonUI;
using Resources;

namespace SyteToUI
{
    /// <summary>
    /// Summary description for MLXManualOperationForm.
    /// </summary>
    internal class MLXManualOperationForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private CommonUI.CustomButtonCtrl btnAllInOneLog;
        private CommonUI.CustomButtonCtrl btnContainerID;
        private CommonUI.CustomButtonCtrl btnContainerTime;
        private CommonUI.CustomButtonCtrl btnContainerSetup;
        private CommonUI.CustomButtonCtrl btnBack;

        public MLXManualOperationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the menu that chooses how much of the all-in-one log to transfer.
        /// </summary>
        private void btnAllInOneLog_Click(object sender, EventArgs e)
        {
            MLXForms.ShowTransferAllInOneLogForm();
        }

        private void btnContainerID_Click(object sender, EventArgs e)
        {
            Forms.ShowContainerIDForm(MLXModule.DeviceDriver);
        }

        private void btnContainerTime_Click(object sender, EventArgs e)
        {
            Forms.ShowDateTimeForm(MLXModule.DeviceDriver);
        }

        /// <summary>
        /// Container setup opens as a modal dialog on top of this one, so control returns here when
        /// it closes.
        /// </summary>
        private void btnContainerSetup_Click(object sender, EventArgs e)
        {
            MLXForms.ShowContainerSetupForm();
        }

        /// <summary>
        /// Closing ends the ShowDialog call in MLXForms.ShowManualOperationForm and hands control
        /// back to its caller.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnAllInOneLog = new CommonUI.CustomButtonCtrl();
            this.btnContainerID = new CommonUI.CustomButtonCtrl();
            this.btnContainerTime = new CommonUI.CustomButtonCtrl();
            this.btnContainerSetup = new CommonUI.CustomButtonCtrl();
            this.btnBack = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnAllInOneLog
            // 
            this.btnAllInOneLog.Image = ButtonImages.TemperatureLog;
            this.btnAllInOneLog.Location = new System.Drawing.Point(5, 40);
            this.btnAllInOneLog.Name = "btnAllInOneLog";
            this.btnAllInOneLog.Shortcut = CommonUI.Shortcuts.F3;
            this.btnAllInOneLog.Size = new System.Drawing.Size(230, 40);
            this.btnAllInOneLog.TabIndex = 1;
            this.btnAllInOneLog.Text = "Retrieve All-In-One Log";
            this.btnAllInOneLog.Click += new System.EventHandler(this.btnAllInOneLog_Click);
            // 
            // btnContainerID
            // 
            this.btnContainerID.Image = ButtonImages.ContainerID;
            this.btnContainerID.Location = new System.Drawing.Point(5, 85);
            this.btnContainerID.Name = "btnContainerID";
            this.btnContainerID.Shortcut = CommonUI.Shortcuts.F4;
            this.btnContainerID.Size = new System.Drawing.Size(230, 40);
            this.btnContainerID.TabIndex = 2;
            this.btnContainerID.Text = "Container ID";
            this.btnContainerID.Click += new System.EventHandler(this.btnContainerID_Click);
            // 
            // btnContainerTime
            // 
            this.btnContainerTime.Image = ButtonImages.ContainerTime;
            this.btnContainerTime.Location = new System.Drawing.Point(5, 130);
            this.btnContainerTime.Name = "btnContainerTime";
            this.btnContainerTime.Shortcut = CommonUI.Shortcuts.F5;
            this.btnContainerTime.Size = new System.Drawing.Size(230, 40);
            this.btnContainerTime.TabIndex = 3;
            this.btnContainerTime.Text = "Container Time";
            this.btnContainerTime.Click += new System.EventHandler(this.btnContainerTime_Click);
            // 
            // btnContainerSetup
            // 
            this.btnContainerSetup.Image = ButtonImages.ContainerSetup;
            this.btnContainerSetup.Location = new System.Drawing.Point(5, 175);
            this.btnContainerSetup.Name = "btnContainerSetup";
            this.btnContainerSetup.Shortcut = CommonUI.Shortcuts.F6;
            this.btnContainerSetup.Size = new System.Drawing.Size(230, 40);
            this.btnContainerSetup.TabIndex = 4;
            this.btnContainerSetup.Text = "Container Setup";
            this.btnContainerSetup.Click += new System.EventHandler(this.btnContainerSetup_Click);
            // 
            // btnBack
            // 
            this.btnBack.Image = ButtonImages.MainMenu;
            this.btnBack.Location = new System.Drawing.Point(5, 220);
            this.btnBack.Name = "btnBack";
            this.btnBack.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnBack.Size = new System.Drawing.Size(230, 40);
            this.btnBack.TabIndex = 5;
            this.btnBack.Text = "Back to Main Menu";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // MLXManualOperationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnContainerSetup);
            this.Controls.Add(this.btnAllInOneLog);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnContainerTime);
            this.Controls.Add(this.btnContainerID);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "MLXManualOperationForm";
            this.Text = "Manual Operation";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.SetChildIndex(this.btnContainerID, 0);
            this.Controls.SetChildIndex(this.btnContainerTime, 0);
            this.Controls.SetChildIndex(this.btnBack, 0);
            this.Controls.SetChildIndex(this.btnAllInOneLog, 0);
            this.Controls.SetChildIndex(this.btnContainerSetup, 0);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
