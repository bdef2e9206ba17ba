using System;
using System.Text;
using System.IO;
using System.Globalization;
using Util;

namespace SolvaBex
{
	#region Files
	/// <summary>
	/// Container class for the controller download file header.
	/// </summary>
	public class SGPlusFlashFileHeader
	{
		private Log m_log;

		public readonly string Description;
		public readonly DateTime m_releaseDate;
		public readonly byte m_releaseDateVersion;
		public readonly byte[] CompatibleHardwareRevisions;
		public readonly byte[] CompatibleHardwareTypes;
		public readonly byte ApplicationType;
		public readonly byte[] CheckSum;
		public readonly byte NumberOfBanks;

		public readonly long DataOffset;

		/// <summary>
		/// Creates a new instance from a stream.
		/// </summary>
		/// <param name="stream">The stream to read the data from.</param>
		private SGPlusFlashFileHeader(Stream stream, DateTime releaseDate)
		{
			string sdate = String.Empty;

			m_log = LogManager.GetLogger(GetType());

			// The reader buffers ahead, so the stream position afterwards does not mark the data
			// start. DataOffset does.
			StreamReader reader = new StreamReader(stream, Encoding.Default);
			string line = reader.ReadLine();
			// A file without a "[Data]" line makes ReadLine return null and line.Length throw.
			while (line != "[Data]")
			{
				// Adds 2 per line for CRLF line endings. The offset counts characters, which equal
				// bytes only for a single-byte encoding.
				DataOffset += line.Length + 2;

				// Keys that are absent leave their fields null or zero, and CheckCompatibility
				// then fails on null hardware lists.
				SetBytes(line, "Checksum=", ref CheckSum);

				SetBytes(line, "HardwareType=", ref CompatibleHardwareTypes);
				SetBytes(line, "HardwareRevision=", ref CompatibleHardwareRevisions);
				SetByte(line, "ApplicationType=", ref ApplicationType);
				SetByte(line, "BankCount=", ref NumberOfBanks);
				SetString(line, "Description=", ref Description);
				SetString(line, "ReleaseDate=", ref sdate);

				line = reader.ReadLine();
			}

			// Release date is the build date of the download tool.
			// release date version is the now time of the computer where the download tool was built.
			// releaseDateVersion = hour * 4 + (15 min block).
			// Example: 13:20 hours => releaseDateVersion = 13 * 4 + (20 / 15) = 52 + 1.33 = 53.33 = 53 Integer Div.
			//
			// To retrieve hours & minutes
			// Hour = releaseDateVersion \ 4
			// Min = (releaseDateVersion Mod 4) * 15
			m_releaseDate = releaseDate;
			// Add in the offset for this user.
			m_releaseDate = m_releaseDate.Add(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
			// This fallback version comes from the supplied date shifted by the local UTC offset:
			// 13:20 gives 13 * 4 + 20 / 15 = 53.
			m_releaseDateVersion = System.Convert.ToByte(
				m_releaseDate.Hour * 4 + m_releaseDate.Minute / 15);
			// An 8-character ReleaseDate has the form YYMMDDVV and overrides the fallback. For
			// example "24031535" gives 15 March 2024 and version 0x35 = 53.
			if (sdate.Length == 8 )
			{
				try
				{
					m_releaseDate = new DateTime(System.Convert.ToInt32(sdate.Substring(0, 2)) + 2000, // Year
						System.Convert.ToInt32(sdate.Substring(2, 2)), // Month
						System.Convert.ToInt32(sdate.Substring(4, 2)), 0, 0, 0); // Day
					m_releaseDateVersion = Byte.Parse(sdate.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
				}
				catch (Exception ex)
				{
					// On a parse error the fields set so far are kept. The DateTime constructor
					// throws before assigning, so the date stays the fallback.
					m_log.Error("SGPlusFlashFileHeader", "Invalid date / time stored in controller", ex);
				}
			}

			// do not include code from the beginning of secondline..
			DataOffset += line.Length + 2;
		}

		public static SGPlusFlashFileHeader FromStream(Stream stream, DateTime releaseDate)
		{
			// The header is always parsed from the start, whatever the stream position.
			stream.Seek(0, SeekOrigin.Begin);
			return new SGPlusFlashFileHeader(stream, releaseDate);
		}

		private bool SetString(string data, string valueName, ref string target)
		{
			if (data.StartsWith(valueName))
			{
				target = data.Replace(valueName, "");
				return true;
			}
			return false;
		}

		private void SetByte(string data, string valueName, ref byte target)
		{
			byte[] bytes = null;
			if (SetBytes(data, valueName, ref bytes))
			{
				// An empty value leaves the target unchanged. With more than one byte only the
				// first is used.
				if (bytes.Length > 0)
				{
					target = bytes[0];
				}
				if (bytes.Length != 1)
				{
					m_log.Warning("SetByte", "Unexpected data length.");
				}
			}
		}

		private bool SetBytes(string data, string valueName, ref byte[] target)
		{
			if (data.StartsWith(valueName))
			{
				target = GetBytes(data.Replace(valueName, ""));
				return true;
			}
			return false;
		}

		private byte[] GetBytes(string data)
		{
			data = data.Trim();

			// An odd digit count is left-padded, so "ABC" becomes "0ABC" = 0x0A, 0xBC.
			if ((data.Length % 2) != 0)
			{
				data = "0" + data;
				m_log.Warning("GetBytes", string.Format("data.Length % 2 != 0, data: {0}", data));
			}
			int charactersDiscarded;
			byte[] ret = HexEncoding.GetBytes(data, out charactersDiscarded);
			if (charactersDiscarded > 0)
			{
				m_log.Warning("GetBytes", string.Format("{0} characters discarded converting {1} to bytes.", charactersDiscarded, data));
			}
			return ret;
		}
	}
	#endregion
}
