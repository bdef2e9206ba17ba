using System.Windows.Forms;

using Interfaces;

namespace DDMPXXXXUI {
	/// <summary>
	/// Device Driver Module for Screen Display
	/// </summary>
	public sealed class Module : Common.DeviceDriverModule {
		/// <summary>
		/// Static, so every Module instance and every form in this assembly share one driver.
		/// </summary>
		private static readonly DDMPXXXX.MPXXXXDeviceDriver m_deviceDriver = new DDMPXXXX.MPXXXXDeviceDriver();

		public Module() : base( m_deviceDriver ) {}

		internal static DDMPXXXX.MPXXXXDeviceDriver DeviceDriver {
			get { return m_deviceDriver; }
		}

		/// <summary>
		/// Controller Names Supported by this Device Driver.
		/// Model Names should be separated by a ','
		/// </summary>
		public override string ControllerNames {
			// A single name, so no comma separator is needed.
			get { return "Thermo King MP-XXXX"; }
		}

		/// <summary>
		/// Show Automatic Operation Form.
		/// </summary>
		public override void ShowAutomaticOperationForm() {
			Forms.ShowAutomaticOperationForm();
		}

		/// <summary>
		/// Show Manual Operation Form
		/// </summary>
		public override void ShowManualOperationForm() {
			Forms.ShowManualOperationForm();
		}
	}
}
