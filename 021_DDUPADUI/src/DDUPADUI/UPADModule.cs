/*
 * Connects the device to the common module base. One static driver is handed to the base
 * constructor and to the forms, and form requests are passed to UPADForms.
 */
using Interfaces;
using Definitions;
namespace DDUPADUI
{
  // Exported class.
  public sealed class UPADModule : Common.DeviceDriverModule
  {
		/// <summary>
		/// Static, so every UPADModule instance and every form uses the same driver object.
		/// </summary>
		private static readonly TORROMEX.UPADDeviceDriver m_deviceDriver = new TORROMEX.UPADDeviceDriver();

		public UPADModule() : base(m_deviceDriver)
		{ }

		internal static TORROMEX.UPADDeviceDriver DeviceDriver
		{
			get
			{
				return m_deviceDriver;
			}
		}

		public override string ControllerNames
		{
			get
			{
				return "Thermo King uP-A+ / uP-D";
			}
		}

		public override void ShowAutomaticOperationForm()
		{
			UPADForms.ShowAutomaticOperationForm();
		}

		public override void ShowManualOperationForm()
		{
			UPADForms.ShowManualOperationForm();
		}
  }
}
