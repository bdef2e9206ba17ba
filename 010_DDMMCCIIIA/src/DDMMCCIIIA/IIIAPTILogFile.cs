namespace DDMMCCIIIA
{
    /// <summary>
    /// IIIA PTI log file
    /// </summary>
    internal class IIIAPTILogFile : IIIALogFile
    {
        /// <summary>
        /// Passes file prefix 'O' and log type 21 to the base; the only difference from the other
        /// log files.
        /// </summary>
        public IIIAPTILogFile(string containerID) : base('O', containerID, 21)
        { }

        /// <summary>
        /// Read and write to the file.
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public bool ReadAndWriteToFile(Util.ProgressReporter pr, IIIAProtocol protocol)
        {
            // Writes the header first; the PTI transfer runs only if the header was written.
            return CreateHeader(pr, protocol) && protocol.ReadPTILog(pr, this);
        }
    }
}
