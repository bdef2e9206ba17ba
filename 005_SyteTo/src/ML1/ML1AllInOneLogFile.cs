using Interfaces;
using Util;

namespace SyteTo.ML1
{
    /// <summary>
    /// Class that represents a device all in one log file for the ML1 machines.
    /// </summary>
    internal class ML1AllInOneLogFile : ML1LogFile
    {
        #region Constructor

        /// <summary>
        /// Constructor. The ML1 protocol reads the whole log, so the filter is not applied.
        /// </summary>
        /// <param name="containerID">Device serial number of the Container for this log file.</param>
        /// <param name="filter">DeviceLogFilter of the request.</param>
        public ML1AllInOneLogFile(string containerID, DeviceLogFilter filter)
            : base('Q', containerID, 15)
        {
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Reads and writes a device log file to file.
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        public bool ReadAndWriteToFile(ProgressReporter pr, ML1Protocol protocol)
        {
            // The header is written first; the log records follow it in the same file.
            return CreateHeader(pr, protocol) && protocol.ReadAndWriteAllInOneLogToFile(pr, this);
        }

        #endregion Public methods
    }
}
