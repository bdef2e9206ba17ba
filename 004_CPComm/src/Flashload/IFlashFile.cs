/*
 * Read-only view of a flash image: release and compatibility data, application type and checksum,
 * raw bytes and blocks.
 */
#region Using

using System;

using Util;

#endregion // Using

namespace CPComm.Flashload
{
	public interface IFlashFile
	{
		DateTime ReleaseDate { get; }
		byte ReleaseDateVersion { get; }
		byte[] CompatibleHardwareRevisions { get; }
		byte[] CompatibleHardwareTypes { get; }
		byte ApplicationType { get; } 
		uint ApplicationChecksum { get; }	
		byte[] Data { get; }
		DataBlock[] Blocks { get; }
	}
}
