namespace DDMMCCIIIA
{
    /// <summary>
    /// IIIA temperature log file
    /// </summary>
    internal class IIIATemperatureLogFile : IIIALogFile
    {
        /// <summary>
        /// Passes file prefix 'M' and log type 20 to the base; only these values set this log file
        /// apart from the PTI and event logs.
        /// </summary>
        public IIIATemperatureLogFile(string containerID) : base('M', containerID, 20)
        { }

        /// <summary>
        /// Read and write to the file.
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public bool ReadAndWriteToFile(Util.ProgressReporter pr, IIIAProtocol protocol)
        {
            // Same order as the other log files: the header must be written before the temperature
            // messages are appended.
            return CreateHeader(pr, protocol) && protocol.ReadTemperatureLog(pr, this);
        }
    }
}
