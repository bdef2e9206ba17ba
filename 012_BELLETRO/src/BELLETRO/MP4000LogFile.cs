using CommCore;
using DDCore;
using Util;

namespace BELLETRO
{
    /// <summary>
    /// Abstract class for constructing MP4000 log files.
    /// </summary>
    abstract class MP4000LogFile : DeviceLogFile
    {
        /// <summary>
        /// Constructs a new MP4000LogFile.
        /// </summary>
        /// <param name="prefix">Filename-prefix which is added by the base class.</param>
        /// <param name="containerID">Container id is used to stamp logs and for notification about
        /// the containerid the log was logged from.</param>
        /// <param name="logType">The log type.</param>
        protected MP4000LogFile(char prefix, string containerID, byte logType)
            : base(prefix, containerID, logType, 0)
        {
        }

        /// <summary>
        /// Returns the number of progresstics required to create the log header.
        /// </summary>
        protected int HeaderProgressSteps
        {
            // A fixed number of progress ticks reserved for writing the header, so progress totals
            // can be computed before the body is read.
            get { return 10; }
        }
    }
}
