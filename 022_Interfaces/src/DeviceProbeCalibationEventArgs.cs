/*
 * Carries one probe calibration request and its results. The device request type and the
 * calibration request type are both fixed at construction. Container id, unit serial, probe
 * temperatures and correction factors all start null and stay null until the handling code fills
 * them.
 */
namespace Interfaces
{
    public class DeviceProbeCalibationEventArgs :
        DeviceEventArgs
    {
        /// <summary>
        /// This field is readonly, so one instance only ever describes one of reset, read info or
        /// calibrate.
        /// </summary>
        readonly ProbeCalibrationRequestType m_probeCalibationRequestType;

        string m_containerId;
        string m_unitSerial;
        ProbeTemperatureInfo m_probeTemperatureInfo;
        CorrectionFactorInfo m_probeCorrectionFactorInfo;

        public DeviceProbeCalibationEventArgs(DeviceRequestType requestType, ProbeCalibrationRequestType probeCalibationRequestType) :
            base(requestType)
        {
            m_probeCalibationRequestType = probeCalibationRequestType;
            m_containerId = null;
            m_unitSerial = null;
            m_probeTemperatureInfo = null;
            m_probeCorrectionFactorInfo = null;
        }

        public string ContainerId
        {
            get { return m_containerId; }
            set { m_containerId = value; }
        }

        public string UnitSerial
        {
            get { return m_unitSerial; }
            set { m_unitSerial = value; }
        }

        public ProbeTemperatureInfo ProbeTemperatureInfo
        {
            get { return m_probeTemperatureInfo; }
            set { m_probeTemperatureInfo = value; }
        }

        public CorrectionFactorInfo ProbeCorrectionFactorInfo
        {
            get { return m_probeCorrectionFactorInfo; }
            set { m_probeCorrectionFactorInfo = value; }
        }

        public ProbeCalibrationRequestType ProbeCalibrationRequestType
        {
            get { return m_probeCalibationRequestType; }
        }
    }
}
