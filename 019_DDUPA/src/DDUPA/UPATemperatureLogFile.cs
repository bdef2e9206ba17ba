/*
 * Temperature log file with prefix 'U' and log type 0; UPAProtocol.ReadTemperatureLog fills it.
 */
using Util;

namespace DDUPA
{
	internal class UPATemperatureLogFile : UPALogFile
	{
		public UPATemperatureLogFile(string containerID)
			: base('U', containerID, 0)
		{
		}

		public bool ReadAndWriteToFile(ProgressReporter pr, UPAProtocol protocol)
		{
			return protocol.ReadTemperatureLog(pr, this);
		}
	}
}
