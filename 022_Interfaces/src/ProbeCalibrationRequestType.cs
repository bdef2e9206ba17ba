/*
 * Names which calibration step a DeviceProbeCalibationEventArgs describes, one value per
 * IDeviceProbeCalibration method.
 */
namespace Interfaces
{
    public enum ProbeCalibrationRequestType
    {
        ResetCalibration,
        ReadCalibrationInfo,
        CalibrateProbes
    }
}
