/*
 * Builds request telegrams for a DECOS controller in a shared transmit buffer, passes each one
 * with a CommandStruct to DECOSDataProtocol.SendAndReceiveTelegram, and decodes the reply from a
 * shared receive buffer. The public methods read the controller type, container ID, clock, probe
 * temperatures and probe correction factors, run a probe calibration sequence and download the
 * full log. ReadAllInOneLog drives the download. For filtered runs it first pages through trip
 * start records to find the lowest trip and event pointers, then writes the container header, then
 * calls the section readers chosen by controller type. Each section reader writes an
 * ESC-plus-letter marker and ESC-doubled data into one DECOSAllInOneLogFile, paging by a 16-bit
 * data pointer or an 8-bit block number until the controller returns the value that was requested.
 * Every method reuses the same two buffers, so a reply must be decoded before the next telegram
 * goes out, and calls on one instance must not overlap.
 */
using System;
using System.Threading;
using CommCore;
using Util;
using Interfaces;

namespace DDDorritor
{
    internal class DECOSProtocol
    {
        // Message type values
        private const byte MESSAGE_TYPE_USDA = (byte)0x77;
        /// <summary>
        /// Shares the value 0x77 with MESSAGE_TYPE_USDA, and REPLY_MESSAGE_CALANDER shares 0xF7
        /// with REPLY_MESSAGE_USDA, so the date/time telegrams and the calibration telegrams differ
        /// only in their payload bytes.
        /// </summary>
        private const byte MESSAGE_TYPE_CALENDER = (byte)0x77;
        private const byte MESSAGE_TYPE_DATA_DOWNLOAD = (byte)0x76;
        private const byte MESSAGE_TYPE_CHANGE_SET = (byte)0x05;
        private const byte MESSAGE_TYPE_RAM_MONITOR = (byte)0x07;
        private const byte MESSAGE_TYPE_SOFWARE_READ = (byte)0x11;

        // Command code
        private const byte CMD_DOWNLOAD_PTI_LOG = (byte)0x50;             // 'P'  
        private const byte CMD_DOWNLOAD_HEADER_DATA = (byte)0x60;        // '`'
        /// <summary>
        /// The calendar read and write codes appear only inside the byte arrays of READ_DATETIME
        /// and WRITE_DATETIME below.
        /// </summary>
        private const byte CMD_READ_CALENDER = (byte)0x22;               // '"'
        private const byte CMD_WRITE_CALENDER = (byte)0x21;              // '!'

        // Command values
        private const byte IGNORE = (byte)0xff;

        // Reply message type values
        private const byte REPLY_MESSAGE_DOWNLOAD_DATA = (byte)0xF6;
        /// <summary>
        /// Each reply type is its request type with the top bit set: 0x76 gives 0xF6, 0x77 gives
        /// 0xF7, 0x05 gives 0x85, 0x11 gives 0x91 and 0x07 gives 0x87.
        /// </summary>
        private const byte REPLY_MESSAGE_CALANDER = (byte)0xF7;
        private const byte REPLY_MESSAGE_USDA = (byte)0xF7;
        private const byte REPLY_MESSAGE_CHANGE_SET = (byte)0x85;
        private const byte REPLY_MESSAGE_SOFWARE_READ = (byte)0x91;
        private const byte REPLY_MESSAGE_RAM_MONITOR = (byte)0x87;
        
        /// <summary>
        /// Transmit payload that each method clears and refills right before its telegram, then
        /// passes to SendAndReceiveTelegram along with the CommandStruct.
        /// </summary>
        private readonly CommChannelBuffer m_txData = new CommChannelBuffer(256,true);
        /// <summary>
        /// Receive buffer handed to SendAndReceiveTelegram for every reply that is decoded. All
        /// offsets used below, such as 4 for the next data pointer in log replies, are positions
        /// within it.
        /// </summary>
        private readonly CommChannelBuffer m_rxData = new CommChannelBuffer(256,true);
        private readonly Log m_log;
        /// <summary>
        /// Supplied by the caller and also exposed through DataProtocol. Every telegram in this
        /// class goes through its SendAndReceiveTelegram.
        /// </summary>
        private readonly DECOSDataProtocol m_dataProtocol;


        /// <summary>
        /// Command table. Each entry pairs a message type, an optional byte array, the reply type
        /// expected and a per-command number. IGNORE (0xFF) fills byte positions that carry no
        /// value. The entries built with null are the ones whose callers put the command byte into
        /// m_txData themselves, such as 0x20 or 0x21 for trip log pages.
        /// </summary>
        private readonly CommandStruct READ_HEADER_DATA = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, new byte[]{CMD_DOWNLOAD_HEADER_DATA, IGNORE, IGNORE, IGNORE}, REPLY_MESSAGE_DOWNLOAD_DATA, 84);
        /// <summary>
        /// Used only by WriteContainerID, which supplies the whole payload.
        /// </summary>
        private readonly CommandStruct WRITE_CHANGE_SET = new CommandStruct(MESSAGE_TYPE_CHANGE_SET, null, REPLY_MESSAGE_CHANGE_SET, 21);
        /// <summary>
        /// The reply holds year since 2000, month, day, hour and minute at offsets 4 to 8.
        /// </summary>
        private readonly CommandStruct READ_DATETIME = new CommandStruct(MESSAGE_TYPE_CALENDER, new byte[]{CMD_READ_CALENDER, IGNORE, IGNORE, IGNORE}, REPLY_MESSAGE_CALANDER, 10);
        private readonly CommandStruct WRITE_DATETIME = new CommandStruct(MESSAGE_TYPE_CALENDER, new byte[]{CMD_WRITE_CALENDER, IGNORE, IGNORE, IGNORE}, REPLY_MESSAGE_CALANDER, 4);
        /// <summary>
        /// Shared by ReadControllerType, which looks at reply bytes 0 and 62, and by
        /// ReadProbeTemperatures, which uses bytes 53 to 55.
        /// </summary>
        private readonly CommandStruct READ_SOFTWARE = new CommandStruct(MESSAGE_TYPE_SOFWARE_READ, new byte[]{IGNORE, IGNORE, IGNORE, IGNORE}, REPLY_MESSAGE_SOFWARE_READ, 64);
        /// <summary>
        /// ReadTripLog reads replies as a 6-byte preamble plus 9 entries of 13 bytes. 6 + 117 =
        /// 123, the number given here.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_TRIP_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 123);
        /// <summary>
        /// ReadTrip3Log reads 6 preamble bytes plus 6 entries of 20 bytes: 6 + 120 = 126.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_TRIP3_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 126);
        /// <summary>
        /// ReadEventLog reads 6 preamble bytes plus 17 entries of 7 bytes: 6 + 119 = 125.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_EVENT_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 125);
        private readonly CommandStruct DOWNLOAD_PTI_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 111); // 86+25
        private readonly CommandStruct DOWNLOAD_PTI2_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 93); // 86+7
        /// <summary>
        /// Sent once after the PTI2 block pages, with command 0x51 in m_txData, and written from
        /// reply offset 4.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_PTI3_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 25);
        /// <summary>
        /// Sent once after the PTI5 block pages, with command 0x55 in m_txData, and written from
        /// reply offset 4.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_PTI4_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 49);
        private readonly CommandStruct DOWNLOAD_PTI5_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 107);
        /// <summary>
        /// ReadAlarmLog reads 5 preamble bytes plus 11 entries of 11 bytes: 5 + 121 = 126.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_ALARM_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 126);
        /// <summary>
        /// The USDA v1 and v2 readers write each reply unfiltered from offset 5 to the end.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_USDA_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 124);
        private readonly CommandStruct DOWNLOAD_USDA2_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 125);
        private readonly CommandStruct DOWNLOAD_USDA3_LOG = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 123); // 117+6
        /// <summary>
        /// Shared by ReadCorrectionFactor, WriteCorrectionFactor and ResetCalibration. The m_txData
        /// payload selects the operation: 254 followed by IGNOREs reads, IGNORE then 5 then three
        /// values writes, and five IGNOREs resets.
        /// </summary>
        private readonly CommandStruct USDA_CALIBRATION = new CommandStruct(MESSAGE_TYPE_USDA,new byte[]{(byte) 'O',IGNORE},REPLY_MESSAGE_USDA,4);
        private readonly CommandStruct READ_RAM_MONITOR = new CommandStruct(MESSAGE_TYPE_RAM_MONITOR, new byte[] { 0x09, IGNORE, IGNORE, IGNORE }, REPLY_MESSAGE_RAM_MONITOR, 128);
        /// <summary>
        /// Used only for DECOS_III_a trip start records. Other types use
        /// DOWNLOAD_TRIP_START2_LOG_RECORDS, whose 127 equals 6 + 11 records of 11 bytes, and add
        /// 0x82 to m_txData themselves.
        /// </summary>
        private readonly CommandStruct DOWNLOAD_TRIP_START_LOGS = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD,new byte[]{(byte) 0x82}, REPLY_MESSAGE_DOWNLOAD_DATA, 127);
        private readonly CommandStruct DOWNLOAD_TRIP_START2_LOG_RECORDS = new CommandStruct(MESSAGE_TYPE_DATA_DOWNLOAD, null, REPLY_MESSAGE_DOWNLOAD_DATA, 127);


        // DECOS probe correction factor value is on format: -1.0, -0.9,......,0.9, 1.0
        private const float PROBE_CORRECTION_FACTOR_VALUE_STEP = 0.1f;
        /// <summary>
        /// The range spans 21 values from -1.0 to 1.0. On the wire each one is encoded as (value +
        /// 1) × 10, giving 0 to 20, by ConvertTemperatureFPOneToByte, and decoded back by
        /// ConvertByteToTemperatureFPOne.
        /// </summary>
        private const float MIN_PROBE_CORRECTION_FACTOR_VALUE = -1.0f;
        private const float MAX_PROBE_CORRECTION_FACTOR_VALUE = 1.0f;
    
       
        /// <summary>
        /// Constructor of DECOSProtocol.
        /// </summary>
        /// <param name="dataProtocol">DECOSDataProtocol.</param>
        public DECOSProtocol(DECOSDataProtocol dataProtocol)
		{
            m_log = LogManager.GetLogger(GetType());
            m_dataProtocol = dataProtocol;    
        }
        
        /// <summary>
        /// A successful controller type read is the whole connection check: one READ_SOFTWARE
        /// telegram whose reply has manufacturer byte 4 and a recognised version byte. On false,
        /// type is Unknown.
        /// </summary>
        public bool Connect(out DorritorControllerType type)
        {
            if (ReadControllerType(out type))
            {
                m_log.Info("Connect", string.Format("Connected to Dorritor controller type {0}", type));
                return true;
            }
            return false;
        }

        public DECOSDataProtocol DataProtocol
        {
            get { return m_dataProtocol; }
        }

        #region Read/Write header data functions

        /// <summary>
        /// Reads the container ID number.
        /// </summary>
        /// <returns>Container ID number string.</returns>
        public bool ReadContainerID(out string  readContainerID)
        {
            // Left empty when the header telegram fails, so callers get an empty string together
            // with false.
            readContainerID = string.Empty;

            // Uses the same header telegram as ReadContainerLog and replaces whatever m_rxData
            // held.
            if (DownloadIDAndHeaderData())
            {
                // Data from RG_CONT_ID[4] - RG_CONT_ID[15] contains the container ID number.
                readContainerID = m_rxData.GetString( 4, 11);
                return true;
            }
            return false;
        }
               
        /// <summary>
        /// Write container ID number.
        /// </summary>
        /// <param name="newContainerID">New container ID number.</param>
        /// <returns>True if the write into controller was succesfful; otherwise false.</returns>
        public bool WriteContainerID(string newContainerID)
        {
            // Only exactly 11 characters are sent. Any other length throws instead of returning
            // false, and a null string throws NullReferenceException at the Length check.
            if (newContainerID.Length == 11)
            {
                m_txData.Clear();
                // The change-set payload is the ID text, then nine zero bytes, then a byte of 1.
                // No reply data is kept, because the receive buffer argument is null.
                m_txData.AddString(newContainerID);
                m_txData.AddBytes(new byte[9]);
                m_txData.AddByte(1);

                return m_dataProtocol.SendAndReceiveTelegram(WRITE_CHANGE_SET, m_txData, null);
            }
            else
            {
                throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
            }
        }
  
        /// <summary>
        /// Read date and time from controller.
        /// </summary>
        /// <param name="dateTime">Date and time in controller.</param>
        /// <returns>True if the read from controller was successful; otherwise false.</returns>
        public bool ReadDateTime(out DateTime  dateTime)
        {
            // MinValue is the result when the telegram fails, and also when the stored fields do
            // not form a valid date.
            dateTime = DateTime.MinValue;

            // No payload is needed, since READ_DATETIME's byte array carries the read code.
            if (m_dataProtocol.SendAndReceiveTelegram(READ_DATETIME, null, m_rxData))
            {
                try
                {
                    // The date information is saved as year 00 - 99 in the controller, so year 2000 must be added.
                    dateTime = new DateTime(m_rxData[4] + 2000, m_rxData[5], m_rxData[6], m_rxData[7], m_rxData[8], 0);
                }
                catch (Exception e)
                {
                    m_log.Error("ReadDateTime", "Invalid date / time stored in controller", e);
                }
                // Returns true whenever the telegram succeeded, including when the fields were
                // invalid and dateTime stayed MinValue. Callers must therefore check for MinValue
                // to detect a bad stored clock.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write date and time to controller.
        /// </summary>
        /// <param name="dateTime">Date and time to set in controller. Seconds are truncated.</param>
        /// <returns>True if the write into controller was succesfful; otherwise false.</returns>
        public bool WriteDateTime(ref DateTime dateTime)
        {
            // Seconds and smaller units are dropped and written back through ref, so the caller
            // ends up holding exactly the value sent.
            dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

            m_txData.Clear();
            // year - 2000 must fit in a byte. Convert.ToByte throws OverflowException for years
            // before 2000 or after 2255, and ReadDateTime adds 2000 back.
            m_txData.AddByte(Convert.ToByte(dateTime.Year - 2000));
            m_txData.AddByte(Convert.ToByte(dateTime.Month));
            m_txData.AddByte(Convert.ToByte(dateTime.Day));
            m_txData.AddByte(Convert.ToByte(dateTime.Hour));
            m_txData.AddByte(Convert.ToByte(dateTime.Minute));

            return m_dataProtocol.SendAndReceiveTelegram(WRITE_DATETIME, m_txData, null);
        }
        #endregion

        #region PTI functions

        /// <summary>
        /// Computes (value + 1) × 10: -1.0 gives 0, -0.3 gives 7, 0.0 gives 10 and 1.0 gives 20.
        /// Values outside minValue..maxValue, and NaN (every comparison with NaN is false), encode
        /// defaultValue instead, so the 0.0 default becomes 10. Convert.ToByte rounds the float to
        /// the nearest integer, which absorbs results like 6.9999 for -0.3.
        /// </summary>
        private byte ConvertTemperatureFPOneToByte(float valueToConvert, float minValue, float maxValue, float defaultValue)
        {
            byte result;
            if (valueToConvert >= minValue && valueToConvert <= maxValue)
            {
                result=Convert.ToByte((valueToConvert + 1.0f) * 10.0f);
            }
            else
            {
                result=Convert.ToByte((defaultValue + 1.0f) * 10.0f);
            }
            return result;
        }
        
        /// <summary>
        /// Computes byte / 10 - 5: 0 gives -5.0, 48 gives -0.2, 50 gives 0.0 and 255 gives 20.5.
        /// </summary>
        private float ConvertByteToTemperatureFPTen(int valueToConvert,float defaultValue)  
        {
            float result = defaultValue;
            if (valueToConvert>=0 && valueToConvert<=255) {
                result = (((short)valueToConvert / 10.0f) - 5.0f); 
            }
            return result;    
        }

        /// <summary>
        /// Inverse of ConvertTemperatureFPOneToByte: 0..20 maps to -1.0..1.0 in 0.1 steps, so 13
        /// gives 0.3. The 6-bit fields from ReadCorrectionFactor can reach 63; values 21 to 63
        /// return defaultValue, which the callers set to NaN.
        /// </summary>
        private float ConvertByteToTemperatureFPOne(int valueToConvert, float defaultValue)
        {
            float result = defaultValue;
            if (valueToConvert>=0 && valueToConvert<=20) {
                result = (valueToConvert / 10.0f) - 1.0f; 
            }
            return result;    
        }

        /// <summary>
        /// Read the correction factor.
        /// </summary>
        /// <returns>Correction factor data.</returns>
        public bool ReadCorrectionFactor(out CorrectionFactorInfo info)
        {
            // Create new probe correction factor info structure which will be returned when this function returns.
            info = new CorrectionFactorInfo();

            // Setup probe correction factor value step and max value.
            info.ProbeCorrectionFactorValueStep = PROBE_CORRECTION_FACTOR_VALUE_STEP;
            info.MinProbeCorrectionFactorValue = MIN_PROBE_CORRECTION_FACTOR_VALUE;
            info.MaxProbeCorrectionFactorValue = MAX_PROBE_CORRECTION_FACTOR_VALUE;

            // Request byte 254 selects the read, and the four IGNOREs fill the remaining positions
            // of the USDA_CALIBRATION payload.
            m_txData.Clear();
            m_txData.AddByte(254);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            
            if ( m_dataProtocol.SendAndReceiveTelegram(USDA_CALIBRATION, m_txData, m_rxData) )
            {
                float pff;

                // Reply bytes 1 to 3 pack four 6-bit values, most significant bit first. PPS is
                // byte 1 bits 7-2. PO is byte 1 bits 1-0 followed by byte 2 bits 7-4. ECT is byte
                // 2 bits 3-0 followed by byte 3 bits 7-6. AmbientAir is byte 3 bits 5-0. With
                // bytes 0x28 0xA2 0x8A every field is 10, which decodes to 0.0.
                pff = ConvertByteToTemperatureFPOne((m_rxData[1] >> 2) & 0x3f, float.NaN);
                info.AddProbe(DeviceProbeNames.PPS, pff);

                pff = ConvertByteToTemperatureFPOne(((m_rxData[1] & 3) << 4) + ((m_rxData[2] & 240) >> 4), float.NaN);
                info.AddProbe(DeviceProbeNames.PO, pff);

                pff = ConvertByteToTemperatureFPOne(((m_rxData[2] & 15) << 2) + ((m_rxData[3] >> 6) & 3), float.NaN);
                info.AddProbe(DeviceProbeNames.ECT, pff);

                pff = ConvertByteToTemperatureFPOne((m_rxData[3] & 0x3f), float.NaN);
                info.AddProbe(DeviceProbeNames.AmbientAir, pff);

                // Fields above 20 are stored as NaN probe values, and the method still reports
                // success.
                return true;
            }
         
            return false;
        }
        
        /// <summary>
        /// Write the correction factor.
        /// </summary>
        /// <param name="corrInfo">Correction Info that is written to the device.</param>
        /// <returns>True if the write to the device was successful, otherwize false.</returns>
        public bool WriteCorrectionFactor(ref CorrectionFactorInfo  corrInfo)
        {
            // Setup probe correction factor value step and max value.
            corrInfo.ProbeCorrectionFactorValueStep = PROBE_CORRECTION_FACTOR_VALUE_STEP;
            corrInfo.MinProbeCorrectionFactorValue = MIN_PROBE_CORRECTION_FACTOR_VALUE;
            corrInfo.MaxProbeCorrectionFactorValue = MAX_PROBE_CORRECTION_FACTOR_VALUE;

            // The payload is IGNORE, 5, then one byte each for PPS, PO and ECT. AmbientAir is read
            // by ReadCorrectionFactor but is not written here. Any value outside -1.0..1.0 is sent
            // as 0.0 (byte 10) rather than rejected.
            m_txData.Clear();
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(5);
            
            // The three bytes follow in the fixed order PPS, PO, ECT; each position in the payload
            // depends on this order.
            ProbeCorrectionFactor corr = corrInfo.GetProbe(DeviceProbeNames.PPS);
            m_txData.AddByte(ConvertTemperatureFPOneToByte(corr.Value,MIN_PROBE_CORRECTION_FACTOR_VALUE,MAX_PROBE_CORRECTION_FACTOR_VALUE, 0.0f));
            
            corr = corrInfo.GetProbe(DeviceProbeNames.PO);
            m_txData.AddByte(ConvertTemperatureFPOneToByte(corr.Value,MIN_PROBE_CORRECTION_FACTOR_VALUE,MAX_PROBE_CORRECTION_FACTOR_VALUE, 0.0f));
            
            corr = corrInfo.GetProbe(DeviceProbeNames.ECT);
            m_txData.AddByte(ConvertTemperatureFPOneToByte(corr.Value,MIN_PROBE_CORRECTION_FACTOR_VALUE,MAX_PROBE_CORRECTION_FACTOR_VALUE, 0.0f));
            
            // A null receive buffer means no reply data is kept, so true only says the exchange
            // succeeded. CalibrateProbes reads the factors back to see what the controller
            // actually holds.
            if ( m_dataProtocol.SendAndReceiveTelegram(USDA_CALIBRATION, m_txData, null) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decodes the READ_SOFTWARE reply that ReadControllerType also uses. Bytes 53, 54 and 55
        /// are PPS, PO and ECT on the tenths-minus-5 scale, so 48 gives -0.2. No ambient
        /// temperature is read.
        /// </summary>
        public bool ReadProbeTemperatures(out ProbeTemperatureInfo tempInfo)
        {
            tempInfo = new ProbeTemperatureInfo();
            if (m_dataProtocol.SendAndReceiveTelegram(READ_SOFTWARE, null, m_rxData))
            {
                tempInfo.AddProbe(DeviceProbeNames.PPS, ConvertByteToTemperatureFPTen(m_rxData[53], float.NaN));
                tempInfo.AddProbe(DeviceProbeNames.PO, ConvertByteToTemperatureFPTen(m_rxData[54], float.NaN));
                tempInfo.AddProbe(DeviceProbeNames.ECT, ConvertByteToTemperatureFPTen(m_rxData[55], float.NaN));
                return true;
            }
            return false;
        }
            
        /// <summary>
        /// Sends an all-IGNORE payload on the calibration command. CalibrateProbes expects every
        /// correction factor to read back as 0.0 afterwards and checks this.
        /// </summary>
        public bool ResetCalibration()
        {
            m_txData.Clear();
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            
            if (m_dataProtocol.SendAndReceiveTelegram(USDA_CALIBRATION, m_txData, null))
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Runs reset, wait, read temperatures, read factors, set each factor to minus its
        /// temperature, write, then read back. StepCount 35 = 1 after the reset, 30 wait ticks, and
        /// 1 each after the temperature read, factor read, write and final read. Both out values
        /// stay null if the reset fails; otherwise they hold what the last completed read produced.
        /// </summary>
        public bool CalibrateProbes(ProgressReporter pr, out ProbeTemperatureInfo temperatureInfo, out CorrectionFactorInfo correctionFactorInfo)
        {
            temperatureInfo = null;
            correctionFactorInfo = null;
            pr.StepCount = 35;

            if (ResetCalibration() )
            {
                pr.IncrementStep();
                // Blocks the calling thread for about 3 s (30 × 100 ms), advancing the progress
                // bar every 100 ms, before the temperatures are read.
                for(int i=0;i<30;i++)
                {
                    Thread.Sleep(100);
                    pr.IncrementStep();
                }

                if (ReadProbeTemperatures(out temperatureInfo))
                {
                    pr.IncrementStep();
                    if(ReadCorrectionFactor(out correctionFactorInfo))
                    {
                        pr.IncrementStep();

                        // Create correction info file.
                        foreach(DeviceProbeNames pb in temperatureInfo.ProbeNames)
                        {
                            // Only probes listed in temperatureInfo are calibrated, which are the
                            // three filled by ReadProbeTemperatures, so AmbientAir keeps its
                            // factor. A nonzero or NaN factor right after the reset aborts before
                            // anything is written.
                            if (correctionFactorInfo.GetProbe(pb).Value == 0.0f)
                            {
                                float temp = temperatureInfo.GetProbe(pb).Value;
                                // For example, a probe reading 0.4 gets factor -0.4, sent as byte
                                // 6. A reading of 1.5 gives -1.5, which is outside the range, so
                                // WriteCorrectionFactor sends 0.0 for that probe. A NaN reading
                                // likewise goes out as 0.0.
                                correctionFactorInfo.GetProbe(pb).Value = 0.0f - temp; 
                            }
                            else
                            {
                                m_log.Error("CalibrateProbes","Correction factor NOT 0.0 after reset!");
                                return false;
                            }
                        }

                        // Write new correction info to the controller.
                        if (WriteCorrectionFactor(ref correctionFactorInfo))
                        {
                            pr.IncrementStep();

                            // Read the correction factor.
                            if (ReadCorrectionFactor(out correctionFactorInfo))
                            {
                                pr.IncrementStep();
                                return true;
                            }
                        }    
                    }
                }
            }

            return false;
        }
        #endregion

        #region Trip start log record

        /// <summary>
        /// Returns true when all count bytes from startIndex equal emptyValue, and also when count
        /// is 0. Trip start records use 0x00 as the empty fill; event, alarm and trip entries use
        /// 0xFF.
        /// </summary>
        private bool IsRXDataEmpty(Byte emptyValue, int startIndex, int count)
        {
            for (int i = 0; i < count; i++)
			{
                if (m_rxData[startIndex+i] != emptyValue)
                    return false;
			}
            return true;
        }
        
        /// <summary>
        /// Decodes a three-byte packed time. Byte 0 high nibble is years since 2000 and low nibble
        /// is month - 1. Byte 1 bits 7-3 are day - 1 and bits 2-0 are hour bits 4-2. Byte 2 bits
        /// 7-6 are hour bits 1-0 and bits 5-0 are the minute. Example: 0x93 0x52 0x9E gives year
        /// field 9, month 4, day 11, hour 8 + 2 = 10, minute 30.
        /// </summary>
        private bool UnpackCompactDateTimeFromRXData(int startIndex, out DateTime dt)
        {
            dt = DateTime.MinValue;

            // Bytes startIndex to startIndex+2 must lie inside the received data; otherwise the
            // method throws rather than returning false.
            if (startIndex < 0 || startIndex+2 >= m_rxData.Count)
                throw new ArgumentOutOfRangeException("startIndex", "Start index out of range");

            int year   = (m_rxData[startIndex] >>4) & 0x0f;
            int month  = (m_rxData[startIndex] & 0x0f) + 1;
            int day    = ((m_rxData[startIndex+1] >> 3) & 0x1f) + 1;
            int hour   = ((m_rxData[startIndex+1] << 2) & 0x1c) + ((m_rxData[startIndex+2]>>6) & 0x03);
            int minute = (m_rxData[startIndex+2] & 0x3F);
            
            // Year nibble 15 is excluded, so only year offsets 0 to 14 pass. Month nibbles 12 to
            // 15 give months 13 to 16 and are rejected here without logging.
            if (year < 15 && month >= 1 && month <= 12)
            {                    
                year+= 2000;
                try
                {
                    // A day past the month's end, an hour above 23 or a minute above 59 makes
                    // DateTime throw. That case is logged and returns false with MinValue.
                    // Successful results are tagged UTC.
                    dt = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);
                    return true;
                }
                catch(Exception e)
                {
                    m_log.Warning("UnpackTripLogDateTimeFromRXData", string.Format("Invalid packed trip log date / time stored in the controller, year={0}, month={1}, day={2}, hour={3}, minute={4}", year, month, day, hour, minute), e);
                    dt = DateTime.MinValue;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes a four-byte form. Byte 0 is a two-digit year, the low nibble of byte 1 is month
        /// - 1 (its high nibble is ignored), and bytes 2 and 3 pack day, hour and minute exactly
        /// like bytes 1 and 2 of the compact form. Example: 0x0C 0x05 0x52 0x9E gives year 12 +
        /// 2000, month 6, day 11, hour 10, minute 30.
        /// </summary>
        private bool UnpackDateTimeFromRXData(int startIndex, out DateTime dt)
        {
            dt = DateTime.MinValue;

            // Needs four bytes from startIndex inside the received data, or it throws.
            if (startIndex < 0 || startIndex+3 >= m_rxData.Count)
                throw new ArgumentOutOfRangeException("startIndex", "Start index out of range");

            int year   = m_rxData[startIndex];
            int month  = (m_rxData[startIndex+1] & 0x0f) + 1;
            int day    = ((m_rxData[startIndex+2] >> 3) & 0x1f) + 1;
            int hour   = ((m_rxData[startIndex+2] << 2) & 0x1c) + ((m_rxData[startIndex+3]>>6) & 0x03);
            int minute = (m_rxData[startIndex+3] & 0x3F);
            
            if (month >= 1 && month <= 12)
            {                    
                // Year bytes above 70 map to 19xx and 0 to 70 map to 20xx: 71 gives 1971, 70 gives
                // 2070 and 99 gives 1999. A byte of 255 gives 2155, which still builds a DateTime
                // if the other fields are valid.
                if (year > 70)
                {
                    year+= 1900;
                }
                else
                {
                    year+= 2000;
                }

                try
                {
                    dt = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);
                    return true;
                }
                catch(Exception e)
                {
                    m_log.Warning("UnpackDateTimeFromRXData", string.Format("Invalid packed date / time stored in the controller, year={0}, month={1}, day={2}, hour={3}, minute={4}", year, month, day, hour, minute), e);
                    dt = DateTime.MinValue;
                }
            }

            return false;
        }

        #endregion

        #region COS Log

        /// <summary>
        /// Copies count received bytes from startIndex into the log file and writes each 0x1B
        /// twice, keeping data apart from the ESC-letter section markers, which the readers write
        /// unstuffed. For example, 0x10 0x1B 0x20 is written as 0x10 0x1B 0x1B 0x20.
        /// </summary>
        private void ByteStuffRecievedDataAndWriteToLogFile(DECOSAllInOneLogFile logFile, int startIndex, int count)
        {
            byte input = 0;

            // The range is checked against the received count, so a range that is too large throws
            // before any byte is written.
            if (startIndex+count > m_rxData.Count)
                throw new ArgumentOutOfRangeException("startIndex + count", "Start index + count out of range");

            for(int i=0;i<count;i++)
            {
                input = m_rxData.GetByte(startIndex+i);
                logFile.WriteByte(input);
                if (input == (byte)0x1b)
                    logFile.WriteByte((byte) 0x1b);
            }
        }
        
        /// <summary>
        /// Finds the lowest trip and event data pointers named by the controller's trip start
        /// records; ReadAllInOneLog passes them to the event and trip readers as starting points
        /// for filtered reads. Both minimums start at ushort.MaxValue so that any record lowers
        /// them, and they fall back to 0 when no record sets them.
        /// </summary>
        private bool ReadTripStartLogRecords(ProgressReporter pr, DECOSAllInOneLogFile logFile, out ushort minTripDataPointer, out ushort minEventDataPointer)
        {
            pr.SetMessage("Reading trip start log records...");
            m_log.Info("ReadTripStartLogRecords", "Reading trip start log records...");

            minTripDataPointer = ushort.MaxValue;
            minEventDataPointer = ushort.MaxValue;

            bool success;
            DorritorControllerType controllerType;
            ushort currentDataPointer; 
            ushort nextDataPointer = 0;
            // The controller type decides the record format. A failed type read leaves success
            // false, and both pointers end at 0.
            if (success = ReadControllerType(out controllerType))
            {
                switch (controllerType)
                {
                    // DECOS_III has no trip start records to page, so both readers start from 0.
                    case DorritorControllerType.DECOS_III:
                        minTripDataPointer = 0;
                        minEventDataPointer = 0;
                        break;
                        
                    case DorritorControllerType.DECOS_III_a:
                        do
                        {
                            // Each page sends the current pointer, reads the next pointer from
                            // reply offset 4, and the loop stops once the controller returns the
                            // pointer just sent. Example: 0 gives 15, 15 gives 30, 30 gives 30,
                            // which ends after three telegrams, with the records of every page
                            // processed.
                            currentDataPointer = nextDataPointer;
                            m_txData.Clear();
                            m_txData.AddUShort(nextDataPointer);
                            m_txData.AddByte(IGNORE);

                            if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_TRIP_START_LOGS, m_txData, m_rxData)) == true)
                            {
                                pr.IndicateProgress();
                                nextDataPointer = m_rxData.GetUShort(4);
        
                                const int LOG_ENTRY_SIZE =  8; 
                                // Reads 15 records of 8 bytes from offset 6: a 4-byte date, the
                                // trip data pointer high byte first at +4/+5, and an isolation
                                // mode byte at +6. All-zero records are skipped, and records whose
                                // date does not unpack do not count toward the minimum.
                                for (int i = 0; i < 15; i++)
                                {
                                    if (!IsRXDataEmpty(0x00,6+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE))
                                    {
                                        DateTime dt;
                                        if(UnpackDateTimeFromRXData(6+(i*LOG_ENTRY_SIZE),out dt))
                                        {
                                            // High byte first: bytes 0x01 0x2C give 300.
                                            ushort tripDataPointer = (ushort)((m_rxData.GetByte(10+(i*LOG_ENTRY_SIZE))<<8) + m_rxData.GetByte(11+(i*LOG_ENTRY_SIZE)));
                                            byte isolationMode = m_rxData.GetByte(12+(i*LOG_ENTRY_SIZE));
                                            m_log.Debug("ReadTripStartLogRecords", "Trip start: " + dt.ToString());
                                             
                                            // Only the trip pointer is tracked in this format, so
                                            // minEventDataPointer stays at MaxValue and becomes 0
                                            // below.
                                            if (tripDataPointer < minTripDataPointer)
                                                minTripDataPointer = tripDataPointer;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                m_log.Error("ReadTripStartLogRecords",string.Format("Failed to read trip start log records, currentDataPointer={0}, nextDataPointer={1}", currentDataPointer, nextDataPointer));
                            }
                        }
                        while(success && (currentDataPointer != nextDataPointer));
                        break;

                    default:
                        do
                        {
                            currentDataPointer = nextDataPointer;
                            m_txData.Clear();
                            // This format puts 0x82 into m_txData ahead of the pointer.
                            m_txData.AddByte(0x82);
                            m_txData.AddUShort(currentDataPointer);
                            m_txData.AddByte(IGNORE);

                            if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_TRIP_START2_LOG_RECORDS, m_txData, m_rxData)) == true)
                            {
                                pr.IndicateProgress();
                                nextDataPointer = m_rxData.GetUShort(4);
        
                                const int LOG_ENTRY_SIZE =  11; 
                                // Reads 11 records of 11 bytes from offset 6: date at +0 to +3,
                                // trip pointer at +4/+5, isolation mode at +6, event pointer at
                                // +7/+8, powerfail mode at +9.
                                for (int i = 0; i < 11; i++)
                                {
                                    if (!IsRXDataEmpty(0x00,6+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE))
                                    {
                                        DateTime dt;
                                        if(UnpackDateTimeFromRXData(6+(i*LOG_ENTRY_SIZE),out dt))
                                        {
                                            ushort tripDataPointer  = (ushort)((m_rxData.GetByte(10+(i*LOG_ENTRY_SIZE))<<8) + m_rxData.GetByte(11+(i*LOG_ENTRY_SIZE)));
                                            byte   isolationMode    = m_rxData.GetByte(12+(i*LOG_ENTRY_SIZE));
                                            ushort eventDataPointer = (ushort)((m_rxData.GetByte(13+(i*LOG_ENTRY_SIZE))<<8) + m_rxData.GetByte(14+(i*LOG_ENTRY_SIZE)));
                                            byte   powerfailMode    = m_rxData.GetByte(15+(i*LOG_ENTRY_SIZE));
                                            m_log.Info("ReadTripStartLogRecords", "Trip start: " + dt.ToString());
                                                                  
                                            if (tripDataPointer < minTripDataPointer)
                                                minTripDataPointer = tripDataPointer;

                                            // Only this record format supplies an event pointer
                                            // minimum.
                                            if (eventDataPointer < minEventDataPointer)
                                                minEventDataPointer = eventDataPointer;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                m_log.Error("ReadTripStartLogRecords", string.Format("Failed to read trip start 2 log records, currentDataPointer={0}, nextDataPointer={1}", currentDataPointer, nextDataPointer));
                            }
                        }
                        while(success && (currentDataPointer != nextDataPointer));
                        break;
                }
            }

            // Fix extreme values...
            if (minTripDataPointer == ushort.MaxValue)
                minTripDataPointer = 0; 
            
            // As with the trip pointer just above, a MaxValue left untouched becomes 0. That
            // always happens here for DECOS_III_a, whose records carry no event pointer.
            if (minEventDataPointer == ushort.MaxValue)
                minEventDataPointer = 0; 


            if (success)
            {
                m_log.Info("ReadTripStartLogRecords", string.Format("Trip start log rec. info: minTripDataPointer={0}, minEventDataPointer={1}", minTripDataPointer, minEventDataPointer));
            }

            // After a failed page the minimums found so far are still returned, but
            // ReadAllInOneLog stops when this returns false.
            return success;
        }


        /// <summary>
        /// Always the first section written: ESC F followed by reply offsets 4 to 82 of the header
        /// telegram.
        /// </summary>
        private bool ReadContainerLog(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Reading container ID and header...");
            m_log.Info("ReadContainerLog", "Reading container ID and header...");


            // The marker goes out before the telegram, so a failed read leaves ESC F in the file
            // with no data after it.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x46);// F
            
            if (DownloadIDAndHeaderData())                 
            {
                pr.IndicateProgress();
                // Write header plus UNIT_TYPE and UNIT_SERIAL_NO to the log file.
                ByteStuffRecievedDataAndWriteToLogFile(logFile,4,79);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Event log section (ESC H). Filtered reads start at minEventDataPointer with command
        /// 0x70; FromTripStart starts at 0 with 0x71. Paging stops when the reply pointer stops changing.
        /// </summary>
        private bool ReadEventLog(ProgressReporter pr, ushort minEventDataPointer, DECOSAllInOneLogFile logFile)
        {
            bool success;
            ushort currentDataPointer; 
            ushort nextDataPointer = minEventDataPointer;

            if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
            {
                nextDataPointer = 0;
            }
            else
            {
                // Dummy command; otherwise some data will miss when a filtered read is performed.
                nextDataPointer = minEventDataPointer;
                // The priming telegram asks for pointer 0 with 0x70, and both its reply and its
                // success are discarded.
                m_txData.Clear();
                m_txData.AddByte(0x70);
                m_txData.AddUShort(0);
                m_txData.AddByte(IGNORE);
                m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_EVENT_LOG, m_txData, m_rxData);
            }

            pr.SetMessage("Transferring event log...");
            m_log.Info("ReadEventLog", "Reading event log...");

            // ESC H is written before paging, so the section marker is present even when no entry
            // is kept.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x48);// H
            do
            {
                currentDataPointer = nextDataPointer;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x71);
                }
                else
                {
                    m_txData.AddByte(0x70);
                }
                m_txData.AddUShort(currentDataPointer);
                m_txData.AddByte(IGNORE);
                
                if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_EVENT_LOG, m_txData, m_rxData)) == true)
                {
                    pr.IndicateProgress();
                    nextDataPointer = m_rxData.GetUShort(4);
            
                    // Each entry begins with the four-byte date form read by
                    // UnpackDateTimeFromRXData.
                    const int LOG_ENTRY_SIZE =  7; 
                    const int LOGS_IN_REC    = 17;
                    const int REC_TERM_CNT   =  6;
                    for (int i = 0; i < LOGS_IN_REC; i++)
                    {
                        // If log entry is not empty and fulfill filter criteria write the data to the log file.
                        bool dataIsOk;
                        // All-0xFF entries are unused slots and are skipped in every filter mode.
                        if (IsRXDataEmpty(0xFF,REC_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE))
                        {
                            dataIsOk = false;
                        }
                        else if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromDate)
                        {
                            DateTime dt;
                            // FromDate keeps entries dated on or after the filter's day. Only
                            // dates are compared, so the time of day on either side makes no
                            // difference.
                            if (UnpackDateTimeFromRXData(REC_TERM_CNT+(i*LOG_ENTRY_SIZE), out dt))
                            {
                                DateTime dtUTCDateOnly = dt.Date;
                                if (dtUTCDateOnly.CompareTo(logFile.Filter.FromDate.Date) >= 0)
                                {
                                    dataIsOk = true;
                                }
                                else
                                {
                                    dataIsOk = false;
                                }
                            }
                            else
                            {
                                // Empty data format is not valid...transfer will be terminated in the end.
                                dataIsOk = true;
                            }
                        }
                        else
                        {
                            // Any other filter type keeps every non-empty entry.
                            dataIsOk = true;
                        }

                        if (dataIsOk)
                        {
                            // Each kept entry is copied whole, with ESC doubling.
                            ByteStuffRecievedDataAndWriteToLogFile(logFile,REC_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE);
                        }
                    }                 
                }
                else
                {
                    m_log.Error("ReadEventLog", "Event log couldn't be read");
                }
            }
            while(success && (currentDataPointer != nextDataPointer));

            // A failed page ends the loop and returns false, and entries already written stay in
            // the file.
            return success;
        }

        private bool ReadPTILog(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring PTI log...");
            m_log.Info("ReadPTILog", "Reading PTI log v1...");

            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x49);// I
            
            m_txData.Clear();
            m_txData.AddByte(CMD_DOWNLOAD_PTI_LOG);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
                
            if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_PTI_LOG, m_txData, m_rxData))
            {
                pr.IndicateProgress();
                // Write everything after command sequence to the log file.
                ByteStuffRecievedDataAndWriteToLogFile(logFile,4,m_rxData.Count-4);
                return true;
            }

            m_log.Error("ReadPTILog", "Failed to read PTI log!");
            return false;
        }


        private bool ReadPTI2Log(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring PTI log...");
            m_log.Info("ReadPTI2Log", "Reading PTI log v2...");
    
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x49);// I
            // The request carries a one-byte block number, and reply byte 4 is the next one; the
            // loop ends when the two match. Every reply, the final repeated block included, is
            // written from offset 5.
            byte lastBlockNumber = 0;
            byte currentBlockNumber;
            do
            {
                currentBlockNumber = lastBlockNumber;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x53);
                }
                else
                {
                    m_txData.AddByte(0x52); //CMD_EVAL 
                }
                m_txData.AddByte(currentBlockNumber);
                m_txData.AddByte(IGNORE);
                m_txData.AddByte(IGNORE);

                if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_PTI2_LOG, m_txData, m_rxData))
                {
                    pr.IndicateProgress();
                    lastBlockNumber = m_rxData.GetByte(4);
                
                    // Write everything after command sequence to the log file.
                    ByteStuffRecievedDataAndWriteToLogFile(logFile,5,m_rxData.Count-5);
                }
                else
                {
                    m_log.Error("ReadPTI2Log", "Failed to read PTI2 log!");
                    // Any failure returns at once and skips the 0x51 part.
                    return false;
                }
            }
            while(currentBlockNumber != lastBlockNumber);

            m_txData.Clear();
            m_txData.AddByte(0x51); //CMD_DESC 
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);

            m_log.Info("ReadPTI2Log", "Reading PTI log v3...");
            if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_PTI3_LOG, m_txData, m_rxData))
            {
                pr.IndicateProgress();
                
                // Write everything after command sequence to the log file.
                ByteStuffRecievedDataAndWriteToLogFile(logFile,4,m_rxData.Count-4);
            }
            else
            {
                m_log.Error("ReadPTI2Log", "Failed to read PTI3 log!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same shape as ReadPTI2Log, with DOWNLOAD_PTI5_LOG for the block pages and a closing 0x55
        /// telegram on DOWNLOAD_PTI4_LOG, whose reply is written from offset 4.
        /// </summary>
        private bool ReadPTI5Log(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring PTI log...");
            m_log.Info("ReadPTI5Log", "Reading PTI log v5...");
    
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x49);// I
            byte lastBlockNumber = 0;
            byte currentBlockNumber;
            do
            {
                currentBlockNumber = lastBlockNumber;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x53);
                }
                else
                {
                    m_txData.AddByte(0x52); //CMD_EVAL 
                }
                m_txData.AddByte(currentBlockNumber);
                m_txData.AddByte(IGNORE);
                m_txData.AddByte(IGNORE);

                if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_PTI5_LOG, m_txData, m_rxData))
                {
                    pr.IndicateProgress();
                    lastBlockNumber = m_rxData.GetByte(4);
                
                    // Write everything after command sequence to the log file.
                    ByteStuffRecievedDataAndWriteToLogFile(logFile,5,m_rxData.Count-5);
                }
                else
                {
                    m_log.Error("ReadPTI5Log", "Failed to read PTI5 log!");
                    return false;
                }
            }
            while(currentBlockNumber != lastBlockNumber);
                
            m_txData.Clear();
            m_txData.AddByte(0x55); //CMD_TEMP_RECORDER
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
            m_txData.AddByte(IGNORE);
                
            m_log.Info("ReadPTI5Log", "Reading PTI log v4...");
            if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_PTI4_LOG, m_txData, m_rxData))
            {
                pr.IndicateProgress();
                
                // Write everything after command sequence to the log file.
                ByteStuffRecievedDataAndWriteToLogFile(logFile,4,m_rxData.Count-4);
            }
            else
            {
                m_log.Error("ReadPTI5Log", "Failed to read PTI4 log!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Block-paged like the PTI readers (0x31 for FromTripStart, 0x30 otherwise), but entries
        /// are filtered one by one. A failed page ends the loop through success instead of
        /// returning directly.
        /// </summary>
        private bool ReadAlarmLog(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring alarm log...");
            m_log.Info("ReadAlarmLog", "Reading alarm log...");

            // Read the alarm log up to a given time.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x4a);// J
            bool success;
            byte lastBlockNumber = 0;
            byte currentBlockNumber;
            do
            {
                currentBlockNumber = lastBlockNumber;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x31);
                }
                else
                {
                    m_txData.AddByte(0x30);
                }
                m_txData.AddByte(currentBlockNumber);
                m_txData.AddByte(IGNORE);
                m_txData.AddByte(IGNORE);
                
                if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_ALARM_LOG, m_txData, m_rxData)) == true)
                {
                    pr.IndicateProgress();
                    lastBlockNumber = m_rxData.GetByte(4);
                
                    // Each entry begins with the three-byte compact date.
                    const int LOG_ENTRY_SIZE = 11; 
                    const int LOGS_IN_BLOCK =  11; 
                    const int BLOCK_TERM_CNT =  5;  
                    for (int i = 0; i < LOGS_IN_BLOCK; i++)
                    {
                        // If log entry is not empty and fulfill filter criteria write the data to the log file.
                        bool dataIsOk;
                        if (IsRXDataEmpty(0xFF,BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE))
                        {
                            dataIsOk = false;
                        }
                        else if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromDate)
                        {
                            DateTime dt;
                            // Because the compact date is used here, FromDate can only match year
                            // offsets 0 to 14. An entry whose date fails to unpack is still kept.
                            if (UnpackCompactDateTimeFromRXData(BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE), out dt))
                            {
                                DateTime dtUTCDateOnly = dt.Date;
                                if (dtUTCDateOnly.CompareTo(logFile.Filter.FromDate.Date) >= 0)
                                {
                                    dataIsOk = true;
                                }
                                else
                                {
                                    dataIsOk = false;
                                }
                            }
                            else
                            {
                                // Empty data format is not valid...transfer will be terminated in the end.
                                dataIsOk = true;
                            }
                        }
                        else
                        {
                            dataIsOk = true;
                        }

                        if (dataIsOk)
                        {
                            ByteStuffRecievedDataAndWriteToLogFile(logFile,BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE);
                        }
                    }                    
                }
                else
                {
                    m_log.Error("ReadAlarmLog", "Alarm log couldn't be read");
                }
            }
            while(success && (currentBlockNumber != lastBlockNumber));

            // Returns false if any page failed; sections already written stay in the file.
            return success;
        }

        /// <summary>
        /// Pointer-paged trip log reader used for DECOS_III_a to _d. It handles 13-byte entries
        /// with compact dates and writes the ESC G marker only when first needed.
        /// </summary>
        private bool ReadTripLog(ProgressReporter pr, ushort minTripDataPointer, DECOSAllInOneLogFile logFile)
        {
            bool success;
            ushort currentDataPointer; 
            ushort nextDataPointer;
            bool isFirstPiece = true;

            m_log.Info("ReadTripLog", "Reading Trip log v1...");

            // 0x20 reads from a given pointer; 0x21 is the FromTripStart command.
            const byte DOWNLOAD_TRIP_LOG_TYPE1 = 0x20;
            if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
            {
                nextDataPointer = 0;
            }
            else
            {
                // Dummy command; otherwise some data will miss when a filtered read is performed.
                m_log.Debug("ReadTripLog", String.Format("Min. trip data pointer '{0}'", minTripDataPointer));
                nextDataPointer = minTripDataPointer;
                m_txData.Clear();
                m_txData.AddByte(DOWNLOAD_TRIP_LOG_TYPE1);
                m_txData.AddUShort(0);
                m_txData.AddByte(IGNORE);
                // A failed priming telegram is only logged; the paged reads below decide the
                // result.
                if( !m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_TRIP_LOG, m_txData, m_rxData) )
                {
                    m_log.Debug("ReadTripLog", "Dummy read failed");
                }
            }

            pr.SetMessage("Transferring trip log...");
            
            // Read the trip log up to a given time.
            do
            {
                currentDataPointer = nextDataPointer;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x21);
                }
                else
                {
                    m_txData.AddByte(DOWNLOAD_TRIP_LOG_TYPE1);
                }
                m_txData.AddUShort(currentDataPointer);
                m_txData.AddByte(IGNORE);
                
                if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_TRIP_LOG, m_txData, m_rxData)) == true)
                {
                    pr.IndicateProgress();
                    nextDataPointer = m_rxData.GetUShort(4);
                    
                    const int LOG_ENTRY_SIZE = 13; 
                    const int LOGS_IN_BLOCK =  9; 
                    const int BLOCK_TERM_CNT =  6;  
                    for (int i = 0; i < LOGS_IN_BLOCK; i++)
                    {
                        // If log entry is not empty and fulfill filter criteria write the data to the log file.
                        bool dataIsOk = false;
                        // dataIsOk starts false, so an entry dated before the filter day falls
                        // through unwritten without an explicit else.
                        if (!IsRXDataEmpty(0xFF,BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE))
                        {
                            if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromDate)
                            {
                                DateTime dt;
                                byte utcYearAndMonthBits = m_rxData[BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE)];
                                // A high nibble of 0xF (year offset 15) or a low nibble of 0xF
                                // (month 16) marks an entry that was never logged. Both would fail
                                // UnpackCompactDateTimeFromRXData and land in the keep-anyway
                                // branch, so this check must come first. For example, 0xF3 or 0x2F
                                // skips the entry.
                                bool isEmpty = (utcYearAndMonthBits & 0xF0) == (0xF0) || (utcYearAndMonthBits & 0x0F) == 0x0F;
                                if (isEmpty)
                                {
                                    dataIsOk = false;
                                    m_log.Debug("ReadTripLog", string.Format("Year+Month={0} shows that logging was not carried out", utcYearAndMonthBits.ToString("X2")));
                                }
                                else if(UnpackCompactDateTimeFromRXData(BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),out dt))
                                {   
                                    DateTime dtUTCDateOnly = dt.Date;
                                    if (dtUTCDateOnly.CompareTo(logFile.Filter.FromDate.Date) >= 0)
                                    {
                                        dataIsOk = true;
                                    }
                                }
                                else
                                {
                                    // Empty data format is not valid...transfer will be terminated in the end.
                                    dataIsOk = true;
                                }
                            }
                            else
                            {
                                dataIsOk = true;
                            }
                        }

                        if (dataIsOk)
                        {
                            // ESC G is written only before the first kept entry, so when nothing
                            // passes the filter no trip section appears at all. ReadTrip3Log, by
                            // contrast, always writes its marker.
                            if (isFirstPiece)
                            {
                                logFile.WriteByte(0x1b);// ESC
                                logFile.WriteByte(0x47);// G

                                isFirstPiece = false;
                            }
                            ByteStuffRecievedDataAndWriteToLogFile(logFile,BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE);
                        }
                    }
                }
                else
                {
                    m_log.Error("ReadTripLog", "Trip log couldn't be read");
                }
            }
            while(success && (currentDataPointer != nextDataPointer));
           
            return success;    
        }

        /// <summary>
        /// Trip log reader for DECOS_III_e onward and the default type. It uses commands 0x22 and
        /// 0x23, 20-byte entries with the four-byte date form, and writes its ESC G marker up
        /// front.
        /// </summary>
        private bool ReadTrip3Log(ProgressReporter pr, ushort minTripDataPointer, DECOSAllInOneLogFile logFile)
        {
            m_log.Info("ReadTrip3Log", "Reading Trip log v3...");

            bool success;
            ushort currentDataPointer; 
            ushort nextDataPointer;

            if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
            {
                nextDataPointer = 0;
            }
            else
            {
                // Dummy command; otherwise some data will miss when a filtered read is performed.
                nextDataPointer = minTripDataPointer;
                m_txData.Clear();
                m_txData.AddByte(0x22); //CMD_TRIP3_LOG_DATA
                m_txData.AddUShort(0);
                m_txData.AddByte(IGNORE);
                // This priming telegram uses the reply size of command 0x22 (v3), and its result
                // is ignored.
                m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_TRIP3_LOG,m_txData,m_rxData);
            }
            
            pr.SetMessage("Transferring trip log...");
            
            // Read the trip log up to a given time.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x47);// G
            do
            {
                currentDataPointer = nextDataPointer;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x23);
                }
                else
                {
                    m_txData.AddByte(0x22); //CMD_TRIP3_LOG_DATA
                }
                m_txData.AddUShort(currentDataPointer);
                m_txData.AddByte(IGNORE);
                
                if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_TRIP3_LOG, m_txData, m_rxData)) == true)
                {
                    pr.IndicateProgress();
                    nextDataPointer = m_rxData.GetUShort(4);

                    const int LOG_ENTRY_SIZE = 20; 
                    const int LOGS_IN_BLOCK =  6; 
                    const int BLOCK_TERM_CNT =  6;  
                    for (int i = 0; i < LOGS_IN_BLOCK; i++)
                    {
                        // If log entry is not empty and fulfill filter criteria write the data to the log file.
                        bool dataIsOk;
                        // All-0xFF entries are unused slots and are skipped.
                        if (IsRXDataEmpty(0xFF,BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),LOG_ENTRY_SIZE))
                        {
                            dataIsOk = false;
                        }
                        else if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromDate)
                        {
                            DateTime dt;
                            // The four-byte date form is used here. An entry whose date fails to
                            // unpack is still kept.
                            if(UnpackDateTimeFromRXData(BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE),out dt))
                            {
                                DateTime dtUTCDateOnly = dt.Date;
                                if (dtUTCDateOnly.CompareTo(logFile.Filter.FromDate.Date) >= 0)
                                {
                                    dataIsOk = true;
                                }
                                else
                                {
                                    dataIsOk = false;
                                }
                            }
                            else
                            {
                                // Empty data format is not valid...transfer will be terminated in the end.
                                dataIsOk = true;
                            }
                        }
                        else
                        {
                            dataIsOk = true;
                        }

                        if (dataIsOk)
                        {
                            ByteStuffRecievedDataAndWriteToLogFile(logFile, BLOCK_TERM_CNT+(i*LOG_ENTRY_SIZE), LOG_ENTRY_SIZE);
                        }
                    }
                }
                else
                {
                    m_log.Error("ReadTrip3Log", "Trip3 log couldn't be read");
                }
            }
            while(success && (currentDataPointer != nextDataPointer));

            return success;
        }

        #endregion

        #region USDA log

        /// <summary>
        /// Block-paged with 0x11 for FromTripStart or 0x10 otherwise. Each whole reply from offset
        /// 5 is written under ESC L with no date filtering.
        /// </summary>
        private bool ReadUSDALog(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring USDA log...");
            m_log.Info("ReadUSDALog", "Reading USDA log v1...");

            // Read the USDA log up to a given time.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x4c);// L
            bool success;
            byte lastBlockNumber = 0;
            byte currentBlockNumber;
            do
            {
                // The loop stops when reply byte 4 repeats the block just requested; that last
                // block's data is written too.
                currentBlockNumber = lastBlockNumber;

                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x11);
                }
                else
                {
                    m_txData.AddByte(0x10);
                }
                m_txData.AddByte(currentBlockNumber);
                m_txData.AddByte(IGNORE);
                m_txData.AddByte(IGNORE);

                if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_USDA_LOG, m_txData, m_rxData)) == true)
                {
                    pr.IndicateProgress();
                    lastBlockNumber = m_rxData.GetByte(4);
                    
                    // Write everything after command sequence to the log file.
                    ByteStuffRecievedDataAndWriteToLogFile(logFile,5,m_rxData.Count-5);
                }
                else
                {
                    m_log.Error("ReadUSDALog", "USDA log couldn't be read");
                }
            }
            while(success && (currentBlockNumber != lastBlockNumber));
                
            return success;
        }

        /// <summary>
        /// Same as ReadUSDALog, using commands 0x13 and 0x12 with DOWNLOAD_USDA2_LOG.
        /// </summary>
        private bool ReadUSDA2Log(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring USDA log...");
            m_log.Info("ReadUSDA2Log", "Reading USDA log v2...");

            // Read the USDA log up to a given time.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x4c);// L
            bool success;
            byte lastBlockNumber = 0;
            byte currentBlockNumber;
            do
            {
                currentBlockNumber = lastBlockNumber;

                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x13);
                }
                else
                {
                    m_txData.AddByte(0x12);
                }
                m_txData.AddByte(currentBlockNumber);
                m_txData.AddByte(IGNORE);
                m_txData.AddByte(IGNORE);

                if ((success = m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_USDA2_LOG, m_txData, m_rxData)) == true)
                {
                    pr.IndicateProgress();
                    lastBlockNumber = m_rxData.GetByte(4);
                    
                    // Write everything after command sequence to the log file.
                    ByteStuffRecievedDataAndWriteToLogFile(logFile,5,m_rxData.Count-5);
                }
                else
                {
                    m_log.Error("ReadUSDA2Log", "USDA 2 log couldn't be read");
                }
            }
            while(success && (currentBlockNumber != lastBlockNumber));
                
            return success;
        }

        /// <summary>
        /// Uses a 16-bit block number: commands 0x15 and 0x14, the number sent as a ushort and read
        /// back from reply offset 4, data written from offset 6. A failure returns at once.
        /// </summary>
        private bool ReadUSDA3Log(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            pr.SetMessage("Transferring USDA log...");
            m_log.Info("ReadUSDA3Log", "Reading USDA log v3...");

            // Read the USDA log up to a given time.
            logFile.WriteByte(0x1b);// ESC
            logFile.WriteByte(0x4c);// L
            ushort lastBlockNumber = 0;
            ushort currentBlockNumber;
            do
            {
                currentBlockNumber = lastBlockNumber;
                m_txData.Clear();
                if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
                {
                    m_txData.AddByte(0x15);
                }
                else
                {
                    m_txData.AddByte(0x14);
                }
                m_txData.AddUShort(currentBlockNumber);
                m_txData.AddByte(IGNORE);

                if (m_dataProtocol.SendAndReceiveTelegram(DOWNLOAD_USDA3_LOG,m_txData, m_rxData))
                {
                    pr.IndicateProgress();
                    lastBlockNumber = m_rxData.GetUShort(4);

                    // Write everything after command sequence to the log file.
                    ByteStuffRecievedDataAndWriteToLogFile(logFile,6,m_rxData.Count-6);
                }
                else
                {
                    m_log.Error("ReadUSDA3Log", "USDA3 log couldn't be read");
                    return false;
                }
            }
            while(currentBlockNumber != lastBlockNumber);

            return true;
        }

        #endregion


        /// <summary>
        /// Reads all the log data that are currently available in the controller. The log file will be on all in one on format.
        /// </summary>
        /// <param name="pr">ProgressReporter object.</param>
        /// <param name="logFile">Log file.</param>
        /// <returns>True if the read was successful; otherwise false.</returns>
        public bool ReadAllInOneLog(ProgressReporter pr, DECOSAllInOneLogFile logFile)
        {
            bool success = false;

            // The pointers stay 0 for FromTripStart; the event and trip readers then start at 0
            // anyway.
            ushort minTripDataPointer = 0;
            ushort minEventDataPointer = 0;

            // Reading only new log data?
            if (logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
            {
                // FromTripStart needs no start pointers; each reader starts at 0 with its "new" command.
                success = true;
            }
            else
            {
                // Read data that is necessary to be able to read different log types
                success = ReadTripStartLogRecords(pr, logFile, out minTripDataPointer, out minEventDataPointer);
            }
                
           // Read data from available log types
            if (success)
            {
                // Reset so that a failed header read, type read or section reader all return
                // false.
                success = false; 
                DorritorControllerType controllerType;
               
                // The type is read again here because a filtered run has already queried it, while
                // a FromTripStart run has not.
                if (ReadContainerLog(pr, logFile) && ReadControllerType(out controllerType))
                {
                    // Sections follow ESC F in this order. DECOS_III: USDA (L), then alarm (J).
                    // _a: event (H), PTI (I), USDA v1 (L), alarm (J), trip (G). _b, _c and _d: the
                    // same with USDA v2. _e, _f and _g: event, PTI v2, trip v3. Any other type,
                    // DECOS_V included, gets event, PTI v5, trip v3. Each chain stops at the first
                    // failing reader and leaves earlier sections in the file.
                    switch (controllerType)
                    {
                        case DorritorControllerType.DECOS_III:
                            if (!ReadUSDALog(pr, logFile) || !ReadAlarmLog(pr, logFile))
                                break;                            
                            success = true;
                            break;

                        case DorritorControllerType.DECOS_III_a:
                            if (!ReadEventLog(pr, minEventDataPointer, logFile) ||
                                !ReadPTILog(pr, logFile) || 
                                !ReadUSDALog(pr, logFile) ||
                                !ReadAlarmLog(pr, logFile) || 
                                !ReadTripLog(pr, minTripDataPointer, logFile))
                                break;                            

                            success = true;
                            break;

                        case DorritorControllerType.DECOS_III_b:
                        case DorritorControllerType.DECOS_III_c:
                            if (!ReadEventLog(pr, minEventDataPointer, logFile) ||
                                !ReadPTILog(pr, logFile) || 
                                !ReadUSDA2Log(pr, logFile) ||
                                !ReadAlarmLog(pr, logFile) || 
                                !ReadTripLog(pr, minTripDataPointer, logFile))
                                break;                            

                            success = true;
                            break;

                        case DorritorControllerType.DECOS_III_d:
                            if (!ReadEventLog(pr, minEventDataPointer, logFile) ||
                                !ReadPTILog(pr, logFile) || 
                                !ReadUSDA2Log(pr, logFile) ||
                                !ReadAlarmLog(pr, logFile) || 
                                !ReadTripLog(pr, minTripDataPointer, logFile))
                                break;                            

                            success = true;
                            break;

                        case DorritorControllerType.DECOS_III_e:
                        case DorritorControllerType.DECOS_III_f:
                        case DorritorControllerType.DECOS_III_g:
                            if (!ReadEventLog(pr, minEventDataPointer, logFile) ||
                                !ReadPTI2Log(pr, logFile) || 
                                !ReadTrip3Log(pr, minTripDataPointer, logFile))
                                break;                            

                            success = true;
                            break;

                        default:
                            // Unknown never reaches this switch, because ReadControllerType
                            // returns false for it.
                            if (ReadEventLog(pr, minEventDataPointer, logFile) &&
                                ReadPTI5Log(pr, logFile) && 
                                ReadTrip3Log(pr, minTripDataPointer, logFile))
                            {
                                success = true;
                            }
                            
                            break;
                    }
                }
            }
            
            return success;
        }

        /// <summary>
        /// Sends READ_SOFTWARE with no payload and classifies the reply. Byte 0 must be 4, and byte
        /// 62 selects the type: 0x01 to 0x06 give DECOS_III_a to _f, 0x07 gives DECOS_V and 0xFF
        /// gives DECOS_III. Any other value, a different byte 0 or a failed telegram leaves Unknown
        /// and returns false. Each call costs one telegram and replaces m_rxData.
        /// </summary>
        public bool ReadControllerType(out DorritorControllerType controllerType)
        {
            controllerType = DorritorControllerType.Unknown;
                
            if( m_dataProtocol.SendAndReceiveTelegram(READ_SOFTWARE, null, m_rxData) )
			{
                if (m_rxData.GetByte(0) == 0x04) // Manufacture no. Dorritor=4
                {
                    byte  version = (byte)((m_rxData.GetByte(60) >> 4) & 0xff);   
                    byte  eepromVersionBeforePD153 = m_rxData.GetByte(62);
                    byte  activeSubVersion = m_rxData.GetByte(1);
                    switch ( eepromVersionBeforePD153 )
                    {
                        case 0x01:
                            controllerType = DorritorControllerType.DECOS_III_a;
                            break;                        
                        case 0x02:
                            controllerType = DorritorControllerType.DECOS_III_b;
                            break;                        
                        case 0x03:
                            controllerType = DorritorControllerType.DECOS_III_c;
                            break;
                        case 0x04:
                            controllerType = DorritorControllerType.DECOS_III_d;
                            break;
                        case 0x05:
                            controllerType = DorritorControllerType.DECOS_III_e;
                            break;
                        case 0x06:
                            controllerType = DorritorControllerType.DECOS_III_f;
                            break;
                        case 0x07:
                            controllerType = DorritorControllerType.DECOS_V;
                            break;
                        case 0xff:
                            controllerType = DorritorControllerType.DECOS_III;
                            break;
                        default:
                            m_log.Error("ReadControllerType", string.Format("Unknown controller hardware version: 0x{0:X2}", version) );
							break;
		            }
                    // Logs only when a type was found; the failure paths log their own errors.
                    if( controllerType != DorritorControllerType.Unknown )
                    {
                        m_log.Info("ReadControllerType", string.Format("Controller type: {0}", controllerType) );
                    }
                }
                else
                {
                    m_log.Error("ReadControllerType", string.Format("Unknown manufacture no: 0x{0:X2}",m_rxData.GetByte(0)));
                }
            }

            return (controllerType != DorritorControllerType.Unknown);
        }

        /// <summary>
        /// Sends READ_HEADER_DATA with m_txData cleared to empty, since the header command code
        /// sits only in that entry's byte array. The reply stays in m_rxData for ReadContainerID
        /// (11 characters from offset 4) or ReadContainerLog (offsets 4 to 82).
        /// </summary>
        private bool DownloadIDAndHeaderData()
        {
            m_txData.Clear();

            return m_dataProtocol.SendAndReceiveTelegram(READ_HEADER_DATA, m_txData, m_rxData);
        }

	}    
}
