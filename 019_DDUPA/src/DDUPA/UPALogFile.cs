/*
 * Base for this driver's log files, passing 0 as DeviceLogFile's last argument.
 */
using DDCore;

namespace DDUPA
{
	internal abstract class UPALogFile : DeviceLogFile
	{
		protected UPALogFile(char prefix, string containerID, byte logType)
			: base(prefix, containerID, logType, 0)
		{
		}
	}
}
