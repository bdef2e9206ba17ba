/*
 * Carries a genset ID for a read or write request, and the ID starts as an empty string rather
 * than null.
 */
namespace Interfaces
{
    public class DeviceGensetIDEventArgs :
        DeviceEventArgs
    {
        string m_gensetID;

        public DeviceGensetIDEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            m_gensetID = string.Empty;
        }

        public string GensetID
        {
            get { return m_gensetID; }
            set { m_gensetID = value; }
        }
    }
}
