/*
 * A singleton that relays a ProgressReporter's creation, changes and disposal to subscribers
 * through three events. The internal Raise methods wrap the reporter in a fresh ProgressEventArgs
 * snapshot. They log exceptions thrown by handlers instead of letting them propagate.
 */
using System;

namespace Util
{
	public sealed class ProgressManager
	{
		#region Constructors

		private ProgressManager()
		{
#pragma warning disable 618	// Obsolete warning
			m_log = LogManager.GetLogger(this.GetType());
#pragma warning restore 618
		}

		/// <summary>
		/// Created lazily on the first call, under a lock on the type so two threads can't both
		/// create one.
		/// </summary>
		public static ProgressManager GetInstance()
		{
			lock(typeof(ProgressManager))
			{
				if (m_instance == null)
					m_instance = new ProgressManager();
			}

			return m_instance;
		}

		#endregion

		#region Events

		/// <summary>
		/// The sender passed to every handler is the manager itself, not the reporter.
		/// </summary>
		public event EventHandler<ProgressEventArgs> Created, Changed, Disposed;

		#endregion

		#region Private functions

		internal void RaiseCreatedEvent(ProgressReporter progressReporter)
		{
			try
			{
				// The null check makes raising with no subscribers do nothing. A handler that
				// throws stops the handlers after it in the invocation list, and the exception is
				// logged.
				if (Created != null)
					Created(this, new ProgressEventArgs(progressReporter));
			}
			catch (Exception ex)
			{
				m_log.Catastrophic("RaiseCreatedEvent", "Failed to raise the Created event", ex);
			}
		}
		internal void RaiseChangedEvent(ProgressReporter progressReporter)
		{
			try
			{
				if (Changed != null)
					Changed(this, new ProgressEventArgs(progressReporter));
			}
			catch (Exception ex)
			{
				m_log.Catastrophic("RaiseChangedEvent", "Failed to raise the Changed event", ex);
			}
		}
		internal void RaiseDisposedEvent(ProgressReporter progressReporter)
		{
			try
			{
				if (Disposed != null)
					Disposed(this, new ProgressEventArgs(progressReporter));
			}
			catch (Exception ex)
			{
				m_log.Catastrophic("RaiseDisposedEvent", "Failed to raise the Disposed event", ex);
			}
		}

		#endregion

		private static ProgressManager m_instance;
		private readonly Log m_log;
	}
}
