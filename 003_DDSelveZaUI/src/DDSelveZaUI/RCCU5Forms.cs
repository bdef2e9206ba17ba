/*
 * Opens the RCCU5 dialogs. Automatic operation goes straight to transferring logs. The
 * manual-operation, container-setup and log-transfer menus are each built once, stored in a static
 * field and reshown with ShowDialog. The manual-operation form calls back into this class for the
 * other two menus.
 */
using CommonUI;
using Interfaces;

namespace DDSelveZaUI
{
	internal static class RCCU5Forms
	{
		#region Methods

		/// <summary>
		/// Automatic operation skips the menus and transfers the all-in-one log from trip start right
		/// away.
		/// </summary>
		public static void ShowAutomaticOperationForm()
		{
			DeviceLogCollection logs = new DeviceLogCollection();
			logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.FromTripStart);

			Forms.ShowTransferringLogsForm(RCCU5Module.DeviceDriver, logs);
		}

		public static void ShowManualOperationForm()
		{
			// Because the form is reused, any control state left from an earlier visit is still
			// there the next time it opens.
			if (m_manualOperationForm == null)
			{
                m_manualOperationForm = new RCCU5ManualOperationForm();
			}

			m_manualOperationForm.ShowDialog();
		}

        public static void ShowContainerSetupForm()
        {
            if (m_containerSetupForm == null)
            {
                m_containerSetupForm = new RCCU5ContainerSetupForm();
            }
            m_containerSetupForm.ShowDialog();
        }

		public static void ShowTransferAllInOneLogForm()
		{
			if (m_transferAllInOneLogForm == null)
				m_transferAllInOneLogForm = new RCCU5TransferAllInOneLogForm();

			m_transferAllInOneLogForm.ShowDialog();
		}

		#endregion Methods

		#region Fields

		/// <summary>
		/// These fields are filled on first use and never cleared, so each form lives as long as
		/// the program.
		/// </summary>
		private static RCCU5ManualOperationForm m_manualOperationForm;
		private static RCCU5ContainerSetupForm m_containerSetupForm;
		private static RCCU5TransferAllInOneLogForm m_transferAllInOneLogForm;

        #endregion Fields
	}
}
