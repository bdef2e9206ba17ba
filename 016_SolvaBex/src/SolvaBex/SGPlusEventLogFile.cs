/*
 * Reads the device's event log into a log file in two stages: first the inherited header is built
 * and written, then the protocol reads the event records into this file. Both stages count off one
 * shared progress total.
 */
namespace SolvaBex
{
	#region References

	using Definitions;

	using DDCore;
	using CommCore;
	using CPComm;
	using Util;
	#endregion


	internal sealed class SGPlusEventLogFile : SGPlusLogFile
	{
		#region Constructors (1) 

		public SGPlusEventLogFile
		 ( string gensetID
		 )
			: base( 'B', gensetID, 0x80 )
		{
		}
		#endregion Constructors 

		#region Methods (1) 
		// Public Methods (1) 

		public bool ReadAndWriteToFile
		 ( ProgressReporter pr
		 , SGPlusProtocol protocol
		 )
		{
			// The header uses the first HeaderProgressSteps steps, and sixteen more are reserved
			// for the event-log read that follows.
			pr.StepCount = HeaderProgressSteps + 16;
				
			if ( CreateHeader( pr, protocol ) )
			{
				if ( protocol.ReadEventLog( pr, this ) )
				{
					return true;
				}
			}

			return false;
		}
		#endregion Methods 
	}
}
