/*
 * Copies a ProgressReporter's title, message, percent mode and percent when it is constructed.
 * Handlers therefore see the values as they stood when the event was raised, even if the reporter
 * changes afterwards.
 */
using System;

namespace Util
{
	public class ProgressEventArgs : EventArgs
	{
		private readonly string m_title, m_message;
		private readonly bool m_percentMode;
		private readonly int m_percent;

		internal ProgressEventArgs(ProgressReporter progressReporter)
		{
			m_title = progressReporter.Title;
			m_message = progressReporter.Message;
			m_percentMode = progressReporter.PercentMode;
			m_percent = progressReporter.Percent;
		}

		public string Title
		{
			get { return m_title; }
		}
		public string Message
		{
			get { return m_message; }
		}
		public bool PercentMode
		{
			get { return m_percentMode; }
		}
		public int Percent
		{
			get { return m_percent; }
		}
	}
}
