/*
 * A device that can read its container information, with results raised through
 * ContainerInformationResponse.
 */
using System;

namespace Interfaces
{
    public interface IDeviceContainerInformation
    {
        event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse;
        bool ReadContainerInformation();
    }
}
