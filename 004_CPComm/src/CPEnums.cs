/*
 * Result, hardware type and run mode values for CP communication.
 */
namespace CPComm
{
	public enum CPResult
	{
		Success,
		NoReply,
		NACK
	}

	public enum CPHardwareType 
	{
		SGPlus,
		MP4000,
		RS2LAN,
		Unknown
	}

	public enum CPRunMode 
	{
		BootLoader,
		Application,
		Unused,
		Unknown
	}
}
