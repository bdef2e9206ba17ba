/*
 * Talks to a controller by framing commands into a reusable send buffer, passing them to the data
 * protocol object, and decoding the reply left in a reusable receive buffer. Block 0 of the
 * controller's data log is decoded into an immutable snapshot whose header fields drive the
 * connect report, the container ID read and the log download. The download writes block 0, the
 * temperature log blocks, a shutdown time stamp, the date record blocks and the trip record blocks
 * to the log file, stopping at the first failed read. Every command overwrites both shared
 * buffers, so a reply is valid only until the next call and calls on one instance must not
 * overlap.
 */
using System;
using Util;
using CommCore;

namespace TORROMEX
{
    /// <summary>
    /// Snapshot of data log block 0, decoded from fixed offsets of a 128-byte reply; a reply of any
    /// other length throws.
    /// </summary>
    internal sealed class UPADDataLogBlock0
    {
        private readonly ushort m_currentHeaderPointer;
        private readonly ushort m_currentLocationPointer;
        private readonly ushort m_status;
        private readonly ushort m_logSize;
        private readonly string m_appSoftwareVersion;
        private readonly string m_containerID;
        private readonly byte m_dateBlocksInUse;
        private readonly byte m_tripBlocksInUse;
        private readonly ushort m_mostResentTripPointer;
        private readonly bool m_isMPD;
        private readonly byte[] m_bytes;

        public UPADDataLogBlock0(CommChannelBuffer buf)
        {
            if (buf.Count != UPADProtocol.UPAD_DATA_BLOCK_SIZE)
                throw new ArgumentOutOfRangeException("buf.Count", "Must be " + UPADProtocol.UPAD_DATA_BLOCK_SIZE + ", is " + buf.Count);

            m_currentHeaderPointer = buf.GetUShort(0);
            m_currentLocationPointer = buf.GetUShort(2);
            m_status = buf[4];
            m_logSize = buf.GetUShort(5);
            // The version is two BCD fields joined with a dot.
            m_appSoftwareVersion = string.Format("{0}.{1}", buf.GetBCDString(24, 2), buf.GetBCDString(26, 2));
            m_containerID = buf.GetString(32, 10);
            m_dateBlocksInUse = buf[54];
            m_tripBlocksInUse = buf[55];
            m_mostResentTripPointer = buf.GetUShort(56);
            // Only the exact text "MPD" at offset 58 marks the second controller type; IsUPAPlus
            // is its negation, so any other text counts as the first type.
            m_isMPD = buf.GetString(58, 3).Equals("MPD");

            // The raw bytes are copied because the next command reuses the receive buffer; only
            // Count bytes are taken.
            m_bytes = new byte[buf.Count];
            Array.Copy(buf.Bytes, 0, m_bytes, 0, m_bytes.Length);
        }

        public ushort CurrentHeaderPointer
        {
            get { return m_currentHeaderPointer; }
        }

        public ushort CurrentLocationPointer
        {
            get { return m_currentLocationPointer; }
        }

        public byte DateBlocksInUse
        {
            get { return m_dateBlocksInUse; }
        }

        public byte TripBlocksInUse
        {
            get { return m_tripBlocksInUse; }
        }

        public ushort MostResentTripPointer
        {
            get { return m_mostResentTripPointer; }
        }

        public ushort LogSize
        {
            get { return m_logSize; }
        }

        public string ContainerID
        {
            get { return m_containerID; }
        }

        public string AppSoftwareVersion
        {
            get { return m_appSoftwareVersion; }
        }

        public bool IsUPAPlus
        {
            get { return !m_isMPD; }
        }

        public bool IsUPD
        {
            get { return m_isMPD; }
        }

        public byte[] Bytes
        {
            get { return m_bytes; }
        }
    }

    internal class UPADProtocol
    {
        internal const int UPAD_DATA_BLOCK_SIZE = 128;
        private const int CONTAINERID_LENGTH = 10;
        private const byte COMMAND_BAUDRATE = 0x74;
        private const byte COMMAND_CONTAINERID = 0x27;
        private const byte COMMAND_CLOCK = 0x17;
        private const byte COMMAND_DATALOG = 0x21;

        private readonly Log m_log;
        private readonly UPADDataProtocol m_dataProtocol;
        private readonly CommChannelBuffer m_txData;
        private readonly CommChannelBuffer m_rxData;

        
        public UPADProtocol(UPADDataProtocol dataProtocol)
        {
            m_log = LogManager.GetLogger(GetType());
            m_dataProtocol = dataProtocol;

            // Both buffers are created once and reused by every command, so each method clears the
            // send buffer before adding to it.
            m_txData = new CommChannelBuffer(600, false);
            m_rxData = new CommChannelBuffer(600, false);
        }

        
        /// <summary>
        /// Returns false without logging if block 0 cannot be read; on success it only logs header
        /// fields and keeps no state.
        /// </summary>
        public bool Connect()
        {
            UPADDataLogBlock0 dataLog0;

            if (ReadDataLogBlock0(out dataLog0))
            {
                m_log.Info("Connect", string.Format("Connected to Thermo King {0} software version: {1}", 
                    dataLog0.IsUPAPlus ? "uP-A+" : "uP-D", 
                    dataLog0.AppSoftwareVersion));
                m_log.Info("Connect", string.Format("LogSize...............: {0}", dataLog0.LogSize));
                m_log.Info("Connect", string.Format("DateBlocksInUse.......: {0}", dataLog0.DateBlocksInUse));
                m_log.Info("Connect", string.Format("TripBlocksInUse.......: {0}", dataLog0.TripBlocksInUse));
                m_log.Info("Connect", string.Format("Container ID..........: {0}", dataLog0.ContainerID));
                m_log.Info("Connect", string.Format("CurrentHeaderPointer..: {0}", dataLog0.CurrentHeaderPointer));
                m_log.Info("Connect", string.Format("CurrentLocationPointer: {0}", dataLog0.CurrentLocationPointer));
                
                return true;
            }

            return false;
        }
        
        public bool ChangeBaudRateTo9600()
        {
            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x04);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            
            // Success needs both a good exchange and reply byte 1 equal to 0x04; the && skips
            // checking the reply after a failed exchange.
            return m_dataProtocol.SendAndReceiveMsg(COMMAND_BAUDRATE, m_txData, 0x04, m_rxData, 1) && m_rxData[1] == 0x04;
        }

        public bool ReadContainerID(out string readContainerID)
        {
            readContainerID = String.Empty;

            UPADDataLogBlock0 dataLog0;

            if (ReadDataLogBlock0(out dataLog0))
            {
                readContainerID = dataLog0.ContainerID;
                
                // A 10-character ID gets the check character from Validator appended, giving the
                // 11 characters WriteContainerID expects; an ID of any other length is returned as
                // read, still with true.
                if (readContainerID.Length == CONTAINERID_LENGTH)
                {
                    char chk;
                    Validator.ValidContainerID(readContainerID, out chk);
                    readContainerID += Convert.ToString(chk);
                }

                return true;
            }
            
            return false;
        }

        public bool WriteContainerID(string newContainerID)
        {
            // Takes the 11-character form and sends only the first 10 characters, dropping the
            // check character; any other length throws.
            if (newContainerID.Length == (CONTAINERID_LENGTH + 1))
            {
                m_txData.Clear();
                m_txData.AddString(newContainerID.Substring(0, CONTAINERID_LENGTH));
                return m_dataProtocol.SendAndReceiveMsg(COMMAND_CONTAINERID, m_txData, m_txData.Count, m_rxData);
            }

            throw new ArgumentOutOfRangeException("containerID", "Must be " + (CONTAINERID_LENGTH + 1) + " characters long");
        }
        
        public bool ReadDateTime(out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;

            // A clock command carrying eight zero bytes is sent to read the clock; the reply is
            // decoded at the same positions WriteDateTime uses for hour, minute, day, month and
            // year.
            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(COMMAND_CLOCK, m_txData, m_txData.Count, m_rxData))
            {
                try 
                {
                    // Each byte holds two BCD digits, so 0x59 becomes 59; the year byte counts
                    // from 2000.
                    int hours = BCD.ToBinary(m_rxData[0]);
                    int minutes = BCD.ToBinary(m_rxData[1]);
                    int day = BCD.ToBinary(m_rxData[4]);
                    int month = BCD.ToBinary(m_rxData[5]);
                    int year = BCD.ToBinary(m_rxData[6]) + 2000;
                    
                    dateTime = new DateTime(year, month, day, hours, minutes, 0);
                }
                catch (Exception exc)
                {
                    m_log.Error("ReadDateTime", "Invalid date / time stored in controller", exc);
                }
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// The caller's value is replaced with the seconds-free time, so the caller sees exactly
        /// the minute that was written.
        /// </summary>
        public bool WriteDateTime(ref DateTime dateTime)
        {
            //Remove seconds
            dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

            m_txData.Clear();
            m_txData.AddByte(BCD.ToBCD(dateTime.Hour));
            m_txData.AddByte(BCD.ToBCD(dateTime.Minute));
            m_txData.AddByte(0x00);

            // Day of week is numbered from Sunday as 1 to Saturday as 7.
            switch (dateTime.DayOfWeek)
            {
            case DayOfWeek.Sunday: m_txData.AddByte(BCD.ToBCD(1)); break;
            case DayOfWeek.Monday: m_txData.AddByte(BCD.ToBCD(2)); break;
            case DayOfWeek.Tuesday: m_txData.AddByte(BCD.ToBCD(3)); break;
            case DayOfWeek.Wednesday: m_txData.AddByte(BCD.ToBCD(4)); break;
            case DayOfWeek.Thursday: m_txData.AddByte(BCD.ToBCD(5)); break;
            case DayOfWeek.Friday: m_txData.AddByte(BCD.ToBCD(6)); break;
            case DayOfWeek.Saturday: m_txData.AddByte(BCD.ToBCD(7)); break;
            }

            m_txData.AddByte(BCD.ToBCD(dateTime.Day));
            m_txData.AddByte(BCD.ToBCD(dateTime.Month));
            // Only the years since 2000 are sent, as two BCD digits.
            m_txData.AddByte(BCD.ToBCD(dateTime.Year - 2000));
            m_txData.AddByte(0x01);

            return m_dataProtocol.SendAndReceiveMsg(COMMAND_CLOCK, m_txData, m_txData.Count, m_rxData);
        }
                
        /// <summary>
        /// Reads blocks startBlockNo to stopBlockNo in order and appends part of each: the first
        /// from startPoint to its end, middle ones whole, and the last only its first stopPoint - 1
        /// bytes, so callers pass a count plus one. Stops at the first failed read and returns
        /// false; if stopBlockNo is below startBlockNo, nothing is read and true is returned.
        /// </summary>
        private bool ReadAndWriteDataLogBlocksToFile(
            ProgressReporter pr,
            int startBlockNo, int startPoint,
            int stopBlockNo, int stopPoint,
            UPADTemperatureLogFile logFile)
        {
            bool result = true;
            for (ushort i = (ushort)startBlockNo; i <= stopBlockNo && result != false; i++)
            {
                if ((result = ReadDataLogBlock(i)))
                {
                    // A step counts only a block that was read successfully.
                    pr.IncrementStep();

                    if (startBlockNo == stopBlockNo)
                    {
                        // When a single block is read, stopPoint - 1 - startPoint bytes are
                        // written, as from the stop block of several (UPAD_DATA_BLOCK_SIZE + 1
                        // keeps the whole block).
                        logFile.WriteBytes(m_rxData.Bytes, startPoint, stopPoint - 1 - startPoint);
                    }
                    else
                    {
                        if (i == startBlockNo)
                            logFile.WriteBytes(m_rxData.Bytes, startPoint, UPAD_DATA_BLOCK_SIZE - startPoint);
                        else
                            if (i == stopBlockNo)
                                logFile.WriteBytes(m_rxData.Bytes, 0, stopPoint - 1);
                            else
                                logFile.WriteBytes(m_rxData.Bytes, 0, UPAD_DATA_BLOCK_SIZE);
                    }
                }
                else
                {
                    m_log.Error("ReadAndWriteDataLogBlocksToFile", string.Format("Failed to read data log block {0}", i));
                }
            }
            
            return result;
        }

        public bool ReadTemperatureLog(ProgressReporter pr, UPADTemperatureLogFile logFile)
        {
            bool result;
            UPADDataLogBlock0 dataLog0;

            if ((result = ReadDataLogBlock0(out dataLog0)))
            {
                logFile.WriteBytes(dataLog0.Bytes);
                // The temperature log blocks are read only when both date and trip blocks are in
                // use; otherwise the download goes straight on to the clock and the record blocks.
                if (dataLog0.DateBlocksInUse > 0 && dataLog0.TripBlocksInUse > 0) 
                {
                    // Example: LogSize 300 with 2 date and 3 trip blocks gives 300 / 128 + 1 = 3
                    // log blocks and 3 + 1 + 2 + 3 = 9 steps.
                    pr.StepCount = (dataLog0.LogSize / UPAD_DATA_BLOCK_SIZE) + 1 + 1 + dataLog0.DateBlocksInUse + dataLog0.TripBlocksInUse;
                    
                    // Log bytes run from block 1: LogSize 300 ends in block 3 with stopPoint 45,
                    // so 128 + 128 + 44 = 300 bytes are written.
                    result = ReadAndWriteDataLogBlocksToFile(    pr,
                                                                1, 
                                                                0,
                                                                (dataLog0.LogSize / UPAD_DATA_BLOCK_SIZE) + 1,
                                                                (dataLog0.LogSize % UPAD_DATA_BLOCK_SIZE) + 1,
                                                                logFile);
                }
                else
                {
                    pr.StepCount = 1 + dataLog0.DateBlocksInUse + dataLog0.TripBlocksInUse;
                }

                if (result)
                {
                    DateTime shutDownTime;
                    if ((result = ReadDateTime(out shutDownTime)))
                    {
                        // Builds "V1.0 YY/MM/DD HH:MM:SS", exactly 22 characters, the length
                        // passed to WriteString. Seconds are always 00 as read, and a clock reply
                        // that failed to decode gives "V1.0 01/01/01 00:00:00".
                        string shutdownDT = String.Empty;
                        shutdownDT = "V1.0 ";
                        shutdownDT += (shutDownTime.Year % 100).ToString("D2");
                        shutdownDT += "/";
                        shutdownDT += shutDownTime.Month.ToString("D2");
                        shutdownDT += "/";
                        shutdownDT += shutDownTime.Day.ToString("D2");
                        shutdownDT += " ";
                        shutdownDT += shutDownTime.Hour.ToString("D2");
                        shutdownDT += ":";
                        shutdownDT += shutDownTime.Minute.ToString("D2");
                        shutdownDT += ":";
                        shutdownDT += shutDownTime.Second.ToString("D2");
                        logFile.WriteString(shutdownDT, 22);

                        //Read and write date records
                        if ((result = ReadAndWriteDataLogBlocksToFile(    pr,
                                                                        0xD800, 
                                                                        0,
                                                                        0xD800 + dataLog0.DateBlocksInUse - 1,
                                                                        UPAD_DATA_BLOCK_SIZE + 1,
                                                                        logFile)))
                        {
                            //Read and write trip records
                            result = ReadAndWriteDataLogBlocksToFile(    pr,
                                                                        0xE000, 
                                                                        0,
                                                                        0xE000 + dataLog0.TripBlocksInUse - 1,
                                                                        UPAD_DATA_BLOCK_SIZE + 1,
                                                                        logFile);
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// On a good read, decodes block 0 from the receive buffer; the snapshot's constructor
        /// throws if the reply is not 128 bytes.
        /// </summary>
        private bool ReadDataLogBlock0(out UPADDataLogBlock0 block0)
        {
            block0 = null;
            if (ReadDataLogBlock(0))
            {
                block0 = new UPADDataLogBlock0(m_rxData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requests one block by its number followed by two zero bytes, passing the 128-byte block
        /// size to the exchange; the reply sits in m_rxData only until the next command. A failure
        /// is logged with the number in decimal and hex, and false is returned.
        /// </summary>
        private bool ReadDataLogBlock(ushort blockNo)
        {
            m_txData.Clear();
            m_txData.AddUShort(blockNo);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(COMMAND_DATALOG, m_txData, UPAD_DATA_BLOCK_SIZE, m_rxData))
            {
                return true;
            }

            m_log.Warning("ReadDataLogBlock", string.Format("Failed to read data log block {0} (0x{1:X4})", blockNo, blockNo));
            return false;
        }
    }
}
