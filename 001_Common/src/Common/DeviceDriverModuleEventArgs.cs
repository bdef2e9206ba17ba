namespace Common
{
    using System;
    using DDCore;

    /// <summary>
    /// Event data describing the connection status of a device driver module.
    /// </summary>
    public class DeviceDriverModuleEventArgs : EventArgs
    {
        /// <summary>
        /// This constructor uses an empty message, so HasErrorMessage is false.
        /// </summary>
        public DeviceDriverModuleEventArgs(ConnectionStatus connectionStatus)
        {
            this.m_connectionStatus = connectionStatus;
            m_message = String.Empty;
        }

        /// <summary>
        /// A null message is stored as String.Empty, so HasErrorMessage and ErrorMessage never need
        /// to handle null.
        /// </summary>
        public DeviceDriverModuleEventArgs(ConnectionStatus connectionStatus,string message)
        {
            this.m_connectionStatus = connectionStatus;
            if (message != null)
                m_message = message;
            else
                m_message = String.Empty;
        }

        private readonly ConnectionStatus m_connectionStatus;
        /// <summary>
        /// Gets the device connection status.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return m_connectionStatus;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the device is connected.
        /// </summary>
        public bool IsDeviceConnected
        {
            get
            {
                // Each Is... flag matches exactly one status value. At most one of them is true,
                // and a connected state with a date problem or in flash load mode does not count
                // as IsDeviceConnected.
                return m_connectionStatus == ConnectionStatus.Connected;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the device is connected but
        /// has bad date/time value, i.e. greather than the highest safe date/time, or
        /// less than the lowest safe date/time.
        /// </summary>
        public bool IsDeviceConnectedDateTimeOOR
        {
            get
            {
                return m_connectionStatus == ConnectionStatus.ConnectedDateTimeOOR;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the device is connected but has an invalid 
        /// date/time value, i.e. non-numeric etc..
        /// </summary>
        public bool IsDeviceConnectedDateTimeInvalid
        {
            get
            {
                return m_connectionStatus == ConnectionStatus.ConnectedDateTimeInvalid;
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether the device is connected but is currently
        /// involved in a flash load session.
        /// </summary>
        public bool IsDeviceConnectedInFlashLoadMode
        {
            get
            {
                return m_connectionStatus == ConnectionStatus.ConnectedFlashLoadMode;
            }
        }

        private readonly string m_message;
        /// <summary>
        /// Gets a boolean value indicating whether an additional error message has been created.
        /// </summary>
        public bool HasErrorMessage
        {
            get
            {
                // This is true only for a non-empty message. A message made only of whitespace
                // still counts as an error message.
                return m_message.Length > 0;
            }
        }
        /// <summary>
        /// Gets the associated error message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_message;
            }
        }
    }

}
