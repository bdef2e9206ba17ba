using System;

namespace TORROMEX
{
    /// <summary>
    /// Base class for all UPA log files
    /// </summary>
	internal abstract class UPADLogFile : DDCore.DeviceLogFile
    {
		#region Constructor
		protected UPADLogFile(char prefix, string containerID, byte logType)
			: base(prefix, containerID, logType, 0)
		{
		}
		#endregion

		#region Methods for transferring data
		/// <summary>
		/// The header time comes from the controller clock, not the PC; if that read fails, nothing
		/// is written.
		/// </summary>
		protected bool CreateHeader(Util.ProgressReporter pr, UPADProtocol protocol)
		{
			// Now write some header information.
			pr.SetMessage("Creating header...");

			// Get the date/time and set it in the header.
            DateTime dateTime;
            if (!protocol.ReadDateTime(out dateTime))
				return false;
			Header.SetDateTime(dateTime);
			pr.IndicateProgress();

			// Write out the header to the file.
			return WriteHeaderToFile();
		}
		#endregion
	}
}
