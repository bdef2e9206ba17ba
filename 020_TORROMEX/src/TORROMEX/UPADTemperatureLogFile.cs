/*
 * Temperature log file for one container ID, filled by handing itself to the protocol's log
 * reader.
 */
namespace TORROMEX
{
	internal class UPADTemperatureLogFile : UPADLogFile
    {
		public UPADTemperatureLogFile(string containerID)
			: base('U', containerID, 0)
		{
		}

		public bool ReadAndWriteToFile(Util.ProgressReporter pr, UPADProtocol protocol)
		{
			// Returns the protocol's success flag unchanged; the protocol writes the data itself.
			return protocol.ReadTemperatureLog(pr, this);
		}
    }
}
