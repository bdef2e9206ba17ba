/*
 * Carries a container ID for a read or write request, and the ID starts as an empty string rather
 * than null.
 */
namespace Interfaces
{
    public class DeviceContainerIDEventArgs :
        DeviceEventArgs
    {
        string m_containerID;

        public DeviceContainerIDEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            m_containerID = string.Empty;
        }

        public string ContainerID
        {
            get { return m_containerID; }
            set { m_containerID = value; }
        }
    }
}
