/*
 * Base for device log files. The constructor derives a file name from the device id and creates
 * the file in the log directory. Subclasses fill Header and call WriteHeaderToFile to write its
 * 256 bytes first, then append data with the Write methods. WriteString and TempToOffsettetBytes
 * turn strings and temperatures into the fixed-width byte forms the file uses. Dispose closes the
 * file and deletes it unless SetValid was called, so only files marked complete survive.
 */
using System;
using System.IO;
using System.Text;

namespace DDCore {
    public abstract class DeviceLogFile : IDisposable {
        /// <summary>
        /// Defines the kind of values written to the device log file.
        /// </summary>
        /// <seealso cref="DeviceLogFile.TempToOffsettetBytes"/>
        public enum ValueStates { Valid, Error, OutOfRange };

        /// <summary>
        /// Shared by all instances and written into every header as a 24-byte field, which is why
        /// the setter limits the length.
        /// </summary>
        private static String m_logManIINameAndVersion = "LogMan II v. ?.?";

        private readonly String m_id;
        private readonly String m_fileName;
        private readonly String m_filePathAndName;

        private readonly BinaryWriter m_bw;
        private readonly DeviceLogFileHeader m_header;
        private readonly Util.Log m_log;

        private bool m_valid;

        /// <summary>
        /// The id is trimmed and must then be at least 10 characters. Its first 7 characters become
        /// the name and the next 3 the extension; e.g. prefix 'X' and id "ABCDEFGHIJ" give
        /// "XABCDEFG.HIJ". An existing file of that name is overwritten.
        /// </summary>
        protected DeviceLogFile(char prefix, string id, byte logType, byte manufacturingCode, bool selveZaCorrFactorMode) {
            if (id == null) {
                throw new ArgumentNullException("id");
            }

            id = id.Trim();
            if (id.Length < 10) {
                throw new ArgumentOutOfRangeException("id", "Id must be at least 10 characters long");
            }
            this.m_id = id;

            this.m_fileName = String.Format("{0}{1}.{2}", prefix, this.m_id.Substring(0, 7), this.m_id.Substring(7, 3));
            this.m_filePathAndName = String.Format("{0}\\{1}", Util.Directories.LogFilesPath, this.m_fileName);
            this.m_bw = new BinaryWriter(new FileStream(this.m_filePathAndName, FileMode.Create));

            this.m_header = new DeviceLogFileHeader(this.m_id, logType, manufacturingCode, selveZaCorrFactorMode);

            this.m_log = Util.LogManager.GetLogger(GetType());
        }

        protected DeviceLogFile(char prefix, string id, byte logType, byte manufacturingCode)
            : this(prefix, id, logType, manufacturingCode, false) {
        }

        public static String LogManIINameAndVersion {
            get { 
                if(DeviceLogFile.m_logManIINameAndVersion == null) { 
                    throw new ArgumentNullException("LogManIINameAndVersion", "Must be set by the main LogMan II assembly (exe)");
                } else {
                    return DeviceLogFile.m_logManIINameAndVersion;
                }
            }

            set {
                if (value == null) { 
                    throw new ArgumentNullException("value");
                }

                if(value.Length > 24) {
                    throw new ArgumentOutOfRangeException("value", "Max length for LogManIINameAndVersion is 24 characters");
                }

                DeviceLogFile.m_logManIINameAndVersion = value;
            }
        }

        public string ID {
            get { return this.m_id; }
        }

        /// <summary>
        /// Pads to 11 characters with '?', the width of the header's id field; a 10-character id
        /// gets one '?', and longer ids are returned unchanged.
        /// </summary>
        public string SafeID {
            get { return this.m_id.PadRight(11, '?'); }
        }

        public string FileName {
            get { return this.m_fileName; }
        }

        /// <summary>
        /// Returns the header of the device log file. This property is protected to allow only the deriving classes to modify the header.
        /// </summary>
        protected DeviceLogFileHeader Header {
            get { return this.m_header; }
        }

        /// <summary>
        /// Must be called once the file is complete; otherwise Dispose deletes the file.
        /// </summary>
        public void SetValid() {
            this.m_valid = true;
        }

        public void WriteByte(Byte value) {
            this.m_bw.Write(value);
        }

        public void WriteBytes(Byte[] value) {
            this.m_bw.Write(value);
        }

        public void WriteBytes(Byte[] value, Int32 offset, Int32 count) {
            this.m_bw.Write(value, offset, count);
        }

        public void WriteString(String value, Int32 totalLength) {
            WriteString(value, totalLength, totalLength);
        }

        /// <summary>
        /// Writes exactly totalLength bytes: the ASCII bytes of value, cut to maxValueLength if
        /// longer, followed by zero padding. E.g. "ABC" with 5 and 8 writes 41 42 43 and five
        /// zeros, while "ABCDEFG" with 5 and 8 writes ABCDE and three zeros. The encoding turns
        /// non-ASCII characters into '?', and a null value throws from GetBytes before the length
        /// checks run.
        /// </summary>
        public void WriteString(String value, Int32 maxValueLength, Int32 totalLength) {
            Byte[] valueInBytes = Encoding.ASCII.GetBytes(value); 

            if (maxValueLength < 0) {
                throw new ArgumentOutOfRangeException("maxValueLength", "maxValueLength must be >= 0");
            }
            if (totalLength < 0) {
                throw new ArgumentOutOfRangeException("totalLength", "totalLength must be >= 0");
            }
            if (maxValueLength > totalLength) {
                throw new ArgumentOutOfRangeException("maxValueLength", String.Format("maxValueLength={0} must be <= totalLength={1}", maxValueLength, totalLength));
            }

            if (valueInBytes.Length <= maxValueLength) {
                this.m_bw.Write(valueInBytes);
                for (Int32 i = 0; i < totalLength - valueInBytes.Length; i++) {
                    this.m_bw.Write((Byte)0x00);
                }
            } else {
                for (int i = 0; i < totalLength; i++) {
                    if (i < maxValueLength) {
                        this.m_bw.Write(valueInBytes[i]);
                    } else {
                        this.m_bw.Write((Byte)0x00);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a temperature value to 2 bytes and writes them to <code>buffer</code> starting at <code>startIndex</code>.
        /// </summary>
        /// <seealso cref="DeviceLogFile.ValueStates"/>
        public Boolean TempToOffsettetBytes(ValueStates valid, Single value, Boolean littleEndian, Byte[] buffer, Int32 startIndex) {
            // Returns false without writing if the two bytes starting at startIndex do not fit in
            // buffer.
            if (startIndex < 0 || startIndex > buffer.Length - 2) {
                return false;
            }

            // Error and NaN both encode as FF FF; OutOfRange, and valid temperatures outside
            // -100..100, encode as FE FE.
            if (valid != ValueStates.Valid) {
                if (valid == ValueStates.Error) {
                    buffer[startIndex + 0] = 0xff;
                    buffer[startIndex + 1] = 0xff;
                } else {
                    buffer[startIndex + 0] = 0xfe;
                    buffer[startIndex + 1] = 0xfe;
                }
                return true;
            }

            if (Single.IsNaN(value)) {
                buffer[startIndex + 0] = 0xff;
                buffer[startIndex + 1] = 0xff;
                return true;
            }

            if (value < -100f || value > 100f) {
                buffer[startIndex + 0] = 0xfe;
                buffer[startIndex + 1] = 0xfe;
                return true;
            } else {
                // Valid values are stored in hundredths of a degree plus 11000, so -100..100 maps
                // to 1000..21000; e.g. 20.5 gives 2050 + 11000 = 13050 = 0x32FA, written FA 32
                // when littleEndian is true.
                short val = (short)System.Math.Round(value * 100.0f, 0);

                val += 11000;

                // GetBytes uses the machine's byte order, so the bytes are swapped first when
                // littleEndian asks for the other order.
                if (BitConverter.IsLittleEndian == littleEndian) {
                    Byte[] tval = BitConverter.GetBytes(val);
                    if (tval.Length != 2) {
                        return false;
                    }
                    buffer[startIndex + 0] = tval[0];
                    buffer[startIndex + 1] = tval[1];
                } else {
                    UInt16 swapedVal = (UInt16)val;
                    swapedVal = (UInt16)(((swapedVal & 0xff00) >> 8) | ((swapedVal & 0x00ff) << 8));
                    Byte[] tval = BitConverter.GetBytes(swapedVal);
                    if (tval.Length != 2) {
                        return false;
                    }
                    buffer[startIndex + 0] = tval[0];
                    buffer[startIndex + 1] = tval[1];
                }
                return true;
            } // |if ..
        }

        /// <summary>
        /// Writes the header to the file. Should only be called before anything else has been written to the file! 
        /// </summary>
        protected Boolean WriteHeaderToFile() {
            // Succeeds only when nothing has been written yet and the header produces exactly 256
            // bytes; any other outcome is logged and returns false.
            if (this.m_bw.BaseStream.Position == 0) {
                if (this.m_header.WriteToFile(this)) {
                    if (this.m_bw.BaseStream.Position == 256) {
                        return true;
                    } else {
                        this.m_log.Catastrophic("WriteHeaderToFile", "Header NOT 256 bytes long!");
                    }
                } else {
                    this.m_log.Error("WriteHeaderToFile", "Failed to write header!");
                }
            } else {
                this.m_log.Catastrophic("WriteHeaderToFile", "Stream NOT at the beginning!");
            }

            return false;
        }

        public void Dispose() {
            this.m_bw.Close();
            if (!this.m_valid) {
                new FileInfo(this.m_filePathAndName).Delete();
            }
        }
    }
}
