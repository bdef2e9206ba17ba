/*
 * Implements the controller's commands on top of RCCU5DataProtocol. Each public method fills the
 * shared m_txData payload, sends one of the readonly CommandStruct definitions and reads fixed
 * offsets out of the shared m_rxData reply. Initialize must run first to set up the link. Read
 * methods leave their out values at defaults and return false when an exchange fails. Calibration
 * and log download chain several exchanges, reporting through a ProgressReporter, and log blocks
 * go straight into the RCCU5AllInOneLogFile passed in.
 */
using System;

using CommCore;
using CommRS232;
using Definitions;
using DDCore;
using Interfaces;
using Util;

namespace DDSelveZa
{
    internal class RCCU5Protocol
    {
        #region --- Constants -------------------------------------------------

        private const byte MESSAGE_TYPE_CORRECTION_FACTORS = (byte)'w';
        private const byte MESSAGE_TYPE_CALENDER = (byte)'w';
        private const byte MESSAGE_TYPE_DATA_DOWNLOAD = (byte)'v';
        private const byte MESSAGE_TYPE_CHANGE_SET = 0x05;
        private const byte MESSAGE_TYPE_RAM_MONITOR = 0x07;
        private const byte MESSAGE_TYPE_SOFWARE_READ = 0x11;
        private const byte MESSAGE_TYPE_HARDWARE_READ = 0x01;

        private const byte CMD_DOWNLOAD_PTI_LOG = (byte)'P';
        private const byte CMD_DOWNLOAD_HEADER_DATA = 0x60;
        private const byte CMD_READ_CALENDER = 0x22;
        private const byte CMD_WRITE_CALENDER = 0x21;

        private const byte IGNORE = 0xff;
        /// <summary>
        /// Each reply type is its request type plus 0x80: 'v' (0x76) is answered by 0xf6, 'w'
        /// (0x77) by 0xf7, 0x05 by 0x85 and 0x11 by 0x91; READ_DYNAMIC_VALUES below spells that sum
        /// out.
        /// </summary>
        private const byte REPLY_MESSAGE_DOWNLOAD_DATA = 0xf6;
        private const byte REPLY_MESSAGE_CALANDER = 0xf7;
        private const byte REPLY_MESSAGE_CORRECTION_FACTORS = 0xf7;
        private const byte REPLY_MESSAGE_CHANGE_SET = 0x85;
        private const byte REPLY_MESSAGE_SOFWARE_READ = 0x91;
        private const byte REPLY_MESSAGE_HARDWARE_READ = 0x81;
        private const byte REPLY_MESSAGE_RAM_MONITOR = 0x87;

        #endregion Constants
        #region --- Members ---------------------------------------------------

        private readonly Log m_log;
        private readonly RCCU5DataProtocol m_dataProtocol;
        private readonly CommChannelBuffer m_txData;
        private readonly CommChannelBuffer m_rxData;

        /// <summary>
        /// The last argument is the reply data count written as a total minus 4; here 88 - 4 = 84
        /// data bytes, so 87 bytes are read after the SYNC pair. Command bytes go straight after
        /// the message type and before any payload.
        /// </summary>
        private readonly CommandStruct READ_HEADER_DATA = new CommandStruct(
            MESSAGE_TYPE_DATA_DOWNLOAD, new byte[] { CMD_DOWNLOAD_HEADER_DATA, IGNORE, IGNORE, IGNORE}, REPLY_MESSAGE_DOWNLOAD_DATA, 88 - 4);

        /// <summary>
        /// Has no command bytes, so the 21-byte payload built by the write methods follows the
        /// message type directly; the reply carries 0x19 - 4 = 21 data bytes.
        /// </summary>
        private readonly CommandStruct WRITE_CHANGE_SET = new CommandStruct(
            MESSAGE_TYPE_CHANGE_SET, null, REPLY_MESSAGE_CHANGE_SET, 0x19-4);

        private readonly CommandStruct READ_SOFTWARE = new CommandStruct(
            MESSAGE_TYPE_SOFWARE_READ, new byte[] { IGNORE, IGNORE, IGNORE, IGNORE }, REPLY_MESSAGE_SOFWARE_READ, 0x4d - 4);

        private readonly CommandStruct READ_HARDWARE = new CommandStruct(
            MESSAGE_TYPE_HARDWARE_READ, new byte[] { IGNORE, IGNORE, IGNORE, IGNORE}, REPLY_MESSAGE_HARDWARE_READ, 0x2d - 4);

        /// <summary>
        /// Read and write share type, command bytes and reply size (0x15 - 4 = 17 data bytes); only
        /// the first payload byte differs: 0x00 in the reads, 0x01 in ResetCalibration and 0x02 in
        /// WriteCorrectionFactor.
        /// </summary>
        private readonly CommandStruct READ_CORRECTION_FACTORS = new CommandStruct(
            MESSAGE_TYPE_CORRECTION_FACTORS, new byte[] { 0x4f, IGNORE }, REPLY_MESSAGE_CORRECTION_FACTORS, 0x15 - 4);
        private readonly CommandStruct WRITE_CORRECTION_FACTORS = new CommandStruct(
            MESSAGE_TYPE_CORRECTION_FACTORS, new byte[] { 0x4f, IGNORE }, REPLY_MESSAGE_CORRECTION_FACTORS, 0x15 - 4);

        private readonly CommandStruct READ_TRIPSTART_LOG = new CommandStruct(
            MESSAGE_TYPE_CORRECTION_FACTORS, null, REPLY_MESSAGE_CORRECTION_FACTORS, 0x30 - 4);

        /// <summary>
        /// Reply type 0x13 + 0x80 = 0x93 with 0x65 - 4 = 97 data bytes, whose last five (offsets 92
        /// to 96) are read as the trip start.
        /// </summary>
        private readonly CommandStruct READ_DYNAMIC_VALUES = new CommandStruct(
            0x13, new byte[] { IGNORE, IGNORE, IGNORE, IGNORE }, (0x13 + 0x80), 0x65 - 4);

        private readonly CommandStruct PREPARE_LOG_DATA = new CommandStruct(
           MESSAGE_TYPE_CORRECTION_FACTORS, new byte[] { 0x01}, REPLY_MESSAGE_CORRECTION_FACTORS, 0x30 - 4);

        /// <summary>
        /// Fetches one log block per exchange; each reply holds 0x7b - 4 = 119 data bytes.
        /// </summary>
        private readonly CommandStruct RETRIEVE_NEXT_LOG_DATA = new CommandStruct(
           MESSAGE_TYPE_CORRECTION_FACTORS, new byte[] { 0x02, 0x01 }, REPLY_MESSAGE_CORRECTION_FACTORS, (0x7b - 4));

        #endregion Members
        #region --- Construction ----------------------------------------------

        public RCCU5Protocol()
        {
            m_log = LogManager.GetLogger(GetType());
            m_dataProtocol = new RCCU5DataProtocol();
            m_txData = new CommChannelBuffer(256, false);
            m_rxData = new CommChannelBuffer(256, false);
        } //RCCU5Protocol

        #endregion Construction
        #region --- Interface -------------------------------------------------

        /// <summary>
        /// Sets 19200 baud, no parity and one stop bit on a serial channel before handing it to the
        /// data protocol.
        /// </summary>
        public bool Initialize(CommChannel channel)
        {
            RS232CommChannel rs232Channel = null;
            if(channel is RS232CommChannel)
            {
                rs232Channel = channel as RS232CommChannel;
                rs232Channel.BaudRate = 19200;
                rs232Channel.Parity = Parity.None;
                rs232Channel.StopBits = StopBits.One;
            }
            return m_dataProtocol.Initialize(rs232Channel);
        } //Initialize

        /// <summary>
        /// Treats a successful header download as a live connection and throws away the ID it read.
        /// </summary>
        public bool Connect()
        {
            string readContainerID;
            return this.ReadContainerID(out readContainerID);
        } //Connect

        public bool ReadContainerID(out string readContainerID)
        {
            readContainerID = string.Empty;
            if(this.DownloadIDAndHeaderData())
            {
                // Eleven characters starting at data offset 4 of the 84-byte header reply.
                readContainerID = m_rxData.GetString(4, 11);
                return true;
            }
            return false;
        } //ReadContainerID

        /// <summary>
        /// Sends the 11 characters, nine zero bytes and 0x01: 21 bytes, the same length
        /// WriteDateTime and WriteTripStart use with other slots filled and a different last byte.
        /// Any other length throws before anything is sent.
        /// </summary>
        public bool WriteContainerID(string newContainerID)
        {
            if(newContainerID.Length == 11)
            {
                m_txData.Clear();
                m_txData.AddString(newContainerID);
                m_txData.AddBytes(new byte[9]);
                m_txData.AddByte(0x01);
                return m_dataProtocol.SendAndReceiveTelegram(WRITE_CHANGE_SET, m_txData, null);

            }
            else
            {
                throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
            }
        } //WriteContainerID

        public bool WriteDateTime(ref DateTime dateTime)
        {
            // Seconds and finer parts are dropped, and because dateTime is passed by ref the
            // caller gets back exactly the minute that was sent.
            dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

            m_txData.Clear();
            m_txData.AddBytes(new byte[11]);
            // Only two year digits are sent, so the year modulo 100 goes out; ReadDateTime adds
            // 2000 back.
            m_txData.AddByte(Convert.ToByte(dateTime.Year % 100));
            m_txData.AddByte(Convert.ToByte(dateTime.Month));
            m_txData.AddByte(Convert.ToByte(dateTime.Day));
            m_txData.AddByte(Convert.ToByte(dateTime.Hour));
            m_txData.AddByte(Convert.ToByte(dateTime.Minute));
            m_txData.AddBytes(new byte[4]);
            m_txData.AddByte(0x02);
            return m_dataProtocol.SendAndReceiveTelegram(WRITE_CHANGE_SET, m_txData, null);
        } //WriteDateTime

        public bool ReadDateTime(out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            
            if (m_dataProtocol.SendAndReceiveTelegram(READ_SOFTWARE, null, m_rxData))
            {
                // Bytes that form no valid date, such as a month of 0, make the constructor throw;
                // the error is logged, dateTime stays DateTime.MinValue, and true is still
                // returned because the exchange itself worked.
                try
                {
                    // Data offsets 4 to 8 of the software reply hold year minus 2000, month, day,
                    // hour and minute.
                    dateTime = new DateTime(m_rxData[4] + 2000, m_rxData[5], m_rxData[6], m_rxData[7], m_rxData[8], 0);
                }
                catch (Exception ex)
                {
                    m_log.Error("ReadDateTime", "Invalid date / time stored in controller", ex);
                }
                return true;
            }
            return false;
        } //ReadDateTime

        public bool WriteTripStart(ref DateTime tripStart)
        {
            tripStart = new DateTime(tripStart.Year, tripStart.Month, tripStart.Day, tripStart.Hour, tripStart.Minute, 0);

            m_txData.Clear();
            m_txData.AddBytes(new byte[11]);
            m_txData.AddByte(Convert.ToByte(tripStart.Year % 100));
            m_txData.AddByte(Convert.ToByte(tripStart.Month));
            m_txData.AddByte(Convert.ToByte(tripStart.Day));
            m_txData.AddByte(Convert.ToByte(tripStart.Hour));
            m_txData.AddByte(Convert.ToByte(tripStart.Minute));
            m_txData.AddBytes(new byte[4]);
            // Same slots as WriteDateTime; only the final byte differs.
            m_txData.AddByte(0x40);
            return m_dataProtocol.SendAndReceiveTelegram(WRITE_CHANGE_SET, m_txData, null);
        } //WriteTripStart

        public bool ReadTripStart(out DateTime tripStart)
        {
            tripStart = DateTime.MinValue;

            if (m_dataProtocol.SendAndReceiveTelegram(READ_DYNAMIC_VALUES, null, m_rxData))
            {
                try
                {
                    // Offsets 92 to 96 hold year minus 2000, month, day, hour and minute; bad
                    // values are logged raw, tripStart stays DateTime.MinValue and true is still
                    // returned.
                    tripStart = new DateTime(m_rxData[92] + 2000, m_rxData[93], m_rxData[94], m_rxData[95], m_rxData[96], 0);
                }
                catch (Exception ex)
                {
                    m_log.Error("ReadTripStart", string.Format("Invalid trip start stored in controller: year={0}, month={1}, day={2}, hour={3}, minute={4}", m_rxData[92], m_rxData[93], m_rxData[94], m_rxData[95], m_rxData[96]), ex);
                }

                return true;
            }
            return false;
        } //ReadTripStart

        /// <summary>
        /// Reads the 16-bit value as signed hundredths: 250 gives 2.50, while 0xFF38 (65336)
        /// becomes -200 as Int16 and gives -2.00. Values outside 0 to 65535 return defaultValue.
        /// </summary>
        private float ConvertByteToTemperature(int valueToConvert, float defaultValue)
        {
            float retValue = defaultValue;
            if (valueToConvert >= 0 && valueToConvert <= UInt16.MaxValue)
            {
                retValue = (Int16)valueToConvert / 100.0F;
            }
            return retValue;
        }

        /// <summary>
        /// Adds a temperature as signed hundredths of a degree in 16 bits, the form that
        /// ConvertByteToTemperature reads.
        /// </summary>
        private void AddTemperature(float value)
        {
            m_txData.AddUShort((ushort)(short)Math.Round(value * 100.0F));
        }

        /// <summary>
        /// Sends sub-command 0x01 and eight zero bytes, the same nine-byte shape as the correction
        /// factor write; the reply lands in m_rxData but is not inspected.
        /// </summary>
        public bool ResetCalibration()
        {
            m_txData.Clear();
            m_txData.AddByte(0x01);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            if (m_dataProtocol.SendAndReceiveTelegram(WRITE_CORRECTION_FACTORS, m_txData, m_rxData))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Sub-command 0x00 plus eight filler bytes asks for a read. The reply holds the correction
        /// factors at offsets 1 to 7 and the probe temperatures at 9 to 15, two bytes each in the
        /// order supply, return, defrost, core; unreadable values become NaN.
        /// </summary>
        public bool ReadProbeTemperatures(out ProbeTemperatureInfo tempInfo)
        {
            tempInfo = null;
            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            if (m_dataProtocol.SendAndReceiveTelegram(READ_CORRECTION_FACTORS, m_txData, m_rxData))
            {
                tempInfo = new ProbeTemperatureInfo();
                tempInfo.AddProbe(DeviceProbeNames.SupplyAir, ConvertByteToTemperature(m_rxData.GetUShort(9),  float.NaN));
                tempInfo.AddProbe(DeviceProbeNames.ReturnAir, ConvertByteToTemperature(m_rxData.GetUShort(11), float.NaN));
                tempInfo.AddProbe(DeviceProbeNames.DefrostProbe, ConvertByteToTemperature(m_rxData.GetUShort(13), float.NaN));
                tempInfo.AddProbe(DeviceProbeNames.CoreProbe, ConvertByteToTemperature(m_rxData.GetUShort(15), float.NaN));
                return true;
            }
            return false;
        } //ReadProbeTemperatures

        public bool WriteCorrectionFactor(ref CorrectionFactorInfo corrInfo)
        {
            m_txData.Clear();
            // Sub-command 0x02 writes. The eight bytes after it are the four probes' factors.
            m_txData.AddByte(0x02);
            // Each factor becomes two bytes through AddTemperature, so -0.5 goes out as -50, that
            // is 0xFFCE.
            AddTemperature(corrInfo.GetProbe(DeviceProbeNames.SupplyAir).Value);
            AddTemperature(corrInfo.GetProbe(DeviceProbeNames.ReturnAir).Value);
            AddTemperature(corrInfo.GetProbe(DeviceProbeNames.DefrostProbe).Value);
            AddTemperature(corrInfo.GetProbe(DeviceProbeNames.CoreProbe).Value);
            if (m_dataProtocol.SendAndReceiveTelegram(WRITE_CORRECTION_FACTORS, m_txData, null))
            {
                return true;
            }
            return false;
        } //WriteCorrectionFactor

        /// <summary>
        /// Sends the same request as ReadProbeTemperatures and keeps the other half of the reply,
        /// the four factors at offsets 1, 3, 5 and 7.
        /// </summary>
        public bool ReadCorrectionFactor(out CorrectionFactorInfo corrInfo)
        {
            corrInfo = null;
            m_txData.Clear();
            //Read correction factors
            m_txData.AddByte(0x00);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            if (m_dataProtocol.SendAndReceiveTelegram(READ_CORRECTION_FACTORS, m_txData, m_rxData))
            {
                corrInfo = new CorrectionFactorInfo();
                corrInfo.AddProbe(DeviceProbeNames.SupplyAir, ConvertByteToTemperature(m_rxData.GetUShort(1), float.NaN));
                corrInfo.AddProbe(DeviceProbeNames.ReturnAir, ConvertByteToTemperature(m_rxData.GetUShort(3), float.NaN));
                corrInfo.AddProbe(DeviceProbeNames.DefrostProbe, ConvertByteToTemperature(m_rxData.GetUShort(5), float.NaN));
                corrInfo.AddProbe(DeviceProbeNames.CoreProbe, ConvertByteToTemperature(m_rxData.GetUShort(7), float.NaN));
                return true;
            }
            return false;
        } //ReadCorrectionFactor

        /// <summary>
        /// Runs four exchanges in order, advancing progress after each: read temperatures, read
        /// factors, write new factors computed from the temperatures, then read the factors back so
        /// corrInfo holds what the controller stored. Any failure stops the chain with corrInfo
        /// null, while tempInfo may already be filled.
        /// </summary>
        public bool CalibrateProbes(ProgressReporter pr, out ProbeTemperatureInfo tempInfo, out CorrectionFactorInfo corrInfo)
        {
            tempInfo = null;
            corrInfo = null;

            pr.StepCount = 4;
            
            if (ReadProbeTemperatures(out tempInfo))
            {
                pr.IncrementStep();
                if (ReadCorrectionFactor(out corrInfo))
                {
                    pr.IncrementStep();
                    foreach (DeviceProbeNames probeName in tempInfo.ProbeNames)
                    {
                        float avgTemp = (tempInfo.GetProbe(probeName).Value + tempInfo.GetProbe(probeName).Value ) / 2.0F;
                        corrInfo.GetProbe(probeName).Value = avgTemp - 0.0F;
                    }

                    if (this.WriteCorrectionFactor(ref corrInfo))
                    {
                        pr.IncrementStep();
                        if(this.ReadCorrectionFactor(out corrInfo))
                        {
                            pr.IncrementStep();
                            return true;
                        }
                    }
                }
            }
            corrInfo = null;
            return false;
        } //calibrateProbes

        public bool ReadControllerID(out string controllerID)
        {
            controllerID = string.Empty;
            if (m_dataProtocol.SendAndReceiveTelegram(READ_HARDWARE, null, m_rxData))
            {
                // Sixteen characters from offset 24 of the 0x2d - 4 = 41 data bytes of the
                // hardware reply.
                controllerID = m_rxData.GetString(24, 16);
                return true;
            }
            return false;
        } //ReadControllerID

        public bool ReadSoftwareVersion(out string softwareVersion)
        {
            softwareVersion = string.Empty;
            if(m_dataProtocol.SendAndReceiveTelegram(READ_SOFTWARE, null, m_rxData))
            {
                // Four characters from offset 65 of the 73 data bytes of the software reply, the
                // same reply ReadDateTime reads at offsets 4 to 8.
                softwareVersion = m_rxData.GetString(65, 4);
                return true;
            }
            return false;
        } //ReadSoftwareVersion

        /// <summary>
        /// Sends the filter payload, then returns the 16-bit value at data offset 6 of the reply as
        /// dataLogFlag, which the log file uses to build its header.
        /// </summary>
        public bool PrepareLog(out ushort dataLogFlag, ProgressReporter pr, RCCU5AllInOneLogFile logFile)
        {
            dataLogFlag = 0;
            DateTime dtTemp = DateTime.MinValue;

            m_txData.Clear();
            // Mode byte: 0x01 newest (trip start), 0x02 full (all), 0x03 date range (from date). Every
            // mode adds 12 bytes, so the padding that follows keeps a fixed total length. Any other
            // filter type adds nothing here, which shortens the payload by 12 bytes.
            switch (logFile.Filter.Type)
            {
                case DeviceLogFilter.FilterType.FromTripStart:
                    m_txData.AddByte(0x01);
                    m_txData.AddByte(0x00);
                    m_txData.AddBytes(new byte[10]);
                    break;
                case DeviceLogFilter.FilterType.Empty:
                    m_txData.AddByte(0x02);
                    m_txData.AddByte(0x00);
                    m_txData.AddBytes(new byte[10]);
                    break;
                case DeviceLogFilter.FilterType.FromDate:
                    m_txData.AddByte(0x03);
                    m_txData.AddByte(0x00);
                    dtTemp = logFile.Filter.FromDate;
                    // The range runs from the filter's FromDate to the current UTC time (the
                    // controller's clock is UTC), both as two-digit-year date bytes with minute
                    // resolution.
                    m_txData.AddByte(Convert.ToByte(dtTemp.Year % 100));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Month));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Day));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Hour));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Minute));
                    dtTemp = DateTime.UtcNow;
                    m_txData.AddByte(Convert.ToByte(dtTemp.Year % 100));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Month));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Day));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Hour));
                    m_txData.AddByte(Convert.ToByte(dtTemp.Minute));
                    break;
            } //switch

            // These 20 bytes follow every mode, so a matched filter gives 12 + 20 = 32 payload
            // bytes.
            m_txData.AddByte(0x00);
            m_txData.AddBytes(new byte[10]);
            m_txData.AddBytes(new byte[9]);

            if (m_dataProtocol.SendAndReceiveTelegram(PREPARE_LOG_DATA, m_txData, m_rxData))
            {
                dataLogFlag = m_rxData.GetUShort(6);
                return true;
            }

            return false;

        } //PrepareLog

        /// <summary>
        /// Requests blocks until the controller signals the end or something fails. Status 0x01 at
        /// data offset 1 is a full block: everything from offset 7 on is written, 119 - 7 = 112
        /// bytes. Status 0x02 is the last block: byte 6 times 16 bytes are written, so 3 gives 48,
        /// and only this case returns true. Any other status or a failed exchange ends the loop
        /// with false, leaving blocks already written in the file.
        /// </summary>
        private bool ReadLog(ProgressReporter pr, RCCU5AllInOneLogFile logFile)
        {
            bool retValue = false;
            bool ok = true;

            pr.SetMessage("Transferring temperature log...");
            do
            {
                if (m_dataProtocol.SendAndReceiveTelegram(RETRIEVE_NEXT_LOG_DATA, null, m_rxData))
                {
                    switch (m_rxData.GetByte(1))
                    {
                        case 0x01:
                            logFile.WriteBytes(m_rxData.Bytes, 7, m_rxData.Count - 7);
                            break;
                        case 0x02:
                            retValue = true;
                            logFile.WriteBytes(m_rxData.Bytes, 7, m_rxData.GetByte(6) * 0x10);
                            ok = false;
                            break;
                        default:
                            ok = false;
                            break;
                    } //switch
                }
                else
                {
                    ok = false;
                }
                // Runs once per block, whatever the outcome.
                pr.IndicateProgress();

            } while (ok);

            return retValue;
        } //ReadLog

        public bool ReadAllInOneLog(ProgressReporter pr, RCCU5AllInOneLogFile logFile)
        {
            return this.ReadLog(pr, logFile);
        } //ReadAllInOneLog

        #endregion Interface
        #region --- Auxiliary Methods -----------------------------------------

        /// <summary>
        /// The payload is empty because READ_HEADER_DATA's command bytes carry the whole request;
        /// the 84-byte reply stays in m_rxData for the caller to read.
        /// </summary>
        private bool DownloadIDAndHeaderData()
        {
            m_txData.Clear();
            return m_dataProtocol.SendAndReceiveTelegram(READ_HEADER_DATA, m_txData, m_rxData);
        } //DownloadIDAndHeaderData

        #endregion Auxiliary Methods
    } //RCCU5Protocol
} //DDSelveZa
