using Util;

namespace SyteTo
{
    /// <summary>
    /// Class that represents a ConfigItem for an MLX machine.
    /// </summary>
    public sealed class MLXConfigItem
    {
        #region Members

        /// <summary>
        /// Name of the configuration.
        /// </summary>
        private readonly string m_name;

        /// <summary>
        /// Configuration name of the configuration.
        /// </summary>
        private readonly MLXConfigName m_configName;

        /// <summary>
        /// The number of the configuration model.
        /// </summary>
        private readonly int m_configurationModel;

        /// <summary>
        /// Configuration parameters for the configuration.
        /// </summary>
        private readonly byte[] m_configDataBlock;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configName">ConfigurationName object associated with the configuration.</param>
        /// <param name="name">Name of the configuration.</param>
        /// <param name="configurationModel">The number of the configuration model.</param>
        /// <param name="configDataBlock">Configuration parameters for the configuration.</param>
        internal MLXConfigItem(MLXConfigName configName, string name, int configurationModel, byte[] configDataBlock)
        {
            // The data block array is stored as given, so changes the caller makes later show
            // through ConfigDataBlock.
            m_configName = configName;
            m_name = name;
            m_configurationModel = configurationModel;
            m_configDataBlock = configDataBlock;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the configuration name object.
        /// </summary>
        public MLXConfigName ConfigName
        {
            get { return m_configName; }
        }

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return m_name;
        }

		#endregion Public methods

        #region Internal properties

        /// <summary>
        /// Gets a mixed byte array, contains eigther the ML1 configurationname or the ML2 configuration block..
        /// </summary>
        internal byte[] ConfigDataBlock
        {
            // ML1 items hold a configuration name here and ML2 items a configuration block, so
            // callers must know the model before reading it.
            get { return m_configDataBlock; }
        }

        /// <summary>
        /// Gets the configuration number.
        /// </summary>
        internal int ConfigurationNumber
        {
            get { return m_configurationModel; }
        }

        #endregion	Internal properties
    }
}
