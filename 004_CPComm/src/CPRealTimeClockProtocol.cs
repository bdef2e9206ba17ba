/*
 * Reads and sets a controller's real-time clock through a functionality protocol with data format
 * 0x82. Reading sends command 0x02 with a single zero parameter and decodes six BCD fields from
 * the reply into a DateTime. Writing packs the date and time as BCD, adds a weekday number and two
 * fixed bytes, and waits for an acknowledgement of command 0x01. Both methods reuse the same tx
 * and rx buffers.
 */
using CommCore;
using System;
using System.Linq;
using Util;

namespace CPComm
{
	public sealed class CPRealTimeClockProtocol
	{
		readonly Log m_log;
		readonly CPDataFormatFunctionalityCmdProtocol m_funcRTC;
		readonly CommChannelBuffer m_txData;
		readonly CommChannelBuffer m_rxData;

		public CPRealTimeClockProtocol(CP2P cp2p)
		{
			m_log = LogManager.GetLogger(GetType());

			// RealTimeClock Functionality (HW RevE2), Format 130 (0x82)
			m_funcRTC = new CPDataFormatFunctionalityCmdProtocol(cp2p, 0x82, 24);
			m_txData = new CommChannelBuffer(20, true);
			m_rxData = new CommChannelBuffer(20, true);
		}

		public bool ReadRealTimeClock(out DateTime rtc)
		{
			// MinValue is what rtc holds whenever no valid time could be decoded, including the
			// case where the method still returns true.
			rtc = DateTime.MinValue;

			m_txData.Clear();
			m_txData.AddByte(0);	// param = 0
			if (m_funcRTC.SendAndReceiveMsg(0x02, 0x00, m_txData, m_rxData, 1000))
			{
				// Fewer than six payload bytes is logged as an error and reported as failure; any
				// bytes after the sixth are ignored.
				if (m_rxData.Count >= 6)
				{
					// The year field holds only the offset from 2000, so a decoded 7 becomes year
					// 2007.
					const int baseYear = 2000;
					try
					{
						int year = m_rxData.GetBCDByte(0) + baseYear;
						int month = m_rxData.GetBCDByte(1);
						int day = m_rxData.GetBCDByte(2);
						int hour = m_rxData.GetBCDByte(3);
						int minute = m_rxData.GetBCDByte(4);
						int second = m_rxData.GetBCDByte(5);

						// DateTime throws for out-of-range fields such as month 0 or April 31; the
						// catch below logs that and leaves rtc at MinValue, and the method still
						// returns true.
						rtc = new DateTime(year, month, day, hour, minute, second);
					}
					catch (Exception ex)
					{
						m_log.Warning("ReadRealTimeClock", "RTC stored in controller NOT valid", ex);
					}
					return true;
				}
				else
				{
					m_log.Error("ReadRealTimeClock", String.Format("Unexpected number of bytes returned from real time clock readout: {0}", m_rxData.Count));
				}
			}

			return false;
		}

		public bool WriteRealTimeClock(DateTime newRTC)
		{
			m_txData.Clear();
			// Year - 2000
			m_txData.AddBCDByte(newRTC.Year - 2000);

			// Month
			m_txData.AddBCDByte(newRTC.Month);

			// Day
			m_txData.AddBCDByte(newRTC.Day);

			// Hour
			m_txData.AddBCDByte(newRTC.Hour);

			// Minute
			m_txData.AddBCDByte(newRTC.Minute);

			// Second
			m_txData.AddBCDByte(newRTC.Second);

			// Day of week
			switch (newRTC.DayOfWeek)
			{
			// DateTime numbers Sunday as 0, but the device gets Monday=1 through Sunday=7, so the
			// weekday is mapped case by case rather than cast.
			case DayOfWeek.Monday:
				m_txData.AddByte(0x01);
				break;
			case DayOfWeek.Tuesday:
				m_txData.AddByte(0x02);
				break;
			case DayOfWeek.Wednesday:
				m_txData.AddByte(0x03);
				break;
			case DayOfWeek.Thursday:
				m_txData.AddByte(0x04);
				break;
			case DayOfWeek.Friday:
				m_txData.AddByte(0x05);
				break;
			case DayOfWeek.Saturday:
				m_txData.AddByte(0x06);
				break;
			case DayOfWeek.Sunday:
				m_txData.AddByte(0x07);
				break;
			}

			// Default daily start date
			m_txData.AddByte(4);

			// Default start hour for daily operations
			m_txData.AddByte(10);

			// The payload is nine bytes: six BCD date and time fields, the weekday and the two
			// fixed bytes. A missing or failed acknowledgement within one second returns false.
			return m_funcRTC.SendAndReceiveAck(0x01, m_txData, 1000);
		}
	}
}
