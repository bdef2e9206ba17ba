/*
 * Four device dialogs built on DeviceDialog. Each constructor hands the base a pair of lambdas
 * that add and remove its handler on the device's response event, together with the device's read
 * method, so the base runs subscription, the first read, response handling and unsubscription.
 * Each class lays out its own controls, fills them in ShowValues when a response succeeds, and
 * sends its request in Write. The probe calibration dialog adds a Reset button and reads again
 * after a reset. The correction factor dialog rebuilds one row per probe on each response and
 * writes back the info object it last received.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Interfaces;
using Util;

namespace CommonUI
{
	/// <summary>
	/// Port of load and port of discharge, read and written as one pair.
	/// </summary>
	internal sealed class PortOfLoadDischargeForm : DeviceDialog<DevicePortOfLoadDischargeEventArgs>
	{
		public PortOfLoadDischargeForm(IDevicePortOfLoadDischarge device)
			: base("Port Of Load/Discharge", h => device.PortOfLoadDischargeResponse += h, h => device.PortOfLoadDischargeResponse -= h, device.ReadPortOfLoadDischarge)
		{
			m_device = device;
			m_portOfLoad = AddInput(40, "Port of load (UN/LOCODE):");
			m_portOfDischarge = AddInput(90, "Port of discharge (UN/LOCODE):");
			m_portOfLoad.CharacterCasing = m_portOfDischarge.CharacterCasing = CharacterCasing.Upper;
		}

		protected override void ShowValues(DevicePortOfLoadDischargeEventArgs e)
		{
			m_portOfLoad.Text = e.PortOfLoad;
			m_portOfDischarge.Text = e.PortOfDischarge;
		}

		protected override bool Write()
		{
			// The device's return value reaches the base's Apply handler, which locks the controls
			// only when it is true, until the response arrives.
			return m_device.WritePortOfLoadDischarge(m_portOfLoad.Text, m_portOfDischarge.Text);
		}

		private readonly IDevicePortOfLoadDischarge m_device;
		private readonly TextBox m_portOfLoad, m_portOfDischarge;
	}

	/// <summary>
	/// The container information the controller reports, read only: one line per key present.
	/// </summary>
	internal sealed class ContainerInformationForm : DeviceDialog<DeviceContainerInformationEventArgs>
	{
		public ContainerInformationForm(IDeviceContainerInformation device)
			: base("Container Information", h => device.ContainerInformationResponse += h, h => device.ContainerInformationResponse -= h, device.ReadContainerInformation)
		{
			// A hidden button is skipped by BaseForm.FindButton, which requires Visible, so the F4
			// shortcut of Apply does nothing here either.
			btnApply.Visible = false;
			m_list = new ListView();
			m_list.View = View.Details;
			m_list.Location = new Point(5, 40);
			m_list.Size = new Size(230, 180);
			m_list.Columns.Add("Item", 110);
			m_list.Columns.Add("Value", 115);
			Controls.Add(m_list);
		}

		protected override void ShowValues(DeviceContainerInformationEventArgs e)
		{
			m_list.Items.Clear();
			foreach (KeyValuePair<DeviceContainerInformationEventArgs.ContainerInformation, object> item in e.Data)
			{
				string value;
				// DateTime values go through Formatter, a null value means the controller did not
				// report that item, and any other value is shown with ToString.
				if (item.Value is DateTime)
					value = Formatter.DateTime((DateTime)item.Value);
				else
					value = item.Value == null ? "NOT READ" : item.Value.ToString();
				m_list.Items.Add(new ListViewItem(new string[] { item.Key.ToString(), value }));
			}
		}

		protected override bool Write()
		{
			// Nothing is ever written from this dialog, so Apply, which is hidden in any case,
			// would leave the controls unlocked.
			return false;
		}

		private readonly ListView m_list;
	}

	/// <summary>
	/// The probes' temperatures and correction factors; Calibrate and Reset change the factors.
	/// </summary>
	internal sealed class ProbeCalibrationForm : DeviceDialog<DeviceProbeCalibationEventArgs>
	{
		public ProbeCalibrationForm(IDeviceProbeCalibration device)
			: base("Probe Calibration", h => device.ProbeCalibrationResponse += h, h => device.ProbeCalibrationResponse -= h, device.ReadCalibrationInfo)
		{
			m_device = device;
			btnApply.Text = "Calibrate";
			m_id = AddValue(40, "Container ID / unit serial:");
			m_list = new ListView();
			m_list.View = View.Details;
			m_list.Location = new Point(5, 85);
			m_list.Size = new Size(230, 135);
			m_list.Columns.Add("Probe", 80);
			m_list.Columns.Add("Temp.", 70);
			m_list.Columns.Add("Corr.", 70);
			Controls.Add(m_list);

			m_reset = new CustomButtonCtrl();
			m_reset.Text = "Reset";
			m_reset.Shortcut = Shortcuts.F5;
			m_reset.Location = new Point(5, 230);
			m_reset.Size = new Size(110, 40);
			// The request is sent only after the user confirms. If the device takes it, the
			// controls, this button included, stay locked until the reset's response.
			m_reset.Click += delegate
			{
				if (MsgBox.YesNo("Reset the calibration of all probes?") && m_device.ResetCalibration())
					UpdateUI(false);
			};
			Controls.Add(m_reset);
		}

		protected override void ShowValues(DeviceProbeCalibationEventArgs e)
		{
			// A reset's reply carries no values, so they are read again; only a read carries the ID.
			if (e.ProbeCalibrationRequestType == ProbeCalibrationRequestType.ResetCalibration)
			{
				// The list is refilled when the response to this read arrives, which passes
				// through ShowValues again as a read.
				m_device.ReadCalibrationInfo();
				return;
			}
			if (e.ProbeCalibrationRequestType == ProbeCalibrationRequestType.ReadCalibrationInfo)
				m_id.Text = string.Format("{0} / {1}", e.ContainerId, e.UnitSerial ?? "-");
			m_list.Items.Clear();
			// Rows cover the union of both probe sets: the temperature probes in their order, then
			// any correction-factor probes not already listed. For example, temperatures for P1
			// and P2 and factors for P2 and P3 give the rows P1, P2, P3.
			List<DeviceProbeNames> probes = new List<DeviceProbeNames>();
			if (e.ProbeTemperatureInfo != null)
				probes.AddRange(e.ProbeTemperatureInfo.ProbeNames);
			if (e.ProbeCorrectionFactorInfo != null)
			{
				foreach (DeviceProbeNames probe in e.ProbeCorrectionFactorInfo.ProbeNames)
				{
					if (!probes.Contains(probe))
						probes.Add(probe);
				}
			}
			foreach (DeviceProbeNames probe in probes)
			{
				// A cell shows "-" when its info is absent or lacks that probe, so a row can have
				// one side filled and the other empty.
				string temperature = e.ProbeTemperatureInfo != null && e.ProbeTemperatureInfo.HasProbe(probe) ? Formatter.AbsTemperature(e.ProbeTemperatureInfo.GetProbe(probe).Value, true) : "-";
				string factor = e.ProbeCorrectionFactorInfo != null && e.ProbeCorrectionFactorInfo.HasProbe(probe) ? Formatter.RelativeTemperature(e.ProbeCorrectionFactorInfo.GetProbe(probe).Value, true) : "-";
				m_list.Items.Add(new ListViewItem(new string[] { probe.ToString(), temperature, factor }));
			}
		}

		protected override bool Write()
		{
			// The && operator stops at a No, so nothing is sent, false is returned and the form
			// stays unlocked.
			return MsgBox.YesNo("Calibrate the probes? The probes must all be at the same temperature.") && m_device.CalibrateProbes();
		}

		private readonly IDeviceProbeCalibration m_device;
		private readonly Label m_id;
		private readonly ListView m_list;
		private readonly CustomButtonCtrl m_reset;
	}

	/// <summary>
	/// One correction factor per probe, chosen in the steps and range the controller reports;
	/// Apply writes the whole set.
	/// </summary>
	internal sealed class CorrectionFactorForm : DeviceDialog<DeviceCorrectionFactorEventArgs>
	{
		public CorrectionFactorForm(IDeviceCorrectionFactor device)
			: base("Correction Factor", h => device.CorrectionFactorResponse += h, h => device.CorrectionFactorResponse -= h, device.ReadCorrectionFactor)
		{
			m_device = device;
		}

		protected override void ShowValues(DeviceCorrectionFactorEventArgs e)
		{
			// The received object is kept so that Write edits and sends this same instance, with
			// the controller's step and range intact.
			m_info = e.CorrectionFactorInfo;
			// The rows of an earlier response are removed before rebuilding, so a second response
			// does not stack a second set of rows.
			foreach (Control old in m_rows)
				Controls.Remove(old);
			m_rows.Clear();
			m_values.Clear();

			int y = 40;
			foreach (DeviceProbeNames probe in m_info.ProbeNames)
			{
				Label caption = new Label();
				caption.Location = new Point(5, y + 2);
				caption.Size = new Size(120, 20);
				caption.Text = probe.ToString();
				Controls.Add(caption);

				NumericUpDown value = new NumericUpDown();
				value.Location = new Point(135, y);
				value.Size = new Size(100, 22);
				value.DecimalPlaces = 1;
				// A reported step of 0.5 makes each arrow click change the value by 0.5, shown
				// with one decimal place.
				value.Increment = (decimal)m_info.ProbeCorrectionFactorValueStep;
				value.Minimum = (decimal)m_info.MinProbeCorrectionFactorValue;
				value.Maximum = (decimal)m_info.MaxProbeCorrectionFactorValue;
				// NumericUpDown rejects a Value outside its range, so the reported factor is
				// clamped first. With a range of -5 to 5, a reported 7.3 is shown as 5.
				value.Value = Math.Max(value.Minimum, Math.Min(value.Maximum, (decimal)m_info.GetProbe(probe).Value));
				Controls.Add(value);
				m_values.Add(probe, value);
				m_rows.Add(caption);
				m_rows.Add(value);
				y += 28;
			}
		}

		protected override bool Write()
		{
			// Before any response there is no info to fill, so nothing is sent.
			if (m_info == null)
				return false;
			// Each box's value is copied back into its probe as a float before the whole set is
			// sent in one request.
			foreach (KeyValuePair<DeviceProbeNames, NumericUpDown> value in m_values)
				m_info.GetProbe(value.Key).Value = (float)value.Value.Value;
			return m_device.WriteCorrectionFactor(m_info);
		}

		private readonly IDeviceCorrectionFactor m_device;
		private readonly Dictionary<DeviceProbeNames, NumericUpDown> m_values = new Dictionary<DeviceProbeNames, NumericUpDown>();
		private readonly List<Control> m_rows = new List<Control>();
		private CorrectionFactorInfo m_info;
	}
}
