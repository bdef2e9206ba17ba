/*
 * Bundles what one request and reply exchange needs: the message type byte, optional command bytes
 * sent right after it, the message type the reply must carry, and how many data bytes the reply
 * holds. RCCU5DataProtocol builds the outgoing telegram from the first two and uses the last two
 * to size and check the answer. RCCU5Protocol creates its instances once, as readonly fields.
 */
namespace DDSelveZa
{
    internal struct CommandStruct
    {
        #region --- Members ---------------------------------------------------

        private readonly byte m_messageType;
        private readonly byte[] m_command;
        private readonly byte m_replyCommand;
        private readonly int m_replyDataCount;

        #endregion Members
        #region --- Construction ----------------------------------------------

        internal CommandStruct(byte messageType, byte[] command, byte replyCommand, int replyDataCount)
        {
            m_messageType = messageType;
            // Keeps the caller's array itself rather than a copy; a null array means no command
            // bytes are sent at all.
            m_command = command;
            m_replyCommand = replyCommand;
            m_replyDataCount = replyDataCount;
        } //CommandStruct

        #endregion Construction
        #region --- Properties ------------------------------------------------

        internal byte MessageType
        {
            get
            {
                return m_messageType;
            }
        } //MessageType

        internal byte[] Command
        {
            get
            {
                return m_command;
            }
        } //Command

        internal byte ReplyCommand
        {
            get
            {
                return m_replyCommand;
            }
        } //ReplyCommand

        /// <summary>
        /// Counts only the data bytes between the reply's type byte and its two CRC bytes.
        /// </summary>
        internal int ReplyDataCount
        {
            get
            {
                return m_replyDataCount;
            }
        } //ReplyDataCount
        #endregion Properties
    } //CommandStruct
} //DDSelveZa
