/*
 * Holds the header fields of a device log file. The owning file's subclass sets them through the
 * Set methods, and WriteToFile serializes them into the first 256 bytes of the file when
 * DeviceLogFile.WriteHeaderToFile calls it. The layout in bytes is: id 11, read date 5, trip start
 * 5, text 74, version 7, program name 24, correction factors 3, manufacturing code 1, log type 1
 * and extra info 125. Unset fields are written as zeros or fixed defaults so the total size does
 * not change.
 */
using System;
using System.Text;
using Util;
using Interfaces;

namespace DDCore {
    public sealed class DeviceLogFileHeader {
        private readonly String m_id;
        private readonly byte m_logType;
        private readonly byte m_manufacturingCode;
        private readonly Boolean m_selveZaCorrFactorMode;

        /// <summary>
        /// MinValue means unset, and an unset date is written as five zero bytes.
        /// </summary>
        private DateTime m_dateTime = DateTime.MinValue;
        private DateTime m_tripStart = DateTime.MinValue;
        private String m_text;
        private String m_eepromVersion;
        private String m_softwareVersion;
        private String m_portOfLoad;
        private String m_portOfDischarge;
        private String m_reeferUnitComment;
        private Byte[] m_extraInfo;
        private CorrectionFactorInfo m_corrInfo;

        internal DeviceLogFileHeader(String id, byte logType, byte manufacturingCode, Boolean selveZaCorrFactorMode) {
            this.m_id = id;
            this.m_logType = logType;
            this.m_manufacturingCode = manufacturingCode;
            this.m_selveZaCorrFactorMode = selveZaCorrFactorMode;
        }

        public void SetDateTime(DateTime dateTime) {
            this.m_dateTime = dateTime;
        }

        public void SetTripStart(DateTime tripStart) {
            this.m_tripStart = tripStart;
        }

        public void SetText(String text) {
            this.m_text = text;
        }

        public void SetEEPromVersion(String eepromVersion) {
            this.m_eepromVersion = eepromVersion;
        }

        public void SetSoftwareVersion(String softwareVersion) {
            this.m_softwareVersion = softwareVersion;
        }

        /// <param name="portOfLoad">Accepts UN/LOCODE, 3 capital letters (A..Z)</param>
        /// <param name="portOfDischarge">Accepts UN/LOCODE, 3 capital letters (A..Z)</param>
        public void SetPortOfLoadDischarge(String portOfLoad, String portOfDischarge) {
            this.m_portOfLoad = portOfLoad;
            this.m_portOfDischarge = portOfDischarge;
        }

        public void SetReeferUnitComment(String reeferUnitComment) {
            this.m_reeferUnitComment = reeferUnitComment;
        }

        public void SetCorrectionFactorInfo(CorrectionFactorInfo corrInfo) {
            this.m_corrInfo = corrInfo;
        }

        public void SetExtraInfo(Byte[] extraInfo) {
            this.m_extraInfo = extraInfo;
        }

        /// <summary>
        /// Converts the supplied string to a byte array of 125 bytes and stores it as the extra info, like <see cref="DDCore.DeviceLogFileHeader.SetExtraInfo(byte[])"/>.
        /// </summary>
        /// <param name="extraInfo">A string of not more than 125 characters.</param>
        public void SetExtraInfo(String extraInfo) {
            // Each character is cast to a byte, keeping only its low 8 bits; characters beyond 125
            // are dropped, and shorter strings are padded with zeros.
            this.m_extraInfo = new Byte[125];
            for (int i = 0; i < this.m_extraInfo.Length; i++) {
                if (extraInfo.Length > i) {
                    this.m_extraInfo[i] = (Byte)extraInfo[i];
                } else {
                    this.m_extraInfo[i] = 0x00;
                }
            }
        }

        /// <summary>
        /// Returns true on every path that does not throw; an invalid EEPROM version, or a date
        /// outside the years 2000..2255, throws instead.
        /// </summary>
        internal Boolean WriteToFile(DeviceLogFile logFile) {
            Int32 readBytes;
            
            logFile.WriteString(this.m_id, 11); //Id
            
            // Read date
            if (this.m_dateTime != DateTime.MinValue) {
                // The year is stored as an offset from 2000, e.g. 2014 gives 14; Convert.ToByte
                // throws OverflowException for years before 2000.
                logFile.WriteByte(Convert.ToByte(this.m_dateTime.Year - 2000));
                logFile.WriteByte(Convert.ToByte(this.m_dateTime.Month));
                logFile.WriteByte(Convert.ToByte(this.m_dateTime.Day));
                logFile.WriteByte(Convert.ToByte(this.m_dateTime.Hour));
                logFile.WriteByte(Convert.ToByte(this.m_dateTime.Minute));
            } else {
                logFile.WriteBytes(new Byte[5]);
            }

            // Start Date
            if (this.m_tripStart != DateTime.MinValue) {
                logFile.WriteByte(Convert.ToByte(this.m_tripStart.Year - 2000));
                logFile.WriteByte(Convert.ToByte(this.m_tripStart.Month));
                logFile.WriteByte(Convert.ToByte(this.m_tripStart.Day));
                logFile.WriteByte(Convert.ToByte(this.m_tripStart.Hour));
                logFile.WriteByte(Convert.ToByte(this.m_tripStart.Minute));
            } else {
                logFile.WriteBytes(new Byte[5]);
            }

            // Text (comment)
            if (this.m_text != null) {
                // Explicit text takes precedence; otherwise the field is built from the ports and
                // the reefer unit comment, and WriteString cuts the result to 74 bytes.
                logFile.WriteString(this.m_text, 74);
            } else {
                string txt = string.Empty;
                // Ports are used only when both are exactly 3 characters, e.g. load ABC and
                // discharge DEF give "ABCDEF"; otherwise six NUL characters keep the comment at
                // the same offset.
                if (this.m_portOfLoad != null &&
                    this.m_portOfLoad.Length == 3 &&
                    this.m_portOfDischarge != null &&
                    this.m_portOfDischarge.Length == 3) {

                    txt += this.m_portOfLoad;
                    txt += this.m_portOfDischarge;

                } else {
                    txt += "".PadRight(6, Convert.ToChar(0));
                }
                if (this.m_reeferUnitComment != null) {
                    txt += this.m_reeferUnitComment;
                }
                logFile.WriteString(txt, 74);
            }

            // EEPROM Version or Controller Software Version
            if (this.m_eepromVersion != null) {
                // Accepted only when the conversion reports zero in readBytes and returns exactly
                // 7 bytes; anything else throws.
                Byte[] eepromVBytes = HexEncoding.GetBytes(this.m_eepromVersion, out readBytes);
                if (readBytes == 0 && eepromVBytes.Length == 7) {
                    logFile.WriteBytes(eepromVBytes);
                } else {
                    throw new ArgumentOutOfRangeException("m_eepromVersion", "Must be a 14 character long BCD string");
                }
            } else if (this.m_softwareVersion != null) {
                // Left-padded with NULs to 7 characters and cut to 7 if longer; the padded value
                // is also stored back in the field.
                this.m_softwareVersion = this.m_softwareVersion.PadLeft(7, Convert.ToChar(0));
                logFile.WriteString(this.m_softwareVersion, 7);
            } else {
                logFile.WriteBytes(new Byte[7]);
            }

            logFile.WriteString(DeviceLogFile.LogManIINameAndVersion, 24);

            // Measured factors are written only when all three probes are present; otherwise the
            // defaults are the same "no value" bytes that CorrFactorToByte returns in each mode.
            if (this.m_corrInfo != null &&
                this.m_corrInfo.HasProbe(DeviceProbeNames.SupplyAir) &&
                this.m_corrInfo.HasProbe(DeviceProbeNames.ReturnAir) &&
                this.m_corrInfo.HasProbe(DeviceProbeNames.AmbientAir)) {

                logFile.WriteByte(this.CorrFactorToByte(this.m_corrInfo.GetProbe(DeviceProbeNames.SupplyAir).Value));
                logFile.WriteByte(this.CorrFactorToByte(this.m_corrInfo.GetProbe(DeviceProbeNames.ReturnAir).Value));
                logFile.WriteByte(this.CorrFactorToByte(this.m_corrInfo.GetProbe(DeviceProbeNames.AmbientAir).Value));
            } else {
                if (this.m_selveZaCorrFactorMode) {
                    logFile.WriteBytes(new Byte[] { 0x80, 0x80, 0x80 });
                } else {
                    logFile.WriteBytes(new Byte[] { 0x05, 0x05, 0x05 });
                }
            }
            
            logFile.WriteByte(this.m_manufacturingCode);    //Manufac Code
            logFile.WriteByte(this.m_logType);    //LogType
            
            // Extra info
            if (this.m_extraInfo != null && this.m_extraInfo.Length <= 125) {
                logFile.WriteBytes(this.m_extraInfo, 0, this.m_extraInfo.Length);
                for (int i = 0; i < 125 - this.m_extraInfo.Length; i++) {
                    logFile.WriteByte(0x00);
                }
            } else {
                // Write zeroes to bring total lenght to 256 bytes
                for (int i = 0; i < 125; i++) {
                    logFile.WriteByte(0x00);
                }
            }

            return true;
        }

        /// <summary>
        /// In selveza mode the value is tenths of a degree as a signed byte, e.g. -1.3 gives -13,
        /// which is 0xF3; values outside ±12.7 give 0x80. In the other mode it is tenths offset by
        /// 5, e.g. -0.2 gives 3; values outside -0.5..0.5 give 5.
        /// </summary>
        public byte CorrFactorToByte(Single value) {
            int transValue;
            if (this.m_selveZaCorrFactorMode) {
                // Convert.ToInt32 rounds halves to even, e.g. 0.25 gives 2.5 and then 2, not 3.
                transValue = Convert.ToInt32(value * 10d);
                if (transValue >= -127 && transValue <= 127) {
                    return (byte)transValue;
                }
                return 0x80;
            }

            transValue = Convert.ToInt32(value * 10d) + 5;
            if (transValue >= 0 && transValue <= 10) {
                return Convert.ToByte(transValue);
            }
            return 0x05;
        }
    }
}
