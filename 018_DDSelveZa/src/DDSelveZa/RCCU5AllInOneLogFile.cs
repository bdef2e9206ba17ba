/*
 * Drives a full log download into this file object. PrepareLog sends the filter and returns a
 * flag, CreateHeader writes the header using that flag, and ReadAllInOneLog then appends the log
 * blocks. A false from any step stops the chain and is returned.
 */
using Interfaces;

namespace DDSelveZa
{
    internal class RCCU5AllInOneLogFile : RCCU5LogFile
    {
        private DeviceLogFilter m_filter;

        public RCCU5AllInOneLogFile(string containerID, DeviceLogFilter filter)
            : base('S', containerID, 0)
        {
            m_filter = filter;
        } //RCCU5AllInOneLogFile

        public bool ReadAndWriteToFile(Util.ProgressReporter pr, RCCU5Protocol protocol)
        {
            ushort dataLogFlag;

            if (protocol.PrepareLog(out dataLogFlag, pr, this))
            {

                if (this.CreateHeader(pr, protocol, dataLogFlag))
                {
                    return protocol.ReadAllInOneLog(pr, this);
                } //Create header
            }
            return false;

        } //ReadAndWriteToFile

        public DeviceLogFilter Filter
        {
            get
            {
                return m_filter;
            }
        } //Filter
    } //RCCU5AllInOneLogFile
} //DDSelveZa
