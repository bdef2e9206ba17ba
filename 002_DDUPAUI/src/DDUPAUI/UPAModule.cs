/*
 * Plugs the UPA driver into the module base class and forwards both screen requests to UPAForms.
 * One static driver instance serves every module instance and also the forms, which reach it
 * through DeviceDriver.
 */
using Common;
using DDCore;
using DDUPA;

namespace DDUPAUI
{
    public sealed class UPAModule : DeviceDriverModule
    {
        #region Construction and Destruction

        /// <summary>
        /// The static field is initialized before any instance constructor runs, so the base class
        /// receives the ready shared driver.
        /// </summary>
        public UPAModule()
            : base(m_deviceDriver)
        {
        }

        #endregion

        #region Public Methods and Operators

        public override void ShowAutomaticOperationForm()
        {
            UPAForms.ShowAutomaticOperationForm();
        }

        public override void ShowManualOperationForm()
        {
            UPAForms.ShowManualOperationForm();
        }

        #endregion

        #region Properties

        internal static UPADeviceDriver DeviceDriver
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
                return "Thermo King uP / uP-A";
            }
        }

        private static readonly UPADeviceDriver m_deviceDriver = new UPADeviceDriver();

        #endregion
    }
}
