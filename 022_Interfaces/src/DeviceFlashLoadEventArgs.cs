/*
 * Carries a flash file name and a callback for a flash-load request. The callback receives a text
 * and a ref flag, so the called code can change the caller's continue flag. Both members start
 * null.
 */
namespace Interfaces
{
    public delegate void FlashLoadContinueCallback(string text, ref bool @continue);

    public class DeviceFlashLoadEventArgs :
        DeviceEventArgs
    {
        string m_filename;
        FlashLoadContinueCallback m_continueCallback;

        public DeviceFlashLoadEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
        }

        public FlashLoadContinueCallback ContinueCallback
        {
            get { return m_continueCallback; }
            set { m_continueCallback = value; }
        }

        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }
    }
}
