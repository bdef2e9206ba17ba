using System;
using System.Text;

namespace CommCore
{
	/// <summary>
	/// A byte buffer for telegrams, with typed Add and Get members. It starts with room for
	/// MaxLength bytes and grows when more are added. The multi-byte members (ushort, short, uint,
	/// float) use the byte order chosen at construction: little-endian (low byte first) or
	/// big-endian (high byte first).
	/// </summary>
	public class CommChannelBuffer
	{
		#region Constructors

		/// <summary>
		/// A big-endian buffer.
		/// </summary>
		public CommChannelBuffer(int maxLength)
			: this(maxLength, false)
		{
		}

		/// <param name="littleEndian">True puts the low byte of multi-byte values first, as the
		/// protocols that append their CRC16 with AddUShort and check for a zero CRC residue need;
		/// false puts the high byte first.</param>
		public CommChannelBuffer(int maxLength, bool littleEndian)
		{
			m_maxLength = maxLength;
			m_littleEndian = littleEndian;
			m_bytes = new byte[maxLength];
		}

		#endregion

		#region Properties

		public int MaxLength
		{
			get { return m_maxLength; }
		}

		public int Count
		{
			get { return m_count; }
		}

		/// <summary>
		/// The backing array itself: the first Count bytes are the contents.
		/// </summary>
		public byte[] Bytes
		{
			get { return m_bytes; }
		}

		public byte this[int index]
		{
			get { return m_bytes[Check(index, 1)]; }
			set { m_bytes[Check(index, 1)] = value; }
		}

		#endregion

		#region Add

		public void Clear()
		{
			m_count = 0;
		}

		public void Add(CommChannelBuffer other)
		{
			AddBytes(other.m_bytes, 0, other.m_count);
		}

		public void AddByte(byte value)
		{
			Reserve(1);
			m_bytes[m_count++] = value;
		}

		public void AddBytes(byte[] data)
		{
			AddBytes(data, 0, data.Length);
		}

		public void AddBytes(byte[] data, int offset, int count)
		{
			Reserve(count);
			Array.Copy(data, offset, m_bytes, m_count, count);
			m_count += count;
		}

		public void AddUShort(ushort value)
		{
			AddOrdered(value, 2);
		}

		public void AddUInt(uint value)
		{
			AddOrdered(value, 4);
		}

		/// <summary>
		/// Adds 0..99 as one packed BCD byte.
		/// </summary>
		public void AddBCDByte(int value)
		{
			AddByte(Util.BCD.ToBCD(value));
		}

		/// <summary>
		/// Adds the characters as ASCII, one byte each.
		/// </summary>
		public void AddString(string value)
		{
			AddBytes(Encoding.ASCII.GetBytes(value));
		}

		#endregion

		#region Get

		public byte GetByte(int index)
		{
			return this[index];
		}

		public sbyte GetSignedByte(int index)
		{
			return (sbyte)this[index];
		}

		public byte[] GetBytes(int index, int count)
		{
			byte[] data = new byte[count];
			Array.Copy(m_bytes, Check(index, count), data, 0, count);
			return data;
		}

		public ushort GetUShort(int index)
		{
			return (ushort)GetOrdered(index, 2);
		}

		public short GetShort(int index)
		{
			return (short)GetOrdered(index, 2);
		}

		public uint GetUInt(int index)
		{
			return GetOrdered(index, 4);
		}

		/// <summary>
		/// An IEEE 754 single in the buffer's byte order.
		/// </summary>
		public float GetFloat(int index)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(GetOrdered(index, 4)), 0);
		}

		/// <summary>
		/// The packed BCD byte at index as 0..99.
		/// </summary>
		public int GetBCDByte(int index)
		{
			return Util.BCD.ToBinary(this[index]);
		}

		/// <summary>
		/// length bytes as packed BCD digits, two per byte, e.g. 0x12 0x34 gives "1234".
		/// </summary>
		public string GetBCDString(int index, int length)
		{
			return Util.HexEncoding.ToString(m_bytes, Check(index, length), length);
		}

		/// <summary>
		/// length bytes as ASCII characters.
		/// </summary>
		public string GetString(int index, int length)
		{
			return Encoding.ASCII.GetString(m_bytes, Check(index, length), length);
		}

		#endregion

		#region Internal and private functions

		/// <summary>
		/// Removes the first count bytes and moves the rest to the front.
		/// </summary>
		internal void RemoveFirst(int count)
		{
			Array.Copy(m_bytes, count, m_bytes, 0, m_count - count);
			m_count -= count;
		}

		private int Check(int index, int count)
		{
			if (index < 0 || count < 0 || index + count > m_count)
				throw new IndexOutOfRangeException(string.Format("Bytes {0}..{1} are outside the {2} in the buffer", index, index + count - 1, m_count));
			return index;
		}

		private void Reserve(int count)
		{
			if (m_count + count > m_bytes.Length)
				Array.Resize(ref m_bytes, Math.Max(m_bytes.Length * 2, m_count + count));
		}

		private void AddOrdered(uint value, int size)
		{
			for (int i = 0; i < size; i++)
			{
				int shift = m_littleEndian ? 8 * i : 8 * (size - 1 - i);
				AddByte((byte)(value >> shift));
			}
		}

		private uint GetOrdered(int index, int size)
		{
			Check(index, size);
			uint value = 0;
			for (int i = 0; i < size; i++)
			{
				int shift = m_littleEndian ? 8 * i : 8 * (size - 1 - i);
				value |= (uint)m_bytes[index + i] << shift;
			}
			return value;
		}

		#endregion

		#region Variables
		private readonly int m_maxLength;
		private readonly bool m_littleEndian;
		private byte[] m_bytes;
		private int m_count;
		#endregion
	}
}
