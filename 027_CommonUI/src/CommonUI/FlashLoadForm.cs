using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Interfaces;
using Util;

namespace CommonUI
{
	/// <summary>
	/// Flash loading: the instructions, the flash file (picked with the device's filter), and
	/// Load, which starts the load and shows its progress and result. A question the driver asks
	/// during the load (on its own thread) is answered by the user on the UI thread.
	/// </summary>
	internal sealed class FlashLoadForm : BaseApplyCloseForm
	{
		#region Constructors

		public FlashLoadForm(IDeviceFlashLoad device, string instructions)
		{
			m_device = device;
			Text = "Flash Load";

			Label help = new Label();
			help.Location = new Point(5, 40);
			help.Size = new Size(230, 130);
			help.Text = instructions;
			Controls.Add(help);

			m_file = new TextBox();
			m_file.Name = "tbFile";
			m_file.Location = new Point(5, 175);
			m_file.Size = new Size(165, 22);
			Controls.Add(m_file);

			m_browse = new CustomButtonCtrl();
			m_browse.Text = "...";
			m_browse.Shortcut = Shortcuts.F2;
			m_browse.Location = new Point(175, 172);
			m_browse.Size = new Size(60, 28);
			m_browse.Click += btnBrowse_Click;
			Controls.Add(m_browse);

			m_progress = new ProgressCtrl();
			m_progress.Location = new Point(5, 225);
			m_progress.Size = new Size(230, 40);
			m_progress.Visible = false;
			Controls.Add(m_progress);

			btnApply.Text = "Load";
			btnApply.Click += btnApply_Click;
			btnClose.Click += delegate { Close(); };
		}

		#endregion

		#region Event handlers

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			m_device.FlashLoadResponse += Device_FlashLoadResponse;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			m_device.FlashLoadResponse -= Device_FlashLoadResponse;
			base.OnClosing(e);
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				// The device gives bare patterns such as "*.bnk" or "*.strip;*.sip;".
				string patterns = m_device.FlashFileFilter.Trim(';');
				dialog.Filter = string.Format("Flash files ({0})|{0}", patterns);
				if (dialog.ShowDialog(this) == DialogResult.OK)
					m_file.Text = dialog.FileName;
			}
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			if (m_file.Text.Length == 0)
			{
				MsgBox.Error("Select the flash file first.");
				return;
			}
			if (m_device.BeginFlashLoad(m_file.Text, Continue))
				UpdateUI(false);
			else
				MsgBox.Error("The flash load could not be started.");
		}

		/// <summary>
		/// The driver's question, asked on the UI thread while the driver thread waits.
		/// </summary>
		private void Continue(string text, ref bool @continue)
		{
			bool answer = false;
			if (InvokeRequired)
				Invoke((MethodInvoker)delegate { answer = MsgBox.YesNo(text); });
			else
				answer = MsgBox.YesNo(text);
			@continue = answer;
		}

		private void Device_FlashLoadResponse(object sender, DeviceFlashLoadEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<DeviceFlashLoadEventArgs>(Device_FlashLoadResponse), sender, e);
				return;
			}
			if (e.Success)
				MsgBox.Info("The flash load has completed.");
			else
				MsgBox.Error(string.Format("The flash load failed ({0}).", e.Result));
			UpdateUI(true);
		}

		#endregion

		#region Private functions

		private void UpdateUI(bool enabled)
		{
			m_file.Enabled = m_browse.Enabled = btnApply.Enabled = btnClose.Enabled = enabled;
		}

		#endregion

		#region Variables
		private readonly IDeviceFlashLoad m_device;
		private readonly TextBox m_file;
		private readonly CustomButtonCtrl m_browse;
		private readonly ProgressCtrl m_progress;
		#endregion
	}
}
