/*
 * A device that can be flash loaded from a file, offering a file filter and taking a continue
 * callback.
 */
using System;

namespace Interfaces
{
    public interface IDeviceFlashLoad
    {
        event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse;
        bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback);
        string FlashFileFilter { get; }
    }
}
