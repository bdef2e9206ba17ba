/*
 * Reads the three settings from SystemSettings into the controls when the form loads, and writes
 * all three back together on Apply before closing. Close leaves the stored values unchanged. Each
 * caption sits 18 pixels above its control, e.g. caption at 40, COM port box at 58.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using CommonUI;

namespace LogManIIPCApp
{
	/// <summary>
	/// The system settings: the COM port the controllers are connected to, the format of dates
	/// and times, and the temperature unit. Apply stores them.
	/// </summary>
	internal sealed class SystemSettingsForm : BaseApplyCloseForm
	{
		public SystemSettingsForm()
		{
			Text = "System Settings";

			AddCaption("COM port:", 40);
			m_comPort = new NumericUpDown();
			m_comPort.Minimum = 1;
			m_comPort.Maximum = 255;
			m_comPort.Location = new Point(5, 58);
			m_comPort.Size = new Size(230, 22);
			Controls.Add(m_comPort);

			AddCaption("Date and time format:", 90);
			m_dateTimeFormat = new TextBox();
			m_dateTimeFormat.Location = new Point(5, 108);
			m_dateTimeFormat.Size = new Size(230, 22);
			Controls.Add(m_dateTimeFormat);

			AddCaption("Temperature unit:", 140);
			m_temperatureUnit = new ComboBox();
			m_temperatureUnit.DropDownStyle = ComboBoxStyle.DropDownList;
			// The items are the enum values themselves, so setting SelectedItem on load picks the
			// entry equal to the stored unit.
			m_temperatureUnit.Items.AddRange(new object[] { SystemSettings.TemperatureUnits.Celsius, SystemSettings.TemperatureUnits.Fahrenheit });
			m_temperatureUnit.Location = new Point(5, 158);
			m_temperatureUnit.Size = new Size(230, 22);
			Controls.Add(m_temperatureUnit);

			btnApply.Click += btnApply_Click;
			btnClose.Click += delegate { Close(); };
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// NumericUpDown.Value throws outside Minimum..Maximum, so the stored port is clamped
			// first; a stored 0 shows as 1, and is saved as 1 only if Apply is pressed.
			m_comPort.Value = Math.Max(1, Math.Min(255, SystemSettings.COMPort));
			m_dateTimeFormat.Text = SystemSettings.DateTimeFormat;
			m_temperatureUnit.SelectedItem = SystemSettings.TemperatureUnit;
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			// The box allows only whole numbers from 1 to 255, so the decimal converts to int
			// without loss.
			SystemSettings.COMPort = (int)m_comPort.Value;
			SystemSettings.DateTimeFormat = m_dateTimeFormat.Text;
			SystemSettings.TemperatureUnit = (SystemSettings.TemperatureUnits)m_temperatureUnit.SelectedItem;
			Close();
		}

		private void AddCaption(string text, int y)
		{
			Label caption = new Label();
			caption.Text = text;
			caption.Location = new Point(5, y);
			caption.Size = new Size(230, 18);
			Controls.Add(caption);
		}

		internal readonly NumericUpDown m_comPort;
		internal readonly TextBox m_dateTimeFormat;
		internal readonly ComboBox m_temperatureUnit;
	}
}
