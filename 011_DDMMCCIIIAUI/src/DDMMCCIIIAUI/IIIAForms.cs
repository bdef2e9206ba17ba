/*
 * Opens the driver's operation screens: automatic mode transfers every log type at once, while
 * manual mode reuses one lazily built menu form.
 */
using System.Windows.Forms;
using CommonUI;

namespace DDMMCCIIIAUI
{
	internal static class IIIAForms
	{
		private static IIAManualOperationForm m_manualOperationForm;

		public static void ShowAutomaticOperationForm()
		{
			// Temperature, event and PTI logs are queued in this order and passed as one
			// collection.
			DeviceLogCollection deviceLogsToTransfer = new DeviceLogCollection();
			deviceLogsToTransfer.Add(Interfaces.DeviceLogType.TemperatureLog);
			deviceLogsToTransfer.Add(Interfaces.DeviceLogType.EventLog);
			deviceLogsToTransfer.Add(Interfaces.DeviceLogType.PTILog);

			CommonUI.Forms.ShowTransferringLogsForm(IIIAModule.DeviceDriver, deviceLogsToTransfer);
		}

		public static void ShowManualOperationForm()
		{
			if(m_manualOperationForm == null)
				m_manualOperationForm = new IIAManualOperationForm();

			m_manualOperationForm.ShowDialog();
		}
	}
}
