/*
 * A device whose reefer unit comment can be read and written, with results raised through
 * ReeferUnitCommentResponse.
 */
using System;

namespace Interfaces
{
    public interface IDeviceReeferUnitComment
    {
        event EventHandler<DeviceReeferUnitCommentEventArgs> ReeferUnitCommentResponse;
        bool ReadReeferUnitComment();
        bool WriteReeferUnitComment(string reeferUnitComment);
    }
}
