using System;
using System.Threading;

namespace CommCore
{
	/// <summary>
	/// Base of a byte channel to a controller. Received bytes are kept in a read buffer that Read
	/// takes from, and are also handed to the DataReceived subscribers as they arrive. A deriving
	/// class opens, closes and writes the line and passes what it receives to OnDataReceived.
	/// </summary>
	public abstract class CommChannel
	{
		#region Events

		public delegate void DataEventHandler(byte[] data);

		/// <summary>
		/// Raised on the channel's receiving thread with the bytes that just arrived.
		/// </summary>
		public event DataEventHandler DataReceived;

		#endregion

		#region Abstract members

		public abstract bool Open();
		public abstract void Close();

		/// <summary>
		/// Sends count bytes of data starting at offset.
		/// </summary>
		protected abstract void Send(byte[] data, int offset, int count);

		#endregion

		#region Public functions

		public void Write(CommChannelBuffer buffer)
		{
			Send(buffer.Bytes, 0, buffer.Count);
		}

		public void Write(byte[] data)
		{
			Send(data, 0, data.Length);
		}

		/// <summary>
		/// Replaces the contents of buffer with the next count received bytes.
		/// </summary>
		/// <returns>False if they did not all arrive within timeoutMs.</returns>
		public bool Read(CommChannelBuffer buffer, int count, int timeoutMs)
		{
			return Read(buffer, count, timeoutMs, false);
		}

		/// <param name="append">True adds the bytes after those already in buffer instead of
		/// replacing them.</param>
		public bool Read(CommChannelBuffer buffer, int count, int timeoutMs, bool append)
		{
			byte[] data = new byte[count];
			bool complete = Read(data, 0, count, timeoutMs);
			if (!append)
				buffer.Clear();
			if (complete)
				buffer.AddBytes(data, 0, count);
			return complete;
		}

		/// <summary>
		/// Waits at most timeoutMs for count bytes and copies them to buffer at offset. On a
		/// timeout nothing is taken from the read buffer and false is returned.
		/// </summary>
		public bool Read(byte[] buffer, int offset, int count, int timeoutMs)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			lock (m_readLock)
			{
				while (m_readBuffer.Count < count)
				{
					int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0)
						return false;
					Monitor.Wait(m_readLock, left);
				}
				Array.Copy(m_readBuffer.Bytes, 0, buffer, offset, count);
				m_readBuffer.RemoveFirst(count);
				return true;
			}
		}

		/// <summary>
		/// Drops every byte received and not yet read.
		/// </summary>
		public void ClearReadBuffer()
		{
			lock (m_readLock)
			{
				m_readBuffer.Clear();
			}
		}

		#endregion

		#region Protected functions

		/// <summary>
		/// Called by the deriving class with bytes it has received.
		/// </summary>
		protected void OnDataReceived(byte[] data)
		{
			lock (m_readLock)
			{
				m_readBuffer.AddBytes(data);
				Monitor.PulseAll(m_readLock);
			}
			DataEventHandler handler = DataReceived;
			if (handler != null)
				handler(data);
		}

		#endregion

		#region Variables
		private readonly object m_readLock = new object();
		private readonly CommChannelBuffer m_readBuffer = new CommChannelBuffer(4096);
		#endregion
	}
}
