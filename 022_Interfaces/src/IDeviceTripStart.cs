/*
 * A device whose trip start time can be read and written, with results raised through
 * TripStartResponse.
 */
using System;

namespace Interfaces
{
    public interface IDeviceTripStart
    {
        event EventHandler<DeviceTripStartEventArgs> TripStartResponse;
        bool ReadTripStart();
        bool WriteTripStart(DateTime time);
    }
}
