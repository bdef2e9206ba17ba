/*
 * A device whose probe calibration can be reset, read or run; each method matches one
 * ProbeCalibrationRequestType value.
 */
using System;

namespace Interfaces
{
    public interface IDeviceProbeCalibration
    {
        event EventHandler<DeviceProbeCalibationEventArgs> ProbeCalibrationResponse;
        bool ResetCalibration();
        bool ReadCalibrationInfo();
        bool CalibrateProbes();
    }
}
