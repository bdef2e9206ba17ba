using System;
using System.Text;

namespace Util
{
	/// <summary>
	/// Bytes as hexadecimal text and back.
	/// </summary>
	public static class HexEncoding
	{
		/// <summary>
		/// Two upper-case hex digits per byte, without separators.
		/// </summary>
		public static string ToString(byte[] bytes)
		{
			return ToString(bytes, 0, bytes.Length);
		}
		public static string ToString(byte[] bytes, int offset, int count)
		{
			StringBuilder sb = new StringBuilder(count * 2);
			for (int i = offset; i < offset + count; i++)
				sb.Append(bytes[i].ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// Converts the hex digits of hexString, two to a byte. discarded counts the characters
		/// that were not used: those that are no hex digit, and a last unpaired digit.
		/// </summary>
		public static byte[] GetBytes(string hexString, out int discarded)
		{
			StringBuilder digits = new StringBuilder(hexString.Length);
			foreach (char c in hexString)
			{
				if (Uri.IsHexDigit(c))
					digits.Append(c);
			}
			discarded = hexString.Length - digits.Length;
			if (digits.Length % 2 != 0)
			{
				digits.Length--;
				discarded++;
			}

			byte[] bytes = new byte[digits.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
			return bytes;
		}
	}

	/// <summary>
	/// Packed binary-coded decimal: two decimal digits in one byte, the tens in the high nibble.
	/// </summary>
	public static class BCD
	{
		public static int ToBinary(byte bcd)
		{
			return (bcd >> 4) * 10 + (bcd & 0x0F);
		}
		public static byte ToBCD(int value)
		{
			return (byte)((((value / 10) % 10) << 4) | (value % 10));
		}
	}

	/// <summary>
	/// Checks of user-entered identifiers.
	/// </summary>
	public static class Validator
	{
		/// <summary>
		/// Computes the ISO 6346 check digit of the first 10 characters of a container ID (owner
		/// code, category and serial number). Returns true when those follow the layout (4
		/// letters, 6 digits) and, for an 11-character ID, the check digit matches; checkChar is
		/// '?' when no digit can be computed.
		/// </summary>
		public static bool ValidContainerID(string containerID, out char checkChar)
		{
			checkChar = '?';
			if (containerID == null || containerID.Length < 10)
				return false;

			int sum = 0;
			bool layoutOk = true;
			for (int i = 0; i < 10; i++)
			{
				char c = containerID[i];
				int value;
				if (c >= '0' && c <= '9')
				{
					value = c - '0';
					layoutOk &= i >= 4;
				}
				else if (c >= 'A' && c <= 'Z')
				{
					value = LetterValue(c);
					layoutOk &= i < 4;
				}
				else
				{
					return false;
				}
				sum += value << i;
			}

			checkChar = (char)('0' + (sum % 11) % 10);
			return layoutOk && (containerID.Length == 10 || containerID[10] == checkChar);
		}

		/// <summary>
		/// A is 10, and the values skip the multiples of 11: B is 12, L is 23, V is 34.
		/// </summary>
		private static int LetterValue(char letter)
		{
			int value = 10;
			for (char c = 'A'; c < letter; c++)
			{
				value++;
				if (value % 11 == 0)
					value++;
			}
			return value;
		}
	}
}
