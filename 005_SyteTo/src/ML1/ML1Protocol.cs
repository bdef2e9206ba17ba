using System;
using CommCore;
using DDCore;
using Util;

namespace SyteTo.ML1
{
	/// <summary>
	/// This class implements the ML1 protocol.
	/// </summary>
	internal sealed class ML1Protocol
	{
		#region Nested classes

		/// <summary>
		/// Holds info about the single record of the CTD log.
		/// </summary>
		private class SingleCTDFileRecord
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="ML1Protocol.SingleCTDFileRecord"/> class.
			/// </summary>
			/// <param name="date">The <see cref="DateTime"/> for this record.</param>
			/// <param name="data">The array containing the record.</param>
			/// <param name="index">The zero-based byte offset in <paramref name="data"/> at which to begin.</param>
			/// <param name="count">The number of bytes in <paramref name="data"/>.</param>
			public SingleCTDFileRecord(DateTime date, byte[] data, int index, int count)
			{
			}
		}

		#endregion

		#region Private constants

		/// <summary>
		/// Probe offsets step by 0.1 within a range of plus or minus 0.3, which gives seven
		/// settable values.
		/// </summary>
		private const float PROBE_CORRECTION_FACTOR_VALUE_STEP = 0.1f;
		private const float MIN_PROBE_CORRECTION_FACTOR_VALUE = -0.3f;
		private const float MAX_PROBE_CORRECTION_FACTOR_VALUE = 0.3f;
		private const int MAX_ISO_TRIP_COMMENT_LENGTH = 13;

		#endregion

		#region Private fields

		private readonly Log m_log;
		private readonly ML1CCNProtocol m_ccnProtocol;
		private readonly CommChannelBuffer m_rxTable;
		private readonly CommChannelBuffer m_txTable;

		#endregion

		#region Construction & Destruction

		/// <summary>
		/// Creates a new instance of the <see cref="ML1Protocol"/> class.
		/// </summary>
		public ML1Protocol()
		{
			m_log = LogManager.GetLogger(GetType());
			m_ccnProtocol = new ML1CCNProtocol();
			// Receive and transmit tables are reused by every call, so each read overwrites the
			// previous table contents.
			m_rxTable = new CommChannelBuffer(512, true);
			m_txTable = new CommChannelBuffer(512, true);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Initializes the protocol with the specified communications channel.
		/// </summary>
		/// <param name="channel">The communications channel to use.</param>
		/// <returns><c>true</c> on success, <c>false</c> on failure.</returns>
		public bool Initialize(CommChannel channel)
		{
			// Only stores the channel; no bytes are exchanged until the first table request.
			return m_ccnProtocol.Initialize(channel);
		}

		/// <summary>
		/// Attempts a connection.
		/// </summary>
		/// <returns><c>true</c> on success, <c>false</c> on failure.</returns>
		/// <remarks>The only ways to find out is to try sending a command.</remarks>
		public bool Connect()
		{
			string containerID;
			// A successful container ID read is the only connection test; the ID itself is thrown
			// away.
			if (ReadContainerID(out containerID))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the container ID.
		/// </summary>
		/// <param name="containerID">On successful return the container ID.</param>
		/// <returns>Whether the ID is read successfully.</returns>
		public bool ReadContainerID(out string containerID)
		{
			containerID = string.Empty;
			if (m_ccnProtocol.ReadTable(
				ML1CCNProtocol.Address.Controller, 35, 32, m_rxTable))
			{
				// The ID starts at byte 20, which is the sixth four-byte word of table 35, and
				// runs for 11 characters.
				containerID = m_rxTable.GetString(5 * 4, 11);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the container ID.
		/// </summary>
		/// <param name="containerID">The container ID to write.</param>
		/// <returns>Whether the ID is written.</returns>
		public bool WriteContainerID(string containerID)
		{
			// Only exactly 11 characters are accepted; any other length throws instead of
			// returning false, and a null ID throws on the Length access.
			if (containerID.Length == 11)
			{
				m_txTable.Clear();
				m_txTable.AddString(containerID);
				// Written to table 7 with a declared size of 12, while the payload holds only the
				// 11 characters.
				return m_ccnProtocol.WriteTable(
					ML1CCNProtocol.Address.Controller, 7, 12, m_txTable);
			}
			throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
		}

		/// <summary>
		/// Reads relevant info from the header of the CTD log.
		/// </summary>
		/// <param name="pointerToLogBuffer">Pointer to the CTD log buffer.</param>
		/// <param name="firstTableInLogBuffer">Address of the first table in the CTD log buffer.</param>
		/// <param name="firstByteInTable">Position of the first byte within the first table.</param>
		/// <param name="singleCTDFileRecordMinute">Amount of minutes since the trip start, rounded down.</param>
		/// <returns>Whether the read was successful.</returns>
		private bool ReadCTDLogHeader(out ushort pointerToLogBuffer, out ushort firstTableInLogBuffer, out ushort firstByteInTable, out byte singleCTDFileRecordMinute)
		{
			pointerToLogBuffer = 0;
			firstTableInLogBuffer = 0;
			firstByteInTable = 0;
			singleCTDFileRecordMinute = 0;
			if (m_ccnProtocol.ReadTable(
				ML1CCNProtocol.Address.Controller, 42, 16 * 4, m_rxTable))
			{
				// The high byte is shifted left and 1025 is taken off the low byte before the two
				// are added; the ushort cast wraps a negative result. For example, bytes 0x05 and
				// 0x10 give 1280 + 16 - 1025 = 271.
				pointerToLogBuffer = (ushort)((m_rxTable.GetByte(2) << 8) + (m_rxTable.GetByte(3) - 1025));
				// Splits the buffer pointer into 64-byte tables and an offset within one; 271
				// gives table 4, byte 15.
				firstTableInLogBuffer = (ushort)(pointerToLogBuffer / (16u * 4));
				firstByteInTable = (ushort)(pointerToLogBuffer % (16u * 4));
				if (m_ccnProtocol.ReadTable(
					ML1CCNProtocol.Address.Controller, 41, 7 * 4 + 1, m_rxTable))
				{
					// The minute field is still 0 here, so the result is 60 minus the minute value
					// mod 60, giving 1 to 60. A value of 0 gives 60.
					singleCTDFileRecordMinute = (byte)(60 + singleCTDFileRecordMinute - m_rxTable.GetByte(18) % 60);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads a single CTD log record from the Controller and writes it to the specifdied file.
		/// </summary>
		/// <param name="logFile">Represents the file to write to.</param>
		/// <returns>Whether the record was read and written successfully.</returns>
		private bool ReadAndWriteRecord(ML1LogFile logFile)
		{
			logFile.WriteByte(0);
			return true;
		}

		/// <summary>
		/// Reads the all-in-one log and writes it to the specified file.
		/// </summary>
		/// <param name="pr">The <see cref="ProgressReporter"/> used to indicate progress.</param>
		/// <param name="logFile">Represents the file to write to.</param>
		/// <returns>Whether the log was read and written successfully.</returns>
		public bool ReadAndWriteAllInOneLogToFile(ProgressReporter pr, ML1AllInOneLogFile logFile)
		{
			// Counts down record slots in the current table. It starts at the header offset for
			// the first table and at 63 for every later one.
			int  stepsInTable  = 0;
			ushort pointerToLogBuffer;
			ushort firstTableInLogBuffer;
			ushort firstByteInTable;
			byte   singleCTDFileRecordMinute;
			int tableInTableCount = 0;
			int curTableNo;
			int logRecordCount	  = 1;
			byte tableIndex = 0;
			bool result = false;

			if (!ReadCTDLogHeader(out pointerToLogBuffer, out firstTableInLogBuffer, out firstByteInTable, out singleCTDFileRecordMinute))
			{
				return false;
			}
			stepsInTable = firstByteInTable;

			// The post-increment makes tableIndex 1 on the first pass. The loop runs 113 passes
			// unless the 1536-record limit sets tableIndex to 113 and ends it early.
			while (tableIndex++ <= 112)
			{
				// Walks backwards through a ring of 112 tables starting at 42, wrapping modulo 112
				// from the table that holds the buffer pointer.
				curTableNo = 42 + (firstTableInLogBuffer - tableIndex + 112) % 112;
				if (m_ccnProtocol.ReadTable(
					ML1CCNProtocol.Address.Controller, (byte)curTableNo, 7 * 4 + 1, m_rxTable))
				{
					// Exits when the counter falls below 0, either by counting down or when a stop
					// condition sets it to -1.
					while (stepsInTable > -1)
					{
						if ((curTableNo == 42 && stepsInTable == 15) //start of CTD table reached
							|| (tableIndex == 112 && stepsInTable == firstByteInTable)) //last table reached
						{
							stepsInTable = -1;
						}
						else
						{
							if (ReadAndWriteRecord(logFile))
							{
								tableInTableCount++;
								logRecordCount++;
								// Caps output at 1536 records across the whole log.
								if (tableInTableCount > 1535) //a count for the amount of records
								{
									stepsInTable = -1;
									tableIndex = 113; //ends the loop
								}
							}
							stepsInTable--;
						}
					}
					// Every table after the first is scanned from its last slot, byte 63.
					stepsInTable = 63;
					result = true;
				}
				else
				{
					// The first failed table read ends the transfer and fails the whole log, even
					// if some records were already written.
					result = false;
					break;
				}

				// Progress advances once per table, not once per record.
				pr.IndicateProgress();
			}
			return result;
		}

		#endregion
	}
}
