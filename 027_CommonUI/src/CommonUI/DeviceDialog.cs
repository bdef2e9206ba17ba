using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Interfaces;
using Util;

namespace CommonUI
{
	/// <summary>
	/// The pattern of the device dialogs: on Load the controls are locked and the driver's
	/// response event is subscribed, the first showing reads the value, each response unlocks
	/// the controls (a failed read offers Retry, a failed write is reported), Apply writes, and
	/// Closing unsubscribes. The driver answers on its own thread; the answer is handled on the
	/// UI thread.
	/// </summary>
	internal abstract class DeviceDialog<TArgs> : BaseApplyCloseForm where TArgs : DeviceEventArgs
	{
		#region Constructors

		protected DeviceDialog(string title, Action<EventHandler<TArgs>> subscribe, Action<EventHandler<TArgs>> unsubscribe, Func<bool> read)
		{
			m_subscribe = subscribe;
			m_unsubscribe = unsubscribe;
			m_read = read;
			Text = title;

			m_progress = new ProgressCtrl();
			m_progress.Location = new Point(5, 225);
			m_progress.Size = new Size(230, 40);
			m_progress.Visible = false;
			Controls.Add(m_progress);

			btnApply.Click += delegate
			{
				if (Write())
					UpdateUI(false);
			};
			btnClose.Click += delegate { Close(); };
		}

		#endregion

		#region Protected functions

		/// <summary>
		/// Shows the values of a successful read or write.
		/// </summary>
		protected abstract void ShowValues(TArgs e);

		/// <summary>
		/// Sends the write of Apply.
		/// </summary>
		/// <returns>True if the driver took the request.</returns>
		protected abstract bool Write();

		/// <summary>
		/// A label at y with text, and a value label below it; returns the value label.
		/// </summary>
		protected Label AddValue(int y, string text)
		{
			AddCaption(y, text);
			Label value = new Label();
			value.Location = new Point(5, y + 18);
			value.Size = new Size(230, 20);
			value.BackColor = SystemColors.Info;
			value.Font = new Font(FontFamily.GenericSansSerif, 10F, FontStyle.Bold);
			Controls.Add(value);
			return value;
		}

		/// <summary>
		/// A label at y with text, and a text box below it; returns the text box.
		/// </summary>
		protected TextBox AddInput(int y, string text)
		{
			AddCaption(y, text);
			TextBox input = new TextBox();
			input.Location = new Point(5, y + 18);
			input.Size = new Size(230, 22);
			Controls.Add(input);
			return input;
		}

		private void AddCaption(int y, string text)
		{
			Label caption = new Label();
			caption.Location = new Point(5, y);
			caption.Size = new Size(230, 18);
			caption.Text = text;
			Controls.Add(caption);
		}

		/// <summary>
		/// Locks (false) or unlocks the controls; locked while a request is pending.
		/// </summary>
		protected virtual void UpdateUI(bool enabled)
		{
			foreach (Control control in Controls)
			{
				if (control != m_progress)
					control.Enabled = enabled;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateUI(false);
			m_subscribe(Response);
		}

		protected override bool FormLoaded()
		{
			return m_read();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			m_unsubscribe(Response);
			base.OnClosing(e);
		}

		#endregion

		#region Private functions

		private void Response(object sender, TArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<TArgs>(Response), sender, e);
				return;
			}

			if (e.Success)
			{
				ShowValues(e);
				UpdateUI(true);
			}
			else if (e.IsRead)
			{
				if (!(MsgBox.ErrorRetryCancel(string.Format("Failed to read {0} from the controller.", Text)) && m_read()))
					Close();
			}
			else
			{
				MsgBox.Error(string.Format("Failed to write new {0} to the controller.", Text));
				UpdateUI(true);
			}
		}

		#endregion

		#region Variables
		private readonly Action<EventHandler<TArgs>> m_subscribe, m_unsubscribe;
		private readonly Func<bool> m_read;
		private readonly ProgressCtrl m_progress;
		#endregion
	}

	/// <summary>
	/// A dialog for one text value (an ID or a comment): the current value, and a new one that
	/// Apply writes.
	/// </summary>
	internal sealed class TextValueForm<TArgs> : DeviceDialog<TArgs> where TArgs : DeviceEventArgs
	{
		public TextValueForm(string title, Action<EventHandler<TArgs>> subscribe, Action<EventHandler<TArgs>> unsubscribe, Func<bool> read,
			Func<TArgs, string> value, Func<string, bool> write, Func<TArgs, int> maxLength)
			: base(title, subscribe, unsubscribe, read)
		{
			m_value = value;
			m_write = write;
			m_maxLength = maxLength;
			m_current = AddValue(40, "Current " + title + ":");
			m_new = AddInput(90, "New " + title + ":");
		}

		protected override void ShowValues(TArgs e)
		{
			m_current.Text = m_value(e);
			m_new.Text = m_value(e);
			if (m_maxLength != null && m_maxLength(e) > 0)
				m_new.MaxLength = m_maxLength(e);
		}

		protected override bool Write()
		{
			return m_write(m_new.Text);
		}

		private readonly Func<TArgs, string> m_value;
		private readonly Func<string, bool> m_write;
		private readonly Func<TArgs, int> m_maxLength;
		private readonly Label m_current;
		private readonly TextBox m_new;
	}

	/// <summary>
	/// A dialog for one point in time (a clock or a trip start): the current value, and Apply,
	/// which writes the value given by the time function when pressed.
	/// </summary>
	internal sealed class TimeValueForm<TArgs> : DeviceDialog<TArgs> where TArgs : DeviceEventArgs
	{
		public TimeValueForm(string title, string applyText, Action<EventHandler<TArgs>> subscribe, Action<EventHandler<TArgs>> unsubscribe, Func<bool> read,
			Func<TArgs, DateTime> value, Func<bool> write, string note)
			: base(title, subscribe, unsubscribe, read)
		{
			m_value = value;
			m_write = write;
			btnApply.Text = applyText;
			m_current = AddValue(40, title + " (UTC):");
			Label help = new Label();
			help.Location = new Point(5, 90);
			help.Size = new Size(230, 120);
			help.Text = note;
			Controls.Add(help);
		}

		protected override void ShowValues(TArgs e)
		{
			m_current.Text = Common.Formatter.DateTime(m_value(e));
		}

		protected override bool Write()
		{
			return m_write();
		}

		private readonly Func<TArgs, DateTime> m_value;
		private readonly Func<bool> m_write;
		private readonly Label m_current;
	}
}
