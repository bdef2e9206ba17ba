using System;

namespace BELLETRO
{
    /// <summary>
    /// This class is a read only wrapper around a (binary) flash file.
    /// </summary>
    
    public class MP4000FlashFile : IDisposable
    {
        /// <summary>
        /// The stream is opened read-only in the constructor and stays open until Dispose; every
        /// member but Dispose checks m_disposed first.
        /// </summary>
        private readonly System.IO.FileStream m_file;
        private bool m_disposed = false;

        /// <summary>
        /// Constructs a new MP4000 FlashFile instance from a specifed filename.
        /// </summary>
        /// <param name="pr">A progress-reporter.</param>
        /// <param name="filename">The name (which may include a path) of the flashfile.</param>
        public MP4000FlashFile(Util.ProgressReporter pr, string filename)
        {
            // FileMode.Open throws if the file does not exist, so a missing flash file fails at
            // construction rather than on first read. The progress reporter is not used here.
            m_file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        }

        /// <summary>
        /// Returns the size, in bytes , of the flash file.
        /// </summary>
        public long Size
        {
            get
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("MP4000 flash file is disposed.");
                }
                return m_file.Length;
            }
        }

        /// <summary>
        /// Returns the number of bytes remaining to be read from the flash file.
        /// </summary>
        public long BytesRemaining
        {
            get
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("MP4000 flash file is disposed.");
                }
                // Counts down as ReadBytes advances the stream position; reaches zero at end of
                // file.
                return (m_file.Length - m_file.Position);
            }
        }

        /// <summary>
        /// Reads a number of bytes from the flash file into a buffer (array).
        /// </summary>
        /// <param name="array">This parameter is a reference to the array to read the data into.</param>
        /// <param name="offset">The offset within the array at which to start storing the data.</param>
        /// <param name="count">The number of bytes to read.</param>
        public int ReadBytes(byte[] array, int offset, int count)
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("MP4000 flash file is disposed.");
            }
            // May return fewer bytes than count, and returns 0 at end of file, so callers must
            // loop on the returned value.
            return m_file.Read(array, offset, count);
        }

        /// <summary>
        /// Frees the resources used by an instance of the MP4000FlashFile class.
        /// </summary>
        /// <remarks>
        /// Calling Dispose to free the resources of an MP4000FlashFile instance.  
        /// NOTE that after calling Dispose, the instance is no longer usable.</remarks>
        public void Dispose()
        {
            // Calling Dispose again closes the already closed stream a second time; after the
            // first call every other member throws ObjectDisposedException.
            m_file.Close();
            m_disposed = true;
        }
    }
}
