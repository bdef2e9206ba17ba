// NOTE: All member funtions in this class depend on the fact the the protocol 
// handler is only called from one thread at a time.

using System;
using System.Text;

using CommCore;

using Interfaces;

using Util;


namespace DDMPXXXX {
    /// <summary>
    /// Provides a Jcone retriever protocol.
    /// </summary>
    class JALBERIORetrieverProtocol {
        /// <summary>
        /// Command bytes sent as the second byte of every telegram. CMD_GET_TEXT and
        /// CMD_SET_PORT_OF_LOAD share a value, and port of load and discharge are written through
        /// the text command.
        /// </summary>
        private const byte CMD_GET_TEXT = 5;
        private const byte CMD_SET_TEXT = 4;
        private const byte CMD_GET_CONTAINER_ID = 11;
        private const byte CMD_SET_CONTAINER_ID = 10;
        private const byte CMD_GET_DATE_TIME = 8;
        private const byte CMD_SET_DATE_TIME = 1;
        private const byte CMD_GET_TRIP_START = 13;
        private const byte CMD_SET_TRIP_START = 12;
        private const byte CMD_SET_PORT_OF_LOAD = 4;
        private const byte CMD_GET_SPECIAL_INFO = 37;
        private const byte CMD_GET_EEPROM_VERSION = 16;
        private const byte CMD_GET_EVENT_LOG = 33;
        private const byte CMD_GET_PTI_LOG = 26;
        private const byte CMD_GET_TEMP_LOG_HUGE = 35;
        private const byte CMD_GET_TEMP_LOG_MP2000 = 34;
        private const byte CMD_SET_CORRECTION_FACTOR_OLD = 14;
        private const byte CMD_GET_CORRECTION_FACTOR_OLD = 15;
        private const byte CMD_SET_CORRECTION_FACTOR = 39;
        private const byte CMD_GET_CORRECTION_FACTOR = 40;
        private const byte CMD_GET_PROBE_USDA_OLD = 2;
        private const byte CMD_GET_PROBE_USDA = 41;
        /// <summary>
        /// Not sent anywhere in this class; log transfers advance with CMD_TRANSMIT_NEXT_OR_ACK.
        /// </summary>
        private const byte CMD_ACK_BUT_RETRANSMIT = 90;
        /// <summary>
        /// Sent to fetch each further block of a multi-telegram log after the first reply.
        /// </summary>
        private const byte CMD_TRANSMIT_NEXT_OR_ACK = 165;

        // Step size used for correction factor and temperature conversion 
        // methods.
        private const float PROBE_CORRECTION_FACTOR_VALUE_STEP = 0.1F;

        // Minimum supported value for correction factor
        private const float MIN_PROBE_CORRECTION_FACTOR_VALUE = -0.3F;

        // Maxmimum supported value for correction factor
        private const float MAX_PROBE_CORRECTION_FACTOR_VALUE = +0.3F;

        /// <summary>Tx telegram.</summary>
        private readonly CommChannelBuffer m_txTlg;

        /// <summary>Rx telegram.</summary>
        private readonly CommChannelBuffer m_rxTlg;

        private readonly DanBuss m_danBuss;
        private readonly Log m_log;
        /// <summary>
        /// Environment.TickCount at the last use of the cached version; compared against a 10000 ms
        /// window in ReadEEPromVersion.
        /// </summary>
        private long m_lastReadEEPromVersionTick;
        /// <summary>
        /// Null until a successful version read. Connect clears it so that a new connection never
        /// reuses a version from a previous device.
        /// </summary>
        private EEPromVersion m_cachedEEPromVersion;

        /// <summary>
        /// Constructor.
        /// </summary>
        public JALBERIORetrieverProtocol() {
            // Both buffers are reused for every telegram, so a reply stays valid only until the
            // next send.
            m_txTlg = new CommChannelBuffer(256, false);
            m_rxTlg = new CommChannelBuffer(256, false);
            m_danBuss = new DanBuss();
            m_log = LogManager.GetLogger(GetType());
        }
        /// <summary>
        /// Returns true if the controller can temperature log from trip start.
        /// </summary>
        /// <remarks>This is only supported from EEPROM version Dec 2000 or 
        /// later.</remarks>
        public bool CanTemperatureLogFromTripStart {
            // False before Connect succeeds, because the cache is still null.
            get { return ((m_cachedEEPromVersion != null) && (m_cachedEEPromVersion.Dec2000OrLater)); }
        }
        /// <summary>
        /// Returns true if the controller can temperature log from date.
        /// </summary>
        /// <remarks>This is only supported from EEPROM version Dec 2000 or 
        /// later.</remarks>
        public bool CanTemperatureLogFromDate {
            get { return ((m_cachedEEPromVersion != null) && m_cachedEEPromVersion.Dec2000OrLater); }
        }
        /// <summary>
        /// Initializes the protocol.
        /// </summary>
        public bool Initialize(CommChannel channel) {
            return m_danBuss.Initialize(channel);
        }
        /// <summary>
        /// Attempts to connect to the device.
        /// </summary>
        public bool Connect() {
            // Clearing the cache forces ReadEEPromVersion to query the device rather than return a
            // cached value.
            m_cachedEEPromVersion = null;

            EEPromVersion version;
            if (ReadEEPromVersion(out version)) {
                m_log.Info("Connect", string.Format("MP-XXXX EEPROM version: {0}",
                    version.ToString()));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the baud rate.
        /// </summary>
        /// <param name="baudRate">Baud rate in bits per second. Valid values
        /// are 19200, 38400 and 57600.</param>
        public bool WriteBaudRate(int baudRate) {
            // Layout is length byte, command, baud code, two zero bytes, then the checksum.
            PrepareTelegram(234);
            
            switch (baudRate) {
                case 19200:
                    m_txTlg.AddByte(0);
                    break;
                case 38400:
                    m_txTlg.AddByte(1);
                    break;
                case 57600:
                    m_txTlg.AddByte(2);
                    break;
                default:
                    throw new ArgumentException("baudRate: " + baudRate);
            }
            // The two trailing zero bytes are always sent after the baud code.
            m_txTlg.AddByte(0);
            m_txTlg.AddByte(0);

            return (SendAndReceiveTelegram() && VerifyCommandAck());
        }
        /// <summary>
        /// Reads the container ID.
        /// </summary>
        /// <param name="containerID">Returns the container ID.</param>
        public bool ReadContainerID(out string containerID) {
            containerID = string.Empty;

            // The reply is accepted only when its length byte is 13: length, 11 ID characters and
            // checksum.
            if ((SendAndReceiveTelegram(CMD_GET_CONTAINER_ID)) &&
                (m_rxTlg[0] == 13)) {
                containerID = m_rxTlg.GetString(1, 11);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the container ID.
        /// </summary>
        /// <param name="containerID">Container ID, must be 11 chars.</param>
        /// <returns>True if successful.</returns>
        public bool WriteContainerID(string containerID) {
            // The length must be exactly 11 because ReadContainerID reads back a fixed 11
            // characters.
            if (containerID.Length == 11) {
                PrepareTelegram(CMD_SET_CONTAINER_ID);
                m_txTlg.AddString(containerID);

                if (SendAndReceiveTelegram()) {
                    return VerifyCommandAck();
                }
            } else {
                throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
            }
            return false;
        }
        /// <summary>
        /// Reads the date/time stored in the device.
        /// </summary>
        /// <param name="dateTime">Returns the device date/time.</param>
        /// <returns>True if successful.</returns>
        ///
        public bool ReadDateTime(out DateTime dateTime) {
            dateTime = DateTime.MinValue;

            if (SendAndReceiveTelegram(CMD_GET_DATE_TIME)) {
                // The reply holds length, year offset, month, day, hour, minute and checksum, so
                // at least 7 bytes are needed.
                if (m_rxTlg[0] >= 7) {
                    try {
                        // The year is stored as an offset from 2000, so 24 becomes 2024. Seconds
                        // are not stored.
                        dateTime = new DateTime(
                           m_rxTlg[1] + 2000,
                           m_rxTlg[2],
                           m_rxTlg[3],
                           m_rxTlg[4],
                           m_rxTlg[5],
                           0);
                    }
                    catch (Exception ex) {
                        m_log.Error("ReadDateTime", "Invalid date / time stored in controller", ex);
                    }
                    return true;
                }
                m_log.Error("ReadDateTime", string.Format(
                    "Invalid telegram length received: {0}",
                    m_rxTlg[0]));
            }
            return false;
        }
        /// <summary>
        /// Writes the date/time to the device.
        /// </summary>
        /// <param name="dateTime">Specify the date/time to set, on success
        /// contains the actual set date/time.</param>
        /// <returns>True if successful.</returns>
        public bool WriteDateTime(ref DateTime dateTime) {
            PrepareTelegram(CMD_SET_DATE_TIME);

            // dateTime must be adjusted to make seconds zero.
            dateTime = new DateTime(
                dateTime.Year,
                dateTime.Month,
                dateTime.Day,
                dateTime.Hour,
                dateTime.Minute,
                0);

            // Convert.ToByte throws OverflowException for years before 2000 or after 2255.
            m_txTlg.AddByte(Convert.ToByte(dateTime.Year - 2000));
            m_txTlg.AddByte(Convert.ToByte(dateTime.Month));
            m_txTlg.AddByte(Convert.ToByte(dateTime.Day));
            m_txTlg.AddByte(Convert.ToByte(dateTime.Hour));
            m_txTlg.AddByte(Convert.ToByte(dateTime.Minute));

            return (SendAndReceiveTelegram() && VerifyCommandAck());
        }
        /// <summary>
        /// Reads the trip start date/time.
        /// </summary>
        /// <param name="tripStart">Return the trip start date/time.</param>
        /// <returns>True if successful.</returns>
        public bool ReadTripStart(out DateTime tripStart) {
            tripStart = DateTime.MinValue;

            if (SendAndReceiveTelegram(CMD_GET_TRIP_START)) {
                if (m_rxTlg[0] >= 7) {
                    try {
                        // Same layout and year offset as ReadDateTime.
                        tripStart = new DateTime(
                            m_rxTlg[1] + 2000,
                            m_rxTlg[2],
                            m_rxTlg[3],
                            m_rxTlg[4],
                            m_rxTlg[5],
                            0);
                    }
                    catch (Exception ex) {
                        m_log.Error("ReadTripStart", "Invalid trip start stored in controller", ex);
                    }
                    return true;
                }
                m_log.Error("ReadTripStart", string.Format(
                   "Invalid telegram length received: {0}",
                   m_rxTlg[0]));
            }
            return false;
        }
        /// <summary>
        /// Writes the trip start date/time to the device.
        /// </summary>
        /// <param name="tripStart">Specifies the trip start date/time. On 
        /// success contains the actual tripstart the device used.</param>
        /// <returns>True if successful.</returns>
        public bool WriteTripStart(ref DateTime tripStart) {
            PrepareTelegram(CMD_SET_TRIP_START);

            // Adjust tripStart to make seconds zero.
            tripStart= new DateTime(
                tripStart.Year,
                tripStart.Month,
                tripStart.Day,
                tripStart.Hour,
                tripStart.Minute,
                0);

            m_txTlg.AddByte(Convert.ToByte(tripStart.Year - 2000));
            m_txTlg.AddByte(Convert.ToByte(tripStart.Month));
            m_txTlg.AddByte(Convert.ToByte(tripStart.Day));
            m_txTlg.AddByte(Convert.ToByte(tripStart.Hour));
            m_txTlg.AddByte(Convert.ToByte(tripStart.Minute));

            return (SendAndReceiveTelegram() && VerifyCommandAck());
        }
        /// <summary>
        /// Reads port of load/discharge.
        /// </summary>
        /// <param name="portOfLoad">Returns port of load. Always 3 characters
        /// wide. Left justified.</param>
        /// <param name="portOfDischarge">Returns port of discharge. Always 3
        /// characters wide. Left justified.</param>
        /// <returns></returns>
        public bool ReadPortOfLoadDischarge(out string portOfLoad,
            out string portOfDischarge) {
            portOfLoad = string.Empty;
            portOfDischarge = string.Empty;

            string text;
            // The text block begins with the 3-character port of load, then the 3-character port
            // of discharge, then the comment at offset 6.
            if (ReadText(out text)) {
                // The text is always at least 74 characters because ReadText requires a length
                // byte of 76 or more, so Substring cannot run past its end.
                portOfLoad = text.Substring(0, 3).ToUpper().
                    PadRight(3, ' ');
                portOfDischarge = text.Substring(3, 3).ToUpper().
                    PadRight(3, ' ');
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes port of load/discharge.
        /// </summary>
        /// <param name="portOfLoad">Port of load, must be 3 chars wide.</param>
        /// <param name="portOfDischarge">Port of discharge, must be 3 chars 
        /// wide.</param>
        /// <returns></returns>
        public bool WritePortOfLoadDischarge(ref string portOfLoad,
            ref string portOfDischarge) {
            if ((portOfLoad.Length == 3) && (portOfDischarge.Length == 3)) {
                string text;
                // This is a read-modify-write. The current text is read first so that the comment
                // and the rest of the block are written back unchanged.
                if (ReadText(out text)) {
                    portOfLoad = portOfLoad.ToUpper();
                    portOfDischarge = portOfDischarge.ToUpper();
                    text = portOfLoad + portOfDischarge + text.Substring(6, text.Length - 6);
                    return WriteText(text);
                }
            } else {
                m_log.Error("WritePortOfLoadDischarge",
                    string.Format("Port of load/discharge must be 3 characters wide, portOfLoad='{0}', portOfDischarge='{1}'",
                        portOfLoad, portOfDischarge));
            }
            return false;
        }
        /// <summary>
        /// Reads the reefer unit comment.
        /// </summary>
        /// <param name="reeferUnitComment">Returns the reefer unit comment.
        /// </param>
        /// <param name="maxReeferUnitCommentLength">Returns max length of
        /// reefer unit comment.</param>
        public bool ReadReeferUnitComment(out string reeferUnitComment,
            out int maxReeferUnitCommentLength) {

            reeferUnitComment = string.Empty;
            // Fixed at 11, which matches the slot from offset 6 to offset 16 of the text block.
            maxReeferUnitCommentLength = 11;

            string text;
            if (ReadText(out text)) {
                reeferUnitComment = text.Substring(6, 
                    maxReeferUnitCommentLength).Trim();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the reefer unit comment.
        /// </summary>
        /// <param name="reeferUnitComment">Specifies the reefer unit comment.
        /// </param>
        /// <returns>True if successful.</returns>
        public bool WriteReeferUnitComment(ref string reeferUnitComment) {
            string text;
            if (ReadText(out text)) {
                // The comment is truncated or padded to exactly 11 characters so that the bytes
                // after offset 17 keep their positions.
                if (reeferUnitComment.Length > 11) {
                    reeferUnitComment = reeferUnitComment.Substring(0, 11);
                } else {
                    reeferUnitComment = reeferUnitComment.PadRight(11, ' ');
                }
                // The first 6 characters hold the ports and are kept as read.
                text = text.Substring(0, 6) + reeferUnitComment + 
                    text.Substring(17, text.Length - 17);
                // The caller gets back the comment as stored, without its padding.
                reeferUnitComment = reeferUnitComment.Trim();
                return WriteText(text);
            }
            return false;
        }
        /// <summary>
        /// Converts a probe temperature into a byte value.
        /// </summary>
        /// <param name="temperatureInCelcius">Temperature value to convert.
        /// </param>
        /// <param name="defaultValueInCelcius">Value to convert to if
        /// <paramref name="temperatureInCelcius">temperatureInCelcius</paramref>
        /// is outside supported values.</param>
        public byte ProbeConvertTemperatureToByte(CorrectionFactorInfo info, float temperatureInCelcius, float defaultValueInCelcius) {
            byte result;

            // The range check uses the min and max stored in info, which are -0.3 and +0.3.
            // Outside that range the default is encoded instead.
            if ((temperatureInCelcius >= info.MinProbeCorrectionFactorValue) &&
                (temperatureInCelcius <= info.MaxProbeCorrectionFactorValue)) {

                // The encoding is tenths of a degree offset by 5. For example, -0.3 becomes 2, 0.0
                // becomes 5 and +0.3 becomes 8.
                result = Convert.ToByte((temperatureInCelcius * 10) + 5);
            } else {
                result = Convert.ToByte((defaultValueInCelcius * 10) + 5);
            }
            return result;
        }
        /// <summary>
        /// Converts a byte into a probe temperature.
        /// </summary>
        /// <param name="temperatureInByte">Byte to convert.</param>
        /// <param name="defaultValueInCelcius">Value to use if byte value is
        /// outside supported range.</param>
        public float ProbeConvertByteToTemperature(byte temperatureInByte, float defaultValueInCelcius) {

            float result;
            // This accepts 0 to 10, that is -0.5 to +0.5, which is wider than the range the
            // encoder allows. A byte of 7 gives 0.2.
            if ((temperatureInByte >= 0) && (temperatureInByte <= 10)) {
                result = ((float) temperatureInByte - 5) / 10;
            } else {
                result = defaultValueInCelcius;
            }
            return result;
        }
        /// <summary>
        /// Reads correction factor.
        /// </summary>
        /// <remarks>
        /// Uses max and min correction factor values and step value for 
        /// correction factor, depending on eepromversion in residing device
        /// </remarks>
        /// <param name="info">Info that receives the correction factors.</param>
        public bool ReadCorrectionFactor(out CorrectionFactorInfo info)
        {
            // Stays 0 only on the early-return path.
            byte commandByte = 0; // Must be set on the line below
            // Min, max and step are always fixed here, whatever the EEPROM version.
            info = new CorrectionFactorInfo();

            info.ProbeCorrectionFactorValueStep = PROBE_CORRECTION_FACTOR_VALUE_STEP;
            info.MinProbeCorrectionFactorValue = MIN_PROBE_CORRECTION_FACTOR_VALUE;
            info.MaxProbeCorrectionFactorValue = MAX_PROBE_CORRECTION_FACTOR_VALUE;

            EEPromVersion version;

            if (ReadEEPromVersion(out version))
            {
                if (version.Dec2000OrLater)
                {
                    commandByte = CMD_GET_CORRECTION_FACTOR;
                }
                else
                {
                    commandByte = CMD_GET_CORRECTION_FACTOR_OLD;
                }
            }
            else
            {
                return false; // Failing the read
            }

            if (SendAndReceiveTelegram(commandByte)) {
                // A length of 5 means three probes. A length of 7 adds the ambient probe, which
                // newer EEPROMs send.
                if ((m_rxTlg[0] == 5) || (m_rxTlg[0] == 7)) {
                    info.AddProbe(DeviceProbeNames.SupplyAir,
                        ProbeConvertByteToTemperature(m_rxTlg[1], 0.0F) * -1);
                    info.AddProbe(DeviceProbeNames.ReturnAir,
                        ProbeConvertByteToTemperature(m_rxTlg[2], 0.0F) * -1);
                    info.AddProbe(DeviceProbeNames.Evaporator,
                        ProbeConvertByteToTemperature(m_rxTlg[3], 0.0F) * -1);
                    if (m_rxTlg[0] == 7) {
                        info.AddProbe(DeviceProbeNames.AmbientAir,
                            ProbeConvertByteToTemperature(m_rxTlg[4], 0.0F) * -1);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes correction factor.
        /// </summary>
        /// <remarks>
        /// Uses max and min correction factor values and step value for 
        /// correction factor, depending on eepromversion in residing device
        /// </remarks>
        /// <param name="info">Info that specifies the correction factor.</param>
        public bool WriteCorrectionFactor(ref CorrectionFactorInfo info)
        {
            byte commandByte = 0; // Must be set on the line below
            // The write overrides whatever range info carried, because
            // ProbeConvertTemperatureToByte checks against these values.
            info.ProbeCorrectionFactorValueStep = PROBE_CORRECTION_FACTOR_VALUE_STEP;
            info.MinProbeCorrectionFactorValue = MIN_PROBE_CORRECTION_FACTOR_VALUE;
            info.MaxProbeCorrectionFactorValue = MAX_PROBE_CORRECTION_FACTOR_VALUE;

            EEPromVersion version;

            if (ReadEEPromVersion(out version))
            {
                if (version.Dec2000OrLater)
                {
                    commandByte = CMD_SET_CORRECTION_FACTOR;
                }
                else
                {
                    commandByte = CMD_SET_CORRECTION_FACTOR_OLD;
                }
            }
            else
            {
                return false; // Failing the write
            }

            PrepareTelegram(commandByte);

            ProbeCorrectionFactor probe = info.GetProbe(DeviceProbeNames.SupplyAir);
            // Values outside ±0.3 are silently written as 0.0 rather than rejected.
            m_txTlg.AddByte(ProbeConvertTemperatureToByte(info, probe.Value * -1, 0.0F));
                
            probe = info.GetProbe(DeviceProbeNames.ReturnAir);
            m_txTlg.AddByte(ProbeConvertTemperatureToByte(info, probe.Value * -1, 0.0F));

            probe = info.GetProbe(DeviceProbeNames.Evaporator);
            m_txTlg.AddByte(ProbeConvertTemperatureToByte(info, probe.Value * -1, 0.0F));

            // Only the new command carries the ambient byte. GetProbe must return an AmbientAir entry
            // here, so info should come from ReadCorrectionFactor on the same device.
            if (commandByte == CMD_SET_CORRECTION_FACTOR)
            {
                probe = info.GetProbe(DeviceProbeNames.AmbientAir);
                m_txTlg.AddByte(ProbeConvertTemperatureToByte(info, probe.Value * -1, 0.0F));
            }

            return (SendAndReceiveTelegram() && VerifyCommandAck());
        }
        /// <summary>
        /// Converts a 16bit value to a temperature.
        /// </summary>
        private float ConvertShortToTemperatureFPTen(int valueToConvert, float defaultValue) {
            float result = defaultValue;
            // The high byte is at most 255, so the value is always within range. Casting to short
            // makes values above 0x7FFF negative: 0xFFF6 becomes -10, which is -1.0 °C.
            if ((valueToConvert >= 0) && (valueToConvert <= 65535)) {
                result = ((short)valueToConvert) / 10.0F;
            }
            return result;
        }
        /// <summary>
        /// Reads the probe temperatures.
        /// </summary>
        /// <param name="tempInfo">Return temperatures.</param>
        /// <returns>True if successful.</returns>
        public bool ReadProbeTemperatures(out ProbeTemperatureInfo tempInfo) {
            byte commandByte = 0; // Must be set on the line below

            tempInfo = new ProbeTemperatureInfo();

            EEPromVersion version;

            if (ReadEEPromVersion(out version)) {
                if (version.Dec2000OrLater) {
                    commandByte = CMD_GET_PROBE_USDA;
                } else {
                    commandByte = CMD_GET_PROBE_USDA_OLD;
                }
            } else {
                return false;
            }

            if (SendAndReceiveTelegram(commandByte)) {
                // A length of 10 gives three big-endian probe words. A length of 12 adds the
                // ambient probe.
                if ((m_rxTlg[0] == 10) || (m_rxTlg[0] == 12)) {
                    tempInfo.AddProbe(DeviceProbeNames.SupplyAir,
                        ConvertShortToTemperatureFPTen((m_rxTlg[1] << 8) + m_rxTlg[2], 
                            float.NaN));
                    tempInfo.AddProbe(DeviceProbeNames.ReturnAir,
                        ConvertShortToTemperatureFPTen((m_rxTlg[3] << 8) + m_rxTlg[4],
                            float.NaN));
                    tempInfo.AddProbe(DeviceProbeNames.Evaporator,
                        ConvertShortToTemperatureFPTen((m_rxTlg[5] << 8) + m_rxTlg[6], 
                            float.NaN));
                    if (m_rxTlg[0] == 12) {
                        tempInfo.AddProbe(DeviceProbeNames.AmbientAir,
                            ConvertShortToTemperatureFPTen((m_rxTlg[7] << 8) + m_rxTlg[8], 
                                float.NaN));
                    }
                    // Old EEPROMs report temperatures with the correction already applied. Adding
                    // the correction back cancels it, so CalibrateProbes can subtract it again.
                    if (version.BeforeDec2000) {
                        // EEPROM 8.1 (and possibly a bit older). Here the 
                        // values returned by command 0x02 may be affected by
                        // the Calibration value. We cancel this out by adding
                        // the Calibration value. This works, because the below
                        // will also cause a subtraction of the Calibration 
                        // value.
                        CorrectionFactorInfo correctionFactorInfo;
                        // If the correction read fails on an old EEPROM, the whole read returns
                        // false even though the temperatures were received.
                        if (ReadCorrectionFactor(out correctionFactorInfo)) {
                            foreach (DeviceProbeNames probeName in tempInfo.ProbeNames) {
                                tempInfo.GetProbe(probeName).Value +=
                                    correctionFactorInfo.GetProbe(probeName).Value;
                            }
                            return true;
                        }
                    } else {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Resets the calibration values in the probes to 0.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool ResetCalibration() {
            CorrectionFactorInfo info;
            // Reading first keeps the probe set matching the device, so the write sends the right
            // number of bytes.
            if (ReadCorrectionFactor(out info)) {
                foreach (DeviceProbeNames probeName in info.ProbeNames) {
                    info.GetProbe(probeName).Value = 0;
                }
                return WriteCorrectionFactor(ref info);
            }
            return false;
        }
        /// <summary>
        /// Calibrates the probes.
        /// </summary>
        /// <param name="pr">Progress reporter.</param>
        /// <param name="temperatureInfo">Receives temperature info before 
        /// change.</param>
        /// <param name="correctionFactorInfo">Receives correction factor info 
        /// after change.</param>
        /// <returns>True if successful.</returns>
        public bool CalibrateProbes(ProgressReporter pr,
            out ProbeTemperatureInfo temperatureInfo,
            out CorrectionFactorInfo correctionFactorInfo) {
            // 4 steps: Read current settings, write new settings, verify write, 
            // read new settings
            pr.StepCount = 4;

            if (ReadProbeTemperatures(out temperatureInfo)) {
                pr.IncrementStep();
                if (ReadCorrectionFactor(out correctionFactorInfo)) {
                    pr.IncrementStep();
                    foreach (DeviceProbeNames probeName in temperatureInfo.ProbeNames) {
                        float probeValue =
                            temperatureInfo.GetProbe(probeName).Value;
                        float corrFactor =
                            correctionFactorInfo.GetProbe(probeName).Value;

                        // The new correction is the negated offset of the raw reading from zero.
                        // For example, a reading of 0.2 with an existing correction of 0.1 gives
                        // -0.1. Results outside ±0.3 are written as 0.
                        float value = (probeValue - corrFactor);
                        correctionFactorInfo.GetProbe(probeName).Value = 
                            value * -1;
                    }
                    // The write reads the EEPROM version again. Within 10 s the cached value is
                    // used.
                    if (WriteCorrectionFactor(ref correctionFactorInfo)) {
                        pr.IncrementStep();
                        // This overwrites correctionFactorInfo with what the device now holds, so
                        // the caller sees the stored values rather than the requested ones.
                        if (ReadCorrectionFactor(out correctionFactorInfo)) {
                            pr.IncrementStep();
                            return true;
                        }
                    }
                }
            }
            // On failure the out value is null, even when the temperature read succeeded.
            correctionFactorInfo = null;
            return false;
        }
        /// <summary>
        /// Reads special info from the device (for internal use).
        /// </summary>
        /// <param name="specialInfo">Returns the special info in binary format.
        /// Data is retrieved from the device only when this function returns
        /// true.</param>
        /// <returns>True if successful.</returns>
        public bool ReadSpecialInfo(out byte[] specialInfo) {
            bool success = false;
            specialInfo = null;

            if (SendAndReceiveTelegram(CMD_GET_SPECIAL_INFO)) {
                // The payload is the whole reply minus its length byte and checksum.
                specialInfo = new byte[m_rxTlg[0] - 2];
                for (int i = 0; i < specialInfo.Length; i++) {
                    specialInfo[i] = m_rxTlg[i + 1];
                }
                success = true;
            }
            return success;
        }
        /// <summary>
        /// Calculates the maxium number of logs with the specified filter.
        /// </summary>
        private int CalculateMaxNumberOfLogs(DeviceLogFilter filter) {
            // Set the maximum number of logs to the huge log size (except for 
            // filter from date).
            int maxNumberOfLogs = 256 * 256 - 36;

            // If filter from date, calculated the number of half hour log 
            // entries from the <from date> and UTC now.
            if (filter.Type == DeviceLogFilter.FilterType.FromDate) {
                // DateTime.UtcNow is compared with FromDate as given, so FromDate should be in
                // UTC.
                DateTime utc1970 = new DateTime(1970, 1, 1);
                DateTime utcNow = DateTime.UtcNow;
                double utcNowTotalMs = (utcNow - utc1970).TotalMilliseconds;
                double utcFilterTotalMs = (filter.FromDate - utc1970).TotalMilliseconds;
                // Converts the span into half-hour log intervals, then adds 48 half hours (one
                // day) as margin. For example, 2 days back gives 96 + 48 = 144.
                double halfHours = (utcNowTotalMs - utcFilterTotalMs) / (1000 * 60 * 30);
                // A FromDate in the future gives a negative or small count, so the block loop may
                // not run at all.
                maxNumberOfLogs = (int)halfHours + 48;
            }
            return maxNumberOfLogs;
        }
        /// <summary>
        /// Checks the huge log block.
        /// </summary>
        private bool HugeTemperatureLogComplete(byte[] data, bool checkForTripStart,
            ref int currentLogCountInHalfHours) {
            bool complete = false;
            byte[] record = new byte[10];
            int numberOfHalfHours = 0;

            // Each 16-byte block at offset 5 holds 7 records. A top-three-bit pattern of 111 in
            // both the first and second record marks the end of the log.
            if (((data[5] & 0xE0) == 0xE0) &&
                ((data[21] & 0xE0) == 0xE0)) {
                // First and second periods contains no logs.
                complete = true;
            } else {
                for (int i = 0; i < 7; i++) {
                    // Records are 10 bytes each, laid out at a stride of 16.
                    Array.Copy(data, (i * 16) + 5, record, 0, 10);
                    numberOfHalfHours = 1;

                    // Bit 2 of the first record byte marks a trip start. The block has already
                    // been written to the file before this stops the transfer.
                    if ((checkForTripStart) && ((record[0] & 0x04) != 0)) {
                        // Stop when we find a tripstart. We don't want a tirpstart 
                        // log in the list.
                        complete = true;
                        break;
                    }

                    // When the top bits are 001, the record holds a repeat count in bytes 2 and 3,
                    // little-endian. A nonzero probe B word in bytes 4 and 5 forces the maximum
                    // count.
                    if ((record[0] & 0xE0) == 0x20) {
                        // Avaliable when probe A bit 7:5, 001.
                        numberOfHalfHours = (record[3] << 8) + record[2];
                        if (((record[5] << 8) + record[4]) != 0) {
                            // Probe B avaliable, set numberOfHalfHours to
                            // maximum count.
                            numberOfHalfHours = 65535;
                        }
                    }

                    // Bits 4 and 3 select the logging interval. The count is scaled to half hours
                    // so it can be compared against maxNumberOfLogs.
                    switch ((record[0] & 0x18) >> 3) {
                        case 0:
                            // 30 min interval
                            currentLogCountInHalfHours += numberOfHalfHours;
                            break;
                        case 1:
                            // 1 hour interval
                            currentLogCountInHalfHours += numberOfHalfHours * 2;
                            break;
                        case 2:
                            // 2 hour interval
                            currentLogCountInHalfHours += numberOfHalfHours * 4;
                            break;
                        case 3:
                            // 4 hour interval
                            currentLogCountInHalfHours += numberOfHalfHours * 8;
                            break;
                    }                    
                }
            }
            return complete;
        }
        /// <summary>
        /// Reads the temperature log.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool ReadHugeTemperatureLog(ProgressReporter pr, JALBERIOTemperatureLogFile file) {
            bool success = false;
            bool checkForTripStart = file.Filter.Type == DeviceLogFilter.FilterType.FromTripStart;
            int maxNumberOfLogs = CalculateMaxNumberOfLogs(file.Filter);

            pr.SetMessage("Transferring huge temperature log...");

            if (SendAndReceiveTelegram(CMD_GET_TEMP_LOG_HUGE)) {
                pr.IndicateProgress();
                // The header is written as 4 bytes and 5 bytes, padded with 7 '+' characters,
                // which fixes the file layout.
                file.WriteBytes(m_rxTlg.Bytes, 1, 4);
                file.WriteBytes(m_rxTlg.Bytes, 5, 5);
                file.WriteString("".PadRight(7, '+'), 7);
                success = true;
                // blockCount is passed by reference and advanced in half hours, so the loop ends
                // once the log's span reaches maxNumberOfLogs as well as on the end marker.
                for (int blockCount = 0; blockCount < maxNumberOfLogs; blockCount++) {
                    if (SendAndReceiveTelegram(CMD_TRANSMIT_NEXT_OR_ACK)) {
                        pr.IndicateProgress();
                        // 112 bytes is the seven 16-byte record slots.
                        file.WriteBytes(m_rxTlg.Bytes, 5, 112);
                        if (HugeTemperatureLogComplete(m_rxTlg.Bytes, checkForTripStart, 
                                ref blockCount)) {
                            break;
                        }
                    } else {
                        // A failed block returns false, but the blocks already written stay in the
                        // file.
                        success = false;
                        break;
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Reads the temperature log.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool ReadTemperatureLog(ProgressReporter pr, JALBERIOTemperatureLogFile file) {
            bool success = false;

            pr.SetMessage("Transferring temperature log...");

            if (SendAndReceiveTelegram(CMD_GET_TEMP_LOG_MP2000)) {
                pr.IncrementStep();
                file.WriteBytes(m_rxTlg.Bytes, 1, 5);
                file.WriteBytes(m_rxTlg.Bytes, 6, 2);
                file.WriteBytes(m_rxTlg.Bytes, 8, 1);
                file.WriteBytes(m_rxTlg.Bytes, 9, 4);
                file.WriteString("".PadRight(4, '+'), 4);
                success = true;
                // The count is fixed at 400 blocks of 120 bytes from offset 3. Nothing in this
                // loop ends the transfer early.
                for (int i = 1; i <= 400; i++) {
                    if (SendAndReceiveTelegram(CMD_TRANSMIT_NEXT_OR_ACK)) {
                        pr.IncrementStep();
                        file.WriteBytes(m_rxTlg.Bytes, 3, 120);
                    } else {
                        success = false;
                        break;
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Reads the event log.
        /// </summary>
        /// <returns>True is successful.</returns>
        public bool ReadEventLog(ProgressReporter pr, JALBERIOEventLogFile file) {
            bool success = false;

            pr.SetMessage("Transferring event log...");

            if (SendAndReceiveTelegram(CMD_GET_EVENT_LOG)) {
                pr.IncrementStep();
                // The first two telegrams each add a 2-byte header, then 12 '+' bytes of padding.
                file.WriteBytes(m_rxTlg.Bytes, 1, 2);
                if (SendAndReceiveTelegram(CMD_TRANSMIT_NEXT_OR_ACK)) {
                    pr.IncrementStep();
                    file.WriteBytes(m_rxTlg.Bytes, 1, 2);
                    file.WriteString("".PadRight(12, '+'), 12);
                    success = true;
                    // A fixed 147 data telegrams. Each payload drops the length byte, the first
                    // data byte and the checksum.
                    for (int i = 1; i <= 147; i++) {
                        if (SendAndReceiveTelegram(CMD_TRANSMIT_NEXT_OR_ACK)) {
                            pr.IncrementStep();
                            file.WriteBytes(m_rxTlg.Bytes, 2,
                                m_rxTlg.Count - 3);
                        } else {
                            success = false;
                            break;
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Reads the PTI log.
        /// </summary>
        /// <returns>True is successful.</returns>
        public bool ReadPTILog(ProgressReporter pr, JCIPTILogFile file) {
            bool success = false;

            pr.SetMessage("Transferring PTI log...");

            if (SendAndReceiveTelegram(CMD_GET_PTI_LOG)) {
                pr.IncrementStep();
                file.WriteByte(m_rxTlg[1]);
                file.WriteString("".PadRight(15, '+'), 15);
                success = true;
                // A fixed 5 blocks. Each payload drops the length byte and the checksum.
                for (int i = 1; i <= 5; i++) {
                    if (SendAndReceiveTelegram(CMD_TRANSMIT_NEXT_OR_ACK)) {
                        pr.IncrementStep();
                        file.WriteBytes(m_rxTlg.Bytes, 1, m_rxTlg.Count - 2);
                    } else {
                        success = false;
                        break;
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Reads the EEProm version.
        /// </summary>
        public bool ReadEEPromVersion(out EEPromVersion eepromVersion) {
            eepromVersion = null;

            // A cached version is reused for 10 s. Each hit restarts the window, so a steady
            // stream of calls never re-queries the device.
            if ((m_cachedEEPromVersion != null) &&
                ((Environment.TickCount - m_lastReadEEPromVersionTick) < 
                    10000)) {
                m_lastReadEEPromVersionTick = Environment.TickCount;
                eepromVersion = m_cachedEEPromVersion;
                return true;
            }

            // The cache is cleared before the query, so a failed read leaves no stale version.
            m_cachedEEPromVersion = null;

            if ((SendAndReceiveTelegram(CMD_GET_EEPROM_VERSION)) &&
                (m_rxTlg[0] == 9)) {
                eepromVersion = new EEPromVersion(m_rxTlg.GetBCDString(1, 7));
                m_lastReadEEPromVersionTick = Environment.TickCount;
                m_cachedEEPromVersion = eepromVersion;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads text.
        /// </summary>
        /// <param name="text">Returns the text.</param>
        /// <returns>True if successful.</returns>
        public bool ReadText(out string text) {
            text = string.Empty;

            if ((SendAndReceiveTelegram(CMD_GET_TEXT)) && 
                (m_rxTlg[0] >= 76)) {
                text = m_rxTlg.GetString(1, m_rxTlg[0] - 2);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes text.
        /// </summary>
        /// <param name="text">Text to write.</param>
        /// <returns>True if successful.</returns>
        public bool WriteText(string text) {
            PrepareTelegram(CMD_SET_TEXT);
            // The length byte is a single byte, so the text must stay short enough for length,
            // command, text and checksum to fit within 255.
            m_txTlg.AddString(text);

            return SendAndReceiveTelegram() && VerifyCommandAck();
        }
        /// <summary>
        /// Prepares a telegram, which can be send to device.
        /// </summary>
        private void PrepareTelegram(byte command) {
            // Byte 0 is a placeholder for the length. SendAndReceiveTelegram fills it in just
            // before the checksum is added.
            m_txTlg.Clear();

            // Reserved for telegram length
            m_txTlg.AddByte(0);

            // Add command
            m_txTlg.AddByte(command);
        }
        /// <summary>
        /// Send the telegram in m_txTlg and receives a telegram into m_rxTlg.
        /// </summary>
        /// <returns>True if successful and the checksum was verified ok.
        /// </returns>
        private bool SendAndReceiveTelegram() {
            // Set length.
            m_txTlg[0] = Convert.ToByte(m_txTlg.Count);

            // Add Checksum
            AddChecksum();

            if (m_danBuss.SendAndReceiveMsg(m_txTlg, m_rxTlg)) {
                // Verify Checksum
                if (VerifyChecksum()) {
                    return true;
                } else {
                    m_log.Warning("SendAndReceiveTelegram",
                        string.Format("Checksum error, command was {0:X2}",
                        m_txTlg[1]));
                }
            } else {
                m_log.Warning("SendAndReceiveTelegram",
                    string.Format("Failed to send and receive telegram with command {0:X2}",
                    m_txTlg[1]));
            }
            return false;
        }
        /// <summary>
        /// Send and receive a telegram.
        /// </summary>
        /// <returns>True if successful and checksum was verified ok.</returns>
        private bool SendAndReceiveTelegram(byte command) {
            PrepareTelegram(command);
            return SendAndReceiveTelegram();
        }
        /// <summary>
        /// Calculates the checksum of the specified data.
        /// </summary>
        /// <param name="data">Data to calculate checksum of.</param>
        /// <param name="count">Number of element to check.</param>
        /// <returns>The checksum.</returns>
        private byte CalculateChecksum(byte[] data, int count) {
            byte result = 0;
            for (int i = 0; i < count; i++) {
                result -= data[i];
            }
            return result;
        }
        /// <summary>
        /// Adds a checksum byte to the m_txTlg.
        /// </summary>
        private void AddChecksum() {
            m_txTlg.AddByte(CalculateChecksum(m_txTlg.Bytes, 
                m_txTlg.Count));
        }
        /// <summary>
        /// Verifies the checksum of the data in m_rxTlg.
        /// </summary>
        /// <returns>True if checksum was ok.</returns>
        private bool VerifyChecksum() {
            byte calculatedChecksum = 
                CalculateChecksum(m_rxTlg.Bytes, m_rxTlg.Count - 1);
            byte receivedChecksum = 
                m_rxTlg.Bytes[m_rxTlg.Count - 1];

            return (calculatedChecksum == receivedChecksum);
        }
        /// <summary>
        /// Verifies that the device responded with OK.
        /// </summary>
        /// <returns>True if operation was ok.</returns>
        private bool VerifyCommandAck() {
            bool succeeded = false;

            // The only accepted acknowledgement is the 4-byte reply: length 4, 'O', 'K', checksum.
            if (m_rxTlg.Count == 4) {
                succeeded = (m_rxTlg[0] == 4);
                succeeded &= (m_rxTlg[1] == (byte)'O');
                succeeded &= (m_rxTlg[2] == (byte)'K');
            }
            if (!succeeded) {
                m_log.Warning("VerifyCommandAck",
                    string.Format("Device did NOT acknowledge the command {0:X2}", m_txTlg[1]));
            }
            return succeeded;
        }
    }
}
