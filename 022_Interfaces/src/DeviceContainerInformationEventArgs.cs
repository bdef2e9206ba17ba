using System;
using System.Collections.Generic;

namespace Interfaces
{
    /// <summary>
    /// Values are stored as Object, so readers must cast each entry to the type its key implies.
    /// Keys absent from the dictionary were not reported.
    /// </summary>
    public class DeviceContainerInformationEventArgs :
        DeviceEventArgs
    {
        IDictionary<ContainerInformation, Object> m_data;

        /// <summary>
        /// One key per datum, whatever a controller family calls it: ContainerId (the container
        /// number), ContainerTime (the controller clock), Tripstart, ControllerId (the
        /// controller's own serial number), SoftwareVersion (its software release), TKUnitId (the
        /// unit id) and TKSerialNumber (the unit serial number).
        /// </summary>
        public enum ContainerInformation
        {
            ContainerId,
            GensetId,
            ContainerTime,
            Tripstart,
            ControllerId,
            SoftwareVersion,
            TKUnitId,
            TKSerialNumber
        }

        public DeviceContainerInformationEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            // The dictionary always exists, so handlers can add to it without a null check.
            Data = new Dictionary<ContainerInformation, Object>();
        }

        public IDictionary<ContainerInformation, Object> Data
        {
            get { return m_data; }
            private set { m_data = value; }
        }
    }
}
