using System;
using System.Windows.Forms;

namespace SolvaBexUI
{
	/// <summary>
	/// Form for configuring a genset's unit serial.
	/// </summary>
	internal partial class UnitSerialForm : CommonUI.BaseApplyCloseForm
	{
		/// <summary>
		/// Also the text box MaxLength set at load, so no longer input can be typed.
		/// </summary>
		private const int UNIT_SERIAL_LENGTH = 10;

		#region Private members

		private readonly SolvaBex.SGPlusDeviceDriver m_device;

		#endregion

		#region Constructor

		/// <summary>
		/// Class constructor.
		/// </summary>
		public UnitSerialForm()
		{
			this.InitializeComponent();
			m_device = Module.DeviceDriver;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Called when the form is loaded.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void UnitSerialForm_Load(object sender, EventArgs e)
		{
			this.lblCurrentUnitSerial.Text = string.Empty;
			this.tbNewUnitSerial.Text = string.Empty;
			// Set here so it overrides the MaxLength given by the designer.
			this.tbNewUnitSerial.MaxLength = UNIT_SERIAL_LENGTH;

			this.lblHelp.Text = string.Format(
				"Enter new {0} and press {1} to store the new {0} in the controller. " +
				"{0} must be {2} characters long. Valid characters are A-Z and 0-9.", this.Text, this.btnApply.Text, UNIT_SERIAL_LENGTH);

			this.UpdateUI(false);
			m_device.UnitSerialResponse += new EventHandler<SolvaBex.SGPlusDeviceUnitSerialEventArgs>(this.m_device_UnitSerialResponse);
		}

		/// <summary>
		/// Called when the form has been loaded.
		/// </summary>
		/// <returns>True if the operation is completed successfully, false otherwise.</returns>
		protected override bool FormLoaded()
		{
			return m_device.ReadUnitSerial();
		}

		/// <summary>
		/// Called when the form is closed.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void UnitSerialForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_device.UnitSerialResponse -= new EventHandler<SolvaBex.SGPlusDeviceUnitSerialEventArgs>(this.m_device_UnitSerialResponse);
		}

		/// <summary>
		/// Called when the apply button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnApply_Click(object sender, EventArgs e)
		{
			// The serial is written as typed; tbNewUnitSerial_TextChanged only enables Apply for a
			// valid, full-length, upper case serial.
			if (m_device.WriteUnitSerial(this.tbNewUnitSerial.Text))
			{
				this.UpdateUI(false);
			}
		}

		/// <summary>
		/// Called when the close button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Called when the new unit serial text changes.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void tbNewUnitSerial_TextChanged(object sender, EventArgs e)
		{
			bool valid = false;
			// Setting Text resets the caret, so its position is saved and restored to keep typing
			// in place.
			int selection = this.tbNewUnitSerial.SelectionStart;
			// Converting to upper case lets lower case letters pass the A-Z check; setting Text
			// raises this handler again, which then finds the text unchanged.
			this.tbNewUnitSerial.Text = this.tbNewUnitSerial.Text.ToUpper();
			this.tbNewUnitSerial.Select(selection, 0);

			// An empty box is not an error: Apply stays disabled and no validation message is
			// shown.
			if (this.tbNewUnitSerial.Text.Length > 0)
			{
				// Check unit serial is exactly 10 characters long.
				valid = (this.tbNewUnitSerial.Text.Length == UNIT_SERIAL_LENGTH);

				// Verify that only A-Z and 0-9 are used in the unit serial.
				this.lblValidation.Visible = false;
				foreach (char ch in this.tbNewUnitSerial.Text.ToCharArray())
				{
					// A character passes if it is a digit or an upper case letter; the first other
					// character stops the scan and is named in the message.
					if (ch < '0' || ch > '9')
					{
						if (ch < 'A' || ch > 'Z')
						{
							valid = false;
							this.lblValidation.Text = string.Format("'{0}' is not a valid {1} character.", ch, this.Text);
							this.lblValidation.Visible = true;
							break;
						}
					}
				}
			}
			else
			{
				this.lblValidation.Visible = false;
			}

			this.lblHelp.Visible = !this.lblValidation.Visible;
			// Apply is enabled only while no device operation is pending, which btnClose.Enabled
			// indicates.
			this.btnApply.Enabled = (this.btnClose.Enabled && valid);
		}

		/// <summary>
		/// Called when the unit serial is received.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void m_device_UnitSerialResponse(object sender, SolvaBex.SGPlusDeviceUnitSerialEventArgs e)
		{
			// The response may arrive on a driver thread, so it is re-posted to the UI thread
			// before touching controls.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler<SolvaBex.SGPlusDeviceUnitSerialEventArgs>(this.m_device_UnitSerialResponse), new object[] { sender, e });
				return;
			}

			if (e.Success)
			{
				this.lblCurrentUnitSerial.Text = e.UnitSerial;
				this.tbNewUnitSerial.Text = string.Empty;
				this.UpdateUI(true);
				this.tbNewUnitSerial.Focus();
			}
			else if (e.IsRead)
			{
				// On Retry the read is reissued; the form closes if the request fails to start or
				// the user cancels.
				if (Util.MsgBox.ErrorRetryCancel(string.Format("Failed to read {0} from the controller.", this.Text)))
				{
					if (!m_device.ReadUnitSerial())
						this.Close();
				}
				else
				{
					this.Close();
				}
			}
			else
			{
				Util.MsgBox.Error(string.Format("Failed to write new {0} to the controller.", this.Text));
				this.UpdateUI(true);
				this.tbNewUnitSerial.Focus();
				this.tbNewUnitSerial.SelectAll();
			}
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Updates UI elements.
		/// </summary>
		/// <param name="enabled">Wheter the UI elements should be enabled or not.</param>
		private void UpdateUI(bool enabled)
		{
			this.tbNewUnitSerial.Enabled = enabled;
			this.btnClose.Enabled = enabled;

			// Enabling re-runs the text check so Apply, help and validation text match the current
			// input.
			if (enabled)
				this.tbNewUnitSerial_TextChanged(this, EventArgs.Empty);
			else
			{
				this.btnApply.Enabled = false;
				this.lblHelp.Visible = false;
				this.lblValidation.Visible = false;
			}
		}

		#endregion
	}
}
