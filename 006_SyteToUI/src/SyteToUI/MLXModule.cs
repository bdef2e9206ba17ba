using System;

using SyteTo;
using DDCore;
using Common;
using Definitions;
using Util;

namespace SyteToUI
{
    public sealed class MLXModule : DeviceDriverModule
    {
        #region Private attributes

        /// <summary>
        /// One driver is created at type initialization and shared by every MLXModule instance and
        /// every MLX form, so its state and event subscriptions persist across forms.
        /// </summary>
        private static readonly MLXDeviceDriver m_deviceDriver = new MLXDeviceDriver();

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MLXModule"/> class.
        /// </summary>
        public MLXModule()
            : base(MLXModule.m_deviceDriver)
        {
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the MLX device driver instance.
        /// </summary>
        /// <value>The MLX device driver instance.</value>
        internal static MLXDeviceDriver DeviceDriver
        {
            // The forms cast this one object to each device interface they need.
            get { return m_deviceDriver; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets a string indicating which controllers this application can work with.
        /// </summary>
        /// <value>A <see cref="String"/> containing the controllers.
        /// Example: "Carrier ML2, ML2i and ML3"</value>
        public override string ControllerNames
        {
            // This is display text only; nothing shown here matches controllers against it.
            get { return "Carrier ML2/ML2i/ML3"; }
        }

        #endregion

        #region Public data members

        /// <summary>
        /// Automatic operation form.
        /// </summary>
        public override void ShowAutomaticOperationForm()
        {
            // Goes straight to the trip-start transfer with no menu in between.
            MLXForms.ShowAutomaticOperationForm();
        }

        /// <summary>
        /// Manual operation form.
        /// </summary>
        public override void ShowManualOperationForm()
        {
            MLXForms.ShowManualOperationForm();
        }

        #endregion
    }
}
