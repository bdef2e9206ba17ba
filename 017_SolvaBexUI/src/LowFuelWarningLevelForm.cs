/*
 * Shows the fuel tank size (and the current fuel level when a level sensor is present) and the
 * current low fuel warning level, and writes a new level the user enters. Load blanks the fields,
 * disables input and subscribes to FuelInformationResponse. FormLoaded then requests a read from
 * the shared driver. Responses are re-posted to the UI thread. A successful read stores the tank
 * size in m_fuelTankSize, which bounds what Apply accepts and appears in the help text. Apply
 * validates and sends the write, then keeps input disabled until the matching response re-enables
 * it.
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
    /// Class representing the low fuel warning level dialog box.
    /// </summary>
    internal class LowFuelWarningLevelForm : BaseApplyCloseForm
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The new modifier hides same-named members inherited from BaseApplyCloseForm, so these
        /// labels are separate fields.
        /// </summary>
        private new System.Windows.Forms.Label label1;
        private new System.Windows.Forms.Label label2;
        /// <summary>
        /// MaxLength 10 limits typing, but the text can still exceed the ushort range, so
        /// btnApply_Click must still handle parse failures.
        /// </summary>
        private System.Windows.Forms.TextBox tbNewLowFuelWarningLevel;
        private ProgressCtrl progressCtrl;
        private System.Windows.Forms.Label lblCurrentLowFuelWarningLevel;
        private System.Windows.Forms.Label lblFuelTankSizeAndLevel;
        private System.Windows.Forms.Label lblFuelTankSizeAndLevelTxt;
        private System.Windows.Forms.Label lblHelp;

        /// <summary>
        /// The single static driver from Module, shared with every other form that uses it.
        /// </summary>
        private readonly SGPlusDeviceDriver m_device;

        /// <summary>
        /// Create new instance of this dialog.
        /// </summary>
        public LowFuelWarningLevelForm()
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
            this.label2 = new System.Windows.Forms.Label();
            this.tbNewLowFuelWarningLevel = new System.Windows.Forms.TextBox();
            this.progressCtrl = new CommonUI.ProgressCtrl();
            this.lblCurrentLowFuelWarningLevel = new System.Windows.Forms.Label();
            this.lblFuelTankSizeAndLevel = new System.Windows.Forms.Label();
            this.lblFuelTankSizeAndLevelTxt = new System.Windows.Forms.Label();
            this.lblHelp = new System.Windows.Forms.Label();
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
            this.label1.Location = new System.Drawing.Point(5, 95);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 20);
            this.label1.Text = "Current low fuel warning level:";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(5, 148);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(230, 20);
            this.label2.Text = "New low fuel warning level:";
            // 
            // tbNewLowFuelWarningLevel
            // 
            this.tbNewLowFuelWarningLevel.AcceptsReturn = true;
            this.tbNewLowFuelWarningLevel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.tbNewLowFuelWarningLevel.Location = new System.Drawing.Point(5, 168);
            this.tbNewLowFuelWarningLevel.MaxLength = 10;
            this.tbNewLowFuelWarningLevel.Name = "tbNewLowFuelWarningLevel";
            this.tbNewLowFuelWarningLevel.Size = new System.Drawing.Size(230, 23);
            this.tbNewLowFuelWarningLevel.TabIndex = 1;
            this.tbNewLowFuelWarningLevel.Text = "1";
            // 
            // progressCtrl
            // 
            this.progressCtrl.BackColor = System.Drawing.Color.Transparent;
            this.progressCtrl.Location = new System.Drawing.Point(5, 220);
            this.progressCtrl.Name = "progressCtrl";
            this.progressCtrl.Size = new System.Drawing.Size(230, 40);
            this.progressCtrl.TabIndex = 16;
            // 
            // lblCurrentLowFuelWarningLevel
            // 
            this.lblCurrentLowFuelWarningLevel.BackColor = System.Drawing.SystemColors.Info;
            this.lblCurrentLowFuelWarningLevel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblCurrentLowFuelWarningLevel.Location = new System.Drawing.Point(5, 115);
            this.lblCurrentLowFuelWarningLevel.Name = "lblCurrentLowFuelWarningLevel";
            this.lblCurrentLowFuelWarningLevel.Size = new System.Drawing.Size(230, 18);
            this.lblCurrentLowFuelWarningLevel.Text = "lblCurrentLowFuelWarningLevel";
            // 
            // lblFuelTankSizeAndLevel
            // 
            this.lblFuelTankSizeAndLevel.BackColor = System.Drawing.SystemColors.Info;
            this.lblFuelTankSizeAndLevel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblFuelTankSizeAndLevel.Location = new System.Drawing.Point(5, 60);
            this.lblFuelTankSizeAndLevel.Name = "lblFuelTankSizeAndLevel";
            this.lblFuelTankSizeAndLevel.Size = new System.Drawing.Size(230, 18);
            this.lblFuelTankSizeAndLevel.Text = "lblFuelTankSizeAndLevel";
            // 
            // lblFuelTankSizeAndLevelTxt
            // 
            this.lblFuelTankSizeAndLevelTxt.BackColor = System.Drawing.Color.Transparent;
            this.lblFuelTankSizeAndLevelTxt.Location = new System.Drawing.Point(5, 40);
            this.lblFuelTankSizeAndLevelTxt.Name = "lblFuelTankSizeAndLevelTxt";
            this.lblFuelTankSizeAndLevelTxt.Size = new System.Drawing.Size(200, 20);
            this.lblFuelTankSizeAndLevelTxt.Text = "Fuel tank size:";
            // 
            // lblHelp
            // 
            this.lblHelp.Location = new System.Drawing.Point(5, 200);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(230, 60);
            this.lblHelp.Text = "lblHelp";
            // 
            // LowFuelWarningLevelForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.lblHelp);
            this.Controls.Add(this.lblFuelTankSizeAndLevel);
            this.Controls.Add(this.lblFuelTankSizeAndLevelTxt);
            this.Controls.Add(this.lblCurrentLowFuelWarningLevel);
            this.Controls.Add(this.progressCtrl);
            this.Controls.Add(this.tbNewLowFuelWarningLevel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "LowFuelWarningLevelForm";
            this.Text = "Low Fuel Warning Level";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.LowFuelWarningLevelForm_Closing);
            this.Load += new System.EventHandler(this.LowFuelWarningLevelForm_Load);
            this.Controls.SetChildIndex(this.btnApply, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.tbNewLowFuelWarningLevel, 0);
            this.Controls.SetChildIndex(this.progressCtrl, 0);
            this.Controls.SetChildIndex(this.lblCurrentLowFuelWarningLevel, 0);
            this.Controls.SetChildIndex(this.lblFuelTankSizeAndLevelTxt, 0);
            this.Controls.SetChildIndex(this.lblFuelTankSizeAndLevel, 0);
            this.Controls.SetChildIndex(this.lblHelp, 0);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Stays 0 until a successful read. With 0, no entry passes the less-than-tank-size check
        /// in btnApply_Click, and Apply is disabled until then anyway.
        /// </summary>
        private ushort m_fuelTankSize = 0;

        #region Form closing/loading event handlers.
        /// <summary>
        /// Invoked when the form is Load()ed.
        /// </summary>
        private void LowFuelWarningLevelForm_Load(object sender, System.EventArgs e)
        {
            // Initialize the text.
            lblFuelTankSizeAndLevel.Text = string.Empty;
            // Blanked until the first read response fills them.
            lblCurrentLowFuelWarningLevel.Text = string.Empty;
            // Replaces the designer default of "1", so the box starts empty.
            tbNewLowFuelWarningLevel.Text = string.Empty;
            lblHelp.Text = string.Empty;

            // Disable the UI.
            UpdateUI( false );

            // Need to handle device write responses.
            m_device.FuelInformationResponse += new EventHandler<SGPlusDeviceFuelEventArgs>( m_device_FuelInformationResponse );
        }

        /// <summary>
        /// Invoked when the form is shown for the first time.
        /// </summary>
        protected override bool FormLoaded()
        {
            // Retrieve all data from the controller.
            return m_device.ReadFuelInformation();
        }

        /// <summary>
        /// Invoked when the form is closing.
        /// </summary>
        /// <param name="sender">Form object.</param>
        /// <param name="e">Event arguments.</param>
        private void LowFuelWarningLevelForm_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // Removes the subscription from the shared driver. Delegate equality matches the
            // handler even though this is a new instance.
            m_device.FuelInformationResponse -= new EventHandler<SGPlusDeviceFuelEventArgs>( m_device_FuelInformationResponse );
        }
        #endregion

        #region Form control event handlers.

        /// <summary>
        /// Invoked when the Apply button has been pressed.
        /// </summary>
        private void btnApply_Click( object sender, System.EventArgs e )
        {   
            try
            {
                // ushort.Parse throws FormatException for empty or non-numeric text and
                // OverflowException for values like "-1" or "70000". The catch below turns either
                // into the range message.
                ushort newLowFuelWarningLevel = ushort.Parse(tbNewLowFuelWarningLevel.Text);
                // The write is attempted only for values below the tank size. With a 50-gallon
                // tank, 49 is sent and 50 is rejected. If WriteLowFuelWarningLevel returns false,
                // the else branch shows the same range message.
                if (newLowFuelWarningLevel >= 0 && newLowFuelWarningLevel < m_fuelTankSize && m_device.WriteLowFuelWarningLevel(newLowFuelWarningLevel))
                {
                    // Input stays disabled until FuelInformationResponse reports the write's
                    // outcome.
                    UpdateUI(false);
                }
                else
                {
                    MsgBox.Error(string.Format("New {0} must be an integer greater than or equal to 0 and less than the fuel tank size {1}.", this.Text, m_fuelTankSize));
                }
            }
            catch (Exception)
            {
                // Reached for any exception from parsing or writing, with the same wording as the
                // range check.
                MsgBox.Error(string.Format("New {0} must be an integer greater than or equal to 0 and less than the fuel tank size {1}.", this.Text, m_fuelTankSize));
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
        private void m_device_FuelInformationResponse( object sender, SGPlusDeviceFuelEventArgs e )
        {
            // Update the UI.
            if (this.InvokeRequired)
            {
                // Queues this handler on the UI thread. On that pass InvokeRequired is false, so
                // the branches below run.
                this.BeginInvoke(new EventHandler<SGPlusDeviceFuelEventArgs>(m_device_FuelInformationResponse), new object[] { sender, e });
            }
            else if (e.Success)
            {
                // Only read responses update the tank size fields. A successful write response
                // just refreshes the warning level, clears the input and re-enables the UI.
                if (e.IsRead)
                {
                    // Read events-- update the current values.
                    if (true == e.FuelLevelSensorPresent)
                    {
                        // When a sensor is present, the label shows both values, e.g. "200 / 75
                        // gallons" for a 200-gallon tank holding 75.
                        lblFuelTankSizeAndLevelTxt.Text = "Fuel tank size / fuel level:";
                        lblFuelTankSizeAndLevel.Text = string.Format("{0} / {1} gallons", e.FuelTankSize, e.CurrentFuelLevel);
                    }
                    else
                    {
                        lblFuelTankSizeAndLevelTxt.Text = "Fuel tank size:";
                        lblFuelTankSizeAndLevel.Text = string.Format("{0} gallons", e.FuelTankSize);
                    }

                    // Saved for the Apply range check and the help text built below.
                    m_fuelTankSize = e.FuelTankSize;
                }
                // A level of 0 is shown as disabled, giving "DISABLED (0 gallons)". A level of 12
                // shows as "12 gallons".
                if (e.LowFuelWarningLevel == 0)
                {
                    lblCurrentLowFuelWarningLevel.Text = string.Format("DISABLED ({0} gallons)", e.LowFuelWarningLevel);
                }
                else
                {
                    lblCurrentLowFuelWarningLevel.Text = string.Format("{0} gallons", e.LowFuelWarningLevel);
                }

                // Clear the user input field
                tbNewLowFuelWarningLevel.Text = string.Empty;

                // Help
                lblHelp.Text = string.Format("Enter a new {0} between 0 and {1} and press {2} to store the new value in the controller. Enter 0 to disable {0}.", this.Text, m_fuelTankSize, btnApply.Text);

                // Enable the UI.
                UpdateUI(true);

            }
            else
            {
                // A failed read lets the user retry or close the form. The form also closes if the
                // retry request cannot be sent.
                if (e.IsRead)
                {
                    // Error return.
                    if (MsgBox.ErrorRetryCancel(string.Format("Failed to read {0} from the controller.", this.Text)))
                    {
                        // Attempt to read configuration again.
                        if (!m_device.ReadFuelInformation()) this.Close();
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
                    MsgBox.Error(string.Format("Failed to write new {0} to the controller.", this.Text));
                    // Re-enabling after a failed write keeps the entered value editable so the
                    // user can correct it and apply again.
                    UpdateUI(true);
                }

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
            // Apply and Close are disabled together, so the form cannot be closed while a write
            // response is pending.
            btnApply.Enabled = enabled;
            btnClose.Enabled = enabled;

            tbNewLowFuelWarningLevel.Enabled = enabled;

            // The help text is hidden while a request is outstanding and reappears once input is
            // allowed.
            lblHelp.Visible = enabled;
            // Moving focus to the input box lets the user type a new level right after each
            // response.
            if (enabled) tbNewLowFuelWarningLevel.Focus();
        }
        #endregion

    }
}
