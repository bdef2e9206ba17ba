namespace DDMMCCIIIA
{
    /// <summary>
    /// IIIA event log file
    /// </summary>
    internal class IIIAEventLogFile : IIIALogFile
    {
        /// <summary>
        /// Passes file prefix 'N' and log type 22 to the base; the event log differs from the other
        /// two log files only in these two values.
        /// </summary>
        public IIIAEventLogFile(string containerID) : base('N', containerID, 22)
        { }

        /// <summary>
        /// Read and write to the file.
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public bool ReadAndWriteToFile(Util.ProgressReporter pr, IIIAProtocol protocol)
        {
            // The header is written first, and the event transfer is skipped if writing it fails,
            // so a failed file never holds log data without a header.
            return CreateHeader(pr, protocol) && protocol.ReadEventLog(pr, this);
        }
    }
}
