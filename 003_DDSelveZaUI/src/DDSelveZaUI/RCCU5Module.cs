/*
 * Plugs the RCCU5 driver into the common driver-module base. It passes one static driver to the
 * base constructor, exposes that driver to the forms, and forwards the automatic and manual
 * operation entries to RCCU5Forms.
 */
using DDSelveZa;

namespace DDSelveZaUI
{
	public sealed class RCCU5Module : Common.DeviceDriverModule
	{
        public RCCU5Module() : base(m_deviceDriver)
        {
        }

        internal static RCCU5DeviceDriver DeviceDriver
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
                return "SelveZa RCCU 5/6";
            }
        }

        #region Methods

        public override void ShowAutomaticOperationForm()
        {
            RCCU5Forms.ShowAutomaticOperationForm();
        }

        public override void ShowManualOperationForm()
        {
            RCCU5Forms.ShowManualOperationForm();
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// The static initializer runs before any instance constructor, so base(m_deviceDriver)
        /// never receives null. Every module instance shares this driver.
        /// </summary>
        private static readonly RCCU5DeviceDriver m_deviceDriver = new RCCU5DeviceDriver();

        #endregion Fields
    }
}
