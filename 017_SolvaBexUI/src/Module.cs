using System.Windows.Forms;

using Common;
using SolvaBex;
using Resources;
using Interfaces;
using CommonUI;
using DDCore;

namespace SolvaBexUI
{
    /// <summary>
    /// UI module for the SG+ device driver.
    /// </summary>
    public sealed class Module : DeviceDriverModule
    {
        /// <summary>
        /// Device driver module constructor.
        /// </summary>
        public Module()
            : base( m_deviceDriver )
        {
        }

        /// <summary>
        /// Retrieve the device driver object.
        /// </summary>
        internal static SGPlusDeviceDriver DeviceDriver
        {
            // Every form of this module uses this one instance, so event handlers added by a form
            // stay attached until that form removes them.
            get { return m_deviceDriver; }
        }

        /// <summary>
        /// Retrieve the controller names.
        /// </summary>
        public override string ControllerNames
        {
            // Text shown to identify the controllers this module supports.
            get { return "Thermo King SG+"; }
        }

        /// <summary>
        /// Display automatic operation form
        /// </summary>
        public override void ShowAutomaticOperationForm()
        {
            // Delegates to the shared Forms helper; this module keeps no form state of its own.
            Forms.ShowAutomaticOperationForm();
        }

        /// <summary>
        /// Display manual operation form
        /// </summary>
        public override void ShowManualOperationForm()
        {
            // Same delegation as the automatic operation form.
            Forms.ShowManualOperationForm();
        }


        /// <summary>
        /// Reference to the device driver object for interacting with the devices
        /// </summary>
        private static readonly SGPlusDeviceDriver m_deviceDriver = new SGPlusDeviceDriver();
    }
}
