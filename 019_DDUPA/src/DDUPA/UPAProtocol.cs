/*
 * Turns device operations into command frames for UPADDataProtocol and decodes the replies. Every
 * data log read uses command 0x21 with a 4-byte request and a 128-byte reply. Each method clears
 * and refills the shared m_txData, and each exchange replaces m_rxData, so what is needed from
 * m_rxData must be taken before the next call; ReadContainerID and WriteContainerID depend on this
 * order.
 */
using System;
using CommCore;
using Util;

namespace DDUPA
{
	internal class UPAProtocol
	{
		readonly Log m_log;
		readonly UPADDataProtocol m_dataProtocol;
		readonly CommChannelBuffer m_txData;
		readonly CommChannelBuffer m_rxData;

        public UPAProtocol(UPADDataProtocol dataProtocol)
        {
            m_log = LogManager.GetLogger(GetType());
            m_dataProtocol = dataProtocol;
            m_txData = new CommChannelBuffer(256, false);
            m_rxData = new CommChannelBuffer(256, false);
		}

        public bool Initialize(CommChannel channel)
        {
            return m_dataProtocol.Initialize(channel);
        }

        /// <summary>
        /// Reading block 0 serves as the connection check; its pointers are only logged.
        /// </summary>
        public bool Connect()
        {
            UPADataLogBlock0 block0;
            if (ReadDataLogBlock0(out block0))
            {
                m_log.Info("Connect", string.Format("LogSize...............: {0}", block0.LogSize));
                m_log.Info("Connect", string.Format("CurrentHeaderPointer..: {0}", block0.CurrentHeaderPointer));
                m_log.Info("Connect", string.Format("CurrentLocationPointer: {0}", block0.CurrentLocationPointer));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sent with a single attempt. Success needs a 4-byte reply whose second byte is 0x03, the
        /// same value sent in that position.
        /// </summary>
        public bool ChangeBaudRateTo4800()
        {
            // baud rate 4800
            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x03);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(0x74, m_txData, 4, m_rxData, 1))
            {
                if (m_rxData[1] == 0x03)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Needs two exchanges: block 0 gives the header pointer, and the low byte of that pointer
        /// selects the block holding the ID. For example, pointer 0x1234 selects block 0x34 (52).
        /// The 10 characters at offset 32 of that block get a check character from
        /// Validator.ValidContainerID appended, giving 11.
        /// </summary>
        public bool ReadContainerID(out string readContainerID)
        {
            readContainerID = string.Empty;
            UPADataLogBlock0 block0;
            if (ReadDataLogBlock0(out block0))
            {
                ushort offset = (ushort)(block0.CurrentHeaderPointer & 0xFF);
                if (ReadDataLogBlock(offset))
                {
                    readContainerID = m_rxData.GetString(32, 10);
                    char checkChar;
                    Validator.ValidContainerID(readContainerID, out checkChar);
                    readContainerID = readContainerID + Convert.ToString(checkChar);
                    return true;
                }
            }

            return false;
        }

        public bool WriteContainerID(string newContainerID)
        {
            // A full 11-character ID is required even though only the first 10 are sent; the last
            // one is a check character that ReadContainerID recomputes.
            if (newContainerID.Length != 11)
                throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
            // The header block is read first because its 78 header bytes, after the 4 marker bytes
            // and the 10 ID characters, go back into the written block.
            if (ReadContainerIdBuildTextHeader())
            {
                m_txData.Clear();
                m_txData.AddByte(0xFF);
                m_txData.AddByte(0xFF);
                m_txData.AddByte(0xFF);
                m_txData.AddByte(0xFE);
                m_txData.AddString(newContainerID.Substring(0, 10));
                // Must come before the send, because the exchange clears m_rxData.
                m_txData.AddBytes(m_rxData.Bytes, 14, 78);
                byte[] extra = {0, 0, 0};
                m_txData.AddBytes(extra);
                // The block holds 4 + 10 + 78 + 3 = 95 bytes so far; filling positions 95 to 127
                // makes it exactly 128, and that count is also passed as the expected reply
                // length.
                for (int i = 95; i < 128; i++)
                    m_txData.AddByte(170);
                return m_dataProtocol.SendAndReceiveMsg(0x22, m_txData, m_txData.Count, m_rxData);
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the device replies, even if the BCD fields do not form a valid
        /// date; dateTime then stays DateTime.MinValue and only the log shows the problem.
        /// </summary>
        public bool ReadDateTime(out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;

            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(0x17, m_txData, 13, m_rxData))
            {
                try
                {
                    // Fields are BCD, so 0x23 becomes 23; the year byte holds only the last two
                    // digits.
                    int hour = BCD.ToBinary(m_rxData[3]);
                    int minute = BCD.ToBinary(m_rxData[4]);
                    int day = BCD.ToBinary(m_rxData[7]);
                    int month = BCD.ToBinary(m_rxData[8]);
                    int year = BCD.ToBinary(m_rxData[9]) + 2000;

                    dateTime = new DateTime(year, month, day, hour, minute, 0);
                }
                catch (Exception e)
                {
                    m_log.Error("ReadDateTime", "Invalid date / time stored in controller", e);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Seconds are dropped from the caller's value through the ref parameter, so the caller can
        /// compare it with a later read. The request is hour, minute, a zero byte, weekday, day,
        /// month, year minus 2000 and a final 1, 9 bytes in all.
        /// </summary>
        public bool WriteDateTime(ref DateTime dateTime)
        {
            dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour,
                                    dateTime.Minute, 0);
            m_txData.Clear();

            m_txData.AddByte(BCD.ToBCD(dateTime.Hour));
            m_txData.AddByte(BCD.ToBCD(dateTime.Minute));
            m_txData.AddByte(0);
            // Weekday runs from 1 for Sunday to 7 for Saturday, which is DayOfWeek plus one.
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    m_txData.AddByte(BCD.ToBCD(1));
                    break;
                case DayOfWeek.Monday:
                    m_txData.AddByte(BCD.ToBCD(2));
                    break;
                case DayOfWeek.Tuesday:
                    m_txData.AddByte(BCD.ToBCD(3));
                    break;
                case DayOfWeek.Wednesday:
                    m_txData.AddByte(BCD.ToBCD(4));
                    break;
                case DayOfWeek.Thursday:
                    m_txData.AddByte(BCD.ToBCD(5));
                    break;
                case DayOfWeek.Friday:
                    m_txData.AddByte(BCD.ToBCD(6));
                    break;
                case DayOfWeek.Saturday:
                    m_txData.AddByte(BCD.ToBCD(7));
                    break;
            }
            m_txData.AddByte(BCD.ToBCD(dateTime.Day));
            m_txData.AddByte(BCD.ToBCD(dateTime.Month));
            m_txData.AddByte(BCD.ToBCD(dateTime.Year - 2000));
            m_txData.AddByte(1);

            return m_dataProtocol.SendAndReceiveMsg(0x17, m_txData, m_txData.Count, m_rxData);
        }

        /// <summary>
        /// Copies blocks startBlockNo to stopBlockNo into logFile and stops at the first block that
        /// fails to read. Worked with LogSize 300: blocks 1 to 3 with stopPoint 45 give 128 + 128 +
        /// 44 = 300 bytes. With LogSize 256, block 3 is still read but adds 0 bytes.
        /// </summary>
        bool ReadAndWriteDataLogBlocksToFile(ProgressReporter pr, int startBlockNo, int startPoint, int stopBlockNo, 
                                             int stopPoint, UPATemperatureLogFile logFile)
        {
            bool result = true;

            for (ushort i = (ushort)startBlockNo; i <= stopBlockNo && result != false; i++)
            {
                if (result = ReadDataLogBlock(i))
                {
                    pr.IncrementStep();

                    // stopPoint is one past the bytes kept from the stop block (129 keeps the
                    // whole block), in a single block as in the last of several.
                    if (startBlockNo == stopBlockNo)
                    {
                        logFile.WriteBytes(m_rxData.Bytes, startPoint, stopPoint - 1 - startPoint);
                    }
                    else if (i == startBlockNo)
                    {
                        logFile.WriteBytes(m_rxData.Bytes, startPoint, 128 - startPoint);
                    }
                    else if (i == stopBlockNo)
                    {
                        logFile.WriteBytes(m_rxData.Bytes, 0, stopPoint - 1);
                    }
                    else
                    {
                        logFile.WriteBytes(m_rxData.Bytes, 0, 128);
                    }
                }
                else
                {
                    m_log.Error("ReadAndWriteDataLogBlocksToFile", 
                        string.Format("Failed to read data log block {0}", i));
                }
            }

            return result;
        }

        /// <summary>
        /// Block 0 supplies the log size, and the log starts at block 1. The two fixed blocks are
        /// then appended whole, and the first failure ends the transfer with false.
        /// </summary>
        public bool ReadTemperatureLog(ProgressReporter pr, UPATemperatureLogFile logFile)
        {
            bool result = false;

            UPADataLogBlock0 block0;
            if (ReadDataLogBlock0(out block0))
            {
                if (ReadAndWriteDataLogBlocksToFile(pr, 1, 0, (block0.LogSize / 128) + 1, block0.LogSize % 128 + 1,
                                                    logFile))
                {
                    result = true;
                }
                else
                {
                    return false;
                }
                if (result)
                {
                    // getting log block 53248, 57344
                    if ((result = ReadAndWriteDataLogBlocksToFile(pr, 53248, 0, 53248, 129, logFile)))
                        result = ReadAndWriteDataLogBlocksToFile(pr, 57344, 0, 57344, 129, logFile);
                }
            }
            return result;
        }

        bool ReadDataLogBlock0(out UPADataLogBlock0 block0)
        {
            block0 = null;
            if (ReadDataLogBlock(0))
            {
                block0 = new UPADataLogBlock0(m_rxData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same command as ReadDataLogBlock but a fixed payload; the 128-byte reply stays
        /// in m_rxData for WriteContainerID.
        /// </summary>
        bool ReadContainerIdBuildTextHeader()
        {
            m_txData.Clear();
            m_txData.AddBytes(new byte[] { 0, 0x0d, 0, 0 });
            if (m_dataProtocol.SendAndReceiveMsg(0x21, m_txData, 128, m_rxData))
                return true;

            m_log.Warning("ReadContainerIdBuildTextHeader", string.Format("Failed to read controller type"));
            return false;
        }

        /// <summary>
        /// The block number fills the first two payload bytes, followed by two zero bytes; the
        /// 128-byte reply is left in m_rxData.
        /// </summary>
        bool ReadDataLogBlock(ushort blockNo)
        {
            m_txData.Clear();
            m_txData.AddUShort(blockNo);
            m_txData.AddByte(0);
            m_txData.AddByte(0);
            if (m_dataProtocol.SendAndReceiveMsg(0x21, m_txData, 128, m_rxData))
                return true;

            m_log.Warning("ReadDataLogBlock", string.Format("Failed to read data log block {0} (0x{0:X4})", blockNo));
            return false;
        }

	}
}
