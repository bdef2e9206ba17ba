/*
 * Flashes new firmware into the controller. DecosFlashFile reads and validates the whole file and
 * yields it as address-stamped blocks of up to 120 bytes, which DECOSFlashLoadProtocol sends
 * through the shared data protocol. If the controller answers a header-data read, StartFlashLoad
 * checks the file's controller group against it and switches it to boot loader mode. It then
 * requires the boot loader to answer, writes every block, restarts the application and checks the
 * group again. A failed step logs an error and returns false.
 */
using System;
using CommCore;
using DDCore;
using DDDorritor;
using Util;
using System.Security.Cryptography;

namespace DDDorritor
{
	/// The flash loader datalayer for communication with the Decos controller.
	internal sealed class DECOSFlashLoadProtocol
	{
		private const byte MESSAGE_TYPE_MODE_CHANGE    = 0x37;
		private const byte MESSAGE_TYPE_DOWNLOAD_BLOCK = 0x37;
		private const byte MESSAGE_TYPE_DATA_DOWNLOAD  = 0x76;
		private const byte IGNORE = 0xFF;

		private const byte REPLAY_MESSAGE_DOWNLOAD_BLOCK = 0xB7;

		private const byte CMD_DOWNLOAD_HEADER_DATA      = 0x60;

		private const byte REPLY_MESSAGE_DOWNLOAD_DATA = 0xF6;

		/// <summary>
		/// Mode change and block download share message type 0x37 and differ in the first command
		/// byte; both expect reply type 0xB7, with 69 and 4 payload bytes.
		/// </summary>
		private readonly CommandStruct MODE_CHANGE     = new CommandStruct(MESSAGE_TYPE_MODE_CHANGE, new byte[] { 0x20, 0x00, IGNORE, IGNORE, IGNORE },REPLAY_MESSAGE_DOWNLOAD_BLOCK, 69);
		private readonly CommandStruct DOWNLOAD_BLOCK  = new CommandStruct(MESSAGE_TYPE_DOWNLOAD_BLOCK, new byte[] { 0x10 },REPLAY_MESSAGE_DOWNLOAD_BLOCK, 4);
		private readonly CommandStruct READ_RAM        = new CommandStruct(0x07, new byte[] { 0xF0 }, 0x87, 128);
		private readonly CommandStruct READ_HEADER_DATA = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, new byte[] { CMD_DOWNLOAD_HEADER_DATA, IGNORE, IGNORE, IGNORE },REPLY_MESSAGE_DOWNLOAD_DATA, 0x54);

		private readonly CommChannelBuffer m_txData;
		private readonly CommChannelBuffer m_rxData;
		private readonly Log m_log;
		private DECOSProtocol m_protocol;
		private DECOSDataProtocol m_dataProtocol;

		private byte[] m_flashBuffer = new byte[120];

		public DECOSFlashLoadProtocol(DECOSProtocol protocol)
		{
			m_txData = new CommChannelBuffer(256, true);
			m_rxData = new CommChannelBuffer(256, true);
			m_log = LogManager.GetLogger(GetType());
			m_protocol = protocol;
			m_dataProtocol = protocol.DataProtocol;
		}

		public bool IsConnected()
		{
			return CheckDownloadModus();
		}

		public bool StartFlashLoad(ProgressReporter pr, string filename)
		{
			using (var flash = new DecosFlashFile(pr, filename))
			{
				// A reply to the header-data read means the application is running; otherwise the
				// controller is taken to be in the boot loader already and only gets a 2-second
				// pause.
				if (IsInApplicationModus())
				{
					pr.SetMessage("Checking compatibility...");
					pr.IndicateProgress();
					if (!CheckCompatability(flash.ControllerGroup))
					{
						m_log.Error("StartFlashLoad", "Flash file not compatible with controller");
						return false;
					}

					pr.SetMessage("Restarting in boot load mode...");
					StartBootloader();
					// The boot loader command expects no reply, so a fixed 10-second wait gives
					// the controller time to restart before it is polled.
					Wait(pr, 10);
				}
				else
				{
					Wait(pr, 2);
				}

				pr.SetMessage("Erasing flash...");

				if (!CheckDownloadModus())
				{
					m_log.Error("StartFlashLoad", "Controller not in boot loader mode");
					return false;
				}

				pr.SetMessage("Downloading blocks...");
				foreach (var dataBlock in flash)
				{
					if (!WriteToRAM(dataBlock))
					{
						m_log.Error("StartFlashLoad", "Failed to write data block to RAM!");
						return false;
					}
					pr.IndicateProgress();
				}

				pr.SetMessage("Starting application...");
				StartApplication();

				Wait(pr, 4);
				pr.SetMessage("Checking firmware...");
				pr.IndicateProgress();
				if (!CheckCompatability(flash.ControllerGroup))
				{
					m_log.Error("StartFlashLoad", "Flash file istn't equal to firmware in controller");
					return false;
				}

				return true;
			}
		}

		private void Wait(ProgressReporter pr, int seconds)
		{
			// Sleeps in 100 ms steps so progress keeps moving: 10 seconds gives 100 steps.
			for (int i = 0; i < seconds * 10; i++ )
			{
				System.Threading.Thread.Sleep(100);
				pr.IndicateProgress();
			}
		}

		public bool CheckCompatability(byte controllerGroupToCompareTo)
		{
			var isCorrect = false;
			DorritorControllerType controllerType;
			// The group check runs only when ReadControllerType succeeds; an unknown controller
			// type or a failed read leaves the result false.
			if (m_protocol.ReadControllerType(out controllerType))
			{
				// Each controller type accepts exactly one group byte: III_b needs 0x22, III_c
				// 0x23 and III_d 0x24.
				switch (controllerType)
				{
					case DorritorControllerType.DECOS_III_b:
						isCorrect = controllerGroupToCompareTo == 0x22;
						break;
					case DorritorControllerType.DECOS_III_c:
						isCorrect = controllerGroupToCompareTo == 0x23;
						break;
					case DorritorControllerType.DECOS_III_d:
						isCorrect = controllerGroupToCompareTo == 0x24;
						break;
					default:
						break;
				}
			}
			return isCorrect;
		}
		
		public bool IsInApplicationModus()
		{
			m_txData.Clear();
			return m_dataProtocol.SendAndReceiveTelegram(READ_HEADER_DATA, m_txData, m_rxData);
		}

		private void StartBootloader()
		{
			m_txData.Clear();
			// Mode change payloads are 16 bytes, a mode byte followed by 15 zeros; mode 1 is sent
			// here without waiting for an answer.
			m_txData.AddByte(0x00 | 1);
			for (int i = 0; i < 15; i++)
				m_txData.AddByte(0x00);

			m_dataProtocol.SendTelegram(MODE_CHANGE, m_txData);
		}

		private bool CheckDownloadModus()
		{
			m_txData.Clear();
			m_txData.AddByte(0x00 | 2);
			for (int i = 0; i < 15; i++)
				m_txData.AddByte(0x00);

			// Mode 2 is the only mode change that waits for a reply, so its 69-byte answer is what
			// shows the boot loader is listening.
			if (m_dataProtocol.SendAndReceiveTelegram(MODE_CHANGE, m_txData, m_rxData))
				return true; 
			
			return false;
		}

		public void StartApplication()
		{
			m_txData.Clear();
			m_txData.AddByte(0x00 | 3);
			for (int i = 0; i < 15; i++)
				m_txData.AddByte(0x00);

			m_dataProtocol.SendTelegram(MODE_CHANGE, m_txData);
		}

		private bool WriteToRAM(DataBlock dataBlock)
		{
			m_txData.Clear();
			// The address goes out as three bytes, high byte first, then the length: address
			// 0x00C00078 with 50 bytes gives C0 00 78 32.
			m_txData.AddByte((byte)((dataBlock.m_address >> 16) & 0xFF));
			m_txData.AddByte((byte)((dataBlock.m_address >> 8) & 0xFF));
			m_txData.AddByte((byte)(dataBlock.m_address  & 0xFF));
			m_txData.AddByte(dataBlock.m_length);

			// Data is copied from the shared file list through the 120-byte scratch buffer, so a
			// block length must not exceed 120.
			dataBlock.m_data.CopyTo(dataBlock.m_offsetIndex, m_flashBuffer, 0, dataBlock.m_length);
			m_txData.AddBytes(m_flashBuffer, 0, dataBlock.m_length);

			// Pads the data to 0x78 (120) bytes, so every block telegram carries 124 payload
			// bytes; a 50-byte block gets 70 zeros.
			for (int i = dataBlock.m_length; i < 0x78; i++)
				m_txData.AddByte(0x00);

			if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_BLOCK, m_txData, m_rxData))
				return true; 

			return false;
		}
	}

	/// <summary>
	/// Holds the complete file in memory after construction; the constructor throws when validation
	/// fails, and the file stays open until Dispose.
	/// </summary>
	public class DecosFlashFile : IDisposable, System.Collections.Generic.IEnumerable<DataBlock>
	{
		private const int HEADER_SIZE = 16;
		private const string FILE_HEADER = "DAIKINCODAIKINCO";
		private const int MAX_BLOCK_SIZE = 120;
		private const int START_ADDRESS = 0x00C00000;

		private readonly System.IO.FileStream m_file;
		private readonly System.IO.StreamReader m_reader;
		private System.Collections.Generic.List<byte> m_data;

		private byte m_controllerGroup;
	
		public DecosFlashFile(ProgressReporter pr, string filename)
		{
			m_file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			m_reader = new System.IO.StreamReader(m_file);

			LoadData(pr);
		}

		public byte ControllerGroup
		{
			get { return m_controllerGroup; }
		}

		private bool ValidateFlashFile()
		{
			// A file shorter than 16 bytes makes GetRange throw here rather than return false.
			var headerArray = m_data.GetRange(0, HEADER_SIZE).ToArray();
			var headerStr = System.Text.Encoding.ASCII.GetString(headerArray, 0, HEADER_SIZE);
			
			// Check Dorritor header
			if (FILE_HEADER.Equals(headerStr) && 
				m_data[16] == 0x21 && 
				m_data[17] == 0x22)
			{
				// Bytes 16 and 17 must be 0x21 and 0x22; each further byte continuing 0x23, 0x24
				// raises the group, so 21 22 23 00 gives 0x23, and a run reaching 0x25 at byte 20
				// rejects the file.
				m_controllerGroup = 0x22;
				if(m_data[18] == 0x23) 
				{
					m_controllerGroup = 0x23;
					if (m_data[19] == 0x24)
					{
						m_controllerGroup = 0x24;
						if (m_data[20] == 0x25)
							return false;
					}
				}
					
				return true;
			}
			return false;
		}

		private void LoadData(ProgressReporter pr)
		{
			var b = 0;
			var i = 0;
			
			m_data = new System.Collections.Generic.List<byte>();
			
			pr.SetMessage("Loading flash data...");

			// Load data file
			while ((b = m_reader.BaseStream.ReadByte()) != -1)
			{
				m_data.Add((byte)b);
				i ++;
				if (i++ % 100 == 0)
				{
					pr.IndicateProgress();
				}
			}
			
			pr.SetMessage("Loading flash data...");
			if (!ValidateFlashFile())
			{
				throw new Exception(string.Format("No correct version was found, must be belong to either 22, 23 or 24 group"));
			}
		}

		#region IEnumerable<DataBlock> Members

		public System.Collections.Generic.IEnumerator<DataBlock> GetEnumerator()
		{
			// Blocks start at index 0, so the header bytes are sent too, and addresses advance
			// from 0x00C00000 in step with the data index.
			int currentAddress = START_ADDRESS;
			byte currentSendLength = 0;

			int curentDataIndex = 0;

			// If length is 0 we're done reading the file - abort
			do
			{		
				currentSendLength = MAX_BLOCK_SIZE;
				// If remaining data is lass than max size
				if (curentDataIndex + MAX_BLOCK_SIZE >= m_data.Count)
				{
					currentSendLength = (byte)(m_data.Count - curentDataIndex);
				}

				// Blocks are created lazily and reference m_data, so enumeration has to finish
				// before Dispose clears it.
				var dataBlock = new DataBlock(currentAddress, curentDataIndex, m_data, currentSendLength);
					
				curentDataIndex += currentSendLength;
				currentAddress += currentSendLength;
				
				yield return dataBlock;
			} while (currentSendLength > 0);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			m_data = null;
			// StreamReader.Close also closes the underlying FileStream.
			m_reader.Close();
		}

		#endregion

	}

	/// <summary>
	/// Marks a slice of the shared file list by offset and length, with its target address, without
	/// copying the bytes.
	/// </summary>
	public class DataBlock
		{
			public readonly int m_address;
			public readonly int m_offsetIndex;
			public readonly System.Collections.Generic.List<byte> m_data;
			public readonly byte m_length;

			public DataBlock(int address, int offsetIndex, System.Collections.Generic.List<byte> data, byte length)
			{
				m_address = address;
				m_offsetIndex = offsetIndex;
				m_data = data;
				m_length = length;
			}
		}
}
