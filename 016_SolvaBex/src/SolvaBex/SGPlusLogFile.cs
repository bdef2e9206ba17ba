/*
 * Base class for device log files whose header is built from live device reads. CreateHeader reads
 * the clock and product information and returns false if either read fails. It then reads the
 * low-fuel warning level, the settings and six timers, and packs them into the header's extra info
 * only if all of those reads succeeded. The header is written in either of those later cases. Each
 * read advances the progress reporter by one step and then pauses through the protocol, and
 * subclasses size their step totals from HeaderProgressSteps.
 */
namespace SolvaBex
{
	#region References
	using System;
	using System.Text;

	using CommCore;
	using CPComm;

	using DDCore;

	using Definitions;

	using Util;
	#endregion

	internal abstract class SGPlusLogFile : DeviceLogFile
	{
		protected SGPlusLogFile
		 ( char prefix
		 , string gensetID
		 , byte logType
		 )
			: base( prefix, gensetID, logType, 0 )
		{
		}
		
		/// <summary>
		/// The ten steps are the date, product information, fuel warning level, settings and six
		/// timers. An early failure returns before all ten are counted.
		/// </summary>
		protected int HeaderProgressSteps
		{
			get
			{
				// HeaderProgressSteps has to match out how many
				// SleepToGiveSGPlusAChance calls we use in CreateHeader
				return 10;
			}
		}

		protected bool CreateHeader( ProgressReporter pr, SGPlusProtocol protocol )
		{
			DateTime time;

			if ( !protocol.ReadDateTime( out time ) )
			{
				return false;
			}

			Header.SetDateTime( time );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			CPProductInformation prodInfo;

			if ( !protocol.SystemProtocol.ReadProductInformation( out prodInfo ) )
			{
				return false;
			}

			// The EEPROM version is the application release followed by the first six characters
			// of the bootloader release. Substring throws if the bootloader string is shorter than
			// six characters.
			Header.SetEEPromVersion( prodInfo.ApplicationRelease +
				prodInfo.BootLoaderRelease.Substring( 0, 6 ) );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			// From here on, failures are accumulated with &= instead of returning early, so every
			// remaining read still runs and advances progress.
			bool success = true;
			// The packed data comes to 40 bytes if each uint takes four bytes and the ushort two:
			// 10 setting bytes, plus six timers at 24 bytes, plus 6 trailing bytes.
			CommChannelBuffer buffer = new CommChannelBuffer( 40, true );
			ushort lowFuelWarningLevel;

			success &= protocol.ReadLowFuelWarningLevel( out lowFuelWarningLevel );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			byte[] settings;

			success &= protocol.ReadSettings( out settings );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			uint timer0;
			success &= protocol.ReadTimer( SGPlusProtocol.TIMER_NO_RUN_HOURS, out timer0 );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			uint timer1;
			success &= protocol.ReadTimer( SGPlusProtocol.TIMER_NO_HOUR_METER_ONE, out timer1 );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			uint timer2;
			success &= protocol.ReadTimer( SGPlusProtocol.TIMER_NO_HOUR_METER_TWO, out timer2 );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			uint timer3;
			success &= protocol.ReadTimer( SGPlusProtocol.TIMER_NO_ENGINE_OFF_HOURS, out timer3 );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			uint timer6;
			success &= protocol.ReadTimer( SGPlusProtocol.TIMER_NO_RUN_HOURS_50HZ, out timer6 );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			uint timer7;
			success &= protocol.ReadTimer( SGPlusProtocol.TIMER_NO_RUN_HOURS_60HZ, out timer7 );
			pr.IncrementStep();
			protocol.SleepToGiveSGPlusAChance();

			if ( success )
			{
				// Settings bytes 12 to 21 go in first. Because index 42 is read below, settings
				// must hold at least 43 bytes.
				for ( int i = 0; i < 10; ++i )
				{
					buffer.AddByte( settings[ 12 + i ] );
				}

				buffer.AddUInt( timer0 );
				buffer.AddUInt( timer1 );
				buffer.AddUInt( timer2 );
				buffer.AddUInt( timer3 );
				buffer.AddUInt( timer6 );
				buffer.AddUInt( timer7 );

				buffer.AddByte( settings[ 22 ] );
				// A zero byte separates settings[22] from the low-fuel warning level.
				buffer.AddByte( 0 );
				buffer.AddUShort( lowFuelWarningLevel );
				buffer.AddByte( settings[ 23 ] );
				buffer.AddByte( settings[ 42 ] );

				Header.SetExtraInfo( buffer.GetBytes( 0, buffer.Count ) );
			}

			// This line is reached even after a failed fuel, settings or timer read, in which case
			// the header is written without extra info from this call.
			return WriteHeaderToFile();
		}
	}
}
