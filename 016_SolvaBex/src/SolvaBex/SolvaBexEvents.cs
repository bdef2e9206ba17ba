/*
 * Defines the fuel-sensor state set and four DeviceEventArgs subclasses that carry device results
 * together with the request type they answer. Each constructor starts its values at empty, zero or
 * false, with the fuel state at NOT_READABLE, so a listener sees these defaults for anything left
 * unset. The constructors are internal, so only this assembly creates the objects, but any code
 * can read and overwrite the values through public setters.
 */
namespace SolvaBex
{
	#region References
	using CPComm;
	using Interfaces;
	#endregion

	#region Enums
	/// <summary>
	/// NOT_READABLE is the first member, so its value is 0. It is therefore both
	/// default(FuelLevelSensorStates) and the starting state of SGPlusDeviceFuelEventArgs.
	/// </summary>
	public enum FuelLevelSensorStates
	{
		NOT_READABLE,
		SENSOR_INIT,
		SENSOR_N_A,
		SENSOR_ERROR,
		SENSOR_OPEN,
		SENSOR_SHORT,
		SENSOR_ABOVE,
		SENSOR_BELOW,
		SENSOR_ABOVE_MAX_VALUE,
		SENSOR_OK
	}
	#endregion Enums

	#region Classes... SGPlusDeviceUnitSerialEventArgs
	/// <summary>
	/// The serial starts as an empty string rather than null. The public setter can still store
	/// null.
	/// </summary>
	public class SGPlusDeviceUnitSerialEventArgs : DeviceEventArgs
	{
		private string m_unitSerial;

		internal SGPlusDeviceUnitSerialEventArgs( DeviceRequestType requestType )
			: base( requestType )
		{
			m_unitSerial = string.Empty;
		}

		public string UnitSerial
		{
			get { return m_unitSerial; }
			set { m_unitSerial = value; }
		}
	}
	#endregion Classes... SGPlusDeviceUnitSerialEventArgs

	#region Classes... SGPlusDeviceHourMeterEventArgs
	/// <summary>
	/// The two hour-meter values are independent unsigned counters and are not checked against each
	/// other.
	/// </summary>
	public class SGPlusDeviceHourMeterEventArgs : DeviceEventArgs
	{
		private uint m_hourMeter1Value;
		private uint m_hourMeter2Value;

		internal SGPlusDeviceHourMeterEventArgs( DeviceRequestType requestType )
			: base( requestType )
		{
			m_hourMeter1Value = 0;
			m_hourMeter2Value = 0;
		}

		public uint HourMeter1Value
		{
			get { return m_hourMeter1Value; }
			set { m_hourMeter1Value = value; }
		}

		public uint HourMeter2Value
		{
			get { return m_hourMeter2Value; }
			set { m_hourMeter2Value = value; }
		}
	}
	#endregion Classes... SGPlusDeviceHourMeterEventArgs

	#region Classes... SGPlusDeviceOptionsEventArgs
	/// <summary>
	/// Reports which optional hardware is fitted. SGPlusDeviceFuelEventArgs has its own
	/// FuelLevelSensorPresent, and the two objects are filled separately.
	/// </summary>
	public class SGPlusDeviceOptionsEventArgs : DeviceEventArgs
	{
		private bool m_fuelLevelSensorPresent;
		private bool m_throttleSolenoidPresent;

		internal SGPlusDeviceOptionsEventArgs( DeviceRequestType requestType )
			: base( requestType )
		{
			m_fuelLevelSensorPresent = false;
			m_throttleSolenoidPresent = false;
		}

		public bool FuelLevelSensorPresent
		{
			get { return m_fuelLevelSensorPresent; }
			set { m_fuelLevelSensorPresent = value; }
		}

		public bool ThrottleSolenoidPresent
		{
			get { return m_throttleSolenoidPresent; }
			set { m_throttleSolenoidPresent = value; }
		}
	}
	#endregion Classes... SGPlusDeviceOptionsEventArgs

	#region Classes... SGPlusDeviceFuelEventArgs
	/// <summary>
	/// Bundles tank size, sensor presence, current level, sensor state and low-fuel warning level
	/// in one result. The warning level has the same ushort type that ReadLowFuelWarningLevel
	/// produces for the log header.
	/// </summary>
	public class SGPlusDeviceFuelEventArgs : DeviceEventArgs
	{
		private ushort m_fuelTankSize;
		private bool m_fuelLevelSensorPresent;
		private ushort m_currentFuelLevel;
		private FuelLevelSensorStates m_sensorState;
		private ushort m_lowFuelWarningLevel;

		internal SGPlusDeviceFuelEventArgs( DeviceRequestType requestType )
			: base( requestType )
		{
			m_fuelTankSize = 0;
			m_fuelLevelSensorPresent = false;
			m_currentFuelLevel = 0;
			// NOT_READABLE is the enum's zero member, so this assignment matches the field's
			// default value.
			m_sensorState = FuelLevelSensorStates.NOT_READABLE;
			m_lowFuelWarningLevel = 0;
		}

		public ushort FuelTankSize
		{
			get { return m_fuelTankSize; }
			set { m_fuelTankSize = value; }
		}

		public bool FuelLevelSensorPresent
		{
			get { return m_fuelLevelSensorPresent; }
			set { m_fuelLevelSensorPresent = value; }
		}

		public ushort CurrentFuelLevel
		{
			get { return m_currentFuelLevel; }
			set { m_currentFuelLevel = value; }
		}

		/// <summary>
		/// The property name differs from its backing field m_sensorState; both hold the same
		/// value.
		/// </summary>
		public FuelLevelSensorStates CurrentFuelLevelSensorState
		{
			get { return m_sensorState; }
			set { m_sensorState = value; }
		}

		public ushort LowFuelWarningLevel
		{
			get { return m_lowFuelWarningLevel; }
			set { m_lowFuelWarningLevel = value; }
		}
	}
	#endregion Classes... SGPlusDeviceFuelEventArgs
}
