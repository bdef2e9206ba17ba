/*
 * The two directions a device request can take, read or write.
 */
namespace Interfaces
{
    public enum DeviceRequestType
    {
        Read,
        Write
    }
}
