/*
 * Carries the correction factor set for a read or write request. It stays null until something
 * assigns it, so check it before use.
 */
namespace Interfaces
{
    public class DeviceCorrectionFactorEventArgs :
        DeviceEventArgs
    {
        CorrectionFactorInfo m_correctionFactorInfo;

        public DeviceCorrectionFactorEventArgs(DeviceRequestType requestType)
            : base(requestType) 
        {
            m_correctionFactorInfo = null;
        }

        public CorrectionFactorInfo CorrectionFactorInfo
        {
            get { return m_correctionFactorInfo; }
            set { m_correctionFactorInfo = value; }
        }
    }
}
