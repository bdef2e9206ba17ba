using System;
using DDCore;
using CommCore;

namespace Common
{
    /// <summary>
    /// ControlModule class providing basic functionality.
    /// All control modules should inherit this abstract class.
    /// </summary>
    public abstract class DeviceDriverModule
    {
        /// <summary>
        /// Raised with the module as sender each time the driver reports a status change.
        /// </summary>
        public event EventHandler<DeviceDriverModuleEventArgs> ConnectResult;

        private readonly DeviceDriver m_driver;

        /// <summary>
        /// Returns true if the controller is a genset controller. First
        /// call method Connect to obtain status.
        /// </summary>
        public bool IsGensetController { get { return m_driver.IsGensetController; } }

        /// <summary>
        /// The predecessors of MXL displayed as a comma separated list.
        /// </summary>
        public abstract string ControllerNames { get; }

        /// <summary>
        /// Show the module's automatic operation form
        /// </summary>
        public abstract void ShowAutomaticOperationForm();

        /// <summary>
        /// Show the module's manual operation form
        /// </summary>
        public abstract void ShowManualOperationForm();

        /// <summary>
        /// Subscribes to the driver's status events for the lifetime of the module. The
        /// subscription is never removed, so the driver keeps the module reachable.
        /// </summary>
        protected DeviceDriverModule(DeviceDriver driver)
        {
            m_driver = driver;
            m_driver.ConnectionStatusChanged += m_driver_ConnectionStatusChanged;
        }

        private void m_driver_ConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
        {
            // Status changes are dropped if no one has subscribed to ConnectResult. Subscribe
            // before calling Connect.
            EventHandler<DeviceDriverModuleEventArgs> handler = ConnectResult;
            if (handler != null)
                handler(this, new DeviceDriverModuleEventArgs(e.Status, e.Message));
        }

        /// <summary>
        /// Connection status arrives later through ConnectResult. IsGensetController is only
        /// meaningful after that.
        /// </summary>
        public bool Connect(CommChannel commChannel)
        {
            return m_driver.Start(commChannel);
        }

        public void Disconnect()
        {
            m_driver.Stop();
        }        
        
        /// <summary>
        /// Show the module's flash load form.
        /// Call this function after the device has sucessfully connected to the 
        /// program and and indicated that it is involved in flash load.
        /// </summary>
        public virtual void ShowFlashLoadForm() {}
    }
}
