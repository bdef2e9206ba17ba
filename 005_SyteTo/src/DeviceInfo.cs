/*
 * Holds what is known about two attached devices, a controller and a DataCorder: each one's device
 * type, serial numbers and six-byte software revision, plus a DataCorder software version and
 * header flag. All values sit behind plain get/set properties with no validation, and the
 * constructor resets every field to NONE, empty strings, zero, false or new six-byte arrays.
 */
namespace SyteTo
{
	internal class DeviceInfo
	{
		private DeviceType m_controllerPresent = DeviceType.NONE;
		private string m_controllerSerialNumber = string.Empty;
		private byte[] m_controllerSWRev = new byte[6];
		private string m_controllerATMSerialNumber = string.Empty;

		private DeviceType m_dataCorderPresent = DeviceType.NONE;
		private ushort m_dataCorderSoftwareVersion;
		private string m_dataCorderSerialNumber = string.Empty;
		private bool m_enhancedHeader;
		private byte[] m_dataCorderSWRev = new byte[6];

		internal DeviceInfo()
		{
			m_controllerPresent = DeviceType.NONE;
			m_controllerSerialNumber = string.Empty;
			m_controllerSWRev = new byte[6];
			m_controllerATMSerialNumber = string.Empty;

			m_dataCorderPresent = DeviceType.NONE;
			m_dataCorderSoftwareVersion = 0;
			m_dataCorderSerialNumber = string.Empty;
			m_enhancedHeader = false;
			m_dataCorderSWRev = new byte[6];
		}

		public bool EnhancedHeader
		{
			get { return m_enhancedHeader; }
			set { m_enhancedHeader = value; }
		}

		public DeviceType ControllerPresent
		{
			get { return m_controllerPresent; }
			set { m_controllerPresent = value; }
		}

		public DeviceType DataCorderPresent
		{
			get { return m_dataCorderPresent; }
			set { m_dataCorderPresent = value; }
		}

		/// <summary>
		/// The getter returns the stored array itself, so a caller changing its bytes changes this
		/// object's revision too.
		/// </summary>
		public byte[] ControllerSWRev
		{
			get { return m_controllerSWRev; }
			set { m_controllerSWRev = value; }
		}

		public byte[] DataCorderSWRev
		{
			get { return m_dataCorderSWRev; }
			set { m_dataCorderSWRev = value; }
		}

		public string ControllerATMSerialNumber
		{
			get { return m_controllerATMSerialNumber; }
			set { m_controllerATMSerialNumber = value; }
		}

		public ushort DataCorderSoftwareVersion
		{
			get { return m_dataCorderSoftwareVersion; }
			set { m_dataCorderSoftwareVersion = value; }
		}

		public string DataCorderSerialNumber
		{
			get { return m_dataCorderSerialNumber; }
			set { m_dataCorderSerialNumber = value; }
		}

		public string ControllerSerialNumber
		{
			get { return m_controllerSerialNumber; }
			set { m_controllerSerialNumber = value; }
		}

		/// <summary>
		/// Checks the type against both the controller and the DataCorder slot; passing NONE
		/// therefore returns true while either slot is still unset.
		/// </summary>
		public bool IsControllerOfType(DeviceType type)
		{
			return (m_controllerPresent == type || m_dataCorderPresent == type);
		}
	}
}
