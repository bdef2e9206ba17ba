using System;

namespace Common
{
    //***************************************************************************
    /// <summary>
    /// Provides functions that converts values to string representations.
    /// </summary>
    //***************************************************************************
    public static class Formatter
    {
        #region Public methods

        /// <summary>
        /// Returns the sentinel text "NOT VALID" for DateTime.MinValue, which stands for a date
        /// that was never set. Any other value is formatted with the user's DateTimeFormat setting.
        /// </summary>
        public static string DateTime(System.DateTime dateTime)
        {
            if (dateTime.Equals(System.DateTime.MinValue))
                return "NOT VALID";

            // The format string comes from the settings each call, so a change to DateTimeFormat
            // shows on the next call. The current culture still supplies the separators.
            return dateTime.ToString(Common.SystemSettings.DateTimeFormat);
        }

        #region AbsTemperature
       
        /// <summary>
        /// Converts a Celcius temperature value to a string utilizing the actual 
        /// temperature unit specified in the system settings. The unit (°C or °F) is
        /// automatically appended when includeUnit is true.
        /// The value is formatted with one decimal.
        /// </summary>
        /// <param name="celsius">Temperature in Celsius</param>
        /// <param name="includeUnit">Append unit to the resulting string when true.</param>        
        public static string AbsTemperature(double celsius, bool includeUnit)
        {
            return AbsTemperature(celsius, includeUnit, false);            
        }

        /// <summary>
        /// Converts a Celcius temperature value to a string utilizing the actual 
        /// temperature unit specified in the system settings. The unit (°C or °F) is
        /// automatically appended when includeUnit is true.
        /// </summary>
        /// <param name="celsius">Temperature in Celsius</param>
        /// <param name="includeUnit">Append unit to the resulting string when true.</param>
        /// <param name="twoDecimals">Use two decimals instead of one</param>
        public static string AbsTemperature(double celsius, bool includeUnit, bool twoDecimals)
        {
            // "0.0" rounds to one decimal place and "0.00" to two, e.g. 3.456 gives "3.5" or
            // "3.46". The decimal separator follows the current culture.
            string format = twoDecimals ? "0.00" : "0.0";

            if (SystemSettings.TemperatureUnit == SystemSettings.TemperatureUnits.Celsius)
            {
                if (includeUnit)
                    return String.Format("{0} {1}", celsius.ToString(format), "°C");
                else
                    return celsius.ToString(format);
            }
            else
            {
                // Absolute conversion applies both the scale and the offset. For example, -18.0 °C
                // * 9 / 5 + 32 gives -0.4 °F, and 0 °C gives 32.0 °F.
                double temp = celsius * 9 / 5 + 32;
                if (includeUnit)
                    return String.Format("{0} {1}", temp.ToString(format), "°F");
                else
                    return temp.ToString(format);
            }
        }
        #endregion
        #region RelativeTemperature       
        /// <summary>
        /// Converts a Celcius temperature value to a relative string utilizing the actual 
        /// temperature unit specified in the system settings. 
        /// The unit (°C or °F) is automatically appended when includeUnit is true.
        /// The value is formatted with one decimal.
        /// </summary>
        /// <param name="celsius">Temperature in Celsius</param>
        /// <param name="includeUnit">Append unit to the resulting string when true.</param>
        public static string RelativeTemperature(double celsius, bool includeUnit)
        {            
            return RelativeTemperature(celsius, includeUnit, false);
        }
        
        /// <summary>
        /// Converts a Celcius temperature value to a relative string utilizing the actual 
        /// temperature unit specified in the system settings. 
        /// The unit (°C or °F) is automatically appended when includeUnit is true.
        /// </summary>
        /// <param name="celsius">Temperature in Celsius</param>
        /// <param name="includeUnit">Append unit to the resulting string when true.</param>
        /// <param name="twoDecimals">Use two decimals instead of one</param>
        public static string RelativeTemperature(double celsius, bool includeUnit, bool twoDecimals)
        {
            string format = twoDecimals ? "0.00" : "0.0";

            // The unit is read from the settings on every call, so output follows a unit change
            // without restarting the application.
            if (SystemSettings.TemperatureUnit == SystemSettings.TemperatureUnits.Celsius)
            {
                if (includeUnit)
                    return String.Format("{0} {1}", celsius.ToString(format), "°C");
                else
                    return celsius.ToString(format);
            }
            else
            {
                // A temperature difference only scales and takes no +32 offset. For example, a 5.0
                // °C difference is 9.0 °F. Applying the absolute formula here would add 32 to
                // every delta.
                double temp = celsius * 9 / 5;
                if (includeUnit)
                    return String.Format("{0} {1}", temp.ToString(format), "°F");
                else
                    return temp.ToString(format);
            }
        }

        #endregion
        #endregion
    }
}
