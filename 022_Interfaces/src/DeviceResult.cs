namespace Interfaces
{
    /// <summary>
    /// Cancelled is separate from Failed so a stopped operation can be reported differently.
    /// </summary>
    public enum DeviceResult
    {
        Success,
        Failed,
        Cancelled,
        /// <summary>
        /// The request threw; set by DeviceDriver before the handler is called.
        /// </summary>
        Exception
    }
}
