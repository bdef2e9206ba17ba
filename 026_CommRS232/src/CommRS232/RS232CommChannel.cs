using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using CommCore;
using Util;

namespace CommRS232
{
	public enum Parity
	{
		None,
		Even,
		Space
	}

	public enum StopBits
	{
		One,
		Two
	}

	/// <summary>
	/// The serial port COM&lt;n&gt; as a CommChannel. A thread of its own reads the port while it
	/// is open and hands what arrives to CommChannel, which raises DataReceived; the line settings
	/// can be changed while the port is open.
	/// </summary>
	public sealed class RS232CommChannel : CommChannel
	{
		#region Constructors

		private RS232CommChannel(string portName)
		{
			m_portName = portName;
			m_log = LogManager.GetLogger(GetType());
		}

		/// <summary>
		/// The one channel of port COM&lt;comPort&gt;.
		/// </summary>
		public static RS232CommChannel GetInstance(int comPort)
		{
			lock (m_instances)
			{
				RS232CommChannel channel;
				if (!m_instances.TryGetValue(comPort, out channel))
				{
					channel = new RS232CommChannel("COM" + comPort);
					m_instances.Add(comPort, channel);
				}
				return channel;
			}
		}

		#endregion

		#region Line settings

		public int BaudRate
		{
			get { return m_baudRate; }
			set
			{
				m_baudRate = value;
				Apply();
			}
		}

		public Parity Parity
		{
			get { return m_parity; }
			set
			{
				m_parity = value;
				Apply();
			}
		}

		public StopBits StopBits
		{
			get { return m_stopBits; }
			set
			{
				m_stopBits = value;
				Apply();
			}
		}

		#endregion

		#region CommChannel

		public override bool Open()
		{
			lock (this)
			{
				if (m_port != null)
					return true;
				try
				{
					SerialPort port = new SerialPort(m_portName);
					port.ReadTimeout = ReadPollMs;
					port.Open();
					m_port = port;
				}
				catch (Exception ex)
				{
					m_log.Error("Open", string.Format("Failed to open {0}", m_portName), ex);
					m_port = null;
					return false;
				}
				Apply();
				ClearReadBuffer();
				m_reader = new Thread(ReadPort);
				m_reader.IsBackground = true;
				m_reader.Start(m_port);
				return true;
			}
		}

		public override void Close()
		{
			SerialPort port;
			Thread reader;
			lock (this)
			{
				port = m_port;
				reader = m_reader;
				m_port = null;
				m_reader = null;
			}
			if (port == null)
				return;
			reader.Join();
			port.Close();
		}

		protected override void Send(byte[] data, int offset, int count)
		{
			SerialPort port = m_port;
			if (port == null)
				throw new InvalidOperationException(m_portName + " is not open");
			port.Write(data, offset, count);
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Hands the settings to the port, if there is one; SerialPort takes them while open. A
		/// setting the line refuses (a pseudo-terminal has no parity) is logged and left as it was.
		/// </summary>
		private void Apply()
		{
			SerialPort port = m_port;
			if (port == null)
				return;
			try
			{
				port.BaudRate = m_baudRate;
				port.Parity = m_parity == Parity.Even ? System.IO.Ports.Parity.Even : m_parity == Parity.Space ? System.IO.Ports.Parity.Space : System.IO.Ports.Parity.None;
				port.StopBits = m_stopBits == StopBits.Two ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.One;
			}
			catch (IOException ex)
			{
				m_log.Warning("Apply", string.Format("{0} refused {1} baud, parity {2}, stop bits {3}", m_portName, m_baudRate, m_parity, m_stopBits), ex);
			}
		}

		/// <summary>
		/// Reads the port until it is closed.
		/// </summary>
		private void ReadPort(object portObject)
		{
			SerialPort port = (SerialPort)portObject;
			byte[] data = new byte[1024];
			while (ReferenceEquals(m_port, port))
			{
				int count;
				try
				{
					count = port.Read(data, 0, data.Length);
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch (Exception ex)
				{
					m_log.Error("ReadPort", string.Format("Reading {0} failed", m_portName), ex);
					Thread.Sleep(ReadPollMs);
					continue;
				}
				if (count > 0)
				{
					byte[] received = new byte[count];
					Array.Copy(data, received, count);
					OnDataReceived(received);
				}
			}
		}

		#endregion

		#region Variables
		private const int ReadPollMs = 50;
		private static readonly Dictionary<int, RS232CommChannel> m_instances = new Dictionary<int, RS232CommChannel>();
		private readonly string m_portName;
		private readonly Log m_log;
		private volatile SerialPort m_port;
		private Thread m_reader;
		private int m_baudRate = 9600;
		private Parity m_parity = Parity.None;
		private StopBits m_stopBits = StopBits.One;
		#endregion
	}
}
