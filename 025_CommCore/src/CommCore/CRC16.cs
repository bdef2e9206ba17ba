namespace CommCore
{
	/// <summary>
	/// The two 16-bit CRCs of the protocols.
	/// </summary>
	public class CRC16
	{
		/// <summary>
		/// CRC-16/ARC: polynomial 0x8005 reflected (0xA001), initial value 0, no final XOR; the
		/// check value of "123456789" is 0xBB3D. Appended low byte first (AddUShort of a
		/// little-endian buffer), the CRC over the data and its CRC is 0, which the SYNC and table
		/// protocols check.
		/// </summary>
		public ushort Calculate(byte[] data, int offset, int count)
		{
			ushort crc = 0;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
			}
			return crc;
		}

		/// <summary>
		/// CRC-16/XMODEM (CCITT polynomial 0x1021, initial value 0, not reflected, no final XOR),
		/// sent high byte first after each XModem block; the check value of "123456789" is 0x31C3.
		/// </summary>
		public int Calculate_ccitt(byte[] data, int offset, int count)
		{
			int crc = 0;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= data[i] << 8;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
			}
			return crc;
		}
	}
}
