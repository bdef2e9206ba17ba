using System;

namespace Util
{
	/// <summary>
	/// Reports the progress of one operation, from creation to Dispose, through the events of
	/// ProgressManager: Created when made, Changed on every update, Disposed at the end. With a
	/// step count the progress is a percentage of the steps taken; without one it is a message
	/// and an activity tick.
	/// </summary>
	public sealed class ProgressReporter : IDisposable
	{
		#region Constructors

		public ProgressReporter()
			: this(string.Empty, 0)
		{
		}

		/// <param name="stepCount">The number of IncrementStep calls that make 100 percent.</param>
		public ProgressReporter(int stepCount)
			: this(string.Empty, stepCount)
		{
		}

		public ProgressReporter(string title)
			: this(title, 0)
		{
		}

		private ProgressReporter(string title, int stepCount)
		{
			m_title = title;
			m_message = string.Empty;
			m_stepCount = stepCount;
			ProgressManager.GetInstance().RaiseCreatedEvent(this);
		}

		#endregion

		#region Properties

		public string Title
		{
			get { return m_title; }
		}
		public string Message
		{
			get { return m_message; }
		}
		/// <summary>
		/// True when Percent means something: a step count is set or SetPercent was called.
		/// </summary>
		public bool PercentMode
		{
			get { return m_percentSet || m_stepCount > 0; }
		}
		public int Percent
		{
			get
			{
				if (m_percentSet || m_stepCount <= 0)
					return m_percent;
				return Math.Min(100, m_step * 100 / m_stepCount);
			}
		}
		public int StepCount
		{
			get { return m_stepCount; }
			set
			{
				m_stepCount = value;
				RaiseChanged();
			}
		}

		#endregion

		#region Public functions

		public void SetMessage(string message)
		{
			SetMessage(message, false);
		}

		/// <param name="incrementStep">True also takes one step, as IncrementStep does.</param>
		public void SetMessage(string message, bool incrementStep)
		{
			m_message = message;
			if (incrementStep)
				m_step++;
			RaiseChanged();
		}

		/// <summary>
		/// A message for attempt tryNo of tryCount, e.g. "Reading container ID... (2/3)"; the
		/// attempt count is shown only from the second attempt on.
		/// </summary>
		public void SetMessage(int tryNo, int tryCount, string message)
		{
			SetMessage(tryNo, tryCount, message, false);
		}
		public void SetMessage(int tryNo, int tryCount, string message, bool incrementStep)
		{
			SetMessage(tryNo > 1 ? string.Format("{0} ({1}/{2})", message, tryNo, tryCount) : message, incrementStep);
		}

		/// <summary>
		/// The last message, with the progress complete.
		/// </summary>
		public void SetFinalMessage(string message)
		{
			m_message = message;
			m_step = m_stepCount;
			if (m_percentSet)
				m_percent = 100;
			RaiseChanged();
		}

		public void SetPercent(float percent)
		{
			m_percentSet = true;
			m_percent = (int)Math.Max(0f, Math.Min(100f, percent));
			RaiseChanged();
		}

		public void IncrementStep()
		{
			m_step++;
			RaiseChanged();
		}

		/// <summary>
		/// Tells that the operation is still alive, without a measurable step.
		/// </summary>
		public void IndicateProgress()
		{
			RaiseChanged();
		}

		public void Dispose()
		{
			if (m_disposed)
				return;
			m_disposed = true;
			ProgressManager.GetInstance().RaiseDisposedEvent(this);
		}

		#endregion

		#region Private functions

		private void RaiseChanged()
		{
			if (!m_disposed)
				ProgressManager.GetInstance().RaiseChangedEvent(this);
		}

		#endregion

		#region Variables
		private readonly string m_title;
		private string m_message;
		private int m_stepCount, m_step, m_percent;
		private bool m_percentSet, m_disposed;
		#endregion
	}
}
