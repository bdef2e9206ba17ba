using System;
using DDCore;
using Interfaces;
using Util;

namespace SyteTo
{
    /// <summary>
    /// Class that represents a device all in one log file for all Carrier MLX machines.
    /// </summary>
    internal class MLXAllInOneLogFile : MLXLogFile
    {
        #region Members

        /// <summary>
        /// DeviceLogFilter used when reading the logfile.
        /// </summary>
        private readonly DeviceLogFilter m_filter;

        /// <summary>
        /// Device information.
        /// </summary>
        private DeviceInfo m_deviceInfo;

        #endregion Members

        #region Constructor / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
		public MLXAllInOneLogFile(string containerID, DeviceLogFilter filter)
		    : base('Q', containerID, 15) 
		{
		    m_filter = filter;
		}

        #endregion Constructor / Destructor

        #region Public properties

        /// <summary>
        /// Gets the DeviceLogFilter.
        /// </summary>
        public DeviceLogFilter Filter
        {
            get { return m_filter; }
        }

        /// <summary>
        /// Gets the TripStartInfo.
        /// </summary>
        public TripStartInfo TripStartInfo
        {
            get { return m_tripStartInfo; }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Reads and writes a device log file to file.
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        public bool ReadAndWriteToFile(ProgressReporter pr, MLXProtocol protocol)
        {
            // Header.
            if (!CreateHeader(pr, protocol))
            {
                return false;
            }

            // CTD Header.
            if (!CreateCTDHeader(pr, protocol))
            {
                return false;
            }

            // The header parts must be written first; the log records follow them in the same
            // file.
            return protocol.ReadAndWriteAllInOneLogToFile(pr, this);
        }

        /// <summary>
        /// Create the CTD log record header.
        /// </summary>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <param name="deviceHeaderType">DeviceHeader type (header(RecType 0) or raw data(RecType 3)</param>
        /// <param name="dataTableSize">(Optional) The number of entries in the record to be read.</param>
        /// <param name="dayRecordNumber">(Optional) Day recordnumber of the record to be read.</param>
        /// <returns>True if successful.</returns>
        public bool CreateCTDRecordHeader(MLXProtocol protocol, DeviceHeaderType deviceHeaderType, UInt16 dataTableSize, int dayRecordNumber)
        {
            UInt16 dataTableSizeToWrite = 0;
            int dayRecordNumberToWrite = 0;

            switch (deviceHeaderType)
            {
                case DeviceHeaderType.HeaderRecord:
                    // Fixed data sizes for the two header record kinds; only raw data records use
                    // the caller's size and day number.
                    dataTableSizeToWrite = 0x125;
                    dayRecordNumberToWrite = 0x0;
                    break;
                case DeviceHeaderType.RawDataRecord:
                    dataTableSizeToWrite = dataTableSize;
                    dayRecordNumberToWrite = dayRecordNumber;
                    break;
                case DeviceHeaderType.EnhancedHeaderRecord:
                    dataTableSizeToWrite = 0x19A;
                    dayRecordNumberToWrite = 0x0;
                    break;
                default:
                    return false;
            }

            // Write the FILEID record identifier.
            WriteString("QQQZZ", 5);

            // Write the RecType.
            WriteBytes(BitConverter.GetBytes((UInt16)deviceHeaderType));

            // Write the DataTableSize.
            WriteBytes(BitConverter.GetBytes(dataTableSizeToWrite));

            // Write the DayRecordNumber.
            WriteBytes(BitConverter.GetBytes(dayRecordNumberToWrite));

            return true;
        }

        /// <summary>
        /// Create the CTD log record header.
        /// </summary>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <param name="deviceHeaderType">DeviceHeader type (header(RecType 0) or raw data(RecType 3)/</param>
        /// <returns>True if successful.</returns>
        public bool CreateCTDRecordHeader(MLXProtocol protocol, DeviceHeaderType deviceHeaderType)
        {
            return CreateCTDRecordHeader(protocol, deviceHeaderType, (UInt16)0, 0);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Create the CTD header
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        private bool CreateCTDHeader(ProgressReporter pr, MLXProtocol protocol)
        {
            // Get device information (we need software version of DataCorder).
            if (protocol.ReadDeviceInfo(out m_deviceInfo))
            {
                pr.IndicateProgress();

                if (m_deviceInfo.EnhancedHeader)
                {
                    // Write the record header (FILEID, RECTYPE, OFFSET, DAYRECORDNO)
                    CreateCTDRecordHeader(protocol, DeviceHeaderType.EnhancedHeaderRecord);

                    return WriteEnhancedCTDHeader(pr, protocol);
                }
                else
                {
                    // Write the record header (FILEID, RECTYPE, OFFSET, DAYRECORDNO)
                    CreateCTDRecordHeader(protocol, DeviceHeaderType.HeaderRecord);

                    // A failed read leaves the CTD header incomplete, so the transfer fails.
                    return WriteNormalCTDHeader(pr, protocol);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the normal CTD header to file.
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        private bool WriteNormalCTDHeader(ProgressReporter pr, MLXProtocol protocol)
        {
            System.DateTime date = System.DateTime.MinValue;

            // DataCorder serial number.
            WriteString(m_deviceInfo.DataCorderSerialNumber, 8);

            // Device ID for file.
            WriteString(SafeID, 11);

            // 'From' date depends on the filter type used in device download.
            if (Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
            {
                // For now, this is as specified by specification.
                date = m_tripStartInfo.TripBeginDate;
                WriteByte(Convert.ToByte(date.Day));
                WriteByte(Convert.ToByte(date.Month));
                // Year is stored as years since 2000 in one byte; a year before 2000 or after 2255
                // throws OverflowException.
                WriteByte(Convert.ToByte(date.Year - 2000));
            }
            else if (Filter.Type == DeviceLogFilter.FilterType.FromDate)
            {
                date = Filter.FromDate;
                WriteByte(Convert.ToByte(date.Day));
                WriteByte(Convert.ToByte(date.Month));
                WriteByte(Convert.ToByte(date.Year - 2000));
            }
            else if (Filter.Type == DeviceLogFilter.FilterType.Empty)
            {
                // All data: the download starts at the first record.
                date = m_tripStartInfo.FirstRecordDate;
                WriteByte(Convert.ToByte(date.Day));
                WriteByte(Convert.ToByte(date.Month));
                WriteByte(Convert.ToByte(date.Year - 2000));
            }
            else
            {
                throw new ArgumentOutOfRangeException("Filter.Type", "Unhandled filter: " + Filter.Type);
            }

            // DataCorder time of data download.
            if (!protocol.ReadDateTime(out date))
            {
                return false;
            }
            pr.IndicateProgress();

            WriteByte(Convert.ToByte(date.Day));
            WriteByte(Convert.ToByte(date.Month));
            WriteByte(Convert.ToByte(date.Year - 2000));

            // PC time of data download.
            date = System.DateTime.UtcNow;
            WriteByte(Convert.ToByte(date.Day));
            WriteByte(Convert.ToByte(date.Month));
            WriteByte(Convert.ToByte(date.Year - 2000));

            // Trip begin date = First read record date from carrier datacorder.
            date = m_tripStartInfo.TripBeginDate;
            WriteByte(Convert.ToByte(date.Day));
            WriteByte(Convert.ToByte(date.Month));
            WriteByte(Convert.ToByte(date.Year - 2000));

            // Thermister Calibration Value.
            Byte[] value;
            if (!protocol.ReadThermistorCalibrationValue(out value))
            {
                return false;
            }
            pr.IndicateProgress();
            WriteBytes(value);

            // ISO Trip Comments
            string comments;
            int charLength;
            if (!protocol.ReadISOTripComment(out comments, out charLength))
            {
                return false;
            }
            pr.IndicateProgress();
            
            // Comment field: a 2-byte little-endian length 0xE6 (230) followed by the comment
            // text.
            WriteByte(0xE6);
            WriteByte(0x00);
            WriteString(comments, 0xE6 - 1, 0xE7 - 1);
            
            return true;
        }

        /// <summary>
        /// Writes the enhanced CTD header to file.
        /// </summary>
        /// <param name="pr">ProgressReporter to be used during reading.</param>
        /// <param name="protocol">Carrier ML1 protocol.</param>
        /// <returns>True if successful.</returns>
        private bool WriteEnhancedCTDHeader(ProgressReporter pr, MLXProtocol protocol)
        {
            // Offset to description 1
            WriteByte(0x10);
            WriteByte(0x00);

            // Description 1 (CommentID -> 0x0000)
            WriteBytes(new Byte[2]);

            // OffSet to DataCorder SerialNumber / Controller SerialNumber.
            WriteBytes(new Byte[] { 0x09, 0x00});

            // DataCorder serial number for ML2, otherwise Controller serial number.
            if (m_deviceInfo.IsControllerOfType(DeviceType.ML2))
            {
                // WriteString is given 8 and 9 for a field whose length is declared as 9.
                WriteString(m_deviceInfo.DataCorderSerialNumber, 8, 9);
            }
            else
            {
                WriteString(m_deviceInfo.ControllerSerialNumber, 8, 9);
            }

            // Offset to Data Corder Software Version / Controller Software Version.
            WriteBytes(new Byte[] { 0x01, 0x00 });

            // Date corder software version / Controller software version.
            WriteBytes(new Byte[] { 0x06, 0x00 });

            if (m_deviceInfo.IsControllerOfType(DeviceType.ML2))
            {
                WriteBytes(m_deviceInfo.DataCorderSWRev);
            }
            else
            {
                WriteBytes(m_deviceInfo.ControllerSWRev);
            }

            // Offset Controller IDString.
            WriteBytes(new Byte[] { 0x02, 0x00 });

            // Controller ID String, not used.
            WriteBytes(new Byte[]{0x0C, 0x00});
            WriteString(SafeID, 11, 12);

            // Offset to Controller Serial number.
            WriteBytes(new Byte[] { 0x03, 0x00 });

            // Controller Serial number.
            WriteBytes(new Byte[] { 0x09, 0x00 });
            WriteString(m_deviceInfo.ControllerSerialNumber, 8, 9);

            // Offset to Controller Software Revision.
            WriteBytes(new Byte[] { 0x04, 0x00 });

            // Controller Software revision.
            WriteBytes(new Byte[] { 0x02, 0x00 });
            WriteBytes(m_deviceInfo.ControllerSWRev, 0, 2);

            // Offset to ATM Serial number.
            WriteBytes(new Byte[] { 0x05, 0x00 });

            // ATM Serial number
            WriteBytes(new Byte[] { 0x09, 0x00 });
            WriteString(m_deviceInfo.ControllerATMSerialNumber, 8, 9);
            
            // Offset to ATM software revision.
            WriteBytes(new Byte[] { 0x06, 0x00 });

            //ATM software revision.
            WriteBytes(new Byte[] { 0x02, 0x00 });
            if (m_deviceInfo.IsControllerOfType(DeviceType.ML2))
            {
                WriteBytes(new Byte[] { 0x05, 0x00 });
            }
            else
            {
                // Together the two checks cover every version: 5102 and below write 0x07, 5103 and
                // above write 0x08.
                if (m_deviceInfo.DataCorderSoftwareVersion < 5103)
                {
                    WriteBytes(new Byte[] { 0x07, 0x00 });
                }
                if (m_deviceInfo.DataCorderSoftwareVersion > 5102)
                {
                    WriteBytes(new Byte[] { 0x08, 0x00 });
                }
            }

            // ML1 - Offset Information from Master.
            // ML2 - Offset Screen saver time out.
            WriteBytes(new Byte[] { 0x07, 0x00 });

            // ML1 - Information from Master.
            // ML2 - Screen save timeout.
            WriteBytes(new Byte[] { 0x17, 0x00 });
            // Length 0x17 (23) matches the 23 passed to WriteString.
            WriteString(DeviceLogFile.LogManIINameAndVersion, 22, 23);
            
            // Offset to Trip Start Date
            WriteBytes(new Byte[] { 0x08, 0x00 });

            // Trip Start Date DD:MM:YY.
            WriteBytes(new Byte[] { 0x03, 0x00 });
            DateTime tripStartDate;
            if (Filter.Type == DeviceLogFilter.FilterType.FromTripStart)
            {
                tripStartDate = m_tripStartInfo.TripBeginDate;
            }
            else if (Filter.Type == DeviceLogFilter.FilterType.FromDate)
            {
                tripStartDate = Filter.FromDate;
            }
            else if (Filter.Type == DeviceLogFilter.FilterType.Empty)
            {
                // All data: the download starts at the first record.
                tripStartDate = m_tripStartInfo.FirstRecordDate;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Filter.Type", "Unhandled filter: " + Filter.Type);
            }
            
            WriteByte(Convert.ToByte(tripStartDate.Day));
            WriteByte(Convert.ToByte(tripStartDate.Month));
            // Year % 100 here, unlike the normal header's Year - 2000, never overflows the byte.
            WriteByte(Convert.ToByte(tripStartDate.Year % 100));

            // Offset to Download Date.
            WriteBytes(new Byte[] { 0x09, 0x00 });

            // Download date DD:MM:YY (device clock)
            WriteBytes(new Byte[] { 0x03, 0x00 });
            DateTime deviceClock;
            if (!protocol.ReadDateTime(out deviceClock))
            {
                return false;
            }
            WriteByte(Convert.ToByte(deviceClock.Day));
            WriteByte(Convert.ToByte(deviceClock.Month));
            WriteByte(Convert.ToByte(deviceClock.Year % 100));

            // Offset to PassCore Download Date.
            WriteBytes(new Byte[] { 0x0A, 0x00 });

            // Current PC date in UTC format.
            WriteBytes(new Byte[] { 0x03, 0x00 });
            DateTime pcClock = System.DateTime.UtcNow;
            WriteByte(Convert.ToByte(pcClock.Day));
            WriteByte(Convert.ToByte(pcClock.Month));
            WriteByte(Convert.ToByte(pcClock.Year % 100));

            // Offset to First Record Date.
            WriteBytes(new Byte[] { 0x0B, 0x00 });

            // First record date.
            WriteBytes(new Byte[] { 0x03, 0x00 });
            // The first record date field is filled from TripBeginDate, not FirstRecordDate.
            DateTime firstRecordDate = m_tripStartInfo.TripBeginDate;
            WriteByte(Convert.ToByte(firstRecordDate.Day));
            WriteByte(Convert.ToByte(firstRecordDate.Month));
            WriteByte(Convert.ToByte(firstRecordDate.Year % 100));

            // Offset To Thermistor Calibration
            WriteBytes(new Byte[] { 0x0C, 0x00 });

            // Thermistor Calibration Value.
            WriteBytes(new Byte[] { 0x1E, 0x00 });
            Byte[] value;
            if (!protocol.ReadThermistorCalibrationValue(out value))
            {
                return false;
            }
            pr.IndicateProgress();
            WriteBytes(value);

            // Offset Logharvest.
            WriteBytes(new Byte[] { 0x0D, 0x00 });

            // Fill Bytes.
            WriteBytes(new Byte[2]);

            // Offset Create Date.
            WriteBytes(new Byte[] { 0x0E, 0x00 });

            // Fill Bytes.
            WriteBytes(new Byte[2]);

            // Offset to PassCore comment.
            WriteBytes(new Byte[] { 0x0F, 0x00 });

            // Passcore note:
            WriteBytes(new Byte[] { 0xE6, 0x00 });
            // Same 0xE6 length layout as the comment in the normal header.
            WriteString(string.Format("Log retrieved by means of {0}", DeviceLogFile.LogManIINameAndVersion), 0xE6 - 1, 0xE7 - 1);

            return true;
        }

        #endregion Private methods
    }
}
