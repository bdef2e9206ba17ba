/*
 * Drives a controller firmware download over a CP2P link. It reads the controller's product
 * information and checks it against the download file's header. If the controller is not already
 * in boot loader mode, it restarts it there, then sends a prolog, every data block in order and an
 * epilog before starting the application. StartFlashLoad is the only public entry; it calls the
 * private steps in that fixed order and returns false at the first failure. The block, prolog and
 * epilog senders share the m_txData buffer, and each clears it before building its message.
 */
using System;
using CPComm;
using CommCore;
using Util;

namespace SolvaBex
{
	internal sealed class SGPlusFlashLoadProtocol
	{
		/// <summary>
		/// Single-byte command codes for the boot loader; 6 and 21 are the ASCII ACK and NAK
		/// control codes, and only ACK is used here as the expected reply.
		/// </summary>
		private const byte CMD_START_BOOTLOADER = (byte)'F';
		private const byte CMD_START_APPLICATION = (byte)'G';
		private const byte CMD_DOWNLOAD_PROLOG = (byte)'A';
		private const byte CMD_DOWNLOAD_EPILOG = (byte)'B';
		private const byte CMD_DOWNLOAD_DATA = (byte)'E';
		private const byte CMD_DOWNLOAD_ACK = (byte)6;
		private const byte CMD_DOWNLOAD_NACK = (byte)21;

		/// <summary>
		/// Reused for every outgoing payload; the receive buffer is passed only when sending
		/// blocks, and its contents are not read afterwards.
		/// </summary>
		private readonly CommChannelBuffer m_txData;
		private readonly CommChannelBuffer m_rxData;

		private readonly Log m_log;

		CPSystemProtocol m_systemProtocol;
		CPDataFormatCmdProtocol m_downloadProtocol;

		public SGPlusFlashLoadProtocol(CP2P cp2p)
		{
			m_txData = new CommChannelBuffer(256,false);
			m_rxData = new CommChannelBuffer(256,false);
			m_log = LogManager.GetLogger(GetType());
			m_systemProtocol = new CPSystemProtocol(cp2p);
			m_downloadProtocol = new CPDataFormatCmdProtocol(cp2p, (byte)1);
		}

		/// <param name="filename">The name of the controller os file to download.</param>
		public bool StartFlashLoad(ProgressReporter pr, string filename)
		{
			CPProductInformation prodInfo = null;
			SGPlusFlashFileHeader header;
			bool isValidProdInfo = false;

			// The using block disposes the file on every return path, including the early false
			// returns.
			using (SGPlusFlashFile file = new SGPlusFlashFile(pr, filename))
			{
				header = file.FileHeader;
				pr.SetMessage("Checking compatibility...");

				// Try 20 times to read product information.
				for (int i = 1; i <= 20; ++i)
				{
					pr.IndicateProgress();
					// Up to 20 reads are tried; the first success breaks out, so 20 failures leave
					// isValidProdInfo false and end the download.
					if (m_systemProtocol.ReadProductInformation(out prodInfo))
					{
						isValidProdInfo = true;
						break;
					}
					pr.IndicateProgress();
					m_log.Warning("StartFlashLoad", string.Format("ReadProductInformation FAILED, try {0} / {1}.", i, 20));
				}


				if (isValidProdInfo)
				{
					if (CheckCompatibility(prodInfo, header))
					{
						pr.SetMessage("Checking run mode...");
						pr.IndicateProgress();
						// A controller already running its boot loader is not reset; any other run
						// mode must be switched over first, because the download commands that
						// follow go to the boot loader.
						if (prodInfo.RunMode != CPRunMode.BootLoader)
						{
							// Restart controller - This renders the controller incommunicado
							if (ResetAndStartBootLoader(pr))
							{
								m_log.Info("StartFlashLoad", "Controller reset and boot loader started.");
							}
							else
							{
								m_log.Error("StartFlashLoad", "Failed to reset and start boot loader.");
								return false;
							}
						}

						// Cleanup flash
						pr.SetMessage("Erasing flash...");
						if (DownloadProlog(prodInfo, header, file.CheckSum))
						{
							pr.SetMessage("Downloading blocks...");

							// Download the data
							pr.StepCount = file.DataBlocks.Count;
							// Blocks are sent in list order, one message each; the first block
							// that is not acknowledged ends the download without sending the
							// epilog.
							foreach (SGPlusFlashFile.DataBlock b in file.DataBlocks)
							{
								pr.IncrementStep();
								if (!SendBlock(b.Address, b.Data, b.Offset, b.Length))
								{
									m_log.Warning("StartFlashLoad", "SendBlock FAILED");
									return false;
								}
							}

							pr.SetMessage("Verifying downloaded blocks...");
							pr.IndicateProgress();
							if (DownloadEpilog(prodInfo, header, file.CheckSum))
							{
								pr.SetMessage("Starting application...");
								pr.IndicateProgress();
								if (StartApplication())
								{
									m_log.Info("StartFlashLoad", "Application started.");
									return true;
								}
								else
								{
									m_log.Error("StartFlashLoad", "Failed to start the application (not acknowledged).");
								}
							}
							else
							{
								m_log.Error("StartFlashLoad", "DownloadEpilog FAILED");
							}
						}
						else
						{
							m_log.Error("StartFlashLoad", "DownloadProlog FAILED");
						}
					}
					else
					{
						m_log.Error("StartFlashLoad", "Compatibility check FAILED");
					}
				}
				else
				{
					m_log.Error("StartFlashLoad", "ReadProductInformation FAILED");
				}
			}

			return false;
		}

		private bool ResetAndStartBootLoader(ProgressReporter pr)
		{
			// The client may not always be able to start the bootloader the first time.
			// This loop forwards the controller resetting the bootloader flag untill 
			// the bootloader is started or the client is finished trying.

			for (int i = 1; i <= 4; ++i)
			{
				pr.SetMessage("Restarting in boot load mode...");
				pr.IndicateProgress();

				m_log.Info("ResetAndStartBootLoader", string.Format("Sending software reset (try {0} / {1})...", i, 4));
				m_systemProtocol.SoftwareReset();

				if (StartBootLoader(pr))
				{
					return true;
				}
			}

			return false;
		}

		private bool StartBootLoader(ProgressReporter pr)
		{
			pr.SetMessage("Starting boot loader...");

			m_log.Info("StartBootLoader", "Starting boot loader...");

			for (int i = 1; i <= 15; ++i)
			{
				pr.IndicateProgress();
				// Counts as started only when the reply is the ACK code; 100 is passed as the wait
				// for each try.
				if (m_downloadProtocol.SendAndReceiveMsg(CMD_START_BOOTLOADER, CMD_DOWNLOAD_ACK, 100))
				{
					return true;
				}
				m_log.Warning("StartBootLoader", string.Format("Start boot loader FAILED, try {0} / {1}.", i, 15));
			}

			return false;
		}

		private bool SendBlock(uint address, byte[] data, int offset, int length)
		{
			m_txData.Clear();
			// The message body is the block's load address followed by length bytes of data
			// starting at offset, sent with the data command and a wait of 1000.
			m_txData.AddUInt(address);
			m_txData.AddBytes(data, offset, length);

			if (m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_DATA, CMD_DOWNLOAD_ACK, m_txData, m_rxData, 1000))
			{
				return true;
			}
			m_log.Warning("SendBlock", "SendAndReceiveMsg FAILED");
			return false;
		}

		private bool StartApplication()
		{
			m_downloadProtocol.SendAndReceiveMsg(CMD_START_APPLICATION, CMD_DOWNLOAD_ACK, 10000);
			return true;
		}

		#region Implementation

		private bool DownloadProlog(CPProductInformation info,
			SGPlusFlashFileHeader header, uint applicationCheckSum)
		{
			m_txData.Clear();
			m_txData.AddByte(info.HardwareRevision);
			m_txData.AddByte(info.HardwareTypeAsByte);
			m_txData.AddUInt(applicationCheckSum);
			m_txData.AddByte(header.ApplicationType);

			DateTime dt = header.m_releaseDate;
			// Each decimal date part is written as text and reparsed as hex, so its two decimal
			// digits land in the two nibbles: year 2023 gives "23", which becomes byte 0x23, and
			// day 9 becomes 0x09.
			m_txData.AddByte(byte.Parse(Convert.ToString(dt.Year - 2000), System.Globalization.NumberStyles.HexNumber));
			m_txData.AddByte(byte.Parse(Convert.ToString(dt.Month), System.Globalization.NumberStyles.HexNumber));
			m_txData.AddByte(byte.Parse(Convert.ToString(dt.Day), System.Globalization.NumberStyles.HexNumber));
			// Versions below 100 get the same digit packing, so 53 is sent as 0x53; values from
			// 100 up cannot fit in two decimal digits and are sent as the raw value.
			if (header.m_releaseDateVersion < 100)
			{
				m_txData.AddByte(byte.Parse(Convert.ToString(header.m_releaseDateVersion), System.Globalization.NumberStyles.HexNumber));
			}
			else
			{
				m_txData.AddByte(header.m_releaseDateVersion);
			}

			// No receive buffer is passed, and the wait of 15000 is much longer than a block
			// send's 1000.
			if (m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_PROLOG, CMD_DOWNLOAD_ACK, m_txData, null, 15000))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool DownloadEpilog(CPProductInformation info,
			SGPlusFlashFileHeader header, uint applicationCheckSum)
		{
			// Builds the same field layout as DownloadProlog, but sends it with the epilog command
			// and a wait of 20000.
			m_txData.Clear();
			m_txData.AddByte(info.HardwareRevision);
			m_txData.AddByte(info.HardwareTypeAsByte);
			m_txData.AddUInt(applicationCheckSum);
			m_txData.AddByte(header.ApplicationType);

			DateTime dt = header.m_releaseDate;
			m_txData.AddByte(byte.Parse(" " + Convert.ToString(dt.Year - 2000), System.Globalization.NumberStyles.HexNumber));
			m_txData.AddByte(byte.Parse(" " + Convert.ToString(dt.Month), System.Globalization.NumberStyles.HexNumber));
			m_txData.AddByte(byte.Parse(" " + Convert.ToString(dt.Day), System.Globalization.NumberStyles.HexNumber));
			if (header.m_releaseDateVersion < 100)
			{
				m_txData.AddByte(byte.Parse(Convert.ToString(header.m_releaseDateVersion), System.Globalization.NumberStyles.HexNumber));
			}
			else
			{
				m_txData.AddByte(header.m_releaseDateVersion);
			}
			if (m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_EPILOG, CMD_DOWNLOAD_ACK, m_txData, null, 20000))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool CheckCompatibility(CPProductInformation info, SGPlusFlashFileHeader header)
		{
			// Compatibility needs a matching hardware revision in the header's revision list and a
			// matching hardware type in its type list; an empty list leaves the result false.
			bool isCompatible = false;

			foreach (byte CompatibleHardwareRevision in header.CompatibleHardwareRevisions)
			{
				isCompatible |= CompatibleHardwareRevision == info.HardwareRevision;
			}
			// The type list is scanned only after a revision match, and isCompatible is reset
			// first, so the type check alone decides the result.
			if (isCompatible)
			{
				isCompatible = false;
				foreach (byte CompatibleHardwareType in header.CompatibleHardwareTypes)
				{
					isCompatible |= CompatibleHardwareType == info.HardwareTypeAsByte;
				}
			}

			return isCompatible;
		}

		#endregion
	}
}
