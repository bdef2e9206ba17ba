/*
 * Base class for each device request's event arguments: it records whether the request is a read
 * or a write, and it holds the outcome.
 */
using System;

namespace Interfaces
{
    public abstract class DeviceEventArgs : EventArgs
    {
        readonly DeviceRequestType m_requestType;
        /// <summary>
        /// The result starts as Failed, so Success stays false unless the handling code sets the
        /// result.
        /// </summary>
        DeviceResult m_result = DeviceResult.Failed;

        protected DeviceEventArgs(DeviceRequestType requestType)
        {
            m_requestType = requestType;
        }

        public bool IsRead
        {
            get { return m_requestType == DeviceRequestType.Read; }
        }

        public bool IsWrite
        {
            get { return m_requestType == DeviceRequestType.Write; }
        }

        /// <summary>
        /// This is true only for DeviceResult.Success, so Cancelled and Exception both count as
        /// unsuccessful.
        /// </summary>
        public bool Success
        {
            get { return m_result == DeviceResult.Success; }
        }
        
        public DeviceResult Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        /// <summary>
        /// For example, a read whose result was never set gives "Read: Failed".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}: {1}", m_requestType.ToString(), m_result.ToString());
        }
    }
}
