/*
 * Talks to a controller through CP2P protocol objects and loads flash images from disk.
 * SGPlusProtocol reads and writes identity strings, the clock, the event log, hour-meter timers,
 * fuel settings, option flags and the raw settings block. Each call clears one shared transmit
 * buffer, fills it with a sub-command and fields, and sends it through a functionality-command
 * protocol. It then checks the first reply byte and reads fields at fixed offsets. Multi-step
 * reads pause between requests. SGPlusFlashFile parses the Intel HEX records that follow its
 * header into a 0xff-filled image, sums that image, and cuts it into data blocks of at most 128
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Util;
using CPComm;
using CommCore;

namespace SolvaBex
{
	#region SGPlusProtocol

	/// <summary>
	/// Every method returns false on a failed exchange or unexpected reply and usually logs why.
	/// The methods share one transmit buffer and one receive buffer, so two of them must not run at
	/// the same time on one instance.
	/// </summary>
	internal class SGPlusProtocol
	{
		/// <summary>
		/// Pause between back-to-back requests. At 100 ms it is longer than the 62.5 ms per message
		/// that the in-code notes give as the device's limit.
		/// </summary>
		private const int GiveSGPlusAChanceMs = 100;
		/// <summary>
		/// Timeout passed to every send-and-receive call in this class.
		/// </summary>
		private const int ResponseTimeoutMs = 1000;

		private readonly Log m_log;
		private readonly CPSystemProtocol m_cpSystemProtocol;
		private readonly CPRealTimeClockProtocol m_cpRealTimeProtocol;
		private readonly CPDataFormatFunctionalityCmdProtocol m_funcSG;
		private readonly CPDataFormatFunctionalityCmdProtocol m_funcEventLog;
		/// <summary>
		/// Request payload built by each method. Every public sender clears it first, so nothing
		/// carries over from an earlier call.
		/// </summary>
		private readonly CommChannelBuffer m_txData;
		private readonly CommChannelBuffer m_rxData;

		// Event log command codes
		private const byte CMD_GET_EVENT_LOG = 2;
		private const byte CMD_RECIEVE_EVENT_LOG = 3;
		/// <summary>
		/// These two values go into the payload byte. The command byte itself is CMD_GET_EVENT_LOG.
		/// </summary>
		private const byte EVENT_GET_EVENT_LOG = 9;
		private const byte EVENT_GET_NEXT_EVENT_LOG = 165;

		// SG Plus Timer commands
		private const byte CMD_GET_SETTINGS = 224;
		/// <summary>
		/// Used as both the request and the expected reply command for the sub-command exchanges.
		/// Those exchanges tell their replies apart by the first reply byte, which in every case
		/// here is one more than the sub-command sent (0x0A gets 0x0B, 0x08 gets 0x09, 0x0C gets
		/// 0x0D).
		/// </summary>
		private const byte CMD_SET_SETTINGS = 240;
		private const byte CMD_REQ_SETTINGS = 225;
		private const byte CMD_GET_TIMER = 0;
		private const byte CMD_REQ_TIMER = 1;
		private const byte CMD_CLR_TIMER = 3;

		// SG Plus Timers
		internal const byte TIMER_NO_RUN_HOURS = 0;
		/// <summary>
		/// ReadTimer and ClearTimer accept any of these numbers, but the methods in this class only
		/// ever pass meters one and two.
		/// </summary>
		internal const byte TIMER_NO_HOUR_METER_ONE = 1;
		internal const byte TIMER_NO_HOUR_METER_TWO = 2;
		internal const byte TIMER_NO_ENGINE_OFF_HOURS = 3;
		internal const byte TIMER_NO_RUN_HOURS_50HZ = 6;
		internal const byte TIMER_NO_RUN_HOURS_60HZ = 7;

		public SGPlusProtocol(CP2P cp2p)
		{
			m_log = LogManager.GetLogger(GetType());

			// Both protocol objects share the same CP2P link as the functionality protocols below.
			this.m_cpSystemProtocol = new CPSystemProtocol(cp2p);
			this.m_cpRealTimeProtocol = new CPRealTimeClockProtocol(cp2p);

			// SG Plus
			this.m_funcSG = new CPDataFormatFunctionalityCmdProtocol(cp2p, 130, 166);
			// Settings and timer traffic goes through m_funcSG and event-log traffic through
			// m_funcEventLog. The two are built with the same first argument and differ only in
			// the second.
			this.m_funcEventLog = new CPDataFormatFunctionalityCmdProtocol(cp2p, 130, 25);

			// Buffers for sending and receiving data
			this.m_txData = new CommChannelBuffer(256, true);
			// Both buffers are 256 bytes, which bounds every payload and reply handled here.
			this.m_rxData = new CommChannelBuffer(256, true);
		}

		/// <summary>
		/// Exposes the system protocol to callers. No method in this class uses it.
		/// </summary>
		public CPSystemProtocol SystemProtocol
		{
			get
			{
				return m_cpSystemProtocol;
			}
		}

		#region GensetID and UnitSerial

		/// <summary>
		/// Returns false and leaves an empty string if the exchange fails. The ID is read from
		/// reply bytes 1 to 11 with surrounding spaces trimmed.
		/// </summary>
		public bool ReadGensetID(out string gensetID)
		{
			gensetID = string.Empty;

			m_txData.Clear();
			m_txData.AddByte(CMD_GET_EVENT_LOG);

			// The single payload byte is 2, the value of CMD_GET_EVENT_LOG, sent here inside a
			// settings request.
			if (m_funcSG.SendAndReceiveMsg(CMD_REQ_SETTINGS, CMD_GET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
			{
				//0-10 Serial Number  (ASCII)
				gensetID = m_rxData.GetString(1, 11).Trim();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The write is confirmed only when the reply's first byte is 0x01, one above the 0
		/// sub-command sent.
		/// </summary>
		public bool WriteGensetID(string gensetID)
		{
			// Pads to the 11-character field, for example "AB" becomes "AB" plus nine spaces.
			// PadRight does not shorten, so longer IDs are sent in full, and a null ID throws
			// before anything is sent.
			gensetID = gensetID.PadRight(11, ' ');

			m_txData.Clear();
			m_txData.AddByte(0);
			//0-10 Serial Number  (ASCII)
			m_txData.AddString(gensetID);

			if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
			{
				if (m_rxData[0] == 0x01)
					return true;
				else
					m_log.Error("WriteGensetID", string.Format("Unexpected sub command received: 0x{0:X2}", m_rxData[0]));
			}
			return false;
		}

		/// <summary>
		/// Unlike ReadGensetID, this sends no payload and does not trim the 10 characters taken
		/// from offset 12.
		/// </summary>
		public bool ReadUnitSerial(out string unitSerial)
		{
			unitSerial = string.Empty;

			if (m_funcSG.SendAndReceiveMsg(CMD_REQ_SETTINGS, CMD_GET_SETTINGS, null, m_rxData, ResponseTimeoutMs))
			{
				//12-21 Unit Serial   (ASCII)
				unitSerial = m_rxData.GetString(12, 10);
				return true;
			}

            m_log.Warning("ReadUnitSerial", "SendAndReceiveMsg FAILED");

			return false;
		}

		/// <summary>
		/// Sub-command 0x04 expects reply 0x05. The serial is sent as given, with no padding or
		/// length check.
		/// </summary>
		public bool WriteUnitSerial(string unitSerial)
		{
			m_txData.Clear();
			m_txData.AddByte(0x04);
			m_txData.AddString(unitSerial);

			if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
			{
				if (m_rxData[0] == 0x05)
					return true;
				else
					m_log.Error("WriteUnitSerial", string.Format("Unexpected sub command received: 0x{0:X2}", m_rxData[0]));
			}
            else
            {
                m_log.Warning("WriteUnitSerial", "SendAndReceiveMsg FAILED");
            }
			return false;
		}

		#endregion

		#region Date and Time

		/// <summary>
		/// The clock read and write go straight to the real-time-clock protocol on the same link.
		/// </summary>
		public bool ReadDateTime(out DateTime dateTime)
		{
			return m_cpRealTimeProtocol.ReadRealTimeClock(out dateTime);
		}

		public bool WriteDateTime(DateTime dateTime)
		{
            return m_cpRealTimeProtocol.WriteRealTimeClock(dateTime);
		}
		#endregion

		#region GatherEventLog
		/// <summary>
		/// Sends whatever the caller left in m_txData and makes up to three attempts, logging a
		/// warning after each of the first two failures. It returns true at the first success.
		/// </summary>
		private bool ReadEventLog()
		{
			for (int attempt = 1; attempt <= 3; ++attempt)
			{
				if (m_funcEventLog.SendAndReceiveMsg(CMD_GET_EVENT_LOG, CMD_RECIEVE_EVENT_LOG, m_txData, m_rxData, ResponseTimeoutMs))
				{
					return true;
				}
				else if (attempt < 3)
				{
					m_log.Warning("ReadEventLog", string.Format("Event log SendAndReceiveMsg timeout, {0} attempts remaining.", 3 - attempt));
				}
			}
			return false;
		}
		/// <summary>
		/// The transfer is a start request followed by exactly 16 follow-up requests. Each reply is
		/// checked for a length byte at 0 and a sequence byte at 2, and its payload from byte 3
		/// onward is appended to the log file. Any failure or mismatch stops at once and returns
		/// false, leaving whatever was already written. A full run calls IncrementStep 17 times.
		/// </summary>
		public bool ReadEventLog(ProgressReporter pr, SGPlusEventLogFile logFile)
		{
			m_txData.Clear();
			m_txData.AddByte(EVENT_GET_EVENT_LOG);
			if (ReadEventLog())
			{
				pr.SetMessage("Transferring event log data...", false);
				pr.IncrementStep();
				// Paces the controller before the first follow-up request, as with every later
				// one.
				SleepToGiveSGPlusAChance();
				m_txData.Clear();
				m_txData.AddByte(EVENT_GET_NEXT_EVENT_LOG);
				// m_txData is set once, before this loop, and reused for all 16 follow-up
				// requests.
				for (int sequenceNumber = 0; sequenceNumber < 16; sequenceNumber++)
				{
					if (ReadEventLog())
					{
						pr.IncrementStep();
						SleepToGiveSGPlusAChance();
						// Byte 0 must equal the received count. For example, a 35-byte reply must
						// begin with 35, and then 32 bytes from offset 3 are written.
						if (m_rxData.GetByte(0) == m_rxData.Count)
						{
							if (m_rxData.GetByte(2) == sequenceNumber)
							{
								// Sequence numbers must arrive as 0 through 15 in order. A repeat
								// or a skip aborts the transfer.
								logFile.WriteBytes(m_rxData.Bytes, 3, m_rxData.Count - 3);
							}
							else
							{
								m_log.Error("ReadEventLog", string.Format("Invalid sequence number {0}, expected {1}", m_rxData.GetByte(2), sequenceNumber));
								return false;
							}
						}
						else
						{
							m_log.Error("ReadEventLog", string.Format("Invalid length {0}, expected {1}", m_rxData.GetByte(0), m_rxData.Count));
							return false;
						}
					}
					else
					{
						m_log.Error("ReadEventLog", "Failed to get next event log data");
						return false;
					}
				}
			}
			else
			{
				m_log.Error("ReadEventLog", "Failed to start event log transfer");
				return false;
			}
			return true;
		}
		#endregion

		#region Hour Meter

		/// <summary>
		/// Meter two is requested only after meter one succeeds. If meter two fails, meter one
		/// keeps its value but the method still returns false.
		/// </summary>
		public bool ReadHourMeters(out uint hourMeter1Value, out uint hourMeter2Value)
		{
			hourMeter1Value = 0;
			hourMeter2Value = 0;

			if (ReadTimer(TIMER_NO_HOUR_METER_ONE, out hourMeter1Value))
			{
				return ReadTimer(TIMER_NO_HOUR_METER_TWO, out hourMeter2Value);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Only 1 and 2 are accepted. Any other number returns false without sending anything.
		/// </summary>
		public bool ResetHourMeter(int hourMeterNo)
		{
			switch (hourMeterNo)
			{
				case 1:
					return ClearTimer(TIMER_NO_HOUR_METER_ONE);
				case 2:
					return ClearTimer(TIMER_NO_HOUR_METER_TWO);
			}
			return false;
		}

		#endregion

		#region Fuel Level

        /// <summary>
        /// Four exchanges run in order (tank size, sensor presence, current level, warning level)
        /// with a pause before each after the first. The first failure stops the chain, so outputs
        /// from earlier steps keep their values while the rest stay at their defaults.
        /// </summary>
        public bool ReadFuelConfig(out ushort fuelTankSize, out bool fuelLevelSensorPresent, out ushort currentFuelLevel, out ushort lowFuelWarningLevel, out FuelLevelSensorStates sensorState)
        {
            fuelTankSize = 0;
            fuelLevelSensorPresent = false;
            currentFuelLevel = 0;
            sensorState = FuelLevelSensorStates.NOT_READABLE;
            lowFuelWarningLevel = 0;

            m_txData.Clear();
            m_txData.AddByte(0x0A);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x0C); // Request Settings #0C Fuel Tank

            // Tank size comes back as a 16-bit value at reply offset 4.
            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x0B)
                {
                    //4-5 Fuel Tank Size
                    fuelTankSize = m_rxData.GetUShort(4);

                    //SGPlus can only manage a message every 62.5ms, per the DDPC function comments:
                    SleepToGiveSGPlusAChance();

                    if (ReadFuelLevelSensorPresent(out fuelLevelSensorPresent))
                    {
                        //SGPlus can only manage a message every 62.5ms, per the DDPC function comments:
                        SleepToGiveSGPlusAChance();

                        if (ReadCurrentFuelLevel(out currentFuelLevel, out sensorState))
                        {
                            //SGPlus can only manage a message every 62.5ms, per the DDPC function comments:
                            SleepToGiveSGPlusAChance();

                            return ReadLowFuelWarningLevel(out lowFuelWarningLevel);
                        }
                    }
                }
                else
                {
                    m_log.Error("ReadFuelConfig", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("ReadFuelConfig", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        /// <summary>
        /// Any nonzero byte at reply offset 4 counts as present.
        /// </summary>
        public bool ReadFuelLevelSensorPresent(out bool fuelLevelSensorPresent)
        {
            fuelLevelSensorPresent = false;

            m_txData.Clear();
            m_txData.AddByte(0x0A);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x08); // Request Settings #08 Fuel level Sensor present

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                // This check does not look at the reply length before reading byte 4.
                if (m_rxData[0] == 0x0B)
                {
                    //4 Fuel level Sensor present (0=no)
                    fuelLevelSensorPresent = m_rxData.GetByte(4) == 0 ? false : true;
                    return true;
                }
                else
                {
                    m_log.Error("ReadFuelLevelSensorPresent", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("ReadFuelLevelSensorPresent", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        /// <summary>
        /// The fifth payload byte is the flag converted to 0 or 1. Reply 0x09 confirms the write.
        /// </summary>
        public bool WriteFuelLevelSensorPresent(bool fuelLevelSensorPresent)
        {
            m_txData.Clear();
            m_txData.AddByte(0x08); // Sub-command
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x08); // Settings #08 Fuel level Sensor present
            m_txData.AddByte(0);
            m_txData.AddByte(Convert.ToByte(fuelLevelSensorPresent));

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x09)
                {
                    return true;
                }
                else
                {
                    m_log.Error("WriteFuelLevelSensorPresent", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("WriteFuelLevelSensorPresent", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        /// <summary>
        /// Raw values above 0x7FEF are status codes rather than readings. For those the method
        /// returns true with a level of 0 and the state set from the code. Lower raw values are
        /// scaled by the unit byte at offset 6 and reported as SENSOR_OK.
        /// </summary>
        public bool ReadCurrentFuelLevel(out ushort currentFuelLevel, out FuelLevelSensorStates sensorState)
        {
            currentFuelLevel = 0;
            sensorState = FuelLevelSensorStates.NOT_READABLE;

            m_txData.Clear();
            m_txData.AddByte(0x0C);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x04); // Request current fuel tank

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x0D)
                {
                    // 3-4 Value
                    ushort value = m_rxData.GetUShort(3);

                    // Status range is 0x7FF0 to 0xFFFF. Codes 0x7FF9 to 0x7FFF have their own
                    // states.
                    if (value > 0x7FEF)
                    {
                        sensorState = FuelLevelSensorStates.SENSOR_ABOVE_MAX_VALUE;

                        // Values from 0x7FF0 to 0x7FF8, and any value above 0x7FFF, match no case
                        // and keep SENSOR_ABOVE_MAX_VALUE.
                        switch (value)
                        {
                            case 0x7FFF:
                                sensorState = FuelLevelSensorStates.SENSOR_INIT;
                                break;
                            case 0x7FFE:
                                sensorState = FuelLevelSensorStates.SENSOR_N_A;
                                break;
                            case 0x7FFD:
                                sensorState = FuelLevelSensorStates.SENSOR_ERROR;
                                break;
                            case 0x7FFC:
                                sensorState = FuelLevelSensorStates.SENSOR_OPEN;
                                break;
                            case 0x7FFB:
                                sensorState = FuelLevelSensorStates.SENSOR_SHORT;
                                break;
                            case 0x7FFA:
                                sensorState = FuelLevelSensorStates.SENSOR_ABOVE;
                                break;
                            case 0x7FF9:
                                sensorState = FuelLevelSensorStates.SENSOR_BELOW;
                                break;
                        }

                        return true;
                    }

                    // A raw value below the state range is a valid reading, so the sensor is OK.
                    sensorState = FuelLevelSensorStates.SENSOR_OK;

                    // 6 Unit  (0=l, 1=0.1l, 2=0.01l, 3=0.001l, 4=0.0001l, 5=0.1gal, 6=0.01gal)
                    switch (m_rxData[6])
                    {
                        // The raw value is divided by the power of ten its unit byte names and
                        // rounded by Convert.ToUInt16. For example, raw 1236 with unit 2 gives
                        // 12.36, which rounds to 12. Units 5 and 6 scale like 1 and 2, so the
                        // result is whole gallons for those and whole liters otherwise. The unit
                        // itself is not passed back.
                        case 0:
                            currentFuelLevel = m_rxData.GetUShort(3);
                            break;
                        case 1:
                        case 5:
                            currentFuelLevel = Convert.ToUInt16(m_rxData.GetUShort(3) / 10.0f);
                            break;
                        case 2:
                        case 6:
                            currentFuelLevel = Convert.ToUInt16(m_rxData.GetUShort(3) / 100.0f);
                            break;
                        case 3:
                            currentFuelLevel = Convert.ToUInt16(m_rxData.GetUShort(3) / 1000.0f);
                            break;
                        case 4:
                            currentFuelLevel = Convert.ToUInt16(m_rxData.GetUShort(3) / 10000.0f);
                            break;
                        default:
                            // An unknown unit byte throws rather than returning false, so callers
                            // receive an exception.
                            throw new ArgumentOutOfRangeException("exp", "Unknown value exponent");
                    }

                    return true;
                }
                else
                {
                    m_log.Error("ReadCurrentFuelLevel", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("ReadCurrentFuelLevel", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        /// <summary>
        /// The size is sent as one byte. Convert.ToByte throws OverflowException for values above
        /// 255, before any request goes out.
        /// </summary>
        public bool WriteFuelTankSize(ushort fuelTankSize)
        {
            m_txData.Clear();
            m_txData.AddByte(0x08);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x0C); // Request Settings #0C Fuel Tank
            m_txData.AddByte(4);        // two unit exponent, two value exponent
            m_txData.AddByte(Convert.ToByte(fuelTankSize));

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x09)
                {
                    return true;
                }
                else
                {
                    m_log.Error("WriteFuelTankSize", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("WriteFuelTankSize", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        /// <summary>
        /// The warning level is read as a 16-bit value at reply offset 4, after the same 0x0B reply
        /// check as the other settings reads.
        /// </summary>
        public bool ReadLowFuelWarningLevel(out ushort lowFuelWarningLevel)
        {
            lowFuelWarningLevel = 0;

            m_txData.Clear();
            m_txData.AddByte(0x0A);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x09); // Low fuel warning level
            m_txData.AddByte(0x01); // two unit exponent, two value exponent

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x0B)
                {
                    // 4-5   low fuel warning level
                    lowFuelWarningLevel = m_rxData.GetUShort(4);
                    return true;
                }
                else
                {
                    m_log.Error("ReadLowFuelWarningLevel", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("ReadLowFuelWarningLevel", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for negative levels or levels above 65535,
        /// before any request is sent.
        /// </summary>
        public bool WriteFuelWarningLevel(int lowFuelWarningLevel)
        {
            m_txData.Clear();
            m_txData.AddByte(0x08);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x09); // Low fuel warning level
            m_txData.AddByte(0x01); // two unit exponent, two value exponent
            m_txData.AddUShort(Convert.ToUInt16(lowFuelWarningLevel));

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x09)
                {
                    return true;
                }
                else
                {
                    m_log.Error("WriteFuelWarningLevel", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("WriteFuelWarningLevel", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

		#endregion

		#region Options

		/// <summary>
		/// The throttle flag is requested only after the fuel-sensor read succeeds, with a pause
		/// between the two. Either failure returns false.
		/// </summary>
		public bool ReadOptions(out bool fuelLevelSensorPresent, out bool throttleSolenoidPresent)
		{
			fuelLevelSensorPresent = false;
			throttleSolenoidPresent = false;

			if (ReadFuelLevelSensorPresent(out fuelLevelSensorPresent))
			{
				//SGPlus can only manage a message every 62.5ms, per the DDPC function comments:
				SleepToGiveSGPlusAChance();

				if (ReadThrottleSolenoidPresent(out throttleSolenoidPresent))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes the fuel-sensor flag first and then the throttle flag, pausing between them. If
		/// the second write fails, the first has already taken effect.
		/// </summary>
		public bool WriteOptions(bool fuelLevelSensorPresent, bool throttleSolenoidPresent)
		{
			if (WriteFuelLevelSensorPresent(fuelLevelSensorPresent))
			{
				//SGPlus can only manage a message every 62.5ms, per the DDPC function comments:
				SleepToGiveSGPlusAChance();

				if (WriteThrottleSolenoidPresent(throttleSolenoidPresent))
				{
					return true;
				}
            }

            return false;
		}

        /// <summary>
        /// Reads setting 0x18 and treats any nonzero byte at offset 4 as present.
        /// </summary>
        public bool ReadThrottleSolenoidPresent(out bool throttleSolenoidPresent)
        {
            throttleSolenoidPresent = false;

            m_txData.Clear();
            m_txData.AddByte(0x0A); // Sub-command
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x18); // Request mains settings #18: Options #3

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                // Also requires at least five reply bytes, so that GetByte(4) stays inside the
                // reply.
                if (m_rxData[0] == 0x0B && m_rxData.Count >= 4 + 1)
                {
                    //4 Throttle Solenoid Supported
                    throttleSolenoidPresent = m_rxData.GetByte(4) == 0 ? false : true;
                    return true;
                }
                else
                {
                    m_log.Error("ReadThrottleSolenoidPresent", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("ReadThrottleSolenoidPresent", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

        public bool WriteThrottleSolenoidPresent(bool throttleSolenoidPresent)
        {
            m_txData.Clear();
            m_txData.AddByte(0x08); // Sub-command
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x18); // Mains setting #18: Options #3
            // The payload is five bytes: sub-command, 0, setting number, this length byte and the
            // flag as 0 or 1.
            m_txData.AddByte(3);    // Length
            m_txData.AddByte(Convert.ToByte(throttleSolenoidPresent));

            if (m_funcSG.SendAndReceiveMsg(CMD_SET_SETTINGS, CMD_SET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
            {
                if (m_rxData[0] == 0x09)
                {
                    return true;
                }
                else
                {
                    m_log.Error("WriteThrottleSolenoidPresent", "Unexpected data: " + m_rxData.ToString());
                }
            }
            else
            {
                m_log.Warning("WriteThrottleSolenoidPresent", "SendAndReceiveMsg FAILED");
            }

            return false;
        }

		#endregion

		#region Settings

		/// <summary>
		/// Sends payload byte 0 with the settings request and hands back the whole reply as the
		/// settings block.
		/// </summary>
		public bool ReadSettings(out byte[] settings)
		{
			settings = null;

			m_txData.Clear();
			m_txData.AddByte(0);

			if (m_funcSG.SendAndReceiveMsg(CMD_REQ_SETTINGS, CMD_GET_SETTINGS, m_txData, m_rxData, ResponseTimeoutMs))
			{
				// A reply shorter than 43 bytes is logged and rejected, leaving settings null.
				if (m_rxData.Count >= 43)
				{
					settings = m_rxData.GetBytes(0, m_rxData.Count);
					return true;
				}
				else
				{
					m_log.Error("ReadSettings", "Unexpected data: " + m_rxData.ToString());
				}
			}
			else
			{
                m_log.Warning("ReadSettings", "SendAndReceiveMsg FAILED");
			}
			return false;
		}

		#endregion

		#region internal

		/// <summary>
		/// Blocks the calling thread. Each multi-step method above calls it between its exchanges.
		/// </summary>
		internal void SleepToGiveSGPlusAChance()
		{
			Thread.Sleep(GiveSGPlusAChanceMs);
		}

		/// <summary>
		/// The reply must echo the timer number at byte 1. The 32-bit value is then read from byte
		/// 2. Any mismatch returns false with the value at 0.
		/// </summary>
		internal bool ReadTimer(byte timerNumber, out uint timerValue)
		{
			timerValue = 0;

			m_txData.Clear();
			m_txData.AddByte(timerNumber);

			if (m_funcSG.SendAndReceiveMsg(CMD_REQ_TIMER, CMD_GET_TIMER, m_txData, m_rxData, ResponseTimeoutMs))
			{
				if (m_rxData[1] == timerNumber)
				{
					timerValue = m_rxData.GetUInt(2);
					return true;
				}
				else
				{
					m_log.Error("ReadTimer", "Unexpected data: " + m_rxData.ToString());
				}
			}
			return false;
		}

		internal bool WriteTimer(byte timerNumber, uint timerValue)
		{
			m_txData.Clear();
			m_txData.AddByte(timerNumber);
			m_txData.AddUInt(timerValue);

			// Uses command 0x02 and succeeds on an acknowledgement alone, without checking any
			// reply content.
			if (m_funcSG.SendAndReceiveAck(0x02, m_txData, ResponseTimeoutMs))
			{
				return true;
			}

			m_log.Warning("WriteTimer", "SendMsg FAILED");
			return false;
		}

		/// <summary>
		/// Clears a timer through an acknowledged command. ResetHourMeter is the caller here.
		/// </summary>
		internal bool ClearTimer(byte timerNumber)
		{
			m_txData.Clear();
			m_txData.AddByte(timerNumber);

			if (m_funcSG.SendAndReceiveAck(CMD_CLR_TIMER, m_txData, ResponseTimeoutMs))
			{
				return true;
			}

			m_log.Warning("Clear timer", "SendMsg FAILED");
			return false;
		}

		#endregion
	}

	#endregion

	#region SGPlusFlashFile

	/// <summary>
	/// Holds the file open from construction until Dispose. Construction parses the whole file, so
	/// FileHeader, DataBlocks and CheckSum are ready when the constructor returns.
	/// </summary>
	public class SGPlusFlashFile : IDisposable
	{
		/// <summary>
		/// Block scanning works in 16-byte steps, and one block never grows past 128 bytes.
		/// </summary>
		private const int MIN_BLOCK_SIZE = 16;
		private const int MAX_BLOCK_SIZE = 128;

		private readonly FileStream m_file;
		private readonly SGPlusFlashFileHeader m_header;
		private readonly List<DataBlock> m_dataBlocks;
		/// <summary>
		/// 32-bit wrapping sum of every byte in the image buffer, including 0xff fill. For example,
		/// a single bank left blank gives 65536 × 255 = 16711680.
		/// </summary>
		private uint m_applicationCheckSum;

		/// <summary>
		/// Any unreadable file, bad record or missing end record makes this constructor throw.
		/// </summary>
		public SGPlusFlashFile(ProgressReporter pr, string filename)
		{
			m_file = new FileStream(filename, FileMode.Open, FileAccess.Read);
			// The header parser receives the file's last-write time, converted to UTC.
			m_header = SGPlusFlashFileHeader.FromStream(m_file, File.GetLastWriteTime(filename).ToUniversalTime());
			m_dataBlocks = new List<DataBlock>();
			LoadData(pr);
		}

		public SGPlusFlashFileHeader FileHeader
		{
			get
			{
				return m_header;
			}
		}

		/// <summary>
		/// Blocks are in ascending address order, because they are cut from the image buffer from
		/// start to end.
		/// </summary>
		public IList<DataBlock> DataBlocks
		{
			get
			{
				return m_dataBlocks;
			}
		}

		public uint CheckSum
		{
			get
			{
				return m_applicationCheckSum;
			}
		}

		/// <summary>
		/// Scans forward in 16-byte steps, skipping runs of 0xff until real data appears, then ends
		/// the block at the next all-0xff step or once it reaches 128 bytes. It returns false when
		/// the scan reaches the end of the buffer, after first returning any block still open at
		/// that point.
		/// </summary>
		private bool GetNextDataBlock(byte[] data, ref int dataIndex, out DataBlock block)
		{
			int blockLength = 0;    // length of block of real data
			bool banking = false;   // looking for start of a block of real data

			// Example: 32 bytes of 0xff, then 48 bytes of data, then 0xff. The 0xff steps raise
			// blockLength to 32. The data step sets dataIndex to 32 and blockLength to 0. Steps at
			// 48 and 64 raise blockLength to 32 and then 48. The 0xff step at 80 returns a block
			// at 32 with length 48 and leaves dataIndex at 80.
			while (true)
			{
				// don't handle last byte in buffer
				if (dataIndex + blockLength >= data.Length) //Replaces EOF marker
				{
					if (banking == true)
					{
						block = new DataBlock(data, dataIndex, blockLength);
						dataIndex += blockLength;
						return true;
					}
					block = null;
					return false;
				}

				// if next MIN_BLOCK_SIZE is all 0xff then 
				// consider ending the block
				if (ContainsOnly(data, dataIndex + blockLength, MIN_BLOCK_SIZE, 0xff))
				{
					// if at least 1 block of real data has been read
					// then might be able to end now
					if (banking == true)
					{
						block = new DataBlock(data, dataIndex, blockLength);
						dataIndex += blockLength;
						return true;
					}
				}
				else // not a block of 0xff
				{
					// first new real data found
					if (banking == false)
					{
						// Moves the start past the skipped 0xff run so the block begins on the
						// first 16-byte step that holds data.
						banking = true;
						dataIndex += blockLength;
						blockLength = 0;
					}

					// good chance it's already bigger than minimum
					// so check it
					if (blockLength >= MAX_BLOCK_SIZE)
					{
						block = new DataBlock(data, dataIndex, blockLength);
						dataIndex += blockLength;
						return true;
					}
				}
				// Growth happens after the checks, so a block stopped at 128 leaves the current
				// step as the start of the next scan.
				blockLength += MIN_BLOCK_SIZE;
			}
		}

		/// <summary>
		/// Skips the first character of the record, the Intel HEX start mark, and converts each
		/// following pair of hex digits to one byte. Non-hex characters make Convert.ToByte throw.
		/// </summary>
		private static byte[] LineToByteArray(string line)
		{
			int convlength = line.Length - 1;
			byte[] retvar = new byte[convlength / 2];

			// An odd count of hex digits throws ArgumentOutOfRangeException.
			if ((convlength % 2) != 0) throw new ArgumentOutOfRangeException("line", "(length % 2) != 0");

			for (int i = 0; i < convlength; i = i + 2)
			{
				retvar[i / 2] = Convert.ToByte(line.Substring(i + 1, 2), 16);
			}
			return retvar;
		}

		/// <summary>
		/// Fills NumberOfBanks × 64 KiB with 0xff, so addresses with no data stay 0xff. It then
		/// writes every data record into place and sums the image. Block cutting comes last, so
		/// records may appear in any address order.
		/// </summary>
		private void LoadData(ProgressReporter pr)
		{
			int fileSize = m_header.NumberOfBanks * 65536;
			byte[] data = new byte[fileSize];

			using (StreamReader file = new StreamReader(m_file))
			{

				// initialize the data buffer contents to 0xff
				// this is done to distinguish between
				// missing contents and 0's
				pr.SetMessage("Initializing flash data...");
				for (int i = 0; i < fileSize; i++)
				{
					data[i] = 0xff;
				}

				// hex file records start at beginning of data block
				m_file.Seek(m_header.DataOffset, SeekOrigin.Begin);
				uint baseAddress = 0;
				string line;
				bool endRecordFound = false;
				int lineCount = 0;

				pr.SetMessage("Verifying flash file...");

				// Disposing the reader at the end of this block also closes m_file.
				while (!endRecordFound)
				{
					line = file.ReadLine();
					// Null indicates end of stream
					if (line == null) throw new Exception("EOF not found in flash file.");

					byte[] recordData = LineToByteArray(line);

					// A record whose checksum byte does not match throws, and the load stops.
					if (!ValidateRecord(recordData))
					{
						throw new Exception("Invalid record read from flash file.");
					}

					// record data needs to at least 4 bytes
					// [recordLength], [addressH], [addressL], [recordType] 
					if (recordData.Length >= 5)
					{
						byte recordLength = recordData[0];
						// swap the address field
						Array.Reverse(recordData, 1, 2);
						// The address field is big-endian. Reversing the two bytes lets
						// BitConverter read it on little-endian hosts, which the code assumes.
						uint offset = BitConverter.ToUInt16(recordData, 1);
						byte recordType = recordData[3];

						switch (recordType)
						{
							// Data past the record's own bytes or past the image buffer throws.
							// The sum is done in long so it cannot wrap around.
							case 0x00:
								// record has data to store
								if (4 + recordLength > recordData.Length ||
									(long)baseAddress + offset + recordLength > data.Length)
								{
									throw new Exception("Invalid record read from flash file.");
								}
								for (int i = 0; i < recordLength; i++)
								{
									data[(baseAddress + offset) + i] = recordData[4 + i];
								}
								break;
							case 0x01:
								// end of file record
								endRecordFound = true;
								break;
							case 0x02:
								// extended segment address
								// swap the data field
								Array.Reverse(recordData, 4, 2);
								// Segment address × 16. For example, segment 0x1000 gives base
								// 0x10000.
								baseAddress = (uint)BitConverter.ToUInt16(recordData, 4) * 16;
								break;
							case 0x03:
								// start segment address
								break;
							case 0x04:
								// extended linear address
								// swap the data field
								Array.Reverse(recordData, 4, 2);
								// Upper 16 bits of the linear address. For example, 0x0001 gives
								// base 65536.
								baseAddress = (uint)BitConverter.ToUInt16(recordData, 4) * 65536;
								break;
							case 0x05:
								// start linear address
								break;
						}
					}

					// lineCount is incremented after the test, so progress is reported on the
					// first line and then every 100th.
					if ((lineCount++ % 100) == 0)
					{
						pr.IndicateProgress();
					}
				} // while endRecordFound loop

				m_applicationCheckSum = 0;

				for (int i = 0; i < data.Length; ++i)
				{
					m_applicationCheckSum += data[i];
				}
			}

			DataBlock newBlock;
			int dataIndex = 0;

			// create the blocks after reading the file
			// avoid messy seeks to go back and forth
			// and account for possible differences
			// in the the order of the hex file record
			while (GetNextDataBlock(data, ref dataIndex, out newBlock))
			{
				// Every block's Data is the same image array, so Offset and Length mark each
				// block's part of it.
				m_dataBlocks.Add(newBlock);
			}
		}

		/// <summary>
		/// Intel HEX checksum: the byte that makes all record bytes sum to zero mod 256. For the
		/// end record 00 00 00 01 FF the sum is 1, 0x100 - 1 = 0xFF, and the check matches.
		/// </summary>
		private bool ValidateRecord(byte[] data)
		{
			int verifyChecksum = 0;
			for (int i = 0; i < data.Length - 1; i++)
			{
				verifyChecksum += data[i];
			}
			verifyChecksum = 0x100 - (verifyChecksum & 0xff);
			byte result = (byte)(0xff & verifyChecksum);
			return result == data[data.Length - 1];
		}

		/// <summary>
		/// The caller must keep offset + length inside the array. The image size is a multiple of
		/// 64 KiB and the scan moves in 16-byte steps, so each check fits.
		/// </summary>
		private bool ContainsOnly(byte[] data, int offset, int length, byte value)
		{
			for (int i = offset; i < offset + length; i++)
			{
				if (data[i] != value)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Clears this file's block list. Blocks the caller already holds still point at the image
		/// array.
		/// </summary>
		public void Dispose()
		{
			m_file.Close();
			m_dataBlocks.Clear();
		}

		/// <summary>
		/// Address and Offset both hold the block's start index within the image buffer.
		/// </summary>
		public class DataBlock
		{
			public readonly uint Address;
			public readonly byte[] Data;
			public readonly int Offset;
			public readonly int Length;

			public DataBlock(byte[] data, int offset, int length)
			{
				Address = (uint)offset;
				Data = data;
				Offset = offset;
				Length = length;
			}
		}

	}

	#endregion
}
