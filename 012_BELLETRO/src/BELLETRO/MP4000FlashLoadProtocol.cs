/*
 * Downloads a flash file to the controller. It reads the product information and accepts only an
 * application release that passes CheckCompatibility, then sends a download prolog. The file then
 * goes as address-tagged blocks of up to 240 bytes, each retried on failure, and a download epilog
 * closes the transfer. Each step must be acknowledged before the next runs. m_txData is the one
 * transmit buffer, refilled for every block.
 */
using CommCore;
using CPComm;
using System;
using Util;

namespace BELLETRO
{
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	internal sealed class MP4000FlashLoadProtocol
	{
		// Commands "tunneled" to Boot Loader
		private const byte CMD_START_BOOTLOADER = 0x46;
		private const byte CMD_START_APPLICATION = 0x47;

		// DataFormat::Download commands
		private const byte CMD_DOWNLOAD_PROLOG = 0x41;
		private const byte CMD_DOWNLOAD_EPILOG = 0x42;
		private const byte CMD_DOWNLOAD_DATA = 0x45;

		// Responses
		private const byte CMD_DOWNLOAD_ACK = 0x06;
		private const byte CMD_DOWNLOAD_NACK = 0x15;

		// Datapackages
		private const byte DATAFORMAT_DOWNLOAD = 0x01;

		/// <summary>
		/// Cleared and refilled for each block; the 256-byte capacity holds the 4-byte address plus
		/// a 240-byte block (244 bytes).
		/// </summary>
		private readonly CommChannelBuffer m_txData;

		private readonly Log m_log;

		private CPSystemProtocol m_systemProtocol;
		private CPDataFormatCmdProtocol m_downloadProtocol;

		public MP4000FlashLoadProtocol(CP2P cp2p)
		{
			m_txData = new CommChannelBuffer(256, false);
			m_log = LogManager.GetLogger(GetType());

			m_systemProtocol = new CPSystemProtocol(cp2p);
			// Prolog, data blocks and epilog all go through this download-format protocol, each
			// expecting CMD_DOWNLOAD_ACK within 1000 ms.
			m_downloadProtocol = new CPDataFormatCmdProtocol(cp2p, DATAFORMAT_DOWNLOAD);
		}

		/// <summary>
		/// Returns true only if every step is acknowledged in order; any failure is logged and
		/// yields false, and the using block disposes the flash file even on the early return
		/// inside the loop.
		/// </summary>
		public bool StartFlashLoad(ProgressReporter pr, string filename)
		{
			bool success = false;
			CPProductInformation pi = null;
			byte[] data = new byte[240];
			uint address = 0x00000000;

			using (MP4000FlashFile flashFile = new MP4000FlashFile(pr, filename))
			{
				pr.SetMessage("Checking compatibility...");
				pr.IndicateProgress();
				if (m_systemProtocol.ReadProductInformation(out pi))
				{
					if (CheckCompatibility(pi))
					{
						if (DownloadProlog())
						{
							pr.SetMessage("Transferring flash file to controller...");
							pr.IndicateProgress();
							// StepCount truncates: 1000 remaining bytes give 4 steps, while five
							// blocks are sent (four of 240, one of 40).
							pr.StepCount = (int)(flashFile.BytesRemaining / 240);

							while (flashFile.BytesRemaining > 0)
							{
								int count = flashFile.ReadBytes(data, 0, 240);
								if (SendBlock(address, data, 0, count, 2))
								{
									// The target address advances by the bytes actually read, so
									// after two full blocks the next block is tagged 480.
									address += (uint)count;
									pr.IncrementStep();
								}
								else
								{
									m_log.Error("StartFlashLoad", "Communication FAILED");
									return false;
								}
							}
							if (DownloadEpilog())
							{
								pr.SetFinalMessage("Transfer completed...");
								m_log.Info("StartFlashLoad", "Flashload succeeded");
								success = true;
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

			return success;
		}

		private bool SendBlock(uint address, byte[] data, int offset, int length)
		{
			m_txData.Clear();
			m_txData.AddUInt(address);
			m_txData.AddBytes(data, offset, length);

			if (m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_DATA, CMD_DOWNLOAD_ACK, m_txData, null, 1000))
			{
				return true;
			}
			else
			{
				m_log.Warning("SendBlock", "SendAndReceiveMsg FAILED");
			}

			return false;
		}

		/// <summary>
		/// maxRetries counts extra attempts after the first: with 2, a block that keeps failing is
		/// sent three times (checks at 2, 1, 0) before giving up.
		/// </summary>
		private bool SendBlock(uint address, byte[] data, int offset, int length, int maxRetries)
		{
			bool success = false;
			while (!success)
			{
				success = SendBlock(address, data, offset, length);
				if (!success)
				{
					if (maxRetries-- <= 0)
					{
						m_log.Warning("SendBlock", "No more SendBlock retries");
						break;
					}
				}
			}
			return success;
		}

		private bool DownloadProlog()
		{
			if (m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_PROLOG, CMD_DOWNLOAD_ACK, 1000))
			{
				return true;
			}
			else
			{
				m_log.Warning("DownloadProlog", "DownloadProlog not acknowledged");
			}
			return false;
		}

		private bool DownloadEpilog()
		{
			if (m_downloadProtocol.SendAndReceiveMsg(CMD_DOWNLOAD_EPILOG, CMD_DOWNLOAD_ACK, 1000))
			{
				return true;
			}
			else
			{
				m_log.Warning("DownloadEpilog", "DownloadEpilog not acknowledged");
			}
			return false;
		}

		/// <summary>
		/// Compares ApplicationRelease with a fixed release string using string.CompareTo; only
		/// releases that sort at or after it pass, and a failure is logged through a logger fetched
		/// here because the method is static.
		/// </summary>
		public static bool CheckCompatibility(CPProductInformation info)
		{
			bool success;

			string appRelease = info.ApplicationRelease;

			// If current FW is allready compatible for flashload sequence load
			success = (appRelease.CompareTo("10062900") >= 0);

			if (!success)
			{
				string msg = string.Format("ApplicationRelease [{0}] is incompatible with serial flash load", appRelease);
				Log log = LogManager.GetLogger(typeof(MP4000FlashLoadProtocol));
				log.Warning("CheckCompatibility", msg);
			}
			return success;
		}
	}
}
