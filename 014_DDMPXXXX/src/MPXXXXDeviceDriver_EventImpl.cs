/*
 * Provides the driver's public request methods and response events. Each method builds the event
 * arguments for one RequestType, fills in any values to write, and passes the type, the current
 * response delegate and the arguments to AddRequest, returning its bool. The device work happens
 * later, when Request in the other part of the class runs the queued request. Each response event
 * is stored in one private delegate field. For most interfaces, both a public event and an
 * explicit interface event add to and remove from that same field.
 */
using System;
using System.Collections.Generic;
using Interfaces;

namespace DDMPXXXX
{
    public sealed partial class MPXXXXDeviceDriver
    {
        /// <summary>
        /// These are the backing delegates for the response events. AddRequest receives a field's
        /// value at the moment of the call. Because delegates are immutable, handlers added or
        /// removed afterwards do not change the delegate already passed with a queued request.
        /// </summary>
        private EventHandler<DeviceLogEventArgs> m_LogResponse;
        private EventHandler<DeviceContainerIDEventArgs> m_ContainerIDResponse;
        private EventHandler<DeviceDateTimeEventArgs> m_DateTimeResponse;
        private EventHandler<DeviceTripStartEventArgs> m_TripStartResponse;
        private EventHandler<DevicePortOfLoadDischargeEventArgs> m_PortOfLoadDischargeResponse;
        private EventHandler<DeviceReeferUnitCommentEventArgs> m_ReeferUnitCommentResponse;
        private EventHandler<DeviceCorrectionFactorEventArgs> m_CorrectionFactorResponse;
        private EventHandler<DeviceProbeCalibationEventArgs> m_ProbeCalibrationResponse;
        private EventHandler<DeviceFlashLoadEventArgs> m_FlashLoadResponse;
        private EventHandler<DeviceContainerInformationEventArgs> m_ContainerInformationResponse;        
        
        #region IDeviceLog Implementation

        /// <summary>
        /// The public and explicit interface accessors share m_LogResponse, so a handler added
        /// through either one is seen by both and can be removed through either.
        /// </summary>
        public event EventHandler<DeviceLogEventArgs> LogResponse
        {
            add { m_LogResponse += value; }
            remove { m_LogResponse -= value; }
        }

        event EventHandler<DeviceLogEventArgs> IDeviceLog.LogResponse
        {
            add { m_LogResponse += value; }
            remove { m_LogResponse -= value; }
        }

        /// <summary>
        /// A new array is built on every get, so callers cannot change the driver's list. The three
        /// types are exactly the ones handled in ReqImplReadAndSaveLog.
        /// </summary>
        public System.Collections.Generic.IList<Interfaces.DeviceLogType> SupportedLogTypes
        {
            get
            {
                return new DeviceLogType[] { 
                    DeviceLogType.TemperatureLog, 
                    DeviceLogType.EventLog, 
                    DeviceLogType.PTILog
                };
            }
        }

        /// <summary>
        /// Returns AddRequest's result; the log itself is read later, when the queued request runs.
        /// </summary>
        public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
        {
            return AddRequest(RequestType.ReadAndSaveLog, m_LogResponse, new DeviceLogEventArgs(log, filter));
        }
        #endregion
        #region IDeviceContainerID Implementation

        public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse
        {
            add { m_ContainerIDResponse += value; }
            remove { m_ContainerIDResponse -= value; }
        }

        event EventHandler<DeviceContainerIDEventArgs> IDeviceContainerID.ContainerIDResponse
        {
            add { m_ContainerIDResponse += value; }
            remove { m_ContainerIDResponse -= value; }
        }

        /// <summary>
        /// A read carries no value; the ID arrives in args on ContainerIDResponse after the request
        /// has run.
        /// </summary>
        public bool ReadContainerID()
        {
            return AddRequest(RequestType.ContainerID, m_ContainerIDResponse, new DeviceContainerIDEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// The ID is only stored in args here; it is written and verified later by
        /// ReqImplWriteContainerID.
        /// </summary>
        public bool WriteContainerID(string containerID)
        {
            DeviceContainerIDEventArgs args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
            args.ContainerID = containerID;
            return AddRequest(RequestType.ContainerID, m_ContainerIDResponse, args);
        }
        #endregion
        #region IDeviceDateTime Implementation

        public event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse
        {
            add { m_DateTimeResponse += value; }
            remove { m_DateTimeResponse -= value; }
        }

        event EventHandler<DeviceDateTimeEventArgs> IDeviceDateTime.DateTimeResponse
        {
            add { m_DateTimeResponse += value; }
            remove { m_DateTimeResponse -= value; }
        }

        public bool ReadDateTime()
        {
            return AddRequest(RequestType.DateTime, m_DateTimeResponse, new DeviceDateTimeEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// The caller's time is the value written, while the args delivered with the response carry
        /// the controller's read-back value.
        /// </summary>
        public bool WriteDateTime(DateTime dateTime)
        {
            DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
            args.DateTime = dateTime;
            return AddRequest(RequestType.DateTime, m_DateTimeResponse, args);
        }

        #endregion
        #region IDeviceTripStart Implementation

        public event EventHandler<DeviceTripStartEventArgs> TripStartResponse
        {
            add { m_TripStartResponse += value; }
            remove { m_TripStartResponse -= value; }
        }

        event EventHandler<DeviceTripStartEventArgs> IDeviceTripStart.TripStartResponse
        {
            add { m_TripStartResponse += value; }
            remove { m_TripStartResponse -= value; }
        }

        public bool ReadTripStart()
        {
            return AddRequest(RequestType.TripStart, m_TripStartResponse, new DeviceTripStartEventArgs(DeviceRequestType.Read));
        }

        public bool WriteTripStart(DateTime tripStart)
        {
            DeviceTripStartEventArgs args = new DeviceTripStartEventArgs(DeviceRequestType.Write);
            args.TripStart = tripStart;
            return AddRequest(RequestType.TripStart, m_TripStartResponse, args);
        }

        #endregion
        #region IDevicePortOfLoadDischarge Implementation

        public event EventHandler<DevicePortOfLoadDischargeEventArgs> PortOfLoadDischargeResponse
        {
            add { m_PortOfLoadDischargeResponse += value; }
            remove { m_PortOfLoadDischargeResponse -= value; }
        }

        event EventHandler<DevicePortOfLoadDischargeEventArgs> IDevicePortOfLoadDischarge.PortOfLoadDischargeResponse
        {
            add { m_PortOfLoadDischargeResponse += value; }
            remove { m_PortOfLoadDischargeResponse -= value; }
        }

        public bool ReadPortOfLoadDischarge()
        {
            return AddRequest(RequestType.PortOfLoadDischarge, m_PortOfLoadDischargeResponse, new DevicePortOfLoadDischargeEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Both ports travel in one args object and are later written together by one protocol
        /// call.
        /// </summary>
        public bool WritePortOfLoadDischarge(string portOfLoad, string portOfDischarge)
        {
            DevicePortOfLoadDischargeEventArgs args = new DevicePortOfLoadDischargeEventArgs(DeviceRequestType.Write);
            args.PortOfLoad = portOfLoad;
            args.PortOfDischarge = portOfDischarge;
            return AddRequest(RequestType.PortOfLoadDischarge, m_PortOfLoadDischargeResponse, args);
        }

        #endregion
        #region IDeviceReeferUnitComment Implementation

        public event EventHandler<DeviceReeferUnitCommentEventArgs> ReeferUnitCommentResponse
        {
            add { m_ReeferUnitCommentResponse += value; }
            remove { m_ReeferUnitCommentResponse -= value; }
        }

        event EventHandler<DeviceReeferUnitCommentEventArgs> IDeviceReeferUnitComment.ReeferUnitCommentResponse
        {
            add { m_ReeferUnitCommentResponse += value; }
            remove { m_ReeferUnitCommentResponse -= value; }
        }

        public bool ReadReeferUnitComment()
        {
            return AddRequest(RequestType.ReeferUnitComment, m_ReeferUnitCommentResponse, new DeviceReeferUnitCommentEventArgs(DeviceRequestType.Read));
        }

        public bool WriteReeferUnitComment(string reeferUnitComment)
        {
            DeviceReeferUnitCommentEventArgs args = new DeviceReeferUnitCommentEventArgs(DeviceRequestType.Write);
            args.ReeferUnitComment = reeferUnitComment;
            return AddRequest(RequestType.ReeferUnitComment, m_ReeferUnitCommentResponse, args);
        }

        #endregion
        #region IDeviceCorrectionFactor Implementation

        public event EventHandler<DeviceCorrectionFactorEventArgs> CorrectionFactorResponse
        {
            add { m_CorrectionFactorResponse += value; }
            remove { m_CorrectionFactorResponse -= value; }
        }

        event EventHandler<DeviceCorrectionFactorEventArgs> IDeviceCorrectionFactor.CorrectionFactorResponse
        {
            add { m_CorrectionFactorResponse += value; }
            remove { m_CorrectionFactorResponse -= value; }
        }

        public bool ReadCorrectionFactor()
        {
            return AddRequest(RequestType.CorrectionFactor, m_CorrectionFactorResponse,
                new DeviceCorrectionFactorEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// The later write passes this info by ref and verifies it against a fresh read using
        /// CorrectionFactorInfo's Equals.
        /// </summary>
        public bool WriteCorrectionFactor(CorrectionFactorInfo correctionFactorInfo)
        {
            DeviceCorrectionFactorEventArgs args = new DeviceCorrectionFactorEventArgs(DeviceRequestType.Write);
            args.CorrectionFactorInfo = correctionFactorInfo;
            return AddRequest(RequestType.CorrectionFactor, m_CorrectionFactorResponse, args);
        }
        #endregion
        #region IDeviceProbeCalibration Implementation

        public event EventHandler<DeviceProbeCalibationEventArgs> ProbeCalibrationResponse
        {
            add { m_ProbeCalibrationResponse += value; }
            remove { m_ProbeCalibrationResponse -= value; }
        }

        event EventHandler<DeviceProbeCalibationEventArgs> IDeviceProbeCalibration.ProbeCalibrationResponse
        {
            add { m_ProbeCalibrationResponse += value; }
            remove { m_ProbeCalibrationResponse -= value; }
        }

        /// <summary>
        /// Reset is tagged Write and the other two calibration calls Read, but Request routes probe
        /// calibration by ProbeCalibrationRequestType, so this flag does not choose the handler.
        /// </summary>
        public bool ResetCalibration()
        {
            return AddRequest(RequestType.ProbeCalibration, m_ProbeCalibrationResponse,
                new DeviceProbeCalibationEventArgs(DeviceRequestType.Write, ProbeCalibrationRequestType.ResetCalibration));
        }

        public bool ReadCalibrationInfo()
        {
            return AddRequest(RequestType.ProbeCalibration, m_ProbeCalibrationResponse,
                new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.ReadCalibrationInfo));
        }

        public bool CalibrateProbes()
        {
            return AddRequest(RequestType.ProbeCalibration, m_ProbeCalibrationResponse,
                new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.CalibrateProbes));
        }
        #endregion
        #region IDeviceFlashLoad Implementation

        /// <summary>
        /// FlashLoadResponse and ContainerInformationResponse each have only a public event, with
        /// none of the explicit interface accessors that the other events have.
        /// </summary>
        public event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse
        {
            add { m_FlashLoadResponse += value; }
            remove { m_FlashLoadResponse -= value; }
        }

        /// <summary>
        /// The callback goes into args so the flash-load handler can ask whether to continue after
        /// an EEPROM validation failure; with a null callback, no question is asked.
        /// </summary>
        public bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback)
        {
            DeviceFlashLoadEventArgs args = new DeviceFlashLoadEventArgs(DeviceRequestType.Read);
            args.ContinueCallback = callback;
            args.Filename = filename;
            return AddRequest(RequestType.FlashLoad, m_FlashLoadResponse, args);
        }

        public string FlashFileFilter
        {
            // This is the file pattern for flash images: any name ending in .bnk.
            get { return "*.bnk"; }
        }

        #endregion
        #region IDeviceContainerInformation Implementation

        public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse
        {
            add { m_ContainerInformationResponse += value; }
            remove { m_ContainerInformationResponse -= value; }
        }

        /// <summary>
        /// All values come back together in args.Data under ContainerInformation keys, and
        /// placeholders stand in for reads that failed.
        /// </summary>
        public bool ReadContainerInformation()
        {
            return AddRequest(RequestType.ReadContainerInformation, m_ContainerInformationResponse,
new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
        }

        #endregion
    }
}
