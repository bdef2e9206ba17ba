/*
 * Carries a connection status and a message to ConnectionStatusChanged handlers; a null message is
 * stored as an empty string, so Message is never null.
 */
using System;

namespace DDCore {
    public sealed class ConnectionStatusEventArgs : EventArgs {
        private readonly ConnectionStatus m_status;
        private readonly string m_message;

        internal ConnectionStatusEventArgs(ConnectionStatus status, String message) {
            this.m_status = status;
            if (message != null) {
                this.m_message = message;
            } else {
                this.m_message = String.Empty;
            }
        }

        /// <summary>
        /// DeviceDriver uses this for plain NotConnected reports that carry no text.
        /// </summary>
        internal ConnectionStatusEventArgs(ConnectionStatus status) : this(status, String.Empty) { }

        public ConnectionStatus Status {
            get { return this.m_status; }
        }

        public string Message {
            get { return this.m_message; }
        }
    }
}
