/*
 * Issues system commands over data format 0x02: product information (command 0x01, reply 0x02),
 * product name (0x03, reply 0x04) and a software reset (0x05) that waits for no reply. Replies
 * land in a shared 64-byte receive buffer and are turned into a CPProductInformation or a string.
 * The read methods report failure by returning false and leaving their out value null.
 */
using CommCore;
using System;
using System.Linq;
using System.Text;
using Util;

namespace CPComm
{
    /// <summary>
    /// Implements the system commands: product information, product name and software reset.
    /// </summary>
    public sealed class CPSystemProtocol
    {
        readonly Log m_log;
        readonly CPDataFormatCmdProtocol m_system;
        readonly CommChannelBuffer m_txData;
        readonly CommChannelBuffer m_rxData;

        public CPSystemProtocol(CP2P cp2p)
        {
            m_log = LogManager.GetLogger(GetType());
		    m_system = new CPDataFormatCmdProtocol(cp2p, 0x02);
		    m_txData = new CommChannelBuffer(64, false);
		    m_rxData = new CommChannelBuffer(64, false);
	    }

        public bool ReadProductInformation(out CPProductInformation productInformation)
        {
            productInformation = null;
            if (m_system.SendAndReceiveMsg(0x01, 0x02, m_rxData, 1000))
            {
                try
                {
                    // The constructor accepts only 22- or 23-byte payloads and throws otherwise;
                    // that exception is caught here, logged, and turned into a false result.
                    productInformation = new CPProductInformation(m_rxData);
                    return true;
                }
                catch (Exception ex)
                {
                    m_log.Error("GetProductInformation", "Invalid product information data", ex);
                }
            }
            return false;
        }

        public bool ReadProductName(out string productName)
        {
            productName = null;
            if (m_system.SendAndReceiveMsg(0x03, 0x04, m_rxData, 1000))
            {
                if (m_rxData.Count > 0)
                {
                    productName = m_rxData.GetString(0, m_rxData.Count);
                    // Removes NUL characters at either end of the decoded name.
                    productName = productName.Trim('\0');
                }
                else
                {
                    // An empty reply payload still counts as success and yields an empty name
                    // rather than null.
                    productName = string.Empty;
                }
                return true;
            }
            return false;
        }

        public void SoftwareReset()
        {
            m_txData.Clear();
            // The single payload byte 0x01 follows command 0x05; because no acknowledgement is
            // awaited, this call cannot tell whether the reset happened.
            m_txData.AddByte(0x01);
            m_system.SendNoAck(0x05, m_txData);
	    }
    }
}
