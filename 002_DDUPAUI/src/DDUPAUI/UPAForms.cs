/*
 * Opens the driver's two operation screens. The automatic one starts a temperature log transfer
 * straight away, while the manual one shows a menu form that is created once and reused.
 */
using CommonUI;
using DDCore;
using Definitions;
using Interfaces;

namespace DDUPAUI
{
    #region Internal Classes

    internal static class UPAForms
    {
        public static void ShowAutomaticOperationForm()
        {
            var deviceLog = new DeviceLogCollection();
            deviceLog.Add(DeviceLogType.TemperatureLog, DeviceLogFilter.Empty);
            Forms.ShowTransferringLogsForm(UPAModule.DeviceDriver, deviceLog);
        }

        public static void ShowManualOperationForm()
        {
            if (m_manualOperationForm == null)
            {
                // The form is created only on the first call and kept in a static field, so later
                // calls show the same instance again, with whatever state it kept.
                m_manualOperationForm = new UPAManualOperationForm();
            }
            m_manualOperationForm.ShowDialog();
        }

        private static UPAManualOperationForm m_manualOperationForm;
    }

    #endregion
}
