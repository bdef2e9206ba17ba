using Interfaces;
using Util;

namespace SyteTo
{
    /// <summary>
    /// Represents a DeviceEventArgs that provides the configuration to change to
    /// </summary>
    public class MLXDeviceChangeConfigurationEventArgs : DeviceEventArgs
    {
        #region Members

        private MLXConfigItem m_configItem;

        #endregion Members

        #region Constructor / Destructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="requestType">Type of request</param>
		public MLXDeviceChangeConfigurationEventArgs(DeviceRequestType requestType) : base(requestType)
		{
		    // ConfigItem stays null until set, so handlers must check it before use.
		    m_configItem = null;
		}

        #endregion Constructor / Destructor

        #region Public Properties

        /// <summary>
        /// the MLXConfigItem
        /// </summary>
        public MLXConfigItem ConfigItem
        {
            get { return m_configItem; }
            set { m_configItem = value; }
        }

        #endregion
    }
}
