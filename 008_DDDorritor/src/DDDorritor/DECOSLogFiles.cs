/*
 * Builds the header of a controller log file from values read over the protocol, then lets the
 * all-in-one log fill the body. CreateHeader reads date/time and correction factors, packs four
 * probe calibrations into a 125-byte extra block and writes the header. A failed read returns
 * false before anything is written.
 */
using System;
using DDCore;
using Interfaces;
using Util;

namespace DDDorritor
{
	internal abstract class DECOSLogFile: DeviceLogFile
	{
		protected DECOSLogFile(char prefix, string containerID, byte logType)
			: base(prefix, containerID, logType, (byte)0)
		{
		}

		public bool CreateHeader(ProgressReporter pr, DECOSProtocol protocol)
		{
			pr.SetMessage("Creating header...");

			DateTime dateTime;
			if (!protocol.ReadDateTime(out dateTime))
				return false;
			Header.SetDateTime(dateTime);
			pr.IndicateProgress();

			CorrectionFactorInfo corrInfo;
			if (!protocol.ReadCorrectionFactor(out corrInfo))
				return false;
			Header.SetCorrectionFactorInfo(corrInfo);
			pr.IndicateProgress();

			// The extra block is 18 + 107 bytes; calibrations go at offsets 19, 21, 23 and 25, and
			// the rest stays zero.
			byte[] extra = new byte[18 + 107];
			for (int i = 0; i != extra.Length; ++i)
				extra[i] = 0;
			InsertCalibrationValue(corrInfo, DeviceProbeNames.PPS, extra, 19);
			InsertCalibrationValue(corrInfo, DeviceProbeNames.PO, extra, 21);
			InsertCalibrationValue(corrInfo, DeviceProbeNames.ECT, extra, 23);
			InsertCalibrationValue(corrInfo, DeviceProbeNames.AmbientAir, extra, 25);
			Header.SetExtraInfo(extra);
			pr.IndicateProgress();

			return WriteHeaderToFile();
		}

		/// <summary>
		/// A missing probe is marked Error; a correction outside -1 to 1 is marked OutOfRange,
		/// which takes priority.
		/// </summary>
		private void InsertCalibrationValue(CorrectionFactorInfo corrInfo,  DeviceProbeNames name, byte [] buffer, int startIndex)
		{
			var state = ValueStates.Valid;
			if (!corrInfo.HasProbe(name))
				state = ValueStates.Error;
			var value = corrInfo.GetProbe(name).Value;
			if (value < -1f || value > 1f)
				state = ValueStates.OutOfRange;
			TempToOffsettetBytes(state, value, true, buffer, startIndex);
		}
	}

	internal class DECOSAllInOneLogFile: DECOSLogFile
	{
		private DeviceLogFilter m_filter;

		public DECOSAllInOneLogFile(string containerID, DeviceLogFilter filter)
			: base('D', containerID, 10)
		{
			m_filter = filter;
		}

		public bool ReadAndWriteToFile(ProgressReporter pr, DECOSProtocol protocol)
		{
			// The log body is read only after the header was written successfully, because &&
			// stops at the first false.
			return CreateHeader(pr, protocol) &&
			       protocol.ReadAllInOneLog(pr, this);
		}

		public DeviceLogFilter Filter
		{
			get { return m_filter; }
		}
	}
}
