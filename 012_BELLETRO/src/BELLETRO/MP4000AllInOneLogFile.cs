using CommCore;
using Util;

namespace BELLETRO
{
    /// <summary>
    /// Provdes a class for constructing an MP4000 AllInOneLog
    /// </summary>
    /// 
    /// <remarks>
    /// This class, which is derived from MP4000LogFile, is used
    /// to construct all-in-one logs read from the MP4000
    /// hardware device.
    /// </remarks>
    sealed class MP4000AllInOneLogFile : MP4000LogFile
    {
        /// <summary>
        /// Constructs a new MP4000AllInOneLogFile.
        /// </summary>
        /// <param name="containerID">An Id used to stamp the log and notifiy the caller the 
        /// containerid the log was logged from.</param>
        public MP4000AllInOneLogFile(string containerID)
            : base('B', containerID, 128)
        {
        }


    }
}
