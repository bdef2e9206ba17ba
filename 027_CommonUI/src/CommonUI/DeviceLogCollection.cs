using System.Collections.Generic;
using Interfaces;

namespace CommonUI
{
	/// <summary>
	/// The logs a transfer reads, in the order they were added.
	/// </summary>
	public class DeviceLogCollection
	{
		/// <summary>
		/// Adds a log read without a filter.
		/// </summary>
		public void Add(DeviceLogType logType)
		{
			Add(logType, DeviceLogFilter.Empty);
		}

		public void Add(DeviceLogType logType, DeviceLogFilter filter)
		{
			m_entries.Add(new KeyValuePair<DeviceLogType, DeviceLogFilter>(logType, filter));
		}

		internal IList<KeyValuePair<DeviceLogType, DeviceLogFilter>> Entries
		{
			get { return m_entries; }
		}

		private readonly List<KeyValuePair<DeviceLogType, DeviceLogFilter>> m_entries = new List<KeyValuePair<DeviceLogType, DeviceLogFilter>>();
	}
}
