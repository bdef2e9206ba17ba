using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Interfaces;

namespace CommonUI
{
	/// <summary>
	/// Transfers the logs of a collection one after the other: each request is sent when the
	/// previous one has been answered, and each result (the saved file, or the failure) is
	/// listed. Close is enabled when all have been handled.
	/// </summary>
	internal sealed class TransferringLogsForm : BaseForm
	{
		#region Constructors

		public TransferringLogsForm(IDeviceLog device, DeviceLogCollection logs)
		{
			m_device = device;
			m_entries = logs.Entries;
			Text = "Transferring Logs";

			m_results = new ListBox();
			m_results.Name = "lbResults";
			m_results.Location = new Point(5, 40);
			m_results.Size = new Size(230, 175);
			m_results.HorizontalScrollbar = true;
			Controls.Add(m_results);

			m_progress = new ProgressCtrl();
			m_progress.Location = new Point(5, 225);
			m_progress.Size = new Size(230, 40);
			m_progress.Visible = false;
			Controls.Add(m_progress);

			m_close = new CustomButtonCtrl();
			m_close.Text = "Close";
			m_close.Shortcut = Shortcuts.Escape;
			m_close.Location = new Point(125, 275);
			m_close.Size = new Size(110, 40);
			m_close.Enabled = false;
			m_close.Click += delegate { Close(); };
			Controls.Add(m_close);
		}

		#endregion

		#region Event handlers

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			m_device.LogResponse += Device_LogResponse;
		}

		protected override bool FormLoaded()
		{
			m_next = 0;
			RequestNext();
			return true;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// The user cannot leave while a transfer is running.
			e.Cancel = !m_close.Enabled;
			if (!e.Cancel)
				m_device.LogResponse -= Device_LogResponse;
			base.OnClosing(e);
		}

		private void Device_LogResponse(object sender, DeviceLogEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<DeviceLogEventArgs>(Device_LogResponse), sender, e);
				return;
			}

			string id = e.ContainerID.Length > 0 ? e.ContainerID : e.GensetID;
			if (e.Success)
				m_results.Items.Add(string.Format("{0}: saved {1} ({2})", LogName(e.Log), e.FileName, id));
			else if (e.LogDataFromDateNotFound)
				m_results.Items.Add(string.Format("{0}: no data from the date given", LogName(e.Log)));
			else
				m_results.Items.Add(string.Format("{0}: failed ({1})", LogName(e.Log), e.Result));
			RequestNext();
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Sends the next request, skipping (and listing as failed) those the driver refuses;
		/// after the last one the form can be closed.
		/// </summary>
		private void RequestNext()
		{
			while (m_next < m_entries.Count)
			{
				KeyValuePair<DeviceLogType, DeviceLogFilter> entry = m_entries[m_next++];
				if (m_device.ReadAndSaveLog(entry.Key, entry.Value))
					return;
				m_results.Items.Add(string.Format("{0}: failed (not started)", LogName(entry.Key)));
			}
			m_results.Items.Add("Done.");
			m_close.Enabled = true;
		}

		/// <summary>
		/// "TemperatureLog" gives "Temperature Log".
		/// </summary>
		private static string LogName(DeviceLogType log)
		{
			return Regex.Replace(log.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
		}

		#endregion

		#region Variables
		private readonly IDeviceLog m_device;
		private readonly IList<KeyValuePair<DeviceLogType, DeviceLogFilter>> m_entries;
		private readonly ListBox m_results;
		private readonly ProgressCtrl m_progress;
		private readonly CustomButtonCtrl m_close;
		private int m_next;
		#endregion
	}
}
