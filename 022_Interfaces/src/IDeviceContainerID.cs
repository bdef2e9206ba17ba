/*
 * A device whose container ID can be read and written, with results raised through
 * ContainerIDResponse.
 */
using System;

namespace Interfaces
{
    public interface IDeviceContainerID
    {
        event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse;
        bool ReadContainerID();
        bool WriteContainerID(string containerID);
    }
}
