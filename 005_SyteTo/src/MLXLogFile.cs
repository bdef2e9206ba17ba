using DDCore;
using Interfaces;
using Util;

namespace SyteTo
{
    /// <summary>
    /// Class that represents a device log file for the MLX machines.
    /// </summary>
    internal abstract class MLXLogFile : DeviceLogFile
    {
        #region Members

        /// <summary>
        /// Trip start information retrieved from DataCorder.
        /// </summary>
        protected TripStartInfo m_tripStartInfo;

        #endregion Members

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="prefix">Log file prefix ('L','C','T' or 'Q').</param>
        /// <param name="containerID">Device serial number of the Container for this log file.</param> 
        /// <param name="logType">Type of device logfile</param> 
        protected MLXLogFile(char prefix, string containerID, byte logType) : base(prefix, containerID, logType, 2)
        {
        }

        #region	Public methods

        /// <summary>
        /// Creates the log file header.
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        public bool CreateHeader(ProgressReporter pr, MLXProtocol protocol)
        {
            // DateTime of device.
            System.DateTime deviceClock;
            // Each step stops at the first failed read, so no header is written unless all three
            // values were read.
            if(!protocol.ReadDateTime(out deviceClock))
            {
                return false;
            }
            Header.SetDateTime(deviceClock);
            pr.IndicateProgress();

            // 'Trip start' information e.g. first record date and first record time points.
            if(!protocol.ReadTripStart(out m_tripStartInfo))
            {
                return false;
            }
            Header.SetTripStart(m_tripStartInfo.TripBeginDate);
            pr.IndicateProgress();

            // Correction factor.
            CorrectionFactorInfo correctionFactorInfo;
            if(!protocol.ReadCorrectionFactor(out correctionFactorInfo))
            {
                return false;
            }
            Header.SetCorrectionFactorInfo(correctionFactorInfo);
            pr.IndicateProgress();

            // The header only reaches the file after every value has been set.
            return WriteHeaderToFile();
        } 
        #endregion Public methods
    }
}
