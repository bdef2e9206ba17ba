/*
 * Offers a menu of device actions against the shared UPA driver. Retrieving the temperature log
 * builds the same one-entry request with an empty filter as the automatic screen, and two other
 * buttons open the container ID and container time screens. The back button closes the form.
 */
using System;
using CommonUI;
using Resources;
using DDCore;

namespace DDUPAUI
{
    internal class UPAManualOperationForm : BaseForm
    {
        private CustomButtonCtrl btnRetrieveTempLog;
        System.ComponentModel.IContainer components = null;
        private CustomButtonCtrl btnContainerID;
        private CustomButtonCtrl btnContainerTime;
        private CustomButtonCtrl btnBack;

        public UPAManualOperationForm()
        {
            this.InitializeComponent();
        }

        private void btnRetrieveTempLog_Click(object sender, EventArgs e)
        {
            CommonUI.DeviceLogCollection deviceLog = new DeviceLogCollection();
            deviceLog.Add(Interfaces.DeviceLogType.TemperatureLog, Interfaces.DeviceLogFilter.Empty);

            CommonUI.Forms.ShowTransferringLogsForm(UPAModule.DeviceDriver, deviceLog);
        }

        private void btnContainerID_Click(object sender, EventArgs e)
        {
            CommonUI.Forms.ShowContainerIDForm(UPAModule.DeviceDriver); 
        }

        private void btnContainerTime_Click(object sender, EventArgs e)
        {
            CommonUI.Forms.ShowDateTimeForm(UPAModule.DeviceDriver); 
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The buttons are stacked 45 pixels apart from y 40 and are 40 pixels tall, which leaves
        /// 5-pixel gaps. The final SetChildIndex calls each move one button to index 0, so the
        /// controls end in their added order: temperature log, back, time, ID.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRetrieveTempLog = new CommonUI.CustomButtonCtrl();
            this.btnContainerID = new CommonUI.CustomButtonCtrl();
            this.btnContainerTime = new CommonUI.CustomButtonCtrl();
            this.btnBack = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnRetrieveTempLog
            // 
            this.btnRetrieveTempLog.Image = ButtonImages.RetrieveTimedData;
            this.btnRetrieveTempLog.Location = new System.Drawing.Point(5, 40);
            this.btnRetrieveTempLog.Name = "btnRetrieveTempLog";
            this.btnRetrieveTempLog.Shortcut = CommonUI.Shortcuts.g;
            this.btnRetrieveTempLog.Size = new System.Drawing.Size(230, 40);
            this.btnRetrieveTempLog.TabIndex = 1;
            this.btnRetrieveTempLog.Text = "Retrieve Temperature Log";
            this.btnRetrieveTempLog.Click += new System.EventHandler(this.btnRetrieveTempLog_Click);
            // 
            // btnContainerID
            // 
            this.btnContainerID.Image = ButtonImages.ContainerID;
            this.btnContainerID.Location = new System.Drawing.Point(5, 85);
            this.btnContainerID.Name = "btnContainerID";
            this.btnContainerID.Shortcut = CommonUI.Shortcuts.h;
            this.btnContainerID.Size = new System.Drawing.Size(230, 40);
            this.btnContainerID.TabIndex = 2;
            this.btnContainerID.Text = "Container ID";
            this.btnContainerID.Click += new System.EventHandler(this.btnContainerID_Click);
            // 
            // btnContainerTime
            // 
            this.btnContainerTime.Image = ButtonImages.SetContainerTime;
            this.btnContainerTime.Location = new System.Drawing.Point(5, 130);
            this.btnContainerTime.Name = "btnContainerTime";
            this.btnContainerTime.Shortcut = CommonUI.Shortcuts.i;
            this.btnContainerTime.Size = new System.Drawing.Size(230, 40);
            this.btnContainerTime.TabIndex = 3;
            this.btnContainerTime.Text = "Container Time";
            this.btnContainerTime.Click += new System.EventHandler(this.btnContainerTime_Click);
            // 
            // btnBack
            // 
            this.btnBack.Image = ButtonImages.Back;
            this.btnBack.Location = new System.Drawing.Point(5, 175);
            this.btnBack.Name = "btnBack";
            this.btnBack.Shortcut = CommonUI.Shortcuts.l;
            this.btnBack.Size = new System.Drawing.Size(230, 40);
            this.btnBack.TabIndex = 5;
            this.btnBack.Text = "Back to Main Menu";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // UPAManualOperationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnRetrieveTempLog);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnContainerTime);
            this.Controls.Add(this.btnContainerID);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "UPAManualOperationForm";
            this.Text = "Manual Operation";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.SetChildIndex(this.btnContainerID, 0);
            this.Controls.SetChildIndex(this.btnContainerTime, 0);
            this.Controls.SetChildIndex(this.btnBack, 0);
            this.Controls.SetChildIndex(this.btnRetrieveTempLog, 0);
            this.ResumeLayout(false);
        }
    }
}
