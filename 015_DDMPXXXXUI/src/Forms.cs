/*
 * Opens the application's dialogs from static methods. Automatic operation builds a list of device
 * logs to download and passes it, with the module's device driver, to a shared transfer form. Each
 * of the other four methods creates its form on the first call, keeps it in a static field, and
 * shows that same instance modally on later calls.
 */
using DDCore;
using System.Windows.Forms;

namespace DDMPXXXXUI
{
    static class Forms
    {
        /// <summary>
        /// These fields keep each form for the life of the process. Reuse works because a form
        /// closed after ShowDialog is hidden, not disposed.
        /// </summary>
        private static ManualOperationForm      m_manualOperationForm; 
        private static TransferLogsForm         m_transferLogsForm; 
        private static TemperatureLogOptionsForm m_temperatureLogOptionsForm;
        static private ContainerSetupForm       m_containerSetupForm;

        public static void ShowAutomaticOperationForm() {
            CommonUI.DeviceLogCollection downloadList = new CommonUI.DeviceLogCollection();
            
            // Only the event log is limited to entries since trip start; the temperature and PTI
            // logs (the driver's third log) are requested with no filter.
            downloadList.Add(Interfaces.DeviceLogType.EventLog, Interfaces.DeviceLogFilter.FromTripStart);
            downloadList.Add(Interfaces.DeviceLogType.TemperatureLog);
            downloadList.Add(Interfaces.DeviceLogType.PTILog);

            CommonUI.Forms.ShowTransferringLogsForm(Module.DeviceDriver, downloadList);
        }

        public static void ShowManualOperationForm()  {
            // Creating the form only on the first call means its state carries over between
            // openings.
            if(m_manualOperationForm == null) {
                m_manualOperationForm = new ManualOperationForm();
            }
            // ShowDialog blocks the caller until the user closes the form.
            m_manualOperationForm.ShowDialog();
        }
        
        public static void ShowTransferLogsForm() {
            if(m_transferLogsForm == null) {
                m_transferLogsForm = new TransferLogsForm();
            }
            m_transferLogsForm.ShowDialog();
        }

        public static void ShowTemperatureLogOptionsForm() {
            if(m_temperatureLogOptionsForm == null) {
                m_temperatureLogOptionsForm = new TemperatureLogOptionsForm();
            }
            m_temperatureLogOptionsForm.ShowDialog();
        }

        public static void ShowContainerSetupForm() {
            if(m_containerSetupForm == null) {
                m_containerSetupForm = new ContainerSetupForm();
            }
            m_containerSetupForm.ShowDialog();
        }     
    }
}
