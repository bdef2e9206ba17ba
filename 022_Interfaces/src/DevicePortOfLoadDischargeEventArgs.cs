/*
 * Carries a port of load and a port of discharge for a read or write request. Both start as empty
 * strings rather than null, so reading them never gives null unless a caller assigns it.
 */
namespace Interfaces
{
    public class DevicePortOfLoadDischargeEventArgs :
        DeviceEventArgs
    {
        string m_portOfLoad;
        string m_portOfDischarge;

        public DevicePortOfLoadDischargeEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            m_portOfLoad = string.Empty;
            m_portOfDischarge = string.Empty;
        }

        public string PortOfLoad
        {
            get { return m_portOfLoad; }
            set { m_portOfLoad = value; }
        }

        public string PortOfDischarge
        {
            get { return m_portOfDischarge; }
            set { m_portOfDischarge = value; }
        }
    }
}
