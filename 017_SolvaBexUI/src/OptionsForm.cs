/*
 * Reads and writes two controller options, fuel level sensor and throttle solenoid, through the
 * SG+ device driver. Load fills the choice lists, disables the controls and subscribes to
 * OptionsResponse. FormLoaded then starts a read. Results arrive only through that event: the
 * handler moves itself onto the UI thread, shows the current values, preselects them and enables
 * editing. Apply writes the selection and disables the controls until the next response. A failed
 * read offers retry or closes the form, and a failed write reports an error and re-enables
 * editing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CommonUI;
using SolvaBex;
using Interfaces;
using Util;

namespace SolvaBexUI
{
   internal class OptionsForm : BaseApplyCloseForm
   {
      /// <summary>
      /// Taken from Module once at construction; the same driver both performs reads and writes and
      /// raises OptionsResponse.
      /// </summary>
      private readonly SolvaBex.SGPlusDeviceDriver m_device;
      private System.ComponentModel.IContainer components;

      /////////////////////////////////////////////////////////////////////////

      public OptionsForm()
      {
         InitializeComponent();

         m_device = Module.DeviceDriver;
      }

      /////////////////////////////////////////////////////////////////////////

      private void OptionsForm_Load(object sender, EventArgs e)
      {
         // Item order is part of the protocol mapping: index 0 (ON or YES) is what Apply sends as
         // true and what the response handler selects for a present option.
         cbFuelLevelSensor.Items.Clear();
         cbFuelLevelSensor.Items.Add("ON");
         cbFuelLevelSensor.Items.Add("OFF");

         cbThrottleSolenoid.Items.Clear();
         cbThrottleSolenoid.Items.Add("YES");
         cbThrottleSolenoid.Items.Add("NO");

         lblFuelLevelSensor.Text = string.Empty;
         lblThrottleSolenoid.Text = string.Empty;
         lblHelp.Text = string.Empty;

         // Controls stay disabled until the first successful response arrives.
         UpdateUI(false);

         m_device.OptionsResponse += new EventHandler<SGPlusDeviceOptionsEventArgs>(m_device_OptionsResponse);
      }

      /// <summary>
      /// The result of starting the read is passed to the base class unchanged.
      /// </summary>
      protected override bool FormLoaded()
      {
         return m_device.ReadOptions();
      }

      private void OptionsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         // Removing a fresh delegate works because delegates compare equal when their target and
         // method match.
         m_device.OptionsResponse -= new EventHandler<SGPlusDeviceOptionsEventArgs>(m_device_OptionsResponse);
      }

      private void btnApply_Click(object sender, EventArgs e)
      {
         // Selected index 0 maps to true and any other index to false. On success the controls
         // stay disabled until the write response re-enables them; if the write cannot start, they
         // are left enabled.
         if (m_device.WriteOptions(cbFuelLevelSensor.SelectedIndex == 0, cbThrottleSolenoid.SelectedIndex == 0))
         {
            UpdateUI(false);
         }
      }

      private void btnClose_Click(object sender, EventArgs e)
      {
         this.Close();
      }

      private void m_device_OptionsResponse(object sender, SGPlusDeviceOptionsEventArgs e)
      {
         // The event may be raised off the UI thread; BeginInvoke reposts the same call to the UI
         // thread, where InvokeRequired is false and a branch below runs.
         if (this.InvokeRequired)
         {
            this.BeginInvoke(new EventHandler<SGPlusDeviceOptionsEventArgs>(m_device_OptionsResponse), sender, e);
         }
         else if (e.Success)
         {
            lblFuelLevelSensor.Text = (e.FuelLevelSensorPresent ? "ON" : "OFF");
            lblThrottleSolenoid.Text = (e.ThrottleSolenoidPresent ? "YES" : "NO");

            // For example, a sensor reported present selects index 0, "ON", matching the label
            // above.
            cbFuelLevelSensor.SelectedIndex = (e.FuelLevelSensorPresent ? 0 : 1);
            cbThrottleSolenoid.SelectedIndex = (e.ThrottleSolenoidPresent ? 0 : 1);

            lblHelp.Text = string.Format("Use the arrow keys to select new options and the tab key to switch between options. Press {0} to store the new options in the controller.", btnApply.Text);

            UpdateUI(true);
         }
         else if (e.IsRead)
         {
            if (MsgBox.ErrorRetryCancel(string.Format("Failed to read {0} from the controller.", this.Text)))
            {
               // Retry only reissues the request; if even that cannot start, the form closes.
               if (!m_device.ReadOptions())
               {
                  this.Close();
               }
            }
            else
            {
               this.Close();
            }
         }
         else
         {
            // Editing is re-enabled with the user's selection kept, so Apply can be pressed again.
            MsgBox.Error(string.Format("Failed to write new {0} to the controller.", this.Text));

            UpdateUI(true);
         }
      }

      /// <summary>
      /// With false, Close is disabled as well, so while a request is pending the form can't be
      /// closed by its buttons.
      /// </summary>
      private void UpdateUI(bool enabled)
      {
         btnApply.Enabled = enabled;
         btnClose.Enabled = enabled;
         cbFuelLevelSensor.Enabled = enabled;
         cbThrottleSolenoid.Enabled = enabled;
         lblHelp.Visible = enabled;

         if (enabled)
         {
            // Focus on the first list lets the arrow keys change it at once, as the help text
            // says.
            cbFuelLevelSensor.Focus();
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         this.label2 = new System.Windows.Forms.Label();
         this.progressCtrl = new CommonUI.ProgressCtrl();
         this.lblFuelLevelSensorTxt = new System.Windows.Forms.Label();
         this.lblCurrentOptionsTxt = new System.Windows.Forms.Label();
         this.lblHelp = new System.Windows.Forms.Label();
         this.lblThrottleSolenoidTxt = new System.Windows.Forms.Label();
         this.label1 = new System.Windows.Forms.Label();
         this.label3 = new System.Windows.Forms.Label();
         this.cbThrottleSolenoid = new System.Windows.Forms.ComboBox();
         this.cbFuelLevelSensor = new System.Windows.Forms.ComboBox();
         this.lblFuelLevelSensor = new System.Windows.Forms.Label();
         this.lblThrottleSolenoid = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // btnApply
         // 
         this.btnApply.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
         this.btnApply.TabIndex = 3;
         this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
         // 
         // btnClose
         // 
         this.btnClose.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
         this.btnClose.TabIndex = 4;
         this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
         // 
         // label2
         // 
         this.label2.BackColor = System.Drawing.Color.Transparent;
         this.label2.Location = new System.Drawing.Point(5, 118);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(230, 20);
         this.label2.Text = "New options:";
         // 
         // progressCtrl
         // 
         this.progressCtrl.BackColor = System.Drawing.Color.Transparent;
         this.progressCtrl.Location = new System.Drawing.Point(5, 220);
         this.progressCtrl.Name = "progressCtrl";
         this.progressCtrl.Size = new System.Drawing.Size(230, 40);
         this.progressCtrl.TabIndex = 2;
         // 
         // lblFuelLevelSensorTxt
         // 
         this.lblFuelLevelSensorTxt.BackColor = System.Drawing.SystemColors.Info;
         this.lblFuelLevelSensorTxt.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
         this.lblFuelLevelSensorTxt.Location = new System.Drawing.Point(5, 60);
         this.lblFuelLevelSensorTxt.Name = "lblFuelLevelSensorTxt";
         this.lblFuelLevelSensorTxt.Size = new System.Drawing.Size(230, 18);
         this.lblFuelLevelSensorTxt.Text = "Fuel sensor:";
         // 
         // lblCurrentOptionsTxt
         // 
         this.lblCurrentOptionsTxt.BackColor = System.Drawing.Color.Transparent;
         this.lblCurrentOptionsTxt.Location = new System.Drawing.Point(5, 40);
         this.lblCurrentOptionsTxt.Name = "lblCurrentOptionsTxt";
         this.lblCurrentOptionsTxt.Size = new System.Drawing.Size(200, 20);
         this.lblCurrentOptionsTxt.Text = "Current options:";
         // 
         // lblHelp
         // 
         this.lblHelp.Location = new System.Drawing.Point(5, 204);
         this.lblHelp.Name = "lblHelp";
         this.lblHelp.Size = new System.Drawing.Size(230, 60);
         this.lblHelp.Text = "lblHelp";
         // 
         // lblThrottleSolenoidTxt
         // 
         this.lblThrottleSolenoidTxt.BackColor = System.Drawing.SystemColors.Info;
         this.lblThrottleSolenoidTxt.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
         this.lblThrottleSolenoidTxt.Location = new System.Drawing.Point(5, 85);
         this.lblThrottleSolenoidTxt.Name = "lblThrottleSolenoidTxt";
         this.lblThrottleSolenoidTxt.Size = new System.Drawing.Size(230, 18);
         this.lblThrottleSolenoidTxt.Text = "Throttle solenoid:";
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(5, 142);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(121, 20);
         this.label1.Text = "Fuel sensor:";
         // 
         // label3
         // 
         this.label3.Location = new System.Drawing.Point(5, 171);
         this.label3.Name = "label3";
         this.label3.Size = new System.Drawing.Size(121, 20);
         this.label3.Text = "Throttle solenoid:";
         // 
         // cbThrottleSolenoid
         // 
         this.cbThrottleSolenoid.Location = new System.Drawing.Point(135, 167);
         this.cbThrottleSolenoid.Name = "cbThrottleSolenoid";
         this.cbThrottleSolenoid.Size = new System.Drawing.Size(100, 22);
         this.cbThrottleSolenoid.TabIndex = 1;
         // 
         // cbFuelLevelSensor
         // 
         this.cbFuelLevelSensor.Location = new System.Drawing.Point(135, 138);
         this.cbFuelLevelSensor.Name = "cbFuelLevelSensor";
         this.cbFuelLevelSensor.Size = new System.Drawing.Size(100, 22);
         this.cbFuelLevelSensor.TabIndex = 0;
         // 
         // lblFuelLevelSensor
         // 
         this.lblFuelLevelSensor.BackColor = System.Drawing.SystemColors.Info;
         this.lblFuelLevelSensor.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
         this.lblFuelLevelSensor.Location = new System.Drawing.Point(135, 60);
         this.lblFuelLevelSensor.Name = "lblFuelLevelSensor";
         this.lblFuelLevelSensor.Size = new System.Drawing.Size(70, 18);
         this.lblFuelLevelSensor.Text = "-";
         // 
         // lblThrottleSolenoid
         // 
         this.lblThrottleSolenoid.BackColor = System.Drawing.SystemColors.Info;
         this.lblThrottleSolenoid.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
         this.lblThrottleSolenoid.Location = new System.Drawing.Point(135, 85);
         this.lblThrottleSolenoid.Name = "lblThrottleSolenoid";
         this.lblThrottleSolenoid.Size = new System.Drawing.Size(70, 18);
         this.lblThrottleSolenoid.Text = "-";
         // 
         // OptionsForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
         this.ClientSize = new System.Drawing.Size(240, 320);
         this.Controls.Add(this.lblThrottleSolenoid);
         this.Controls.Add(this.lblFuelLevelSensor);
         this.Controls.Add(this.cbFuelLevelSensor);
         this.Controls.Add(this.cbThrottleSolenoid);
         this.Controls.Add(this.label3);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.lblThrottleSolenoidTxt);
         this.Controls.Add(this.lblHelp);
         this.Controls.Add(this.lblFuelLevelSensorTxt);
         this.Controls.Add(this.lblCurrentOptionsTxt);
         this.Controls.Add(this.progressCtrl);
         this.Controls.Add(this.label2);

         this.Location = new System.Drawing.Point(0, 0);
         this.Name = "OptionsForm";
         this.Text = "Options";
         this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
         this.Load += new System.EventHandler(this.OptionsForm_Load);
         this.Closing += new System.ComponentModel.CancelEventHandler(this.OptionsForm_Closing);

         this.Controls.SetChildIndex(this.btnApply, 0);
         this.Controls.SetChildIndex(this.btnClose, 0);
         this.Controls.SetChildIndex(this.label2, 0);
         this.Controls.SetChildIndex(this.progressCtrl, 0);
         this.Controls.SetChildIndex(this.lblCurrentOptionsTxt, 0);
         this.Controls.SetChildIndex(this.lblFuelLevelSensorTxt, 0);
         this.Controls.SetChildIndex(this.lblHelp, 0);
         this.Controls.SetChildIndex(this.lblThrottleSolenoidTxt, 0);
         this.Controls.SetChildIndex(this.label1, 0);
         this.Controls.SetChildIndex(this.label3, 0);
         this.Controls.SetChildIndex(this.cbThrottleSolenoid, 0);
         this.Controls.SetChildIndex(this.cbFuelLevelSensor, 0);
         this.Controls.SetChildIndex(this.lblFuelLevelSensor, 0);
         this.Controls.SetChildIndex(this.lblThrottleSolenoid, 0);

         this.ResumeLayout(false);

      }
      private System.Windows.Forms.Label label2;
      private CommonUI.ProgressCtrl progressCtrl;
      private System.Windows.Forms.Label lblFuelLevelSensorTxt;
      private System.Windows.Forms.Label lblCurrentOptionsTxt;
      private System.Windows.Forms.Label lblHelp;
      private System.Windows.Forms.Label lblThrottleSolenoidTxt;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.ComboBox cbThrottleSolenoid;
      private System.Windows.Forms.ComboBox cbFuelLevelSensor;
      private System.Windows.Forms.Label lblFuelLevelSensor;
      private System.Windows.Forms.Label lblThrottleSolenoid;
   }
}
