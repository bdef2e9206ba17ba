using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI
{
	/// <summary>
	/// Picks a date: OK confirms it, Cancel gives none.
	/// </summary>
	internal sealed class SelectDateForm : BaseForm
	{
		public SelectDateForm(string title)
		{
			Text = title;
			m_picker = new DateTimePicker();
			m_picker.Format = DateTimePickerFormat.Short;
			m_picker.Location = new Point(5, 45);
			m_picker.Size = new Size(230, 22);
			// The picker starts at today.
			m_picker.Value = DateTime.Today;
			Controls.Add(m_picker);

			CustomButtonCtrl ok = new CustomButtonCtrl();
			ok.Text = "OK";
			ok.Shortcut = Shortcuts.F4;
			ok.Location = new Point(5, 275);
			ok.Size = new Size(110, 40);
			// A button's DialogResult closes the modal form with that result, so OK and Cancel
			// need no click handlers.
			ok.DialogResult = DialogResult.OK;
			Controls.Add(ok);

			CustomButtonCtrl cancel = new CustomButtonCtrl();
			cancel.Text = "Cancel";
			cancel.Shortcut = Shortcuts.Escape;
			cancel.Location = new Point(125, 275);
			cancel.Size = new Size(110, 40);
			cancel.DialogResult = DialogResult.Cancel;
			Controls.Add(cancel);
		}

		public DateTime Date
		{
			// Any time of day is dropped, so the result is midnight of the picked day.
			get { return m_picker.Value.Date; }
		}

		private readonly DateTimePicker m_picker;
	}
}
