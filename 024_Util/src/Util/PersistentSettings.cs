using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Util
{
	/// <summary>
	/// Base of the settings classes. Each class keeps its values as key=value lines in its own
	/// file, named after the class, in Directories.AppDataPath. Get reads the file again whenever
	/// it has changed since the last read; Set writes it only when the value changes.
	/// </summary>
	public abstract class PersistentSettings
	{
		#region Constructors

		protected PersistentSettings()
		{
			m_fileName = Path.Combine(Directories.AppDataPath, GetType().Name + ".settings");
		}

		#endregion

		#region Protected functions

		protected T Get<T>(string key, T defaultValue)
		{
			string text;
			lock (m_values)
			{
				Load();
				if (!m_values.TryGetValue(key, out text))
					return defaultValue;
			}
			try
			{
				return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		protected void Set<T>(string key, T value)
		{
			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			lock (m_values)
			{
				Load();
				string old;
				if (m_values.TryGetValue(key, out old) && old == text)
					return;
				m_values[key] = text;

				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in m_values)
					sb.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
				File.WriteAllText(m_fileName, sb.ToString(), Encoding.UTF8);
				m_loadedWriteTime = File.GetLastWriteTimeUtc(m_fileName);
			}
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Reads the file if it changed since it was last read.
		/// </summary>
		private void Load()
		{
			DateTime writeTime = File.Exists(m_fileName) ? File.GetLastWriteTimeUtc(m_fileName) : DateTime.MinValue;
			if (writeTime == m_loadedWriteTime)
				return;

			m_values.Clear();
			if (writeTime != DateTime.MinValue)
			{
				foreach (string line in File.ReadAllLines(m_fileName, Encoding.UTF8))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
						m_values[line.Substring(0, separator)] = line.Substring(separator + 1);
				}
			}
			m_loadedWriteTime = writeTime;
		}

		#endregion

		#region Variables
		private readonly string m_fileName;
		private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
		private DateTime m_loadedWriteTime = DateTime.MinValue;
		#endregion
	}
}
