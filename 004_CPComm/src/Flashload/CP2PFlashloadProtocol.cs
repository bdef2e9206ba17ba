/*
 * Drives a firmware download to a controller. StartFlashLoad reads product information and checks
 * it against the flash file's compatible hardware revisions and types. If the device is not
 * already in its boot loader, it resets it into that mode. It then sends a prolog, each data block
 * in file order, an epilog and a start-application command over data format 0x01. A failed read,
 * compatibility check, prolog, block or epilog ends the sequence with false. The system and
 * download protocols share one CP2P link, and all download frames are built in one shared transmit
 * buffer.
 */
using System;
using System.Linq;
using CommCore;
using Util;
using System.Globalization;

namespace CPComm.Flashload
{
	/// <summary>
	/// Used to flash the controller into boot mode and store the application data.
	/// </summary>
	public class CP2PFlashloadProtocol
	{
		/// <summary>
		/// Command bytes travel as the second frame byte; 0x06 is the reply command that every
		/// download step waits for.
		/// </summary>
		private const byte CMD_START_BOOTLOADER = 0x46;
		private const byte CMD_START_APPLICATION = 0x47;
		private const byte CMD_DOWNLOAD_PROLOG = 0x41;
		private const byte CMD_DOWNLOAD_EPILOG = 0x42;
		private const byte CMD_DOWNLOAD_DATA = 0x45;
		private const byte CMD_DOWNLOAD_ACK = 0x06;
		private const byte CMD_DOWNLOAD_NACK = 0x15;

		readonly CommChannelBuffer m_txData;
		readonly CommChannelBuffer m_rxData;
		readonly Log m_log;
		readonly CPSystemProtocol m_systemProtocol;
		readonly CPDataFormatCmdProtocol m_downloadProtocol;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cp2p">point-to-point-protokoll</param>
		public CP2PFlashloadProtocol(CP2P cp2p)
		{
			m_txData = new CommChannelBuffer(0x100, false);
			m_rxData = new CommChannelBuffer(0x100, false);
			m_log = LogManager.GetLogger(GetType());
			m_systemProtocol = new CPSystemProtocol(cp2p);
			m_downloadProtocol = new CPDataFormatCmdProtocol(cp2p, 0x01);
		}

		/// <summary>
		/// Initiates the flashload sequence.
		/// </summary>
		/// <param name="pr">progress reporter</param>
		/// <param name="flashFile">flash file</param>
		/// <returns>true, if successful, false if not</returns>
		public bool StartFlashLoad(Util.ProgressReporter pr, IFlashFile flashFile)
		{
			int count = 0;
			int max = 20;
			bool success = false;
			CPProductInformation productInfo = null;	
		
			// Check compatibility
			pr.SetMessage(count, max, "Checking compatibility...");
			// The post-increment test lets count run from 0 through 20, so up to 21 reads are
			// tried, each bounded by the read's one-second timeout.
			while (count++ <= max)
			{
				pr.IndicateProgress();
				if (this.m_systemProtocol.ReadProductInformation(out productInfo))
				{
					break;
				}
				else
				{
					pr.SetMessage(count, max, "Checking compatibility...");
					this.m_log.Warning("StartFlashLoad", String.Format("ReadProductInformation FAILED, try {0} / {1}", count, max));
					productInfo = null;
				}
			}

			// productInfo is non-null only if a read succeeded, because each failed attempt resets
			// it.
			if (productInfo != null)
			{
				if (this.CheckCompatibility(productInfo, flashFile))
				{
					pr.SetMessage("Checking run mode...");
					pr.IndicateProgress();
					// A device already in boot loader mode skips the reset and goes straight to
					// the prolog.
					if (productInfo.RunMode != CPRunMode.BootLoader)
					{
						if (this.ResetAndStartBootLoader(pr))
						{
							this.m_log.Info("StartFlashLoad", "Controller reset and boot loader started.");
						}
						else
						{
							this.m_log.Error("StartFlashLoad", "Failed to reset and start boot loader.");
							success = false;
						}
					}

					pr.SetMessage("Erasing flash...");
					// Do the flashing.
					if (this.DownloadProlog(productInfo, flashFile))
					{
						// StepCount makes IncrementStep advance progress once per block; an empty
						// Blocks array leaves blocksDone equal to blockCount at zero and goes
						// straight to the epilog.
						int blockCount = flashFile.Blocks.Length;
						int blocksDone = 0;
						pr.SetMessage("Downloading blocks...");
						pr.StepCount = blockCount;
						foreach (DataBlock block in flashFile.Blocks)
						{
							pr.IncrementStep();
							if (this.SendBlock(flashFile, block))
							{
								blocksDone++;
							}
							else
							{
								// blocksDone equals the zero-based index of the failing block, so
								// if the fourth of ten blocks fails the message reads block 3 out
								// of 10.
								this.m_log.Error("StartFlashLoad", String.Format("Failed to transfer block {0} out of {1}.", blocksDone, blockCount));
								success = false;
								break;
							}
						}

						// check if all blocks have been sent
						if (blocksDone == blockCount)
						{
							// Reached only when every block was acknowledged; after a block
							// failure, success stays false.
							pr.SetMessage("Verifying downloaded blocks...");
							pr.IndicateProgress();
							if (this.DownloadEpilog(productInfo, flashFile))
							{
								pr.SetMessage("Starting application...");
								pr.IndicateProgress();
								if (this.StartApplication())
								{
									this.m_log.Info("StartFlashLoad", "Application started.");
									success = true;
								}
								else
								{
									this.m_log.Error("StartFlashLoad", "Failed to start the application (not acknowledged).");
									success = false;
								}
							}
							else
							{
								this.m_log.Error("StartFlashLoad", "DownloadEpilog FAILED");
								success = false;
							}
						}
					}
					else
					{
						this.m_log.Error("StartFlashLoad", "DownloadProlog FAILED");
						success = false;
					}
				}
				else
				{
					this.m_log.Error("StartFlashLoad", "Compatibility check FAILED");
					success = false;
				}
			}
			else
			{
				this.m_log.Error("StartFlashLoad", "Failed to read product information from device.");
				success = false;
			}

			return success;
		}

		private bool ResetAndStartBootLoader(Util.ProgressReporter pr)
		{
			// Send Software Reset
			for (int count = 1; count <= 4; count++)
			{
				pr.SetMessage("Restarting in boot load mode...");
				pr.IndicateProgress();
				// Up to four resets are sent, each followed by up to 15 boot loader start attempts
				// of 100 ms, so at most 60 start requests go out.
				m_log.Info("ResetAndStartBootLoader", String.Format("Sending software reset (try {0} / {1})...", count, 4));
				this.m_systemProtocol.SoftwareReset();
				if (this.StartBootLoader(pr))
				{
					return true;
				}
			}
			return false;
		}

		private bool StartBootLoader(Util.ProgressReporter pr)
		{
			pr.SetMessage("Starting boot loader...");
			this.m_log.Info("StartBootLoader", "Starting boot loader...");
			int count = 0;
			int max = 15;
            // The pre-increment runs count from 1 through 15, giving exactly 15 attempts.
            while (++count <= max)
            {
                pr.IndicateProgress();
                if (this.m_downloadProtocol.SendAndReceiveMsg(CMD_START_BOOTLOADER, CMD_DOWNLOAD_ACK, 100))
                {
                    return true;
                }
                this.m_log.Warning("StartBootLoader", String.Format("Start boot loader FAILED, try {0} / {1}.", count, max));
            }
            return false;
		}

		private bool SendBlock(uint address, byte[] data, int offset, int length)
		{
			this.m_txData.Clear();
			this.m_txData.AddUInt(address);
			this.m_txData.AddBytes(data, offset, length);
			if (this.m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_DATA, CMD_DOWNLOAD_ACK, this.m_txData, this.m_rxData, 1000))
			{
				return true;
			}
			else
			{
				this.m_log.Warning("SendBlock", "SendAndReceiveMsg FAILED");
				return false;
			}
		}

		/// <summary>
		/// Each frame is the block's address followed by Length bytes from the flash file's Data
		/// starting at Offset; the device must answer with command 0x06 within one second.
		/// </summary>
		private bool SendBlock(IFlashFile flashFile, DataBlock block)
		{
			this.m_txData.Clear();
			this.m_txData.AddUInt(block.Address);
			this.m_txData.AddBytes(flashFile.Data, block.Offset, block.Length);
			if (this.m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_DATA, CMD_DOWNLOAD_ACK, this.m_txData, this.m_rxData, 1000))
			{
				return true;
			}
			else
			{
				this.m_log.Warning("SendBlock", "SendAndReceiveMsg FAILED");
				return false;
			}
		}

		private bool StartApplication()
		{
			this.m_downloadProtocol.SendAndReceiveMsg(CMD_START_APPLICATION, CMD_DOWNLOAD_ACK, 10000);
			return true;
		}

		/// <summary>
		/// The prolog sends the device's own hardware revision and raw type byte, plus the file's
		/// checksum, application type, release date and release version, and waits up to 15 seconds
		/// for the acknowledgement.
		/// </summary>
		private bool DownloadProlog(CPProductInformation info, IFlashFile flashFile)
		{
			this.m_txData.Clear();
			m_txData.AddByte(info.HardwareRevision);
			m_txData.AddByte(info.HardwareTypeAsByte);
			m_txData.AddUInt(flashFile.ApplicationChecksum);
			m_txData.AddByte(flashFile.ApplicationType);
			DateTime d = flashFile.ReleaseDate;
			// Parsing the decimal text as hex gives each number its BCD byte: month 12 becomes
			// "12", which parses as 0x12. A year offset outside 0 to 99 makes Byte.Parse throw,
			// since "-1" is not hex and "100" is 0x100, which does not fit a byte.
			m_txData.AddByte(Byte.Parse((d.Year - 2000).ToString(), NumberStyles.HexNumber));
			m_txData.AddByte(Byte.Parse(d.Month.ToString(), NumberStyles.HexNumber));
			m_txData.AddByte(Byte.Parse(d.Day.ToString(), NumberStyles.HexNumber));
			// Versions below 100 are BCD-encoded the same way, so 42 becomes 0x42; values from 100
			// up cannot be two BCD digits and are sent as their raw byte.
			if (flashFile.ReleaseDateVersion < 100)
			{
				m_txData.AddByte(Byte.Parse(flashFile.ReleaseDateVersion.ToString(), NumberStyles.HexNumber));
			}
			else
			{
				m_txData.AddByte(flashFile.ReleaseDateVersion);
			}

			if (this.m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_PROLOG, CMD_DOWNLOAD_ACK, this.m_txData, null, 15000))
			{
				return true;
			}
			return false;
		}

		private bool DownloadEpilog(CPProductInformation info, IFlashFile flashFile)
		{
			this.m_txData.Clear();
			m_txData.AddByte(info.HardwareRevision);
			m_txData.AddByte(info.HardwareTypeAsByte);
			m_txData.AddUInt(flashFile.ApplicationChecksum);
			m_txData.AddByte(flashFile.ApplicationType);
			DateTime d = flashFile.ReleaseDate;
			// NumberStyles.HexNumber allows leading white space, so the added space parses to the
			// same byte as in the prolog; the epilog repeats the prolog's payload under command
			// 0x42.
			m_txData.AddByte(Byte.Parse(' ' + (d.Year - 2000).ToString(), NumberStyles.HexNumber));
			m_txData.AddByte(Byte.Parse(' ' + d.Month.ToString(), NumberStyles.HexNumber));
			m_txData.AddByte(Byte.Parse(' ' + d.Day.ToString(), NumberStyles.HexNumber));
			if (flashFile.ReleaseDateVersion < 100)
			{
				m_txData.AddByte(Byte.Parse(flashFile.ReleaseDateVersion.ToString(), NumberStyles.HexNumber));
			}
			else
			{
				m_txData.AddByte(flashFile.ReleaseDateVersion);
			}

			// Up to 20 seconds, the longest wait in the sequence.
			if (this.m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_EPILOG, CMD_DOWNLOAD_ACK, this.m_txData, null, 20000))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks hardware and type compatibility between the flash file and the
		/// controller.
		/// </summary>
		/// <param name="info">product information</param>
		/// <param name="flashFile">flash file</param>
		/// <returns>true, if compatible, false if not</returns>
		private bool CheckCompatibility(CPProductInformation info, IFlashFile flashFile)
		{
			// The revision must match at least one entry in CompatibleHardwareRevisions, and the
			// raw hardware type byte must match at least one in CompatibleHardwareTypes. The
			// mapped HardwareType is not used here. An empty list on either side makes the check
			// fail.
			bool ok = false;

			// Check if the hardware revision is compatible
			foreach (byte revision in flashFile.CompatibleHardwareRevisions)
			{
				ok |= (revision == info.HardwareRevision);
			}

			// if yes, check if the hardware is compatible
			if (ok)
			{
				ok = false;
				foreach (byte type in flashFile.CompatibleHardwareTypes)
				{
					ok |= (type == info.HardwareTypeAsByte);
				}
			}

			// if yes, go on..
			return ok;
		}
	}
}
