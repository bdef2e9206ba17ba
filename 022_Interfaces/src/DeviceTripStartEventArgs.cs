/*
 * Carries a trip start time for a read or write request. DateTime.MinValue marks that no time has
 * been set.
 */
using System;

namespace Interfaces
{
    public class DeviceTripStartEventArgs :
        DeviceEventArgs
    {
        DateTime m_tripStart;

        public DeviceTripStartEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            m_tripStart = DateTime.MinValue;
        }

        public DateTime TripStart
        {
            get { return m_tripStart; }
            set { m_tripStart = value; }
        }
    }
}
