/*
 * A device whose ports of load and discharge are read and written as a pair, with results raised
 * through PortOfLoadDischargeResponse.
 */
using System;

namespace Interfaces
{
    public interface IDevicePortOfLoadDischarge
    {
        event EventHandler<DevicePortOfLoadDischargeEventArgs> PortOfLoadDischargeResponse;
        bool ReadPortOfLoadDischarge();
        bool WritePortOfLoadDischarge(string portOfLoad, string portOfDischarge);
    }
}
