/*
 * Plugs this controller into the host as a DeviceDriverModule. One static driver is handed to the
 * base class and exposed to this assembly's forms. The overrides forward to Forms or, for flash
 * load, check support first.
 */
using Common;
using CommonUI;
using BELLETRO;
using Definitions;
using DDCore;
using Interfaces;
using Resources;

namespace BELLETROUI {
    public sealed class Module : DeviceDriverModule {
        /// <summary>
        /// Static, so every Module instance and every form share one driver object.
        /// </summary>
        private static readonly MP4000DeviceDriver m_deviceDriver = new MP4000DeviceDriver();

        public Module() : base(m_deviceDriver) { }

        internal static MP4000DeviceDriver DeviceDriver {
            get { return m_deviceDriver; }
        }

        public override string ControllerNames {
            get { return "Thermo King MP-4000"; }
        }

        public override void ShowAutomaticOperationForm() {
            Forms.ShowAutomaticOperationForm();
        }

        public override void ShowManualOperationForm() {
            Forms.ShowManualOperationForm();
        }

        public override void ShowFlashLoadForm() {
            if (m_deviceDriver.SupportFlashLoad) {
                CommonUI.Forms.ShowFlashLoadForm(m_deviceDriver, ManualOperationForm.FlashLoadInstructions);
            } else {
                Util.MsgBox.Error("This controller does not support flash load. Use SD card to update.");
            }
        }

    }
}
