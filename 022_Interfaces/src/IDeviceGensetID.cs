/*
 * A device whose genset ID can be read and written, with results raised through GensetIDResponse.
 */
using System;

namespace Interfaces
{
    public interface IDeviceGensetID
    {
        event EventHandler<DeviceGensetIDEventArgs> GensetIDResponse;
        bool ReadGensetID();
        bool WriteGensetID(string gensetID);
    }
}
