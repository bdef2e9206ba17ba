using System;
using System.Windows.Forms;
using CommonUI;
using SolvaBex;

namespace SolvaBexUI
{
	/// <summary>
	/// Form for configuring a genset's fuel tank size.
	/// </summary>
	internal partial class FuelTankSizeForm : CommonUI.BaseApplyCloseForm
	{
		#region Private members

		/// <summary>
		/// The driver is shared through Module, so handlers attached here must be detached on close
		/// or they keep firing into a closed form.
		/// </summary>
		private readonly SGPlusDeviceDriver m_device;

		#endregion

		#region Constructor

		/// <summary>
		/// Class constructor.
		/// </summary>
		public FuelTankSizeForm()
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
		private void FuelTankSizeForm_Load(object sender, EventArgs e)
		{
			this.lblHelp.Text = string.Format(
				"Use the arrow keys to select a new {0} and press {1} to store the new value in the controller.",
				this.Text, this.btnApply.Text);

			this.lblCurrent.Text = string.Empty;

			this.lbNewFuelTankSize.Items.Clear();
			foreach (ushort fuelTankSize in m_device.FuelTankSizes)
				this.lbNewFuelTankSize.Items.Add(string.Format("{0} gallons", fuelTankSize));

			this.UpdateUI(false);
			m_device.FuelInformationResponse += new EventHandler<SGPlusDeviceFuelEventArgs>(this.m_device_FuelInformationResponse);
		}

		/// <summary>
		/// Called when the form has been loaded.
		/// </summary>
		/// <returns>True if the operation is completed successfully, false otherwise.</returns>
		protected override bool FormLoaded()
		{
			return m_device.ReadFuelInformation();
		}

		/// <summary>
		/// Called when the form is closed.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void FuelTankSizeForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_device.FuelInformationResponse -= new EventHandler<SGPlusDeviceFuelEventArgs>(this.m_device_FuelInformationResponse);
		}

		/// <summary>
		/// Called when the apply button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnApply_Click(object sender, EventArgs e)
		{
			// Both bounds are checked because the list entries are built from FuelTankSizes at
			// load time; an index outside that array must never reach the write.
			if ((this.lbNewFuelTankSize.SelectedIndex >= 0) &&
				(this.lbNewFuelTankSize.SelectedIndex < m_device.FuelTankSizes.Length) &&
				m_device.WriteFuelTankSize(m_device.FuelTankSizes[this.lbNewFuelTankSize.SelectedIndex]))
			{
				// A successful write request only starts the operation, so the UI stays locked
				// until FuelInformationResponse reports the result.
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
		/// Called when the new fuel tank size selection changes.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void lbNewFuelTankSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateUI();
		}

		/// <summary>
		/// Called when the fuel information is received.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void m_device_FuelInformationResponse(object sender, SGPlusDeviceFuelEventArgs e)
		{
			// The driver can raise its response on another thread; controls may only be touched on
			// the UI thread, so the call is re-posted there with the same arguments.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler<SGPlusDeviceFuelEventArgs>(this.m_device_FuelInformationResponse), new object[] { sender, e });
				return;
			}

			if (e.Success)
			{
				// The fuel level is shown only when a sensor is present and readable; otherwise
				// only the tank size is shown.
				if (e.FuelLevelSensorPresent && (e.CurrentFuelLevelSensorState != FuelLevelSensorStates.NOT_READABLE))
				{
					this.lblCurrentTxt.Text = "Current fuel tank size / fuel level:";

					string strFuelLevel = e.CurrentFuelLevel + " gallons";
					// Any state other than SENSOR_OK replaces the numeric level with a state text.
					if (e.CurrentFuelLevelSensorState != FuelLevelSensorStates.SENSOR_OK)
						strFuelLevel = this.FuelLevelSensorStateTexts(e.CurrentFuelLevelSensorState);

					this.lblCurrent.Text = string.Format("{0} / {1}", e.FuelTankSize, strFuelLevel);
				}
				else
				{
					this.lblCurrentTxt.Text = "Current fuel tank size:";
					this.lblCurrent.Text = string.Format("{0} gallons", e.FuelTankSize);
				}

				// Clearing the selection first leaves nothing selected when the reported size is
				// not in FuelTankSizes.
				this.lbNewFuelTankSize.SelectedIndex = -1;

				// Select current fuel tank size.
				for (int i = 0; i < m_device.FuelTankSizes.Length; ++i)
				{
					if (e.FuelTankSize == m_device.FuelTankSizes[i])
					{
						// Highlight current fuel tank size.
						this.lbNewFuelTankSize.SelectedIndex = i;

						// Exit loop.
						break;
					}
				}

				// The selection changes above call UpdateUI with the old enabled state, so the UI
				// is enabled explicitly once the list reflects the device.
				this.UpdateUI(true);
			}
			else if (e.IsRead)
			{
				// On Retry the read is reissued; the form closes if the request cannot be started
				// or the user cancels.
				if (Util.MsgBox.ErrorRetryCancel(string.Format("Failed to read {0} from the controller.", this.Text)))
				{
					if (!m_device.ReadFuelInformation())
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
				// After a failed write the controls are re-enabled so another size can be chosen.
				this.UpdateUI(true);
			}
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Returns a text for the given fuel level sensor state.
		/// </summary>
		/// <param name="state">The fuel level sensor state.</param>
		/// <returns>A text for the given fuel level sensor state.</returns>
		private string FuelLevelSensorStateTexts(FuelLevelSensorStates state)
		{
			switch (state)
			{
				case FuelLevelSensorStates.NOT_READABLE:
					return "Not readable";
				case FuelLevelSensorStates.SENSOR_INIT:
					return "Sensor init";
				case FuelLevelSensorStates.SENSOR_N_A:
					return "Sensor not applied";
				case FuelLevelSensorStates.SENSOR_ERROR:
					return "Sensor error";
				case FuelLevelSensorStates.SENSOR_OPEN:
					return "Sensor open";
				case FuelLevelSensorStates.SENSOR_SHORT:
					return "Sensor short";
				case FuelLevelSensorStates.SENSOR_ABOVE:
					return "Sensor above max";
				case FuelLevelSensorStates.SENSOR_BELOW:
					return "Sensor below min";
				case FuelLevelSensorStates.SENSOR_ABOVE_MAX_VALUE:
					return "Sensor value above max";
				// Unlisted states, including SENSOR_OK, give an empty text.
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Updates UI elements.
		/// </summary>
		private void UpdateUI()
		{
			// Keeps the current enabled state, taken from btnClose, and only refreshes btnApply
			// for the new selection.
			this.UpdateUI(this.btnClose.Enabled);
		}

		/// <summary>
		/// Updates UI elements.
		/// </summary>
		/// <param name="enabled">Wheter the UI elements should be enabled or not.</param>
		private void UpdateUI(bool enabled)
		{
			// Apply needs both an enabled UI and a selected size.
			this.btnApply.Enabled = enabled && (this.lbNewFuelTankSize.SelectedIndex >= 0);
			this.btnClose.Enabled = enabled;
			this.lbNewFuelTankSize.Enabled = enabled;
			this.lblHelp.Visible = enabled;

			if (enabled)
				this.lbNewFuelTankSize.Focus();
		}

		#endregion
	}
}
