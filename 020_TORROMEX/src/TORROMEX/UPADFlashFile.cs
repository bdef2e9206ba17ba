/*
 * Reads memory images from text hex files into in-memory banks and hands them out as fixed-size
 * blocks through enumeration. UPAPlusFlashFile loads a numbered series of files, one 32768-byte
 * bank per file, whose lines are laid out like Intel HEX records. It yields only the 128-byte
 * blocks that hold something other than 0xFF. UPDFlashFile checks and then loads a .B20 and a .M20
 * file, whose lines are laid out like Motorola S-records, into at most 16 banks of 16384 bytes,
 * and yields every 512-byte block of each bank it stored. Each loader fills a work buffer that
 * DataBank copies, so the buffer can be reset for the next bank, while DataBlock only points into
 * a bank's array with an offset and length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Util;
using System.Collections;

namespace TORROMEX
{
    public abstract class UPADFlashFile : IDisposable, System.Collections.Generic.IEnumerable<DataBlock>
    {
        /// <summary>
        /// Non-generic enumeration forwards to the generic GetEnumerator that each subclass
        /// overrides.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region IDisposable Members

        public abstract void Dispose();

        #endregion

        #region IEnumerable<DataBlock> Members

        public abstract IEnumerator<DataBlock> GetEnumerator();

        #endregion
    }

    public class UPAPlusFlashFile : UPADFlashFile
    {
        /// <summary>
        /// A block is 128 bytes, so one 32768-byte bank holds 256 blocks; the block addresses
        /// produced by enumeration count in these units.
        /// </summary>
        private const byte MAX_BLOCK_SIZE = 128;
        private const int BANK_SIZE = 32768;

        /// <summary>
        /// Work fields: the reader of the most recently opened file and the buffer the current bank
        /// is filled in, which is copied out into a DataBank when the file ends.
        /// </summary>
        private FileStream m_file = null;
        private System.IO.StreamReader m_reader = null;
        private List<DataBank> m_dataBanks;
        private byte[] m_data = null;

        public UPAPlusFlashFile(ProgressReporter pr, string filename)
        {
            LoadUPAPlusData(pr, filename);
        }
        
        private void LoadUPAPlusData(ProgressReporter pr, string fileName)
        {
            string file = string.Empty;
            // The part number goes right after the last 'P' in the name, case ignored: for
            // "FWP1.hex" the prefix is "FWP", and "FWP1.hex", "FWP2.hex" and so on up to 9 are
            // loaded until the first missing one. A 'P' only at index 0, or no 'P', throws; if
            // even the first file is missing, no bank is loaded and enumeration yields nothing.
            int i = fileName.ToUpper().LastIndexOf('P');
            string workFileName = string.Empty;
            
            m_dataBanks = new List<DataBank>();

            if(i > 0)
            {
                file = fileName.Substring(0, i + 1);

                for (int j = 1; j < 10; j++)
                {
                    workFileName = string.Format("{0}{1}.hex", file, j);
                    if (File.Exists(workFileName))
                    {
                        // File j becomes part j - 1, so the first file's bank starts at block 0.
                        m_dataBanks.Add(LoadUPAPlusFileData(pr, j - 1, workFileName));
                    }
                    else
                    {
                        break;
                    }
                }
                
                
            }
            else
                throw new Exception("Not a valid filename.");
        }

        private DataBank LoadUPAPlusFileData(ProgressReporter pr, int partNumber, string workFileName)
        {
            string workLine;
            ushort address;
            bool done = false;
            int progressCounter = 0;

            // The bank address counts 128-byte blocks: each part's 32768 bytes are 256 blocks, so
            // part 2 starts at block 512.
            address = (ushort)(partNumber * 256);
            
            // A new buffer per file; DataBank copies it, so banks already stored are not touched
            // by the next file.
            m_data = new byte[BANK_SIZE];
            m_file = new FileStream(workFileName, FileMode.Open, FileAccess.Read);
            m_reader = new StreamReader(m_file);

            pr.SetMessage("Initializing flash data...");

            // Bytes that no data record sets keep 0xFF, the value GetEnumerator treats as empty.
            for (int i = 0; i < BANK_SIZE; i++)
            {
                m_data[i] = 255;
            }
            
            pr.SetMessage("Verifying flash files");
            // Reads until an end record (type 1); running out of lines before it throws. Lines
            // that decode to fewer than 5 bytes are passed over.
            while (!done)
            {
                workLine = m_reader.ReadLine();
                if (workLine == null)
                {
                    throw new Exception("EOF not found in flash file.");
                }
                else
                {
                    byte[] byteLine = LineToByteArray(workLine);
                    if (byteLine.Length >= 5)
                    {
                        // Decoded layout: byte 0 is the data length, bytes 1 and 2 the address,
                        // byte 3 the record type, and data starts at byte 4.
                        byte byteCount = byteLine[0];
                        // The address is stored high byte first; swapping the two bytes lets
                        // BitConverter read it on a little-endian host, so 12 34 gives 0x1234.
                        Array.Reverse(byteLine, 1, 2);
                        ushort addressOffset = BitConverter.ToUInt16(byteLine, 1);
                        byte recordType = byteLine[3];

                        if (recordType == 0)
                        {
                            // Rejects records whose data runs past the decoded line or past the
                            // bank end, for example 16 bytes at offset 32760, before any byte is
                            // written.
                            if (byteLine.Length < 4 + byteCount || addressOffset + byteCount > BANK_SIZE)
                            {
                                throw new Exception("Data record out of range in flash file.");
                            }

                            for (int i = 0; i < byteCount; i++)
                            {
                                m_data[addressOffset + i] = byteLine[4 + i];
                            }
                        }
                        else if (recordType == 1)
                        {
                            done = true;
                        }
                        else
                        {
                            throw new Exception(string.Format("Recordtype {0} is not accepted", recordType));
                        }
                    }
                }

                // Progress is reported on the first line and on every 100th line after it.
                if ((progressCounter++ % 100) == 0)
                {
                    pr.IndicateProgress();
                }
            }

            m_reader.Close();

            return new DataBank(address, m_data);
        }

        /// <summary>
        /// Skips the first character, the record start mark, and turns each following pair of hex
        /// digits into a byte, so ":10" gives one byte 0x10. An odd number of digits throws, and so
        /// does an empty line, whose length of -1 fails the same check.
        /// </summary>
        private static byte[] LineToByteArray(string line)
        {
            int lineLenght = line.Length - 1;
            byte[] byteArray = new byte[lineLenght / 2];
            
            if (lineLenght % 2 != 0)
            {
                throw new ArgumentOutOfRangeException("line", "(length % 2) != 0");
            }

            for (int i = 0; i < lineLenght; i += 2)
            {
                byteArray[i / 2] = Convert.ToByte(line.Substring(i + 1, 2), 16);
            }

            return byteArray;
        }

        /// <summary>
        /// Determines whether the specified data contains only the specified value
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the specified data contains only; otherwise, <c>false</c>.
        /// </returns>
        private bool ContainsOnly(byte[] data, int offset, int length, byte value)
        {
            // The caller keeps offset plus length inside the array; GetEnumerator's 128-byte steps
            // divide the bank size exactly.
            for (int i = offset; i < offset + length; i++)
            {
                if (data[i] != value)
                    return false;
            }

            return true;
        }

        #region IEnumerable Members_UPAPlus

        /// <summary>
        /// Runs lazily as an iterator, so no bank is scanned until enumeration starts; enumerating
        /// after Dispose fails because the bank list is then null.
        /// </summary>
        public override IEnumerator<DataBlock> GetEnumerator()
        {
            ushort sectorAddress = 0;
            int curentDataIndex = 0;

            foreach(DataBank dataBank in m_dataBanks)
            {
                for (int i = 0; i < BANK_SIZE; i = i + MAX_BLOCK_SIZE)
                {
                    curentDataIndex = i;

                    if (!ContainsOnly(dataBank.m_data, curentDataIndex, MAX_BLOCK_SIZE, 255))
                    {
                        // Block address is the block index in the bank plus the bank's start
                        // block: offset 384 in the bank starting at 256 gives 3 + 256 = 259.
                        sectorAddress = (ushort)(curentDataIndex / MAX_BLOCK_SIZE + dataBank.m_bankAddress);
                        // The block shares the bank's array instead of copying its 128 bytes.
                        DataBlock dataBlock = new DataBlock(sectorAddress, curentDataIndex, dataBank.m_data, MAX_BLOCK_SIZE);
                        yield return dataBlock;
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Drops the bank data and closes the reader of the last file opened, which loading has
        /// already closed once.
        /// </summary>
        public override void Dispose()
        {
            m_data = null;
            m_dataBanks = null;
            m_reader.Close();
        }

        #endregion
    }

    /// <summary>
    /// Describes one block to send as the whole bank array plus the offset and length of its slice.
    /// The first constructor sets a linear block address and leaves page and block at 0; the second
    /// sets page and block and leaves the address at 0.
    /// </summary>
    public class DataBlock
    {
        public readonly UInt16 m_address;
        public readonly byte m_page;
        public readonly byte m_block;
        public readonly int m_offsetIndex;
        public readonly byte[] m_data;
        public readonly int m_length;

        public DataBlock(UInt16 address, int offsetIndex, byte[] data, int length)
        {
            m_address = address;
            m_offsetIndex = offsetIndex;
            m_data = data;
            m_length = length;
        }

        public DataBlock(byte page, byte block, int offsetIndex, byte[] data, int length)
        {
            m_page = page;
            m_block = block;
            m_offsetIndex = offsetIndex;
            m_data = data;
            m_length = length;
        }
    }

    /// <summary>
    /// Takes its own copy of the data, which lets the loaders clear and refill their work buffer
    /// after storing a bank.
    /// </summary>
    public class DataBank
    {
        public readonly UInt32 m_bankAddress;
        public readonly byte[] m_data;
        
        public DataBank(UInt32 bankAddress, byte[] data)
        {
            m_bankAddress = bankAddress;
            m_data = new byte[data.Length];
            Array.Copy(data, m_data, data.Length);
        }
    }

    public class UPDFlashFile : UPADFlashFile
    {
        /// <summary>
        /// Sixteen banks of 16384 bytes span addresses 0 to 262143; records beyond that are
        /// rejected while loading.
        /// </summary>
        private const ushort MAX_BLOCK_SIZE = 512;
        private const int BANK_SIZE = 16384;
        private const byte MAX_DATA_BANKS = 16;

        private FileStream m_file = null;
        private System.IO.StreamReader m_reader = null;
        /// <summary>
        /// Indexed by bank number; banks that no file fills stay null and are skipped when
        /// enumerating.
        /// </summary>
        private DataBank[] m_dataBanks;
        private byte[] m_data = null;

        public UPDFlashFile(ProgressReporter pr, string filename)
        {
            LoadUPDData(pr, filename);
        }

        private void LoadUPDData(ProgressReporter pr, string fileName)
        {
            string workFileName;
            // The base name is everything before the last dot, so "img.M20" and "img.B20" are both
            // found from either name. A name with no dot, or a dot only at index 0, loads nothing
            // and does not throw.
            int i = fileName.LastIndexOf('.');

            m_dataBanks = new DataBank[MAX_DATA_BANKS];

            if(i > 0)
            {
                string file = fileName.Substring(0, i);

                string fileM20 = string.Format("{0}.M20", file);
                string fileB20 = string.Format("{0}.B20", file);

                // Both files must pass before either is loaded. The .B20 file is loaded first, so
                // any bank that the .M20 file also stores is replaced by the .M20 copy.
                if (VerifyFile(pr, fileM20) && VerifyFile(pr, fileB20))
                {
                    
                    this.LoadUPDFileData(pr, fileB20);
                    this.LoadUPDFileData(pr, fileM20);
                }
                else
                    throw new ArgumentException(".M20 or .B20 file missing or invalid.", "fileName");
            }
        }

        /// <summary>
        /// A missing file gives false, while an empty file throws; otherwise the first line,
        /// trimmed and upper-cased, must start with "29C020". The reader is closed before the
        /// check, and loading opens the file again.
        /// </summary>
        private bool VerifyFile(ProgressReporter pr, string fileName)
        {
            string workLine = string.Empty;
            if (File.Exists(fileName))
            {
                m_file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                m_reader = new StreamReader(m_file);
                workLine = m_reader.ReadLine();

                m_reader.Close();

                if (workLine == null)
                {
                    throw new Exception("EOF not found in flash file.");
                }
                else
                {
                    workLine = workLine.Trim().ToUpper();
                    if (workLine.StartsWith("29C020"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void ClearDataBuffer()
        {
            for (int i = 0; i < BANK_SIZE; i++)
            {
                m_data[i] = 255;
            }
        }

        private void LoadUPDFileData(ProgressReporter pr, string workFileName)
        {
            byte bankNumber = 0;
            string workLine;
            bool done = false;
            int i;
            int progressCounter = 0;
            bool bankHasData = false;

            // Each file starts with bank 0 selected and a buffer filled with 0xFF.
            m_data = new byte[BANK_SIZE];
            m_file = new FileStream(workFileName, FileMode.Open, FileAccess.Read);
            m_reader = new StreamReader(m_file);
            ClearDataBuffer();

            // The first four lines are skipped unread, the line VerifyFile checked among them.
            for (i = 0; i < 4; i++)
            {
                m_reader.ReadLine();
            }

            pr.SetMessage("Verifying flash files");
            while (!done)
            {
                workLine = m_reader.ReadLine();
                if (workLine == null)
                {
                    throw new Exception("EOF not found in flash file.");
                }
                else
                {
                    byte[] byteLine = LineToByteArray(workLine);
                    if (byteLine.Length >= 5)
                    {
                        // After decoding, byte 0 is the record type and byte 1 the count of
                        // address, data and checksum bytes.
                        byte byteCount = byteLine[1];
                        uint addressOffset = 0;
                        byte recordType = byteLine[0];  

                        // Type 0 records are accepted and ignored.
                        if (recordType == 0)
                        {
                        }
                        else if (recordType == 2)
                        {
                            // Reverses the three high-byte-first address bytes, then reads four
                            // bytes and masks off the fourth, which is the first data byte:
                            // address bytes 01 40 00 give 0x014000 = 81920, bank 5 at offset 0.
                            Array.Reverse(byteLine, 2, 3);
                            addressOffset = BitConverter.ToUInt32(byteLine, 2) & 0xFFFFFF;

                            // The count includes three address bytes and one checksum byte, so
                            // count minus 4 is the data length; the line must carry that much
                            // data, and the record must fall in a bank below 16 and stay inside
                            // that bank.
                            if (byteCount < 4 ||
                                byteLine.Length < 5 + (byteCount - 4) ||
                                (addressOffset / BANK_SIZE) >= MAX_DATA_BANKS ||
                                (addressOffset % BANK_SIZE) + (byteCount - 4) > BANK_SIZE)
                            {
                                throw new Exception("Data record out of range in flash file.");
                            }

                            byteCount -= 4;

                            // A record at a bank boundary stores the current buffer, if it holds
                            // data, as the previous bank and then starts a fresh bank. Records must
                            // therefore arrive in address order, beginning at each bank's start.
                            if ((addressOffset % BANK_SIZE) == 0)
                            {
                                if (bankHasData)
                                {
                                    m_dataBanks[bankNumber] = new DataBank(
                                        (uint)(bankNumber * BANK_SIZE),
                                        m_data);
                                }
                                bankNumber = (byte)(addressOffset / BANK_SIZE);
                                ClearDataBuffer();
                                bankHasData = false;
                            }

                            // Data starts at byte 5, after the type, the count and the three
                            // address bytes.
                            for (int n = 0; n < byteCount; n++)
                            {
                                m_data[(addressOffset % BANK_SIZE) + n] = byteLine[5 + n];
                            }
                            bankHasData = true;
 
                        }
                        else if (recordType == 8)
                        {    
                            // The end record (type 8) stores the current buffer even when no
                            // record filled it, so a file with no data records stores bank 0 as
                            // all 0xFF.
                            m_dataBanks[bankNumber] = new DataBank(
                                (uint)(bankNumber * BANK_SIZE),
                                m_data);
                            bankNumber = 0;
                            ClearDataBuffer();
                            done = true;
                        }
                        else
                        {
                            throw new Exception(string.Format("Recordtype {0} is not accepted", recordType));
                        }
                    }
                }

                //Update progress
                if ((progressCounter++ % 1000) == 0)
                {
                    pr.IndicateProgress();
                }
            }

            m_reader.Close();

            return;
        }

        /// <summary>
        /// Swaps the leading record mark for '0', so the type digit becomes a whole byte: "S214"
        /// gives 0x02 and 0x14. Every remaining character is read as hex; an odd total throws, and
        /// an empty line throws in Substring.
        /// </summary>
        private static byte[] LineToByteArray(string line)
        {
            line = '0' + line.Substring(1, line.Length - 1);
            int lineLenght = line.Length;
            byte[] byteArray = new byte[lineLenght / 2];

            if (lineLenght % 2 != 0)
            {
                throw new ArgumentOutOfRangeException("line", "(length % 2) != 0");
            }

            for (int i = 0; i < lineLenght; i += 2)
            {
                byteArray[i / 2] = Convert.ToByte(line.Substring(i, 2), 16);
            }

            return byteArray;
        }

        #region IEnumerable Members_UPD

        /// <summary>
        /// Yields every 512-byte block of each stored bank, in bank order, including blocks that
        /// are all 0xFF.
        /// </summary>
        public override IEnumerator<DataBlock> GetEnumerator()
        {
            byte currentSector = 0;
            byte currentBlock = 0;
            int i = 0;

            foreach (DataBank dataBank in m_dataBanks)
            {
                if (dataBank != null)
                {
                    for (i = 0; i < BANK_SIZE; i = i + MAX_BLOCK_SIZE)
                    {
                        // Page numbers start at 1: the bank at 32768 is page 3, and offset 1024 in
                        // it is block 2.
                        currentSector = (byte)((dataBank.m_bankAddress / BANK_SIZE) + 1);
                        currentBlock = (byte)(i / MAX_BLOCK_SIZE);

                        DataBlock dataBlock = new DataBlock(currentSector, currentBlock, i, dataBank.m_data, MAX_BLOCK_SIZE);
                        yield return dataBlock;
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Drops the bank array and the buffer and closes the last reader; enumerating afterwards
        /// fails on the null array.
        /// </summary>
        public override void Dispose()
        {
            m_data = null;
            m_dataBanks = null;
            m_reader.Close();
        }

        #endregion
    }
    
    /// <summary>
    /// Members without values follow on from the one before, so UPD is 1 and UnknownOrBootLoadMode
    /// is 2.
    /// </summary>
    enum UPADControllerType
    {
        UPAPlus = 0,
        UPD,
        UnknownOrBootLoadMode
    }
}
