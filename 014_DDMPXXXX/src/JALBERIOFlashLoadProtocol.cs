/*
 * Loads a firmware file onto a device through DanBuss telegrams. BeginFlashload opens the file,
 * checks its header identifier and hands the rest of the stream to DownloadVersion2. That method
 * checks the EEPROM compatibility code against the equipment ID reply, then sends a start telegram
 * (0xA1), every block in order (0xA2) and a stop telegram (0xA3). Start, block and stop are each
 * retried up to RETRY_COUNT times with a two-second pause after each failure. All telegrams share
 * m_txTlg and m_rxTlg, so calls must not overlap, and Initialize must succeed first so DanBuss has
 * its channel.
 */
using System;
using CommCore;
using Util;
using System.IO;

namespace DDMPXXXX
{
    /// <summary>
    /// Concrete implementation of the JALBERIO Flash load protocol (JALBERIOFlashLoadProtocol).
    /// </summary>
    internal class JALBERIOFlashLoadProtocol
    {
        #region Events
        /// <summary>
        /// Passed to EEPROMValidationFailed handlers with Validate false; a handler sets it true to
        /// let the download go on despite a mismatch.
        /// </summary>
        public class EEPROMValidateFailedEventArgs : EventArgs
        {
            private bool m_validate;
            public bool Validate
            {
                get 
                { return m_validate; }
                set
                { m_validate = value; }
            }
        }
        public event EventHandler<EEPROMValidateFailedEventArgs> EEPROMValidationFailed;
        #endregion Events

        #region Constructor(s)
        public JALBERIOFlashLoadProtocol()
        {
            m_txTlg = new CommChannelBuffer(256, true);
            m_rxTlg = new CommChannelBuffer(256, true);
            m_danBuss = new DanBuss();
            m_log = LogManager.GetLogger(GetType());
        }
        #endregion Constructor(s)

        #region Public Methods

        /// <summary>
        /// Initialize the protocol with the supplied communication channel.
        /// </summary>
        /// <param name="channel">The communication channel.</param>
        /// <returns>True on success, false on failure.</returns>
        public bool Initialize(CommChannel channel)
        {
            // Returns false for a channel that is not RS-232, although DanBuss still keeps that
            // channel.
            return m_danBuss.Initialize(channel);
        }

        /// <summary>
        /// Writes the supplied flash load file to the connected device.
        /// </summary>
        /// <param name="filename">The Flash load file.</param>
        /// <param name="pr">The progress reporter.</param>
        /// <returns>True on success, false on failure.</returns>
        public bool BeginFlashload(ProgressReporter pr, string filename)
        {
            bool status = false;

            // FileStream throws if the file cannot be opened; nothing here catches it, so the
            // exception reaches the caller.
            using (Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                MPXXXXFlashFileHeader header = MPXXXXFlashFileHeader.FromStream(fileStream);

                bool versionOk = true;
                // Only as many characters as the identifier has are compared, so anything after
                // them in file_id is ignored.
                for (int i = 0; i < "L&S LOADER V.2.00".Length; i++)
                {
                    if ("L&S LOADER V.2.00"[i] != header.file_id[i])
                    {
                        versionOk = false;
                        break;
                    }
                }
                // The stream is passed on as it stands after FromStream, so block data is read
                // from that position.
                if (versionOk)
                    status = DownloadVersion2(pr, header, fileStream);
                else
                    m_log.Error("BeginFlashload", String.Format("Flash load files other than '{0}' not supported.",
                                                   "L&S LOADER V.2.00"));
            }
            return status;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Flash load a MPXXXX primary processor.
        /// </summary>
        /// <remarks>
        /// Only files whose header version is "L&S LOADER V.2.00" are supported.
        /// </remarks>
        private bool DownloadVersion2(ProgressReporter pr, MPXXXXFlashFileHeader header, Stream stream)
        {
            UInt16 totalNoOfBlocks = header.number_of_blocks;
            UInt16 blockLength = header.record_length;
            bool status = false;

            // One progress step per 20 blocks by integer division, e.g. 105 blocks give 5 steps,
            // matching the IncrementStep below that fires at 20, 40, and so on sent blocks.
            pr.StepCount = totalNoOfBlocks / 20;
            pr.SetMessage("Checking compatibility...");
            // Short-circuit evaluation keeps the start telegram from being sent when the
            // compatibility check fails.
            if (VerifyEEPROMCompatibility(header) && SendStartDownloadVersion2(header))
            {
                byte[] blockData = new byte[blockLength];

                DateTime t1 = DateTime.Now;
                UInt16 noOfBlocksSend = 0;
                pr.SetMessage("Flash loading...");
                // A do-while, so one block is read and sent even when the header gives zero
                // blocks.
                do
                {
                    // A read returning fewer than blockLength bytes ends the load with failure.
                    if (stream.Read(blockData, 0, blockLength) == blockLength)
                    {
                        // Block numbers start at 0 and advance only on success; a block that still
                        // fails after its retries leaves status false and ends the loop.
                        if (status = SendBlockVersion2(blockData, noOfBlocksSend))
                            noOfBlocksSend++;
                    }
                    else
                    {
                        status = false;
                        m_log.Catastrophic("DownloadVersion2", "End of stream reached before expected");
                    }
                    if (noOfBlocksSend % 20 == 0 && noOfBlocksSend > 0)
                    {
                        DateTime t2 = DateTime.Now;

                        TimeSpan dt = t2 - t1;
                        // Average time per block times blocks left gives the estimate: 20 blocks
                        // in 10 s is 0.5 s each, so with 100 blocks the 80 left show as 00:40.
                        long ticksUsed = dt.Ticks / noOfBlocksSend;
                        TimeSpan dt2 = new TimeSpan(ticksUsed * (totalNoOfBlocks - noOfBlocksSend));
                        pr.SetMessage(String.Format("Flash loading, time remaining {0}:{1}...", dt2.Minutes.ToString("00"), dt2.Seconds.ToString("00")), false);

                        pr.IncrementStep();
                    }
                }
                while (status && (noOfBlocksSend < totalNoOfBlocks));

                // The stop telegram goes out only when every block was sent.
                if (status)
                    status = SendStopDownloadVersion2(header);
            }
            return status;
        }

        /// <summary>
        /// Checks EEPROM version and EEPROM compatibility code between header and
        /// device.If compare fails event EEPROMValidationFailed is fired if is has
        /// at least one subscriber.
        /// </summary>
        /// <param name="header">Header read from the flash load file</param>
        /// <returns>True if compatibility codes are equal, false if not</returns>
        private bool VerifyEEPROMCompatibility(MPXXXXFlashFileHeader header)
        {
            bool status = false;

            // If the equipment ID cannot be read, the method returns false without raising the
            // event.
            if (ReadEquipmentID())
            {
                // ReadEquipmentID guarantees at least 17 reply bytes, so offsets 7 to 12 are in
                // range; byte 7 is the device code unless bytes 9 to 12 match the sequence below,
                // which forces code 0x02.
                byte eepromCodeInDevice = m_rxTlg[7];
                if (m_rxTlg[9] == 0x94 && m_rxTlg[10] == 0x09 && m_rxTlg[11] == 0x19 && m_rxTlg[12] == 0x00)
                    eepromCodeInDevice = 0x02;

                if (header.EEPROM_comp == eepromCodeInDevice)
                    status = true;
                else
                {
                    m_log.Warning("VerifyEEPROMCompatibility", String.Format("EEPROM compatibility NOT OK: file=0x{0:X2}, device=0x{1:X2}", 
                                                  header.EEPROM_comp, eepromCodeInDevice));
                    // Without a subscriber a mismatch fails; several subscribers share one args
                    // object, so the value left by the last handler decides.
                    if (EEPROMValidationFailed != null)
                    {
                        EEPROMValidateFailedEventArgs args = new EEPROMValidateFailedEventArgs();
                        args.Validate = false; // default setting

                        EEPROMValidationFailed(this, args);

                        status = args.Validate;
                        if (status)
                            m_log.Warning("VerifyEEPROMCompatibility", "User decided to continue anyway (EEPROM compatibility NOT OK).");
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Reads equipment ID from JALBERIO device
        /// </summary>
        /// <returns>True on sucess, false on failure</returns>
        private bool ReadEquipmentID()
        {
            // A three-byte query whose reply must have at least 17 bytes; shorter replies fail
            // even though DanBuss reported success.
            m_txTlg.Clear();
            m_txTlg.AddByte(0x08);  // Byte 1
            m_txTlg.AddByte(0x00);  // Byte 2
            m_txTlg.AddByte(0x03);  // Byte 3

            bool status;
            if (status = m_danBuss.SendAndReceiveMsg(m_txTlg, m_rxTlg))
            {
                if (m_rxTlg.Count < 17)
                {
                    status = false;
                    m_log.Error("ReadEquipmentID", String.Format("Failed to read equipment ID, unexpected number of bytes returned: {0}", m_rxTlg.Count));
                }
            }
            else
                m_log.Error("ReadEquipmentID", "Failed to read equipment ID");

            return status;
        }

        /// <summary>
        /// Test if a JALBERIO device is connected (using the flash load protocol).
        /// </summary>
        /// <returns>True if the device is connected, else false.</returns>
        public bool IsConnected()
        {
            // Same query as the compatibility check, so a call also overwrites m_rxTlg.
            return ReadEquipmentID();
        }

        /// <summary>
        /// Starts the firmware download on the device.
        /// </summary>
        /// <param name="header">Header data from file to flashload</param>
        /// <returns>True if success, false if not</returns>
        private bool SendStartDownloadVersion2(MPXXXXFlashFileHeader header)
        {
            bool status = false;
            int  counter = 0;
            
            m_txTlg.Clear();
            m_txTlg.AddByte(0xA1);             // Byte 1, command = 0xA1
            m_txTlg.AddByte(0x00);             // Byte 2, flags = 0x00
            // The length byte counts the whole telegram: 3 header bytes, 4 release bytes, and 1
            // byte each for downloading_mb and downloading_pb make 9.
            m_txTlg.AddByte(0x09);             // Byte 3, length = 9
            m_txTlg.AddByte(header.release[0]);
            m_txTlg.AddByte(header.release[1]);
            m_txTlg.AddByte(header.release[2]);
            m_txTlg.AddByte(header.release[3]);            
            m_txTlg.AddByte(header.downloading_mb);
            m_txTlg.AddByte(header.downloading_pb);
            // The telegram is built once and resent unchanged; success needs the reply's first
            // byte to echo 0xA1.
            do
            {
                counter++;
                if (status = m_danBuss.SendAndReceiveMsg(m_txTlg, m_rxTlg))
                {
                    byte command = m_rxTlg.GetByte(0);
                    status = false;
                    if (command == 0xA1)
                        status = true;
                    else
                        m_log.Warning("SendStartDownloadVersion2", String.Format("Try {0}/{1}: Received cmd=0x{2:X2} invalid!", counter, RETRY_COUNT, command));
                }
                else
                    m_log.Warning("SendStartDownloadVersion2", String.Format("Try {0}/{1}: Failed to start download", counter, RETRY_COUNT));

                if (!status)
                    System.Threading.Thread.Sleep(2000);
            }
            while (counter < RETRY_COUNT && !status);

            if (status)
                m_log.Info("SendStartDownloadVersion2", "Download started");
            else
                m_log.Error("SendStartDownloadVersion2", "Failed to start download");

            return status;
        }

        /// <summary>
        /// Sends one firmware data block to the device.
        /// </summary>
        /// <param name="dataBlock">Block data</param>
        /// <param name="blockNo">number of block to send</param>
        /// <returns>True on success, false on failure</returns>
        private bool SendBlockVersion2(byte[] dataBlock, ushort blockNo)
        {
            bool status = false;
            int counter = 0;

            m_txTlg.Clear();
            m_txTlg.AddByte(0xA2);             // Byte 1, command = 0xA2
            m_txTlg.AddByte(0x00);             // Byte 2, flags = 0x00
            // The length byte counts 3 header bytes, the 2-byte block number and the data, e.g. a
            // 64-byte block gives 69. Since DanBuss sends twice the telegram length in one byte,
            // telegrams above 127 bytes (blocks above 122 bytes) make its Convert.ToByte throw.
            m_txTlg.AddByte((byte) (dataBlock.Length + 5));    // Byte 3, length = 5 + dataBlock length
            m_txTlg.AddUShort(blockNo);
            m_txTlg.AddBytes(dataBlock, 0, dataBlock.Length);

            // Each try resends the same telegram; a block number that the device echoes
            // differently counts as a failed try, not as a skip.
            do
            {
                counter++;
                UInt16 counterReturned = 0;

                if (status = m_danBuss.SendAndReceiveMsg(m_txTlg, m_rxTlg))
                {
                    byte command = m_rxTlg.GetByte(0);
                    byte errorFlag = m_rxTlg.GetByte(1);

                    status = false;
                    // A valid reply echoes 0xA2 in byte 0, has 0xFF in byte 1 and the block number
                    // at offset 3, read with GetUShort just as it was written with AddUShort.
                    if (command == 0xA2 && errorFlag == 0xFF)
                    {
                        counterReturned = m_rxTlg.GetUShort(3);
                        if (counterReturned == blockNo)
                            status = true;
                        else
                            m_log.Warning("SendBlockVersion2", String.Format("Try {0}/{1}: Data block no. {2} send but device returned data block no. {3}!", 
                                                           counter, RETRY_COUNT, blockNo, counterReturned));
                    }
                    else
                        m_log.Warning("SendBlockVersion2", String.Format("Try {0}/{1}: Received cmd=0x{2:X2} or flags=0x{3:X2} invalid!", 
                                                       counter, RETRY_COUNT, command, errorFlag));
                }
                else
                    m_log.Warning("SendBlockVersion2", String.Format("Try {0}/{1}: Failed to send data block no. {2}.", counter, RETRY_COUNT, blockNo));

                if (!status)
                    System.Threading.Thread.Sleep(2000);
            }
            while (counter < RETRY_COUNT && !status);

            if (!status)
                m_log.Error("SendBlockVersion2", String.Format("Failed to send data block no. {0}.", blockNo));
            return status;
        }

        
        /// <summary>
        /// Stops the firmware download on the device.
        /// </summary>
        /// <param name="header">Header data from file to flashload</param>
        /// <returns>True on success, false on failure</returns>
        private bool SendStopDownloadVersion2(MPXXXXFlashFileHeader header)
        {
            bool status = false;
            int counter = 0;

            m_txTlg.Clear();
            m_txTlg.AddByte(0xA3);             // Byte 1, command = 0xA3
            m_txTlg.AddByte(0x00);             // Byte 2, flags = 0x00
            // 12 = 3 header bytes + 4 release bytes + two 2-byte CRCs + one trailing zero byte.
            m_txTlg.AddByte(0x0C);             // Byte 3 length = 12
            m_txTlg.AddByte(header.release[0]);
            m_txTlg.AddByte(header.release[1]);
            m_txTlg.AddByte(header.release[2]);
            m_txTlg.AddByte(header.release[3]);            
            m_txTlg.AddUShort(header.MB_crc);
            m_txTlg.AddUShort(header.PB_crc);
            m_txTlg.AddByte(0x00);
 
            do
            {
                counter++;
                // The stop needs only a positive ack from DanBuss, not a reply telegram, so
                // m_rxTlg is untouched here.
                if (!(status = m_danBuss.SendAndReceiveAck(m_txTlg)))
                    m_log.Warning("SendStopDownloadVersion2", String.Format("Try {0}/{1}: Failed to stop download", counter, RETRY_COUNT));

                if (!status)
                    System.Threading.Thread.Sleep(2000);
            }
            while (counter < RETRY_COUNT && !status);

            if (status)
                m_log.Info("SendStopDownloadVersion2", "Download stopped");
            else
                m_log.Error("SendStopDownloadVersion2", "Failed to stop download.");

            return status;
        }
        #endregion Private Methods

        #region Fields
        /// <summary>
        /// Used by start, block and stop alike; with the 2000 ms pause after each failure, one step
        /// can spend 16 s in sleeps alone.
        /// </summary>
        private const int RETRY_COUNT = 8;

        private readonly CommChannelBuffer m_txTlg;
        private readonly CommChannelBuffer m_rxTlg;
        private readonly DanBuss m_danBuss;
        private readonly Log m_log;
        #endregion Fields
    }
}
