using Util;

namespace CPComm.Flashload
{
    /// <summary>
    /// Represents a block of data in a flash file
    /// </summary>
    public sealed class DataBlock
    {
        /// <summary>
        /// Address is sent as the first four bytes of each download-data message, ahead of the
        /// block's bytes.
        /// </summary>
        uint m_address;

        /// <summary>
        /// Gets the block address.
        /// </summary>
        public uint Address
        {
            get { return m_address; }
            private set { m_address = value; }
        }

        int m_offset;

        /// <summary>
        /// Gets the data start offset.
        /// </summary>
        public int Offset
        {
            get { return m_offset; }
            private set { m_offset = value; }
        }

        int m_length;

        /// <summary>
        /// Gets the data length.
        /// </summary>
        public int Length
        {
            get { return m_length; }
            private set { m_length = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="address">block address</param>
        /// <param name="offset">data offset</param>
        /// <param name="length">data length</param>
        public DataBlock(uint address, int offset, int length)
        {
            // The values are stored as given; nothing checks that Offset and Length lie within the
            // flash file's data.
            Address = address;
            Offset = offset;
            Length = length;
        }
    }
}
