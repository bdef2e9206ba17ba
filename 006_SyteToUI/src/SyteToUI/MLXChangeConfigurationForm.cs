/*
 * Lets the user pick one of the device driver's configurations and write it to the controller,
 * then waits for the driver's response event before allowing more input. Load fills the list and
 * subscribes to that event, Apply sends the write and disables the buttons, and the response
 * handler re-enables them and either updates the selection or reports the failure. Closing removes
 * the subscription, so Load and Closing must stay paired for each showing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SyteTo;
using Util;
using CommonUI;
using Resources;

namespace SyteToUI
{
    /// <summary>
    /// Summary description for ChangeConfigurationForm.
    /// </summary>
    internal class MLXChangeConfigurationForm : BaseApplyCloseForm
    {
        /// <summary>
        /// Taken from MLXModule, whose driver is one static instance shared by every form, so a
        /// handler added to its event stays attached after this form closes unless it is removed.
        /// </summary>
        private readonly MLXDeviceDriver m_device;

        #region Designer components

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox lbConfigs;
        private CommonUI.ProgressCtrl progressCtrl1;
        private System.Windows.Forms.Label lblHelp;

        #endregion

        #region Constructors

        public MLXChangeConfigurationForm()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // Initialize device
            m_device = MLXModule.DeviceDriver;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The list is cleared first because Load can run again for a new showing. When the driver
        /// lists no configurations, nothing is selected, and the buttons start disabled either way.
        /// </summary>
        private void ChangeConfigurationForm_Load(object sender, EventArgs e)
        {
            // Populate List of available configurations
            lbConfigs.Items.Clear();
            foreach (MLXConfigItem config in m_device.MLXConfigurations)
            {
                lbConfigs.Items.Add(config);
            }

            // Select first configuration
            if (lbConfigs.Items.Count > 0) lbConfigs.SelectedIndex = 0;

            // Update UI
            UpdateUI(false);

            // Removed again in Closing; without that, a second showing would handle each response
            // twice.
            m_device.ChangeConfigurationResponse +=
               new EventHandler<MLXDeviceChangeConfigurationEventArgs>(m_device_ChangeConfigurationResponse);
        }

        /// <summary>
        /// Base-class hook that turns on the help text and the Apply and Close buttons that Load
        /// left disabled.
        /// </summary>
        protected override bool FormLoaded()
        {
            UpdateUI(true);
            lbConfigs.Focus();
            return true;
        }

        private void ChangeConfigurationForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_device.ChangeConfigurationResponse -=
                new EventHandler<MLXDeviceChangeConfigurationEventArgs>(m_device_ChangeConfigurationResponse);
        }

        /// <summary>
        /// The buttons are disabled only when the driver accepts the write, and they come back in
        /// the response handler. With no selection or a false return, the UI is left unchanged.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            // Write new configuration to logger
            if (lbConfigs.SelectedItem != null && m_device.WriteChangeConfiguration((MLXConfigItem)lbConfigs.SelectedItem))
            {
                UpdateUI(false);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_device_ChangeConfigurationResponse(object sender, MLXDeviceChangeConfigurationEventArgs e)
        {
            // The driver may raise the event on another thread; BeginInvoke reposts the same call
            // onto the UI thread without blocking the sender.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<MLXDeviceChangeConfigurationEventArgs>(m_device_ChangeConfigurationResponse), sender, e);
                return;
            }

            if (e.Success)
            {
                // Set current value in listbox
                if (e.IsWrite)
                {
                    // After a successful write, the list selects the item that the driver reports
                    // as written.
                    lbConfigs.SelectedItem = e.ConfigItem;
                }

                // proper UI on the form
                UpdateUI(true);
                lbConfigs.Focus();
            }
            else
            {
                // A failed read closes the form. A failed write shows an error and gives control
                // back so the user can choose again.
                if (e.IsRead)
                {
                    this.Close();
                }
                else
                {
                    MsgBox.Error("Failed to write new Configuration to the controller.");

                    // proper UI on the form
                    UpdateUI(true);
                    lbConfigs.Focus();
                }
            }
        }

        /// <summary>
        /// btnApply and btnClose are inherited from the base form.
        /// </summary>
        private void UpdateUI(bool enable)
        {
            lblHelp.Visible = enable;
            btnApply.Enabled = enable;
            btnClose.Enabled = enable;
        }

        #endregion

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
            this.lbConfigs = new System.Windows.Forms.ListBox();
            this.progressCtrl1 = new CommonUI.ProgressCtrl();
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
            // lbConfigs
            // 
            this.lbConfigs.Location = new System.Drawing.Point(5, 40);
            this.lbConfigs.Name = "lbConfigs";
            this.lbConfigs.Size = new System.Drawing.Size(230, 184);
            this.lbConfigs.TabIndex = 3;
            // 
            // progressCtrl1
            // 
            this.progressCtrl1.BackColor = System.Drawing.SystemColors.Window;
            this.progressCtrl1.Location = new System.Drawing.Point(3, 220);
            this.progressCtrl1.Name = "progressCtrl1";
            this.progressCtrl1.Size = new System.Drawing.Size(230, 40);
            this.progressCtrl1.TabIndex = 4;
            // 
            // lblHelp
            // 
            this.lblHelp.BackColor = System.Drawing.Color.Transparent;
            this.lblHelp.Location = new System.Drawing.Point(3, 220);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(230, 32);
            this.lblHelp.Text = "Use the up and down arrows to select a configuration.";
            // 
            // MLXChangeConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.lblHelp);
            this.Controls.Add(this.lbConfigs);
            this.Controls.Add(this.progressCtrl1);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "MLXChangeConfigurationForm";
            this.Text = "Change Configuration";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ChangeConfigurationForm_Closing);
            this.Load += new System.EventHandler(this.ChangeConfigurationForm_Load);
            this.Controls.SetChildIndex(this.progressCtrl1, 0);
            this.Controls.SetChildIndex(this.lbConfigs, 0);
            this.Controls.SetChildIndex(this.btnApply, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.lblHelp, 0);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
