using System;
using System.Windows.Forms;

namespace SolvaBexUI
{
	/// <summary>
	/// Form for genset setup.
	/// </summary>
	internal partial class GensetSetupForm : CommonUI.BaseForm
	{
		#region Constructor

		/// <summary>
		/// Class constructor.
		/// </summary>
		public GensetSetupForm()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Called when the Unit Serial button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnUnitSerial_Click(object sender, EventArgs e)
		{
			// Each button opens its screen through Forms; this menu holds no device state of its
			// own.
			Forms.ShowUnitSerialForm();
		}

		/// <summary>
		/// Called when the hour meter button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnHourMeter_Click(object sender, EventArgs e)
		{
			Forms.ShowHourMeterForm();
		}

		/// <summary>
		/// Called when the fuel tank size button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnFuelTankSize_Click(object sender, EventArgs e)
		{
			Forms.ShowFuelTankSizeForm();
		}

		/// <summary>
		/// Called when the low fuel warning level button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnLowFuelWarningLevel_Click(object sender, EventArgs e)
		{
			Forms.ShowLowFuelWarningLevelForm();
		}

		/// <summary>
		/// Called when the options button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnOptions_Click(object sender, EventArgs e)
		{
			Forms.ShowOptionsForm();
		}

		/// <summary>
		/// Called when the back button is clicked.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The event data.</param>
		private void btnBack_Click(object sender, EventArgs e)
		{
			// Back closes only this menu and returns to the screen that opened it.
			this.Close();
		}

		#endregion
	}
}
