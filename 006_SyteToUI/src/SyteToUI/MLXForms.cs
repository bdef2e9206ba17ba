/*
 * Opens the MLX screens. Automatic operation starts a log transfer at once. The manual operation,
 * container setup and transfer menus are created on first use and kept in static fields, so later
 * calls show the same instance again as a modal dialog.
 */
using System.IO.IsolatedStorage;
using System.Windows.Forms;
using Util;
using Interfaces;
using CommonUI;

namespace SyteToUI
{
    internal static class MLXForms
    {
        #region Private data members

        private static MLXManualOperationForm m_manualOperationForm = null;
        private static MLXContainerSetupForm m_containerSetupForm = null;
        private static MLXTransferAllInOneLogForm m_transferAllInOneLogForm = null;

        #endregion

        #region Internal methods

        public static void ShowAutomaticOperationForm()
        {
            // Requests only the all-in-one log from trip start, the same collection that the From
            // Trip Start button in MLXTransferAllInOneLogForm builds.
            DeviceLogCollection logs = new DeviceLogCollection();
            logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.FromTripStart);
            
            // Transfer logs from the trip start.
            Forms.ShowTransferringLogsForm(MLXModule.DeviceDriver, logs);
        }

        public static void ShowManualOperationForm()
        {
            // Created lazily. A form closed after ShowDialog is hidden rather than disposed, so
            // the cached instance can be shown again.
            if (m_manualOperationForm == null)
            {
                m_manualOperationForm = new MLXManualOperationForm();
            }
            m_manualOperationForm.ShowDialog();
        }

        public static void ShowContainerSetupForm()
        {
            if (m_containerSetupForm == null)
            {
                m_containerSetupForm = new MLXContainerSetupForm();
            }
            m_containerSetupForm.ShowDialog();
        }

        /// <summary>
        /// Shows the Transfer All In One Log Form.
        /// </summary>
        public static void ShowTransferAllInOneLogForm()
        {
            if (m_transferAllInOneLogForm == null)
            {
                m_transferAllInOneLogForm = new MLXTransferAllInOneLogForm();
            }
            m_transferAllInOneLogForm.ShowDialog();
        }

        #endregion
    }
}
