/*
 * Registers one shared IIIA device driver and routes both operation forms to IIIAForms.
 */
using DDMMCCIIIA;
using DDCore;
using Common;

namespace DDMMCCIIIAUI
{
	public sealed class IIIAModule : DeviceDriverModule
	{
		/// <summary>
		/// Static initializers run before any constructor, so every instance passes the base the
		/// same driver.
		/// </summary>
		public IIIAModule() : base(m_deviceDriver) { }

		internal static IIIADeviceDriver DeviceDriver { get { return m_deviceDriver; } }
		public override string ControllerNames { get { return "Mitsubishi MMCC IIIA"; } }
		public override void ShowAutomaticOperationForm() { IIIAForms.ShowAutomaticOperationForm(); }
		public override void ShowManualOperationForm() { IIIAForms.ShowManualOperationForm(); }

		private static readonly IIIADeviceDriver m_deviceDriver = new IIIADeviceDriver();
	}
}
