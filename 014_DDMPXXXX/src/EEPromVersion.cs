/*
 * Wraps a version string whose first two digits give a year, parsed as hexadecimal, so "05" yields
 * 5 and "98" yields 152. Only years 1 to 69 count as Dec2000OrLater; everything else, including 0,
 * counts as BeforeDec2000. Bytes converts the whole string with HexEncoding.
 */
using System;
using System.Text;
using Util;

namespace DDMPXXXX
{
    internal class EEPromVersion
    {
        private readonly string m_bcdValue;
        private readonly int m_year;

        internal EEPromVersion(string bcdValue)
        {
            m_bcdValue = bcdValue;

            // First 2 BCD digits are year.
            m_year = Convert.ToInt32(m_bcdValue.Substring(0, 2), 16);
        }

        public int Year
        {
            get { return m_year; }
        }

        public bool BeforeDec2000
        {
            get { return !Dec2000OrLater; }
        }

        /// <summary>
        /// Beware! There exists a 'Y2K'-scenario for the EEPROM version as well.
        /// </summary>
        public bool Dec2000OrLater
        {
            get { return (Year > 0) && (Year < 70); }
        }

        public byte[] Bytes
        {
            get { int length; return HexEncoding.GetBytes(m_bcdValue, out length); }
        }

        public override string ToString()
        {
            return m_bcdValue;
        }
    }
}
