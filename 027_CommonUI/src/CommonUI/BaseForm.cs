using System;
using System.Drawing;
using System.Windows.Forms;
using Util;

namespace CommonUI
{
	/// <summary>
	/// Base of the program's 240 x 320 forms: a header with the form's Text above the content
	/// (which starts at y = 40), the buttons' Shortcut keys, and FormLoaded, called each time the
	/// form has been shown.
	/// </summary>
	public class BaseForm : Form
	{
		#region Constructors

		public BaseForm()
		{
			m_log = LogManager.GetLogger(GetType());
			KeyPreview = true;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(240, 320);

			m_header = new Label();
			m_header.Location = new Point(0, 0);
			m_header.Size = new Size(240, 35);
			m_header.TextAlign = ContentAlignment.MiddleCenter;
			m_header.Font = new Font(FontFamily.GenericSansSerif, 11F, FontStyle.Bold);
			m_header.BackColor = SystemColors.ActiveCaption;
			m_header.ForeColor = SystemColors.ActiveCaptionText;
			Controls.Add(m_header);
		}

		#endregion

		#region Protected functions

		/// <summary>
		/// Called each time the form has been shown, after Load: the place to send the form's
		/// first request.
		/// </summary>
		/// <returns>False if the request could not be sent; the form then closes.</returns>
		protected virtual bool FormLoaded()
		{
			return true;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (!FormLoaded())
			{
				MsgBox.Error("The request could not be sent to the controller.");
				Close();
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			m_header.Text = Text;
		}

		/// <summary>
		/// Clicks the visible, enabled button whose Shortcut is the key pressed.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			CustomButtonCtrl button = FindButton(Controls, keyData);
			if (button != null)
			{
				button.PerformClick();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion

		#region Private functions

		private static CustomButtonCtrl FindButton(Control.ControlCollection controls, Keys keyData)
		{
			foreach (Control control in controls)
			{
				CustomButtonCtrl button = control as CustomButtonCtrl;
				if (button != null && button.Shortcut != Shortcuts.None && (Keys)button.Shortcut == keyData && button.Visible && button.Enabled)
					return button;
				button = FindButton(control.Controls, keyData);
				if (button != null)
					return button;
			}
			return null;
		}

		#endregion

		#region Variables
		protected Log m_log;
		private readonly Label m_header;
		#endregion
	}

	/// <summary>
	/// A BaseForm with an Apply and a Close button at the bottom.
	/// </summary>
	public class BaseApplyCloseForm : BaseForm
	{
		public BaseApplyCloseForm()
		{
			btnApply = new CustomButtonCtrl();
			btnApply.Location = new Point(5, 275);
			btnApply.Size = new Size(110, 40);
			btnApply.Text = "Apply";
			btnApply.Shortcut = Shortcuts.F4;
			btnApply.Name = "btnApply";

			btnClose = new CustomButtonCtrl();
			btnClose.Location = new Point(125, 275);
			btnClose.Size = new Size(110, 40);
			btnClose.Text = "Close";
			btnClose.Shortcut = Shortcuts.Escape;
			btnClose.Name = "btnClose";

			Controls.Add(btnApply);
			Controls.Add(btnClose);
		}

		protected CustomButtonCtrl btnApply;
		protected CustomButtonCtrl btnClose;
	}
}
