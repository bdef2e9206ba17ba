/*
 * Wraps controller commands for reading and writing the container ID, reading the trip start,
 * starting a trip, calibrating probes, reading probe values and unit identity, and downloading the
 * complete device log. Two functionality protocols on the same link split the work: m_funcReefer
 * carries the controller commands and m_funcDataLogger the log transfer. Every method clears and
 * refills the shared m_txData, and responses overwrite the shared m_rxData. A result must
 * therefore be read out of m_rxData before the next call. Most methods report failure by returning
 * false and logging rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CommCore;
using CPComm;
using DDCore;
using Interfaces;

namespace BELLETRO
{
#pragma warning disable 1591
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	internal sealed class MP4000Protocol
	{
		private readonly global::Util.Log m_log;
		private readonly CPDataFormatFunctionalityCmdProtocol m_funcReefer;
		private readonly CPDataFormatFunctionalityCmdProtocol m_funcDataLogger;

		private readonly CommChannelBuffer m_txData;
		private readonly CommChannelBuffer m_rxData;

		public MP4000Protocol(CP2P cp2p)
		{
			m_log = global::Util.LogManager.GetLogger(GetType());

			m_funcReefer = new CPDataFormatFunctionalityCmdProtocol(cp2p, (byte)0x82, (byte)0xA7);
			m_funcDataLogger = new CPDataFormatFunctionalityCmdProtocol(cp2p, (byte)0x82, (byte)0x19);

			// Both buffers are sized from the reefer protocol's MaxDataLength, and the data-logger
			// transfers also use that size to set their package length.
			m_txData = new CommChannelBuffer(m_funcReefer.MaxDataLength, true);
			m_rxData = new CommChannelBuffer(m_funcReefer.MaxDataLength, true);
		}

		/// <summary>
		/// Sends request 0x10 with selector 0x03, expecting response 0x03; the whole response
		/// payload becomes the ID, and an empty payload counts as failure.
		/// </summary>
		public bool ReadContainerID(out string containerID)
		{
			containerID = string.Empty;

			m_txData.Clear();
			m_txData.AddByte((byte)0x03);
			if (m_funcReefer.SendAndReceiveMsg((byte)0x10, 0x03, m_txData, m_rxData, 1000))
			{
				if (m_rxData.Count > 0)
				{
					containerID = m_rxData.GetString(0, m_rxData.Count);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only an 11-character ID is sent, with ack command 0x80; any other length throws
		/// ArgumentOutOfRangeException, and a null argument throws NullReferenceException from the
		/// Length check.
		/// </summary>
		public bool WriteContainerID(string containerID)
		{
			if (containerID.Length == 11)
			{
				m_txData.Clear();
				m_txData.AddString(containerID);
				if (m_funcReefer.SendAndReceiveAck(0x80, m_txData, 1000))
				{
					return true;
				}
			}
			else
			{
				throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
			}

			return false;
		}

		/// <summary>
		/// Shares request 0x10 / selector 0x04 with ReadProbeTemperaturesAndCorrectionFactors; this
		/// method uses only the first five bytes of that response.
		/// </summary>
		public bool ReadTripStart(out DateTime tripStart)
		{
			tripStart = DateTime.MinValue;

			m_txData.Clear();
			m_txData.AddByte((byte)0x04);
			if (m_funcReefer.SendAndReceiveMsg((byte)0x10, 0x04, m_txData, m_rxData, 1000))
			{
				if (m_rxData.Count >= 5)
				{
					try
					{
						// Bytes 0 to 4 give year (offset by 2000), month, day, hour and minute,
						// with seconds fixed at 0; an impossible combination makes the DateTime
						// constructor throw, which is caught and leaves tripStart at MinValue.
						tripStart = new DateTime(m_rxData.GetBCDByte(0) + 2000, m_rxData.GetBCDByte(1), m_rxData.GetBCDByte(2), m_rxData.GetBCDByte(3), m_rxData.GetBCDByte(4), 0);
					}
					catch (Exception ex)
					{
						m_log.Error("ReadTripStart", "Controller Trip start is invalid.", ex);
					}
				}
				else
				{
					m_log.Error("ReadTripStart", "Invalid number of bytes returned from cmd 0x10 / 0x04 (LogMan information)");
				}

				// Returns true whenever the controller answered, even if tripStart could not be
				// decoded or the payload was short.
				return true;
			}
			return false;
		}

		public bool ActivateTripStart()
		{
			if (m_funcReefer.SendAndReceiveAck((byte)0x81, 1000))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts a log transfer with request 0x20, then pulls chunks with 0x22 until the
		/// controller sends one carrying only the 4-byte counter. Returns true when the last
		/// counter reaches the announced size.
		/// </summary>
		public bool ReadAndSaveAllInOneLog(global::Util.ProgressReporter pr, DeviceLogFilter filter, out string fileName)
		{
			const byte REQUEST_CODE = 0x20;
			const byte RESPONSE_CODE = 0x21;
			const byte OPCODE_START_ALL_IN_ONE_LOG = 0x00;

			bool success = false;
			uint transferSize = 0;
			uint actCount = 0;
			fileName = string.Empty;

			//
			// Start file transfer
			//
			m_txData.Clear();
			m_txData.AddByte(OPCODE_START_ALL_IN_ONE_LOG);
			// The requested package length leaves 4 bytes of each response for the running byte
			// counter that precedes the chunk data.
			m_txData.AddUShort(Convert.ToUInt16(m_rxData.MaxLength - 4));
			m_txData.AddUInt(0xffffffff);           // 0xffffffff means ALL available Log-Records

			if (m_funcDataLogger.SendAndReceiveMsg(REQUEST_CODE, RESPONSE_CODE, m_txData, m_rxData, 1000))
			{
				if (m_rxData.Count > 6)
				{
					// first 4 bytes: Transfer file size, includes trailing 0 byte at end
					transferSize = m_rxData.GetUInt(0);
					// extract the filename
					fileName = m_rxData.GetString(4, m_rxData.Count - 4 - 1);
					m_log.Info("ReadAndSaveAllInOneLog", string.Format("Requested log file ready: fileLength={0}, fileName={1}, max. package length={2}",
						transferSize, fileName, m_rxData.MaxLength - 4));

					using (CompleteDeviceLogFile logFile = new CompleteDeviceLogFile(fileName))
					{
						const byte TRANSFER_CODE = 0x22;
						const byte RESPONSE_CODE_TRANSFER = 0x23;

						do
						{
							//
							// Request the Logfile
							//
							if (!m_funcDataLogger.SendAndReceiveMsg(TRANSFER_CODE, RESPONSE_CODE_TRANSFER, m_rxData, 2000))
							{
								break;
							}

							if (m_rxData.Count < 4)
							{
								break;
							}

							// first 4 bytes: Actual transfered file size
							actCount = m_rxData.GetUInt(0);
							if (transferSize != 0)
							{
								// actCount is the cumulative byte count: 500 of an announced 1000
								// shows 50 percent; a zero size skips the update to avoid dividing
								// by zero.
								pr.SetPercent((((float)actCount) / ((float)transferSize)) * 100);
							}
							// Only the bytes after the 4-byte counter are written to the file.
							logFile.WriteBytes(m_rxData.Bytes, 4, m_rxData.Count - 4);

						}
						while (m_rxData.Count > 4);

						// The file is marked valid only when the counter reached the announced
						// size; otherwise it is left unmarked when disposed.
						if (actCount >= transferSize)
						{
							m_log.Info("ReadAndSaveAllInOneLog", string.Format("Log file {0} successfully transferred ({1} bytes)", fileName, actCount));
							// do not use invalidate!
							logFile.SetValid();
							success = true;
						}
						else
						{
							m_log.Info("ReadAndSaveAllInOneLog", string.Format("Failed to transfer log file {0}: expected {1} bytes, received {2} bytes",
								fileName, transferSize, actCount)
								);
						}
					}
				}
				else
				{
					m_log.Error("ReadAndSaveAllInOneLog", string.Format("To few bytes returned from cmd 0x20: {0}", m_rxData.Count));
				}
			}

			return success;
		}


		/// <summary>
		/// Same transfer as ReadAndSaveAllInOneLog, but each chunk also carries a 2-byte sequence
		/// number after the counter, and failed requests are retried with a resend command.
		/// </summary>
		public bool ReadAndSaveAllInOneLogSequence(global::Util.ProgressReporter pr, DeviceLogFilter filter, out string fileName)
		{
			const byte REQUEST_CODE = 0x20;
			const byte RESPONSE_CODE = 0x21;
			const byte OPCODE_START_ALL_IN_ONE_LOG = 0x00;

			bool success = false;
			uint transferSize = 0;
			uint actCount = 0;
			fileName = string.Empty;

			ushort expectedSeqNum = 0;

			//
			// Start file transfer
			//
			m_txData.Clear();
			m_txData.AddByte(OPCODE_START_ALL_IN_ONE_LOG);
			// Six header bytes per response (4-byte counter plus 2-byte sequence number) are
			// subtracted from the package length.
			m_txData.AddUShort(Convert.ToUInt16(m_rxData.MaxLength - 6));
			m_txData.AddUInt(0xffffffff);           // 0xffffffff means ALL available Log-Records

			if (m_funcDataLogger.SendAndReceiveMsg(REQUEST_CODE, RESPONSE_CODE, m_txData, m_rxData, 2000))
			{
				if (m_rxData.Count > 6)
				{
					// first 4 bytes: Transfer file size, includes trailing 0 byte at end
					transferSize = m_rxData.GetUInt(0);
					// extract the filename
					fileName = m_rxData.GetString(4, m_rxData.Count - 4 - 1);
					m_log.Info("ReadAndSaveAllInOneLogSequence", string.Format("Requested log file ready: fileLength={0}, fileName={1}, max. package length={2}",
						transferSize, fileName, m_rxData.MaxLength - 6));

					using (CompleteDeviceLogFile logFile = new CompleteDeviceLogFile(fileName))
					{
						do
						{
							byte requestCode = 0x00, responseCode = 0x00;
							requestCode = 0x26;
							responseCode = 0x27;

							//
							// Request the Logfile
							//
							int resendCount = 0;
							// The first try uses 0x26; after a failure, retries switch to 0x24
							// with a timeout growing by 250 ms, so at most ten calls are made
							// (1000 ms up to 3250 ms) before giving up.
							while (!m_funcDataLogger.SendAndReceiveMsg(requestCode, responseCode, m_rxData, 1000 + (250 * resendCount)))
							{
								requestCode = 0x24;
								responseCode = 0x27;
								resendCount++;

								if (resendCount >= 10)
								{
									m_log.Debug("ReadAndSaveAllInOneLogSequence", "Maximum resend reaced");
									break;
								}
							}

							// A reply shorter than the 6-byte header, including after exhausted
							// retries, ends the transfer.
							if (m_rxData.Count < 6)
							{
								break;
							}

							// first 4 bytes: Actual transfered file size
							actCount = m_rxData.GetUInt(0);
							ushort actSeqNum = m_rxData.GetUShort(4);

							// A lower sequence number is logged and its data discarded, and the
							// loop goes on to request the next chunk; a higher one means a chunk
							// was skipped and aborts the transfer.
							if (expectedSeqNum > actSeqNum)
							{
								// Chunk was already received. Should not happen!
								m_log.Debug("ReadAndSaveAllInOneLogSequence", string.Format("Received RxSeqNum={0} expected SeqNum={1}", actSeqNum, expectedSeqNum));
							}
							else if (expectedSeqNum == actSeqNum)
							{
								// Chunk is correct, continue as normal
								expectedSeqNum++;
								if (transferSize != 0)
								{
									pr.SetPercent((((float)actCount) / ((float)transferSize)) * 100);
								}
								// Payload starts after the 6-byte header, so its length is Count
								// minus 6.
								logFile.WriteBytes(m_rxData.Bytes, 6, m_rxData.Count - 4 - 2);
							}
							else
							{
								string msg = string.Format("Transfer out of sequence! RxSeqNum={0} should be SeqNum={1}", actSeqNum, expectedSeqNum);
								m_log.Debug("ReadAndSaveAllInOneLogSequence", msg);
								break;
							}

						}
						while (m_rxData.Count > 6);

						if (actCount >= transferSize)
						{
							m_log.Info("ReadAndSaveAllInOneLogSequence", string.Format("Log file {0} successfully transferred ({1} bytes)", fileName, actCount));
							// do not use invalidate!
							logFile.SetValid();
							success = true;
						}
						else
						{
							m_log.Info("ReadAndSaveAllInOneLogSequence", string.Format("Failed to transfer log file {0}: expected {1} bytes, received {2} bytes",
								fileName, transferSize, actCount)
								);
						}
					}
				}
				else
				{
					m_log.Error("ReadAndSaveAllInOneLogSequence", string.Format("To few bytes returned from cmd 0x20: {0}", m_rxData.Count));
				}
			}

			return success;
		}

		public bool ReleaseCalibration()
		{
			if (m_funcReefer.SendAndReceiveAck((byte)0x82, 1000))
			{
				return true;
			}
			else
			{
				m_log.Warning("ReleaseCalibration", "Failed to release calibration");
			}
			return false;
		}

		/// <summary>
		/// Reads the same 0x10 / 0x04 response as ReadTripStart and needs at least 20 bytes: four
		/// probe temperatures as shorts at offsets 6 to 12, then signed correction bytes at 14 to
		/// 19.
		/// </summary>
		public bool ReadProbeTemperaturesAndCorrectionFactors(out ProbeTemperatureInfo tempInfo, out CorrectionFactorInfo corrInfo)
		{
			tempInfo = null;
			corrInfo = null;

			m_txData.Clear();
			m_txData.AddByte((byte)0x04);
			if (m_funcReefer.SendAndReceiveMsg(0x10, 0x04, m_txData, m_rxData, 1000))
			{
				if (m_rxData.Count >= 20)
				{
					tempInfo = new ProbeTemperatureInfo();
					corrInfo = new CorrectionFactorInfo();

					// Temperatures are in hundredths of a degree: a raw value of -1850 becomes
					// -18.5.
					tempInfo.AddProbe(DeviceProbeNames.Evaporator, ((float)m_rxData.GetShort(6)) / 100f);
					tempInfo.AddProbe(DeviceProbeNames.SupplyAir, ((float)m_rxData.GetShort(8)) / 100f);
					tempInfo.AddProbe(DeviceProbeNames.ReturnAir, ((float)m_rxData.GetShort(10)) / 100f);
					tempInfo.AddProbe(DeviceProbeNames.AmbientAir, ((float)m_rxData.GetShort(12)) / 100f);

					corrInfo.ProbeCorrectionFactorValueStep = 0.1f;
					// Correction limits and values are also hundredths: a signed byte of 25
					// becomes 0.25, while the step size is fixed at 0.1 rather than read from the
					// controller.
					corrInfo.MinProbeCorrectionFactorValue = m_rxData.GetSignedByte(14) / 100f;
					corrInfo.MaxProbeCorrectionFactorValue = m_rxData.GetSignedByte(15) / 100f;
					corrInfo.AddProbe(DeviceProbeNames.Evaporator, m_rxData.GetSignedByte(16) / 100f);
					corrInfo.AddProbe(DeviceProbeNames.SupplyAir, m_rxData.GetSignedByte(17) / 100f);
					corrInfo.AddProbe(DeviceProbeNames.ReturnAir, m_rxData.GetSignedByte(18) / 100f);
					corrInfo.AddProbe(DeviceProbeNames.AmbientAir, m_rxData.GetSignedByte(19) / 100f);

					return true;
				}
				else
				{
					m_log.Error("ReadProbeTemperaturesAndCorrectionFactors", string.Format("Unexpected number of bytes returned: {0}", m_rxData.Count));
				}
			}
			else
			{
				m_log.Warning("ReadProbeTemperaturesAndCorrectionFactors", "Failed to read probe temperatures / correction factors");
			}
			return false;
		}

		/// <summary>
		/// Releases calibration, waits, sends calibrate command 0x83, waits again, and then reads
		/// the resulting values; any failing step returns false with both outputs null.
		/// </summary>
		public bool CalibrateProbes(global::Util.ProgressReporter pr, out ProbeTemperatureInfo tempInfo, out CorrectionFactorInfo corrInfo)
		{
			int i = 0;
			pr.StepCount = 100;

			tempInfo = null;
			corrInfo = null;

			pr.SetMessage("Releasing calibration...");
			if (ReleaseCalibration())
			{
				do
				{
					Thread.Sleep(100);
					pr.IncrementStep();
				}
				while (i++ < (pr.StepCount / 2));

				pr.SetMessage("Calibrating probes...");

				if (m_funcReefer.SendAndReceiveAck((byte)0x83, 1000))
				{
					do
					{
						Thread.Sleep(100);
						pr.IncrementStep();
					}
					while (i++ < pr.StepCount);

					if (ReadProbeTemperaturesAndCorrectionFactors(out tempInfo, out corrInfo))
					{
						return true;
					}
				}
				else
				{
					m_log.Warning("CalibrateProbes", "Calibrate command failed");
				}
			}
			return false;

		}

		public bool ReadUnitSerialAndUnitId(out string unitSerial, out string unitId)
		{
			unitSerial = string.Empty;
			unitId = string.Empty;

			m_txData.Clear();
			m_txData.AddByte((byte)0x08);

			if (m_funcReefer.SendAndReceiveMsg((byte)0x10, (byte)0x08, m_txData, m_rxData, 1000))
			{
				// Serial and ID occupy two fixed 20-character fields at offsets 12 and 32 of the
				// 0x10 / 0x08 response.
				string tempSerial = m_rxData.GetString(12, 20);
				string tempID = m_rxData.GetString(32, 20);

				int noPos;

				// Each field is cut at its first 0 character; a field with no 0 character leaves
				// its output empty.
				noPos = tempSerial.IndexOf('\0');
				if (noPos != -1)
				{
					unitSerial = tempSerial.Remove(noPos, (tempSerial.Length - noPos));
				}
				noPos = tempID.IndexOf('\0');
				if (noPos != -1)
				{
					unitId = tempID.Remove(noPos, (tempID.Length - noPos));
				}

				return true;
			}
			else
			{
				m_log.Warning("ReadUnitSerialAndUnitId", "SendAndReceiveMsg FAILED");
			}

			return false;
		}
	}
#pragma warning restore 1591
}
