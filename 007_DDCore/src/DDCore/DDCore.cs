namespace DDCore
{
    /// <summary>
    /// Numeric values are implicit and sequential from zero, so reordering or inserting members
    /// changes stored or transmitted values.
    /// </summary>
    public enum ConnectionStatus : int
    {
        Connected = 0,
        ConnectedDateTimeOOR, // Connected but the DateTime stamp from the device is out of range
        ConnectedDateTimeInvalid, // Connected but the DateTime stamp from the device is invalid
        ConnectedFlashLoadMode,
        NotConnected,
    }

    public enum DeviceDriverStatus : int
    {
        /// <summary>
        /// Stopped is zero, so a default-initialized status reads as Stopped.
        /// </summary>
        Stopped = 0,
        Starting,
        Connecting,
        Running,
        Stopping,
    }
}
