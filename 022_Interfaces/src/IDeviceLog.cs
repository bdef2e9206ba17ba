/*
 * Lists the kinds of log a device may hold, and defines how to read and save one of them, with the
 * outcome raised through LogResponse as DeviceLogEventArgs.
 */
using System;
using System.Collections.Generic;

namespace Interfaces
{
    public enum DeviceLogType
    {
        TemperatureLog,
        EventLog,
        PTILog,
        AlarmLog,
        USDALog,
        AllInOneLog
    }

    public interface IDeviceLog
    {
        event EventHandler<DeviceLogEventArgs> LogResponse;
        IList<DeviceLogType> SupportedLogTypes { get; }
        bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter);
    }
}
