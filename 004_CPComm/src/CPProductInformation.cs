using CommCore;
using System;
using System.Linq;
using Util;

namespace CPComm
{
	/// <summary>
	/// Holds product information data in raw values.
	/// </summary>
	public sealed class CPProductInformation
	{
		private readonly byte[] m_data;

        readonly bool m_sgPlusWithWrongHardwareType;

		/// <summary>
		/// Accepts 22 or 23 bytes; the 23rd is the application status.
		/// </summary>
		internal CPProductInformation(CommChannelBuffer data)
		{
			// Max. Length is currently 23:
            m_data = new byte[23];
		    if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            else if (data.Count == 22 || data.Count == 23)
            {
                Array.Copy(data.Bytes, m_data, 22);
                // The Application Status did not used to be reported by the
                // firmware, so to indicate that it is missing report 0xFF.
                if (data.Count == 22)
                    m_data[22] = 0xFF;
                else
                    m_data[22] = data[22];
            }
            else
            {
                throw new ArgumentOutOfRangeException("data.Length", String.Format("data.Length={0}: Must be 22 or 23", data.Count));
            }

		    // In some cases a hardware type of SG+ used to be reported for the RS2-LAN.
            if (data[4] == 0x04 && data[5] == 0x01 && data[6] == 0x08 && data[7] == 0x01)
            {
                m_sgPlusWithWrongHardwareType = true;
            }
            else
            {
                m_sgPlusWithWrongHardwareType = false;
            }

		}

		/// <summary>
		/// Gets the product information format.
		/// </summary>
		public byte Format { get { return this.m_data[0]; } }

		/// <summary>
		/// Gets the product hardware revision.
		/// </summary>
		public byte HardwareRevision { get { return this.m_data[1]; } }

        /// <summary>
        /// Gets the product's hardware type as kode.
        /// </summary>
        public byte HardwareTypeAsByte { get { return this.m_data[2]; } }

        /// <summary>
        /// Gets the product's hardware type as enumerated value.
        /// </summary>
        public CPHardwareType HardwareType
        {
            get
            {
                switch (this.HardwareTypeAsByte)
                {
                    // 0x12 means RS2-LAN except for the flagged boot loader release, where it
                    // means SG+.
                    case 0x12:
                        if (m_sgPlusWithWrongHardwareType)
                            return CPHardwareType.SGPlus;
                        else
                            return CPHardwareType.RS2LAN;

                    case 0x18:
                        return CPHardwareType.MP4000;

                    case 0x84:
                        return CPHardwareType.SGPlus;

                    default:
                        return CPHardwareType.Unknown;
                }
            }
        }

		/// <summary>
		/// Gets the boot loader release's compatibility data
		/// </summary>
		public byte BootLoaderCompatibility { get { return this.m_data[3]; } }

		/// <summary>
		/// Gets the version of the boot loader currently installed.
		/// </summary>
        public string BootLoaderRelease { get { return HexEncoding.ToString(m_data, 4, 4); } }

		/// <summary>
		/// Gets the hardware serial number.
		/// </summary>
        public string HardwareSerial { get { return HexEncoding.ToString(m_data, 8, 4); } }

        /// <summary>
        /// Gets the application type.
        /// </summary>
        public byte ApplicationType { get { return this.m_data[16]; } }

        /// <summary>
        /// Gets the release of the software application currently installed.
        /// </summary>
        public string ApplicationRelease { get { return HexEncoding.ToString(m_data, 17, 4); } }

        /// <summary>
        /// Gets the checksum for the application.
        /// </summary>
        public string ApplicationCheckSum { get { return HexEncoding.ToString(m_data, 12, 4); } }

        /// <summary>
        /// Offset 21: 0x00 is boot loader, 0x01 application, 0xFF unused.
        /// </summary>
        public byte RunModeAsByte { get { return this.m_data[21]; } }

        /// <summary>
        /// Gets the current run mode of the device.
        /// </summary>
		public CPRunMode RunMode
		{
			get
			{
				switch (this.RunModeAsByte)
				{
					case 0x00:
						return CPRunMode.BootLoader;

					case 0x01:
						return CPRunMode.Application;

					case 0xFF:
						return CPRunMode.Unused;

					default:
						return CPRunMode.Unknown;
				}
			}
        }

        /// <summary>
        /// Gets the application status.
        /// </summary>
        public byte ApplicationStatus { get { return this.m_data[22]; } }
    }
}
