namespace Interfaces
{
    /// <summary>
    /// Cancelled is separate from Failed so a stopped operation can be reported differently.
    /// </summary>
    public enum DeviceResult
    {
        Success,
        Failed,
        Cancelled
    }
}
