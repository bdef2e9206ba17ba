using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Util
{
	/// <summary>
	/// One logged line: when, how severe, what and where.
	/// </summary>
	public sealed class LogEntry
	{
		private readonly DateTime m_timeStamp;
		private readonly Levels m_level;
		private readonly string m_text, m_where;

		internal LogEntry(Levels level, string where, string text)
		{
			m_timeStamp = DateTime.Now;
			m_level = level;
			m_where = where;
			m_text = text;
		}

		public DateTime TimeStamp
		{
			get { return m_timeStamp; }
		}
		public Levels Level
		{
			get { return m_level; }
		}
		public string Text
		{
			get { return m_text; }
		}
		public string Where
		{
			get { return m_where; }
		}
	}

	/// <summary>
	/// A named logger. Debug and Info entries are kept only while LogDebug and LogInfo are on;
	/// every kept entry is queued for the log view and, while LogToFile is on, appended to the
	/// day's file in Directories.AppLogPath. The three switches persist through LogSettings.
	/// </summary>
	public sealed class Log
	{
		#region Constructors

		internal Log(string name)
		{
			m_name = name;
		}

		#endregion

		#region Static switches and the log view's batch

		public static bool LogDebug
		{
			get { return LogSettings.LogDebug; }
			set { LogSettings.LogDebug = value; }
		}
		public static bool LogInfo
		{
			get { return LogSettings.LogInfo; }
			set { LogSettings.LogInfo = value; }
		}
		public static bool LogToFile
		{
			get { return LogSettings.LogToFile; }
			set { LogSettings.LogToFile = value; }
		}

		/// <summary>
		/// Raised on the logging thread whenever an entry has been queued for the log view.
		/// </summary>
		public static event EventHandler UILogEntriesAvailable;

		/// <summary>
		/// The entries queued since the previous read, oldest first. Reading empties the queue.
		/// </summary>
		public static LogEntry[] UILogEntries
		{
			get
			{
				lock (m_uiEntries)
				{
					LogEntry[] entries = m_uiEntries.ToArray();
					m_uiEntries.Clear();
					return entries;
				}
			}
		}

		#endregion

		#region Logging

		public void Debug(string where, string text)
		{
			if (LogDebug)
				Write(Levels.Debug, where, text, null);
		}
		public void Info(string where, string text)
		{
			if (LogInfo)
				Write(Levels.Info, where, text, null);
		}
		public void Warning(string where, string text)
		{
			Write(Levels.Warning, where, text, null);
		}
		public void Warning(string where, string text, Exception ex)
		{
			Write(Levels.Warning, where, text, ex);
		}
		public void Error(string where, string text)
		{
			Write(Levels.Error, where, text, null);
		}
		public void Error(string where, string text, Exception ex)
		{
			Write(Levels.Error, where, text, ex);
		}
		public void Catastrophic(string where, string text)
		{
			Write(Levels.Catastrophic, where, text, null);
		}
		public void Catastrophic(string where, string text, Exception ex)
		{
			Write(Levels.Catastrophic, where, text, ex);
		}

		#endregion

		#region Private functions

		private void Write(Levels level, string where, string text, Exception ex)
		{
			if (ex != null)
				text = string.Format("{0} ({1}: {2})", text, ex.GetType().Name, ex.Message);
			LogEntry entry = new LogEntry(level, where, text);

			lock (m_uiEntries)
			{
				// The oldest entries go first when the log view does not read (e.g. while frozen).
				if (m_uiEntries.Count >= MaxUIEntries)
					m_uiEntries.Dequeue();
				m_uiEntries.Enqueue(entry);
			}

			if (LogToFile)
				WriteToFile(entry, ex);

			EventHandler handler = UILogEntriesAvailable;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}

		private void WriteToFile(LogEntry entry, Exception ex)
		{
			try
			{
				string fileName = Path.Combine(Directories.AppLogPath, entry.TimeStamp.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
				lock (m_fileLock)
				{
					File.AppendAllText(fileName, string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}.{4}{5}{6}",
						entry.TimeStamp, entry.Level, entry.Text, m_name, entry.Where, ex != null ? Environment.NewLine + ex : string.Empty, Environment.NewLine));
				}
			}
			catch (Exception)
			{
				// A log that cannot be written must not break the caller.
			}
		}

		#endregion

		#region Variables
		private const int MaxUIEntries = 1000;
		private static readonly Queue<LogEntry> m_uiEntries = new Queue<LogEntry>();
		private static readonly object m_fileLock = new object();
		private readonly string m_name;
		#endregion
	}

	/// <summary>
	/// Hands out the loggers.
	/// </summary>
	public static class LogManager
	{
		public static Log GetLogger(Type type)
		{
			return new Log(type.FullName);
		}
		public static Log GetLogger(string name)
		{
			return new Log(name);
		}
	}
}
