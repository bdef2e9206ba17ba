using System;
using System.Drawing;
using System.Windows.Forms;
using Util;

namespace CommonUI
{
	/// <summary>
	/// Shows the progress of the driver's operations: it appears when a ProgressReporter is
	/// created, shows its title, message and percentage (or an activity bar without one), and
	/// hides when the last reporter is disposed. The ProgressManager events come on the driver
	/// thread and are handled on the UI thread.
	/// </summary>
	public class ProgressCtrl : UserControl
	{
		#region Constructors

		public ProgressCtrl()
		{
			m_label = new Label();
			m_label.Dock = DockStyle.Top;
			m_label.Height = 18;
			m_bar = new ProgressBar();
			m_bar.Dock = DockStyle.Bottom;
			m_bar.Height = 16;
			Controls.Add(m_label);
			Controls.Add(m_bar);

			ProgressManager manager = ProgressManager.GetInstance();
			manager.Created += Progress_Created;
			manager.Changed += Progress_Changed;
			manager.Disposed += Progress_Disposed;
		}

		#endregion

		#region Private functions

		private void Progress_Created(object sender, ProgressEventArgs e)
		{
			OnUIThread(delegate
			{
				m_alive++;
				Show(e);
				Visible = true;
				BringToFront();
			});
		}

		private void Progress_Changed(object sender, ProgressEventArgs e)
		{
			OnUIThread(delegate { Show(e); });
		}

		private void Progress_Disposed(object sender, ProgressEventArgs e)
		{
			OnUIThread(delegate
			{
				m_alive = Math.Max(0, m_alive - 1);
				if (m_alive == 0)
					Visible = false;
			});
		}

		private void Show(ProgressEventArgs e)
		{
			m_label.Text = string.IsNullOrEmpty(e.Title) ? e.Message : e.Title + ": " + e.Message;
			if (e.PercentMode)
			{
				m_bar.Style = ProgressBarStyle.Continuous;
				m_bar.Value = Math.Max(0, Math.Min(100, e.Percent));
			}
			else
			{
				m_bar.Style = ProgressBarStyle.Marquee;
			}
		}

		/// <summary>
		/// Runs action on the UI thread, if the control or (while it is hidden) its form has a
		/// window to run it in.
		/// </summary>
		private void OnUIThread(MethodInvoker action)
		{
			try
			{
				Control window = IsHandleCreated ? (Control)this : FindForm();
				if (window == null || !window.IsHandleCreated || IsDisposed)
					return;
				if (window.InvokeRequired)
					window.BeginInvoke(action);
				else
					action();
			}
			catch (InvalidOperationException)
			{
				// The window went away between the check and the call.
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ProgressManager manager = ProgressManager.GetInstance();
				manager.Created -= Progress_Created;
				manager.Changed -= Progress_Changed;
				manager.Disposed -= Progress_Disposed;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Variables
		private readonly Label m_label;
		private readonly ProgressBar m_bar;
		private int m_alive;
		#endregion
	}
}
