using System;
using DDCore;
using Interfaces;
using Util;

namespace SyteTo.ML1
{
    /// <summary>
    /// Class that represents a device log file for the ML1 machines.
    /// </summary>
    internal abstract class ML1LogFile : DeviceLogFile
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="prefix">Log file prefix ('L','C','T' or 'Q').</param>
        /// <param name="containerID">Device serial number of the Container for this log file.</param> 
        /// <param name="logType">Type of device logfile</param> 
        protected ML1LogFile(char prefix, string containerID, byte logType) : base(prefix, containerID, logType, 2)
        {
        }

        #endregion Constructor

        #region	Public methods

        /// <summary>
        /// Creates the log file header.
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        public bool CreateHeader(ProgressReporter pr, ML1Protocol protocol)
        {
            // The header holds only the local PC time; nothing is read from the device, so this
            // only fails if writing the file fails.
            Header.SetDateTime(DateTime.Now);
            return WriteHeaderToFile();
        }

        #endregion Public methods
    }
}
