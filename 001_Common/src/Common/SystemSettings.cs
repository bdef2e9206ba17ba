using System;
using Util;

namespace Common
{
    ///<summary>
    /// Provides access to system wide settings
    /// </summary>
    public sealed class SystemSettings : PersistentSettings
    {
        public enum TemperatureUnits
        {
            Celsius,
            Fahrenheit
        }

        private static readonly SystemSettings m_instance;

        #region Constructors
        /// <summary>
        /// Static constructor
        /// </summary>
        static SystemSettings()
        {
            // Defaults to Celsius before the instance is created and loaded. If the stored value
            // is missing or unparsable, the catch below keeps Celsius.
            m_temperatureUnit = TemperatureUnits.Celsius;
            m_instance = new SystemSettings();
            try
            {
                // Parsing ignores case, so a stored "fahrenheit" is accepted. The unit is cached
                // in a static field, so Get is not called on every read.
                m_temperatureUnit = (TemperatureUnits)Enum.Parse(
                    typeof(TemperatureUnits),
                    m_instance.Get("TemperatureUnit", TemperatureUnits.Celsius.ToString()),
                    true);
            }
            catch(Exception)
            {
                m_temperatureUnit = TemperatureUnits.Celsius;
            }


        }


        /// <summary>
        /// Private constructor, not available to users.
        /// </summary>
        private SystemSettings() {}
        #endregion
        #region Properties
        #region DateTimeFormat
        /// <summary>
        /// Gets or sets the DateTimeFormat for displaying date and time values.
        /// </summary>
        public static string DateTimeFormat
        {
            get
            {
                return m_instance.Get("DateTimeFormat", "yyyy-MM-dd HH:mm");
            }
            set
            {
                m_instance.Set("DateTimeFormat", value);
            }
        }
        #endregion
        #region DateFormat
        /// <summary>
        /// Gets the DateTimeFormat for displaying date only.
        /// </summary>
        public static string DateFormat
        {
            get
            {
                // The date-only format is the part of DateTimeFormat before the first space. For
                // example, "yyyy-MM-dd HH:mm" gives "yyyy-MM-dd". If the format has no space, the
                // whole string is returned.
                return DateTimeFormat.Split(" ".ToCharArray())[0];
            }
        }
        #endregion
        #region TemperatureUnit
        private static TemperatureUnits m_temperatureUnit;
        /// <summary>
        /// Gets or sets the temperaure unit of the system.
        /// </summary>
        public static TemperatureUnits TemperatureUnit
        {
            get
            {
                return m_temperatureUnit;
            }
            set
            {
                // Writes to storage only when the value changes, which avoids redundant saves.
                if(value != m_temperatureUnit)
                {
                    m_temperatureUnit = value;
                    m_instance.Set("TemperatureUnit", m_temperatureUnit.ToString());
                }
            }
        }
        #endregion
        #region COMPort

        /// <summary>
        /// Gets or sets the COMPort to use when connecting to controller.
        /// </summary>
        public static int COMPort
        {
            get
            {
                // Defaults to port 1 when no value is stored.
                return m_instance.Get("COMPort", 1);
            }
            set
            {
                m_instance.Set("COMPort", value);
            }
        }
        #endregion
        #endregion
    }
}
