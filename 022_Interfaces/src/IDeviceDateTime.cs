/*
 * A device whose clock can be read and set, and which also tells whether it is a genset
 * controller.
 */
using System;

namespace Interfaces
{
    public interface IDeviceDateTime
    {
        event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse;
        bool IsGensetController { get; }
        bool ReadDateTime();
        bool WriteDateTime(DateTime dateTime);
    }
}
