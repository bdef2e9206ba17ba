/*
 * A device that can read its trip start or activate a new one, with results raised through
 * TripStartResponse.
 */
using System;

namespace Interfaces
{
    public interface IDeviceActivateTripStart
    {
        event EventHandler<DeviceTripStartEventArgs> TripStartResponse;
        bool ReadTripStart();
        bool ActivateTripStart();
    }
}
