/*
 * Base for the three log files: fixed header-field value 6, and CreateHeader only writes the
 * header and ignores both arguments.
 */
namespace DDMMCCIIIA
{
    internal abstract class IIIALogFile : DDCore.DeviceLogFile
    {
        protected IIIALogFile(char prefix, string containerID, byte logType) : base(prefix, containerID, logType, 6)
        { }

        protected bool CreateHeader(Util.ProgressReporter pr, IIIAProtocol protocol)
        {
            return WriteHeaderToFile();
        }
    }
}
