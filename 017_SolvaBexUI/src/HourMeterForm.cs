/*
 * Shows the two hour meter values held by the shared device driver and lets the user reset either
 * one. On Load the form blanks the value labels, disables its buttons and subscribes to
 * HourMeterResponse. FormLoaded then asks the driver for a read. Responses arrive through that
 * event, possibly on another thread, and are re-posted to the UI thread. A successful response
 * fills the labels and re-enables the buttons. A failed read offers retry or closes the form, and
 * a failed reset shows an error. Each reset request disables the buttons until its response comes
 * back, and closing the form removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using CommonUI;
using SolvaBex;
using Util;

namespace SolvaBexUI
{
    /// <summary>
    /// Class representing the hour meter dialog box.
    /// </summary>
    internal class HourMeterForm : BaseForm
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The new modifier hides a member of the same name inherited from BaseForm, so this field
        /// is a separate label.
        /// </summary>
        private new System.Windows.Forms.Label label1;
        private ProgressCtrl progressCtrl;
        private System.Windows.Forms.Label lblCurrentHourMeterOne;
        private System.Windows.Forms.Label lblCurrentHourMeterTwo;
        private System.Windows.Forms.Label label3;
        protected CustomButtonCtrl btnResetTimerTwo;
        protected CustomButtonCtrl btnResetTimerOne;
        protected CustomButtonCtrl btnClose;

        /// <summary>
        /// Points to the single static driver exposed by Module, which every form that uses
        /// Module.DeviceDriver shares along with its event subscribers.
        /// </summary>
        private readonly SGPlusDeviceDriver m_device;

        /// <summary>
        /// Create new instance of this dialog.
        /// </summary>
        public HourMeterForm()
            : base()
        {
            this.InitializeComponent();
            m_device = Module.DeviceDriver;
        }

        #region Overrides.

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The null check is needed because components is only assigned when the designer adds
            // components that need disposing.
            if (disposing && this.components != null) components.Dispose();

            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.progressCtrl = new CommonUI.ProgressCtrl();
            this.lblCurrentHourMeterOne = new System.Windows.Forms.Label();
            this.lblCurrentHourMeterTwo = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnResetTimerTwo = new CommonUI.CustomButtonCtrl();
            this.btnResetTimerOne = new CommonUI.CustomButtonCtrl();
            this.btnClose = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(5, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 20);
            this.label1.Text = "Current hour meter 1 value:";
            // 
            // progressCtrl
            // 
            this.progressCtrl.BackColor = System.Drawing.Color.Transparent;
            this.progressCtrl.Location = new System.Drawing.Point(3, 151);
            this.progressCtrl.Name = "progressCtrl";
            this.progressCtrl.Size = new System.Drawing.Size(230, 40);
            this.progressCtrl.TabIndex = 16;
            // 
            // lblCurrentHourMeterOne
            // 
            this.lblCurrentHourMeterOne.BackColor = System.Drawing.SystemColors.Info;
            this.lblCurrentHourMeterOne.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblCurrentHourMeterOne.Location = new System.Drawing.Point(5, 60);
            this.lblCurrentHourMeterOne.Name = "lblCurrentHourMeterOne";
            this.lblCurrentHourMeterOne.Size = new System.Drawing.Size(230, 18);
            this.lblCurrentHourMeterOne.Text = "lblCurrentHourMeterOne";
            // 
            // lblCurrentHourMeterTwo
            // 
            this.lblCurrentHourMeterTwo.BackColor = System.Drawing.SystemColors.Info;
            this.lblCurrentHourMeterTwo.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblCurrentHourMeterTwo.Location = new System.Drawing.Point(5, 109);
            this.lblCurrentHourMeterTwo.Name = "lblCurrentHourMeterTwo";
            this.lblCurrentHourMeterTwo.Size = new System.Drawing.Size(230, 18);
            this.lblCurrentHourMeterTwo.Text = "lblCurrentHourMeterTwo";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(5, 89);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(200, 20);
            this.label3.Text = "Current hour meter 2 value:";
            // 
            // btnResetTimerTwo
            // 
            this.btnResetTimerTwo.Location = new System.Drawing.Point(123, 220);
            this.btnResetTimerTwo.Name = "btnResetTimerTwo";
            this.btnResetTimerTwo.Shortcut = CommonUI.Shortcuts.F2;
            this.btnResetTimerTwo.Size = new System.Drawing.Size(110, 40);
            this.btnResetTimerTwo.TabIndex = 24;
            this.btnResetTimerTwo.TabStop = false;
            this.btnResetTimerTwo.Text = "Reset meter 2";
            this.btnResetTimerTwo.Click += new System.EventHandler(this.btnResetTimerTwo_Click);
            // 
            // btnResetTimerOne
            // 
            this.btnResetTimerOne.Location = new System.Drawing.Point(5, 220);
            this.btnResetTimerOne.Name = "btnResetTimerOne";
            this.btnResetTimerOne.Shortcut = CommonUI.Shortcuts.F1;
            this.btnResetTimerOne.Size = new System.Drawing.Size(110, 40);
            this.btnResetTimerOne.TabIndex = 23;
            this.btnResetTimerOne.TabStop = false;
            this.btnResetTimerOne.Text = "Reset meter 1";
            this.btnResetTimerOne.Click += new System.EventHandler(this.btnResetTimerOne_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(65, 270);
            this.btnClose.Name = "btnClose";
            this.btnClose.Shortcut = CommonUI.Shortcuts.CtrlEnd;
            this.btnClose.Size = new System.Drawing.Size(110, 40);
            this.btnClose.TabIndex = 29;
            this.btnClose.TabStop = false;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // HourMeterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnResetTimerTwo);
            this.Controls.Add(this.btnResetTimerOne);
            this.Controls.Add(this.lblCurrentHourMeterTwo);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblCurrentHourMeterOne);
            this.Controls.Add(this.progressCtrl);
            this.Controls.Add(this.label1);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "HourMeterForm";
            this.Text = "Hour Meter";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.HourMeterForm_Closing);
            this.Load += new System.EventHandler(this.HourMeterForm_Load);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.progressCtrl, 0);
            this.Controls.SetChildIndex(this.lblCurrentHourMeterOne, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.lblCurrentHourMeterTwo, 0);
            this.Controls.SetChildIndex(this.btnResetTimerOne, 0);
            this.Controls.SetChildIndex(this.btnResetTimerTwo, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.ResumeLayout(false);

        }
        #endregion

        #region Form closing/loading event handlers.
        /// <summary>
        /// Invoked when the form is Load()ed.
        /// </summary>
        private void HourMeterForm_Load(object sender, System.EventArgs e)
        {
            // Initialize the text.
            lblCurrentHourMeterOne.Text = string.Empty;
            // Both labels stay blank until the first successful HourMeterResponse fills them.
            lblCurrentHourMeterTwo.Text = string.Empty;
            // Disable the UI.
            UpdateUI(false);

            // Need to handle device write responses.
            m_device.HourMeterResponse += new EventHandler<SGPlusDeviceHourMeterEventArgs>(m_device_HourMeterResponse);
        }

        /// <summary>
        /// Invoked when the form is shown for the first time.
        /// </summary>
        protected override bool FormLoaded()
        {
            // Retrieve all data from the controller.
            return m_device.ReadHourMeters();
        }

        /// <summary>
        /// Invoked when the form is closing.
        /// </summary>
        /// <param name="sender">Form object.</param>
        /// <param name="e">Event arguments.</param>
        private void HourMeterForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A new delegate instance still removes the handler, because delegate equality
            // compares target and method. Without this, the shared driver would keep calling into
            // the closed form.
            m_device.HourMeterResponse -= new EventHandler<SGPlusDeviceHourMeterEventArgs>(m_device_HourMeterResponse);
        }
        #endregion

        #region Form control event handlers.

        /// <summary>
        /// Invoked when the Reset meter 1 button has been pressed. After the user confirms, it
        /// sends the reset request. The buttons are disabled only if the driver reports the request
        /// as sent; if ResetHourMeterOne returns false, nothing changes and the UI stays enabled.
        /// </summary>
        private void btnResetTimerOne_Click(object sender, System.EventArgs e)
        {
            if (MsgBox.YesNo("Are you sure you want to reset hour meter 1?"))
            {
                // Reset hour meter
                if (m_device.ResetHourMeterOne())
                {
                    // Disable the UI.
                    UpdateUI(false);
                }
            }
        }

        /// <summary>
        /// Invoked when the Reset meter 2 button has been pressed.
        /// </summary>
        private void btnResetTimerTwo_Click(object sender, System.EventArgs e)
        {
            // Same flow as meter 1. The disabled buttons are re-enabled by the success or
            // write-failure branch of m_device_HourMeterResponse.
            if (MsgBox.YesNo("Are you sure you want to reset hour meter 2?"))
            {
                // Reset hour meter
                if (m_device.ResetHourMeterTwo())
                {
                    // Disable the UI.
                    UpdateUI(false);
                }
            }
        }

        /// <summary>
        /// Invoked when the Close button has been pressed.
        /// </summary>
        private void btnClose_Click( object sender, System.EventArgs e )
        {
            // Close the form.
            this.Close();
        }

        #endregion

        #region Device response event handlers.

        /// <summary>
        /// Called when a read/write device response is received.
        /// </summary>
        private void m_device_HourMeterResponse( object sender, SGPlusDeviceHourMeterEventArgs e )
        {
            
            // Update the UI.
            if (this.InvokeRequired)
            {
                // BeginInvoke queues this same handler on the UI thread without blocking the
                // driver's thread. On that second pass InvokeRequired is false, so one of the
                // branches below runs.
                this.BeginInvoke(new EventHandler<SGPlusDeviceHourMeterEventArgs>(m_device_HourMeterResponse), new object[] { sender, e });
            }
            else if (e.Success)
            {
                // Both read and reset responses take this path when successful, so after a reset
                // the labels show the values the device returned.
                lblCurrentHourMeterOne.Text = e.HourMeter1Value.ToString();
                lblCurrentHourMeterTwo.Text = e.HourMeter2Value.ToString();
                // Ends the wait begun by Load or by a reset click.
                UpdateUI(true);
                
            }
            else if (e.IsRead)
            {
                // Error return.
                if (MsgBox.ErrorRetryCancel(string.Format("Failed to read {0} from the controller.", this.Text)))
                {
                    // Attempt to read configuration again.
                    if (!m_device.ReadHourMeters()) this.Close();
                }
                else
                {
                    // Close form.
                    this.Close();
                }
            }
            else
            {
                // Write-- present an error, stay on the configuration page.
                MsgBox.Error(string.Format("Failed to reset {0} in the controller.", this.Text));
                // Re-enabling after a failed reset lets the user try again or close the form.
                UpdateUI(true);
            }

        }

        #endregion

        #region UI enable.
        /// <summary>
        /// Enable or disable the UI widgets.
        /// </summary>
        /// <param name="enabled">True to enble the UI, false to disable it.</param>
        private void UpdateUI(bool enabled)
        {
            // Close is disabled together with the reset buttons, so the form cannot be left while
            // a request is awaiting its response.
            btnResetTimerOne.Enabled = enabled;
            btnResetTimerTwo.Enabled = enabled;
            btnClose.Enabled = enabled;
        }
        #endregion

    }
}
