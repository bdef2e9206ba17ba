/*
 * Static entry points open the device's top-level screens. Automatic operation starts a log
 * transfer. The two menus are created once, cached in static fields and shown modally again on
 * each call.
 */
using System.Windows.Forms;
using CommonUI;
using Interfaces;

namespace BELLETROUI {
	internal static class Forms {

		private static ManualOperationForm m_manualOperationForm;
		private static ContainerSetupForm m_containerSetupForm;

		public static void ShowAutomaticOperationForm() {
			var deviceLogs = new DeviceLogCollection();
            // Only the all-in-one log from trip start is requested; other log types are not transferred.
            deviceLogs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.FromTripStart);
			CommonUI.Forms.ShowTransferringLogsForm(Module.DeviceDriver, deviceLogs);
		}

		public static void ShowManualOperationForm() {
			// A form closed after ShowDialog is hidden rather than disposed, so the cached
			// instance can be reopened.
			if (m_manualOperationForm == null) {
				m_manualOperationForm = new ManualOperationForm();
			}
			m_manualOperationForm.ShowDialog();
		}

		public static void ShowContainerSetupForm() {
			if (m_containerSetupForm == null) {
				m_containerSetupForm = new ContainerSetupForm();
			}
			m_containerSetupForm.ShowDialog();
		}
	}
}
