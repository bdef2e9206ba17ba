/*
 * Carries a device date and time for a read or write request. DateTime.MinValue stands until a
 * value is set.
 */
using System;

namespace Interfaces
{
    public class DeviceDateTimeEventArgs :
        DeviceEventArgs
    {
        DateTime m_dateTime;

        public DeviceDateTimeEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            m_dateTime = DateTime.MinValue;
        }

        public DateTime DateTime
        {
            get { return m_dateTime; }
            set { m_dateTime = value; }
        }
    }
}
