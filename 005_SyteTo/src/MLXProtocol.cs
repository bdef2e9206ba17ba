/*
 * Reads and writes a temperature controller's data tables through MLXCCNProtocol, which must first
 * be given a channel by Initialize. Each method reads a numbered table at the DataCorder or
 * Controller address into the shared receive buffer, or builds a request in the shared send buffer
 * and writes it. The methods pick fields out of those buffers at fixed offsets. Because both
 * buffers are reused by every call, a received table is only valid until the next read, and
 * ReadDeviceInfo relies on that to parse serial numbers from whichever table it read last. The log
 * download writes a request, polls a status byte until data is ready, then streams every block of
 * the reply into the log file.
 */
using System;
using CommCore;
using CommRS232;
using Interfaces;
using Util;
namespace SyteTo
{
	internal sealed class MLXProtocol
	{
		/// <summary>
		/// Step between allowed probe correction values; it is handed to callers through
		/// CorrectionFactorInfo and is not used for any check here.
		/// </summary>
		private const float PROBE_CORRECTION_FACTOR_VALUE_STEP = 0.1F;

		/// <summary>
		/// Lower bound that CanCalibrateProbe applies to the sum of a probe reading and its
		/// correction.
		/// </summary>
		private const float  MIN_PROBE_CORRECTION_FACTOR_VALUE =  -0.3F;

		private const float  MAX_PROBE_CORRECTION_FACTOR_VALUE =   0.3F;

		/// <summary>
		/// Usable characters of the trip comment; the rest of its 128-byte table is filled with
		/// 0xff.
		/// </summary>
		private const int MAX_ISO_TRIP_COMMENT_LENGTH = 13;

		private readonly Log m_log;
		private readonly MLXCCNProtocol m_ccnProtocol;
		/// <summary>
		/// Shared receive buffer, overwritten by every ReadTable call in this class; offsets used
		/// by the parsing methods refer to whatever table was read last.
		/// </summary>
		private readonly CommChannelBuffer m_rxTable;
		/// <summary>
		/// Shared send buffer; each writer clears it before filling it, so nothing carries over
		/// between requests.
		/// </summary>
		private readonly CommChannelBuffer m_txTable;
		
		/// <summary>
		/// Set by SetupPolling when polling ends on status 255, and cleared at the start of every
		/// poll.
		/// </summary>
		private bool m_logDataFromDateNotFound;
		
		public MLXProtocol()
		{
			m_log = LogManager.GetLogger( GetType() );
			m_ccnProtocol = new MLXCCNProtocol();
			m_rxTable = new CommChannelBuffer( 512, true );
			m_txTable = new CommChannelBuffer( 512, true );
		}
		
		internal bool LogDataFromDateNotFound {
			get {
				return m_logDataFromDateNotFound;
			}
			set {
				m_logDataFromDateNotFound = value;
			}
		}
		
		/// <summary>
		/// Must be called before any other method, since every other method goes through
		/// m_ccnProtocol.
		/// </summary>
		public bool Initialize( CommCore.CommChannel channel )
		{
			return m_ccnProtocol.Initialize( channel );
		}

		/// <summary>
		/// Succeeds only when ReadDeviceInfo recognises a device, logging which data recorder and
		/// controller types were found.
		/// </summary>
		public bool Connect()
		{
			DeviceInfo deviceInfo;
			
			if( this.ReadDeviceInfo(out deviceInfo) )
			{
				m_log.Info( "Connect", string.Format("Datacorder..................: {0}", deviceInfo.DataCorderPresent) );
				m_log.Info( "Connect", string.Format("Datacorder SW version.......: {0}", deviceInfo.DataCorderSoftwareVersion) );
				m_log.Info( "Connect", string.Format("Controller..................: {0}", deviceInfo.ControllerPresent) );
	
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Read container id
		/// </summary>
		/// <param name="containerID"></param>
		/// <returns></returns>
		public bool ReadContainerID( out string containerID )
		{
			containerID = string.Empty;

			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 5, 1, m_rxTable ) )
			{
				// Offset 10 follows the software version that ReadDeviceInfo reads from the same
				// table at offset 8.
				containerID = m_rxTable.GetString( 10, 11 );

				return true;
			}

			return false;
		}

		/// <summary>
		/// Write container id
		/// </summary>
		/// <param name="containerID"></param>
		/// <returns></returns>
		public bool WriteContainerID( string containerID )
		{
			// Exactly 11 characters are required; any other length throws rather than returning
			// false.
			if( containerID.Length == 11 )
			{
				m_txTable.Clear();
				m_txTable.AddString( containerID );

				// Writes go to table 18, 8, while ReadContainerID reads the value back from table
				// 5, 1.
				return m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 18, 8, m_txTable );
			}

			throw new ArgumentOutOfRangeException( "containerID", "Must be 11 characters long" );
		}
		
		/// <summary>
		/// Read the tempature controller's date and time. 
		/// </summary>
		/// <returns>dateTime if ok, DateTime.MinValue if error</returns>
		public bool ReadDateTime( out DateTime dateTime )
		{
			// On read failure the caller gets false and MinValue; on a date the DateTime
			// constructor rejects, it still gets true but with MinValue left in place.
			dateTime = DateTime.MinValue;

			// ML2 firmware don't count second in datacoder ccn table
			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 3, 1, m_rxTable ) )
			{
				try
				{
					// Layout matches WriteDateTime: [0] hour, [1] minute, [2] day of week
					// (ignored), [3] month, [4] day, [5] two-digit year. Bytes 14, 30, 2, 6, 15,
					// 24 give 2024-06-15 14:30:00.
					dateTime = new DateTime( m_rxTable[5] + 2000,
											m_rxTable[3],
											m_rxTable[4],
											m_rxTable[0],
											m_rxTable[1],
											0 );
				}
				catch( Exception e )
				{
					m_log.Error( "ReadDateTime", "Invalid date / time stored in controller", e );
				}
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// Write the tempature controller's date and time.
		/// Does not check whether the date is valid or not.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		public bool WriteDateTime( ref DateTime dateTime )
		{
			// Seconds are dropped before sending, and the truncated value is handed back through
			// ref so the caller sees what the device will hold.
			dateTime = new DateTime( dateTime.Year,
									 dateTime.Month,
									 dateTime.Day,
									 dateTime.Hour,
									 dateTime.Minute,
									 0 );
			
			m_txTable.Clear();
			m_txTable.AddByte( Convert.ToByte( dateTime.Hour ) );
			m_txTable.AddByte( Convert.ToByte( dateTime.Minute ) );
			// Sunday is sent as 0 through Saturday as 6, the same numbering DayOfWeek uses.
			switch( dateTime.DayOfWeek )
			{
				case DayOfWeek.Sunday:
					m_txTable.AddByte( Convert.ToByte( 0 ) );
					break;
				case DayOfWeek.Monday:
					m_txTable.AddByte( Convert.ToByte( 1 ) );
					break;
				case DayOfWeek.Tuesday:
					m_txTable.AddByte( Convert.ToByte( 2 ) );
					break;
				case DayOfWeek.Wednesday:
					m_txTable.AddByte( Convert.ToByte( 3 ) );
					break;
				case DayOfWeek.Thursday:
					m_txTable.AddByte( Convert.ToByte( 4 ) );
					break;
				case DayOfWeek.Friday:
					m_txTable.AddByte( Convert.ToByte( 5 ) );
					break;
				case DayOfWeek.Saturday:
					m_txTable.AddByte( Convert.ToByte( 6 ) );
					break;
			}
			m_txTable.AddByte( Convert.ToByte( dateTime.Month ) );
			m_txTable.AddByte( Convert.ToByte( dateTime.Day ) );
			// Convert.ToByte throws OverflowException for years before 2000 or after 2255.
			m_txTable.AddByte( Convert.ToByte( dateTime.Year - 2000 ) );

			return m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 3, 1, m_txTable );
		}

		public bool ReadISOTripComment( out string isoTripComment, out int maxISOTripCommentLength )
		{
			isoTripComment = string.Empty;
			maxISOTripCommentLength = MAX_ISO_TRIP_COMMENT_LENGTH;

			// Only a reply of exactly 128 bytes is accepted, matching the 128 bytes
			// WriteISOTripComment sends.
			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 5, 9, m_rxTable ) && m_rxTable.Count == 128 )
			{
				int i = 0;
				
				// Read one char at a time
				for( i=0; ( i<m_rxTable.Count && m_rxTable[i]!=0xff && i<maxISOTripCommentLength ); i++ )
					;
				if( i > 0 )
				{
					isoTripComment = m_rxTable.GetString( 0, i );
				}

				// Removes the space padding added on write, so "ABC" stored as "ABC" plus ten
				// spaces reads back as "ABC".
				isoTripComment = isoTripComment.Trim();

				return true;
			}
			
			return false;
		}

		public bool WriteISOTripComment( ref string isoTripComment )
		{
			// The trimmed text is handed back through ref, and the length limit is checked after
			// trimming.
			isoTripComment = isoTripComment.Trim();

			if( isoTripComment.Length > MAX_ISO_TRIP_COMMENT_LENGTH )
			{
				throw new ArgumentOutOfRangeException( "isoTripComment", string.Format( "Max. length is {0}", MAX_ISO_TRIP_COMMENT_LENGTH ) );
			}

			m_txTable.Clear();
			// Pads with spaces to 13 characters, then fills with 0xff until the buffer holds 128
			// bytes.
			m_txTable.AddString( isoTripComment.PadRight( MAX_ISO_TRIP_COMMENT_LENGTH ) );
			while( m_txTable.Count < 128 )
			{
				m_txTable.AddByte( 0xff );
			}
			
			return m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 5, 9, m_txTable );
		}
		
		/// <summary>
		/// Return date of all-in-one log trip start, first record physical date and LEN block.  
		/// </summary>
		/// <param name="tripStartInfo"></param>
		/// <returns></returns>
		public bool ReadTripStart( out TripStartInfo tripStartInfo )
		{
			DateTime tripDate = DateTime.MinValue;
			DateTime recordDate = DateTime.MinValue;
			int recordCount = 0;

			tripStartInfo = null;
			
			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 5, 3, m_rxTable ) )
			{
				try
				{
					// Trip start layout in this table: [0] month, [1] day, [2] two-digit year, [3]
					// hour, [4] minute.
					tripDate = new DateTime( m_rxTable[2] + 2000,
											m_rxTable[0],
											m_rxTable[1],
											m_rxTable[3],
											m_rxTable[4],
											0 );
				}
				catch( Exception e )
				{
					m_log.Warning( "ReadTripStart", "Invalid trip start date stored in controller", e );
				}

				try
				{
					// First-record date: [9] month, [10] day, [11] two-digit year, at midnight.
					recordDate = new DateTime( m_rxTable[11] + 2000,
											m_rxTable[9],
											m_rxTable[10],
											0,
											0,
											0 );
				}
				catch( Exception e )
				{
					m_log.Warning( "ReadTripStart", "Invalid first record date stored in controller", e );

					tripDate = DateTime.MinValue;
				}
				
				// Record count is a little-endian 16-bit value at bytes 7 and 8; bytes 7 = 0x10
				// and 8 = 0x02 give 2*256+16 = 528.
				recordCount = m_rxTable[8]*256+m_rxTable[7];

				tripStartInfo = new TripStartInfo( tripDate, recordDate, recordCount );

				return true;
			}

			return false;
		}

		/// <summary>
		/// Polls the status table after a log request has been written. It returns true as soon as
		/// status byte 0 is 1, and returns false at once if a read fails. Otherwise it returns
		/// false after 50 reads taken back to back with no pause.
		/// </summary>
		private bool SetupPolling()
		{
			int timeOut = 50;
			byte returnStatus = 0;

			m_logDataFromDateNotFound = false;
			
			do
			{
				if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 12, 2, m_rxTable ) )
				{
					returnStatus = m_rxTable.GetByte( 0 );
					if( returnStatus == 1 )
					{
						return true;
					}
				}
				else
				{
					m_log.Error( "SetupPolling", "SetupPolling FAILED" );
					return false;
				}
				
				timeOut--;
			}
			while( timeOut > 0 && returnStatus != 1 );

			m_log.Error( "SetupPolling", string.Format( "Data NOT found/timeout, counter={0}, returnStatus={1}", timeOut, returnStatus ) );

			// A final status of 255 is recorded for callers through LogDataFromDateNotFound; any
			// other status only shows in the log.
			if( returnStatus == 255 )
			{
				m_logDataFromDateNotFound = true;
			}
			
			return false;
		}

		/// <summary>
		/// Reads one log record's blocks from table 13 and appends each block's raw bytes to the
		/// log file. Block 1 gives the block count, block 2 the record number, and block 3 two byte
		/// limits. The data blocks 6 to 18 and 19 onward are each cut short once those limits are
		/// reached. Returns false as soon as any block read fails, leaving the blocks already read
		/// in the file.
		/// </summary>
		private bool WriteBlock( ref MLXAllInOneLogFile logFile, ref int currentDayRecord )
		{
			int currentPhysicalLocation = 0;
			int currentRecord = 0;
			int endPhysicalLocation = 0;
			int endRecord = 0;
			// blockCount starts at 1 only so block 1 is read; block 1 then sets the real upper
			// bound.
			for( int blockCount=1, i=1; i<=blockCount; i++ )
			{
				if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 13, Convert.ToByte(i), m_rxTable ) )
				{
					if( i == 1 )
					{
						ushort rawDataRecordInfo;
						rawDataRecordInfo = m_rxTable.GetUShort( 0 );

						// nbr of data blocks to read
						blockCount = m_rxTable.GetByte( 2 );
						
						// The header is created with the record number the caller passed in,
						// before block 2 replaces it.
						logFile.CreateCTDRecordHeader( this, DeviceHeaderType.RawDataRecord, rawDataRecordInfo, currentDayRecord );
					}
					else if( i == 2 )
					{
						// Updates the caller's record number through ref;
						// ReadAndWriteAllInOneLogToFile continues counting from this value.
						currentDayRecord = m_rxTable.GetUShort( 2 );
					}
					else if( i == 3 )
					{
						currentPhysicalLocation = m_rxTable.GetUShort( 11 );
						endPhysicalLocation = m_rxTable.GetUShort( 13 );
					}
					else if( i >= 6 && i < 19 )
					{
						// Counts bytes received in blocks 6 to 18. Once the total reaches the
						// limit from block 3, i is set to 18 so the loop's increment jumps to
						// block 19. With a limit of 100 and 64-byte blocks, block 7 reaches 128
						// and block 19 is read next.
						currentRecord += m_rxTable.Count;
						if( currentRecord >= currentPhysicalLocation )
						{
							i = 19-1;
						}
					}
					else if( i >= 19 )
					{
						endRecord += m_rxTable.Count;
						if( endRecord >= endPhysicalLocation )
						{
							// Setting i to blockCount ends the loop after this block is written.
							i = blockCount;
						}
					}

					// Blocks 4 and 5, and each block that triggers a jump, are still written to
					// the file.
					logFile.WriteBytes( m_rxTable.Bytes, 0, m_rxTable.Count );
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Read and write all-in-one log file
		/// </summary>
		/// <param name="pr"></param>
		/// <param name="logFile"></param>
		/// <returns></returns>
		public bool ReadAndWriteAllInOneLogToFile( ProgressReporter pr, MLXAllInOneLogFile logFile )
		{
			int currentDayRecord = 0;
			int lastRecord = logFile.TripStartInfo.RecordCount;
			bool firstTime = true;
			DateTime dateFrom = DateTime.MinValue;
			
			m_txTable.Clear();

			if( logFile.Filter.Type == DeviceLogFilter.FilterType.FromTripStart )
			{
				currentDayRecord = 0;
				dateFrom = logFile.TripStartInfo.TripBeginDate;
				// Date request: mode byte 0, then month, day, two-digit year and 0x01.
				m_txTable.AddByte( 0 );
				m_txTable.AddByte( Convert.ToByte( dateFrom.Month ) );
				m_txTable.AddByte( Convert.ToByte( dateFrom.Day ) );
				m_txTable.AddByte( (byte)( dateFrom.Year - 2000 ) );
				m_txTable.AddByte( 0x01 );
			}
			else if( logFile.Filter.Type == DeviceLogFilter.FilterType.FromDate )
			{
				currentDayRecord = 0;
				dateFrom = logFile.Filter.FromDate;
				m_txTable.AddByte( 0 );
				m_txTable.AddByte( Convert.ToByte( dateFrom.Month ) );
				m_txTable.AddByte( Convert.ToByte( dateFrom.Day ) );
				m_txTable.AddByte( (byte)( dateFrom.Year - 2000 ) );
				m_txTable.AddByte( 0x01 );
			}
			else if( logFile.Filter.Type == DeviceLogFilter.FilterType.Empty )
			{
				currentDayRecord = 1;
				// Record request: mode byte 1, the 16-bit record number, then two zero bytes; the
				// loop builds the same form for later records.
				m_txTable.AddByte( 1 );
				m_txTable.AddUShort( Convert.ToUInt16(currentDayRecord) );
				m_txTable.AddByte( 0 );
				m_txTable.AddByte( 0 );
			}
			else
			{
				throw new ArgumentOutOfRangeException( "logFile.Filter.Type", "Unhandled filter type: " + logFile.Filter.Type.ToString() );
			}

			// The loop bound is one past the reported record count, so with RecordCount 9 records
			// run up to number 10.
			lastRecord++;
			while( currentDayRecord <= lastRecord )
			{
				if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 12, 1, m_txTable ) )
				{
					if( SetupPolling() )
					{
						if( !WriteBlock( ref logFile, ref currentDayRecord ) )
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
				
				if( firstTime )
				{
				   // Set after the first record, once WriteBlock has replaced currentDayRecord
				   // with the device's number. If the first record is number 3 and lastRecord is
				   // 10, there are 8 steps.
				   pr.StepCount = lastRecord-currentDayRecord+1;
				   firstTime = false;
				}
				pr.SetMessage( string.Format( "Transferring all-in-one log {0}/{1}...", currentDayRecord, lastRecord ) );
				pr.IncrementStep();

				currentDayRecord += 1;
				m_txTable.Clear();
				m_txTable.AddByte( 1 );
				m_txTable.AddUShort( Convert.ToUInt16(currentDayRecord) );
				m_txTable.AddByte( 0 );
				m_txTable.AddByte( 0 );
			}

			return true;
		}

		/// <summary>
		/// Read device information, serial numbers, ATM serial numbers
		/// </summary>
		/// <param name="deviceInfo"></param>
		private void ReadControllerSerialNumber( ref DeviceInfo deviceInfo )
		{
			// Both branches take the data recorder serial from bytes 0 to 7. With an enhanced
			// header the controller is given the same serial; otherwise it is left empty.
			if( deviceInfo.EnhancedHeader )
			{
				deviceInfo.DataCorderSerialNumber = m_rxTable.GetString( 0, 8 );
				deviceInfo.ControllerSerialNumber = deviceInfo.DataCorderSerialNumber;
			}
			else
			{
				deviceInfo.DataCorderSerialNumber = m_rxTable.GetString( 0, 8 );
				deviceInfo.ControllerSerialNumber = string.Empty;
			}
		}

		/// <summary>
		/// Reads from the table last read into m_rxTable. ML2i takes 8 characters at offset 22 and
		/// ML2 takes 9 at offset 33. Any other type gets "00000000".
		/// </summary>
		private void ReadControllerATMSerialNumber( ref DeviceInfo deviceInfo )
		{
			if( deviceInfo.IsControllerOfType( DeviceType.ML2i ) )
			{
				deviceInfo.ControllerATMSerialNumber = m_rxTable.GetString( 22, 8 );
			}
			else if( deviceInfo.IsControllerOfType( DeviceType.ML2 ) )
			{
				deviceInfo.ControllerATMSerialNumber = m_rxTable.GetString( 33, 9 );
			}
			else
			{
				deviceInfo.ControllerATMSerialNumber = "".PadLeft( 8, '0' );
			}
		}

		/// <summary>
		/// Builds 6-byte revision arrays whose first two bytes come from the last table read and
		/// whose other four are zero. ML2 reads separate data recorder and controller revisions
		/// from offsets 8 and 18. ML2i uses the offset 8 revision for both. Any other type returns
		/// false and sets nothing.
		/// </summary>
		private bool FillEnhancedHeader( ref DeviceInfo deviceInfo )
		{
			byte[] version = new byte[6];

			if( deviceInfo.IsControllerOfType( DeviceType.ML2 ) )
			{
				version[0] = m_rxTable.GetByte( 8 );
				version[1] = m_rxTable.GetByte( 9 );
				version[2] = 0x00;
				version[3] = 0x00;
				version[4] = 0x00;
				version[5] = 0x00;
				deviceInfo.DataCorderSWRev = version;

				// A new array is needed because the previous one now belongs to
				// deviceInfo.DataCorderSWRev.
				version = new byte[6];

				version[0] = m_rxTable.GetByte( 18 );
				version[1] = m_rxTable.GetByte( 19 );
				version[2] = 0x00;
				version[3] = 0x00;
				version[4] = 0x00;
				version[5] = 0x00;
				deviceInfo.ControllerSWRev = version;

				return true;
			}
			else if( deviceInfo.IsControllerOfType( DeviceType.ML2i ) )
			{
				version[0] = m_rxTable.GetByte( 8 );
				version[1] = m_rxTable.GetByte( 9 );
				version[2] = 0x00;
				version[3] = 0x00;
				version[4] = 0x00;
				version[5] = 0x00;
				deviceInfo.DataCorderSWRev = version;
				deviceInfo.ControllerSWRev = version;

				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Read device information
		/// </summary>
		/// <param name="deviceInfo"></param>
		/// <returns>false when error or no controller</returns>
		public bool ReadDeviceInfo( out DeviceInfo deviceInfo )
		{
			bool found = false;
			
			deviceInfo = new DeviceInfo();
			
			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 5, 1, m_rxTable ) )
			{
				// The data recorder's software version number decides the device type and whether
				// the enhanced header is present.
				ushort datacorderSoftwareVersion = m_rxTable.GetUShort( 8 );

				deviceInfo.DataCorderSoftwareVersion = datacorderSoftwareVersion;

				if( datacorderSoftwareVersion >= 2000 && datacorderSoftwareVersion < 3000 )
				{
					deviceInfo.DataCorderPresent = DeviceType.ML2;
					
					// This read replaces the data recorder table in m_rxTable when the controller
					// answers, so later header and serial parsing use the controller's table.
					if( m_ccnProtocol.ReadTable(MLXCCNProtocol.Address.Controller, 5, 1, m_rxTable) )
					{
						deviceInfo.ControllerPresent = DeviceType.ML2;
					}
					
					found = true;
				}
				
				// Version ranges: 2000 to 2999 means ML2, and 5000 to 5999 or 9000 to 9998 mean
				// ML2i. Any other version leaves found false.
				if( (datacorderSoftwareVersion >= 5000 && datacorderSoftwareVersion < 6000) ||
				    (datacorderSoftwareVersion >= 9000 && datacorderSoftwareVersion < 9999) )
				{
					deviceInfo.DataCorderPresent = DeviceType.ML2i;
					deviceInfo.ControllerPresent =  DeviceType.ML2i;
					found = true;
				}
				
				// These ranges fall inside the ML2 and ML2i ranges above. Version 2150 is
				// therefore an ML2 with an enhanced header, and 5150 an ML2i with one.
				if( (datacorderSoftwareVersion >= 2100 && datacorderSoftwareVersion < 2200) ||
				    (datacorderSoftwareVersion >= 5100 && datacorderSoftwareVersion < 5200) )
				{
					deviceInfo.EnhancedHeader = true;

					FillEnhancedHeader( ref deviceInfo ); 
				}
			}
			else
			{
				// When the data recorder does not answer, the device counts as found only if the
				// controller answers. In that case it is typed ML2 and its table is used for
				// serial parsing.
				deviceInfo.ControllerPresent = DeviceType.ML2i;

				// no answer => ML2i ?
				if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.Controller, 5, 1, m_rxTable ) )
				{
					deviceInfo.ControllerPresent = DeviceType.ML2;
					found = true;
				}
			}
			
			// Serial parsing runs only when found, since it reads straight out of the table last
			// received.
			if( found )
			{
				ReadControllerSerialNumber( ref deviceInfo );
				
				ReadControllerATMSerialNumber( ref deviceInfo );
			}
			
			return found;
		}

		/// <summary>
		/// Read thermistor readings
		/// </summary>
		/// <returns>null when error or info</returns>
		public bool ReadProbeTemperatures( out ProbeTemperatureInfo tempInfo )
		{
			tempInfo = null;
			
			// The four probe readings are floats at offsets 74, 78, 82 and 86 of table 7, 12.
			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 7, 12, m_rxTable ) )
			{
				tempInfo = new ProbeTemperatureInfo();
				tempInfo.AddProbe( DeviceProbeNames.ReturnAir, m_rxTable.GetFloat( 74 ) );
				tempInfo.AddProbe( DeviceProbeNames.SupplyAir, m_rxTable.GetFloat( 78 ) );
				tempInfo.AddProbe( DeviceProbeNames.AmbientAir, m_rxTable.GetFloat( 82 ) );
				tempInfo.AddProbe( DeviceProbeNames.Supply2  , m_rxTable.GetFloat( 86 ) );
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// The limits and step are filled in even when the read fails. The per-probe values from
		/// offsets 23, 32, 41 and 50 of table 8, 2 are added only on success.
		/// </summary>
		public bool ReadCorrectionFactor( out CorrectionFactorInfo corrInfo )
		{
			corrInfo = new CorrectionFactorInfo();
			corrInfo.MinProbeCorrectionFactorValue = MLXProtocol.MIN_PROBE_CORRECTION_FACTOR_VALUE;
			corrInfo.MaxProbeCorrectionFactorValue = MLXProtocol.MAX_PROBE_CORRECTION_FACTOR_VALUE;
			corrInfo.ProbeCorrectionFactorValueStep = MLXProtocol.PROBE_CORRECTION_FACTOR_VALUE_STEP;
			
			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 8, 2, m_rxTable ) )
			{
				corrInfo.AddProbe( DeviceProbeNames.ReturnAir, m_rxTable.GetFloat( 23 ) );
				corrInfo.AddProbe( DeviceProbeNames.SupplyAir, m_rxTable.GetFloat( 32 ) );
				corrInfo.AddProbe( DeviceProbeNames.AmbientAir, m_rxTable.GetFloat( 41 ) );
				corrInfo.AddProbe( DeviceProbeNames.Supply2  , m_rxTable.GetFloat( 50 ) );

				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Read thermistor calibration values
		/// </summary>
		/// <param name="table"></param>
		/// <returns>False if any errors.</returns>
		public bool ReadThermistorCalibrationValue( out byte[] table )
		{
			// The array is always allocated, so callers get 30 zero bytes on failure. A reply of
			// any length other than 30 also counts as failure.
			table = new byte[30];

			if( m_ccnProtocol.ReadTable(MLXCCNProtocol.Address.DataCorder, 5, 5, m_rxTable) && m_rxTable.Count==30 )
			{
				Array.Copy( m_rxTable.Bytes, 0, table, 0, 30 );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reset calibration
		/// </summary>
		/// <returns>False if any errors.</returns>
		public bool ResetCalibration()
		{
			m_txTable.Clear();
			// 0x3c equals the mask CalibrateProbes builds with all four probe bits set
			// (0x04|0x08|0x10|0x20). It is written before command byte 0x05.
			m_txTable.AddByte( 0x03 );
			m_txTable.AddByte( 0x3c );

			if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 8, 1, m_txTable ) )
			{
				m_txTable.Clear();
				m_txTable.AddByte( 0x05 );

				return m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 8, 1, m_txTable );
			}
			
			return false;
		}

		/// <summary>
		/// The reading plus its current correction must lie within the min and max correction
		/// bounds. A reading of 0.1 with correction -0.05 gives 0.05, which passes; 0.5 with 0
		/// fails.
		/// </summary>
		private bool CanCalibrateProbe( DeviceProbeNames probeName, ProbeTemperatureInfo tempInfo, CorrectionFactorInfo corrInfo )
		{
			float probeValue = tempInfo.GetProbe( probeName ).Value;
			float correctionFactor = corrInfo.GetProbe( probeName ).Value;
			float temp = probeValue+correctionFactor;
			
			if( temp >= corrInfo.MinProbeCorrectionFactorValue &&
			    temp <= corrInfo.MaxProbeCorrectionFactorValue )
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Calibrate Probes
		/// </summary>
		/// <param name="pr">ProgressBar</param>
		/// <returns>False if any errors.</returns>
		public bool CalibrateProbes( ProgressReporter pr, out ProbeTemperatureInfo tempInfo, out CorrectionFactorInfo corrInfo )
		{
			tempInfo = null;
			corrInfo = null;
			
			// The 107 steps are 1 after the first reads, 2 after each of the first two commands,
			// 100 during the wait, then 1 before and 1 after the last command.
			pr.StepCount = 107;
			// Current readings and corrections decide which probes are included. After a
			// successful run both are read again and returned, so the out values reflect the
			// device afterwards.
			if( ReadProbeTemperatures( out tempInfo ) &&
			    ReadCorrectionFactor( out corrInfo ) )
			{
				pr.IncrementStep();

				m_txTable.Clear();
				m_txTable.AddByte( 0x01 );

				// Commands go to table 8, 1 in this order: 0x01, then 0x03 with the probe mask,
				// then 0x02 0x00 0x00, a ten-second wait, then 0x06. The first failed write
				// returns false.
				if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 8, 1, m_txTable ) )
				{
					byte probeCalibrationByte = 0;
					
					pr.IncrementStep();
					System.Threading.Thread.Sleep( 100 );
					pr.IncrementStep();

					for( int i=0; i<tempInfo.ProbeNames.Count; i++ )
					{
						if( CanCalibrateProbe( tempInfo.ProbeNames[i], tempInfo, corrInfo ) )
						{
							// Probe i sets bit i+2, so probe 0 gives 0x04 and probe 3 gives 0x20;
							// probes failing CanCalibrateProbe leave their bit clear.
							probeCalibrationByte |= Convert.ToByte( 4<<i );
						}
					}
					
					m_txTable.Clear();
					m_txTable.AddByte( 0x03 );
					m_txTable.AddByte( probeCalibrationByte );

					if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 8, 1, m_txTable ) )
					{
						pr.IncrementStep();
						System.Threading.Thread.Sleep( 100 );
						pr.IncrementStep();

						m_txTable.Clear();
						m_txTable.AddByte( 0x02 );
						m_txTable.AddByte( 0x00 );
						m_txTable.AddByte( 0x00 );

						if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 8, 1, m_txTable ) )
						{
							// 100 pauses of 100 ms give the device about ten seconds before the
							// final command, while advancing the progress bar.
							for( int i=0; i<100; i++ )
							{
								pr.IncrementStep();
								System.Threading.Thread.Sleep( 100 );
							}
							pr.IncrementStep();

							m_txTable.Clear();
							m_txTable.AddByte( 0x06 );

							if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 8, 1, m_txTable ) )
							{
								pr.IncrementStep();
								
								return ReadProbeTemperatures( out tempInfo ) &&
								       ReadCorrectionFactor( out corrInfo );
							}						
						}						
					}					
				}				
			}			
			
			return false;
		}

		/// <summary>
		///  Write a configuration block
		/// </summary>
		/// <param name="configItem"></param>
		/// <returns></returns>
		private bool WriteConfigurationBlock( ref MLXConfigItem configItem )
		{
			int configLocation = 0;

			m_txTable.Clear();
			m_txTable.AddBytes( configItem.ConfigDataBlock );

			if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 18, 5, m_txTable ) )
			{
				m_txTable.Clear();

				// The location is ConfigurationNumber plus 0x8000, so number 5 gives 0x8005
				// (32773). Numbers above 32767 would exceed 16 bits and are sent as 0 instead.
				configLocation =  configItem.ConfigurationNumber + 0x8000;
				if( configLocation > 65535 )
				{
					configLocation = 0;
				}
				else
				{
					configLocation = Convert.ToUInt16( configLocation );
				}
				m_txTable.AddUShort( Convert.ToUInt16( configLocation ) );

				if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 18, 9, m_txTable ) )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Write new configuration to device
		/// </summary>
		/// <param name="configItem"></param>
		private bool WriteConfiguration( ref MLXConfigItem configItem )
		{
			byte[] configData = new byte[24];

			if( m_ccnProtocol.ReadTable( MLXCCNProtocol.Address.DataCorder, 5, 2, m_rxTable ) == false )
			{
				return false;
			}

			// Byte 3 depends on which configuration is being written: 0x0f for these three names,
			// 0x3c for all others.
			if( configItem.ConfigName == MLXConfigName.V_69NT40_489_100 ||
				configItem.ConfigName == MLXConfigName.V_69NT40_489_101 ||
				configItem.ConfigName == MLXConfigName.V_69NT40_489_102 )
			{
				configData[3] = 0x0f;
			}
			else
			{
				configData[3] = 0x3c;
			}

			configData[0] = m_rxTable.GetByte( 0 );
			configData[1] = m_rxTable.GetByte( 1 );
			configData[2] = 0x40;
			configData[4] = 0x02;
			configData[5] = 0x02;
			configData[6] = 0x04;
			configData[7] = 0x04;
			configData[8] = 0x04;
			configData[9] = 0x04;
			configData[10] = m_rxTable.GetByte( 10 );
			configData[11] = m_rxTable.GetByte( 11 );
			configData[12] = 0x00;
			configData[13] = 0x00;
			configData[14] = 0x00;
			configData[15] = 0x00;
			configData[16] = 0x00;
			configData[17] = 0x00;
			configData[18] = 0x00;
			configData[19] = 0x00;
			configData[20] = 0x3f;
			configData[21] = m_rxTable.GetByte( 21 );
			// The low nibble is kept and the high nibble forced to 0xa, so 0x37 becomes 0xa7. Byte
			// 23 keeps its bits and gains bits 1 and 2.
			configData[22] = Convert.ToByte( ( m_rxTable.GetByte( 22 ) & 0x0f ) | 0xa0 );
			configData[23] = Convert.ToByte( m_rxTable.GetByte( 23 ) | 0x06 );

			m_txTable.Clear();
			m_txTable.AddBytes( configData );

			if( m_ccnProtocol.WriteTable( MLXCCNProtocol.Address.DataCorder, 5, 2, m_txTable ) == false )
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Write a new configuration item
		/// </summary>
		/// <param name="configItem"></param>
		public bool WriteChangeConfiguration( ref MLXConfigItem configItem )
		{
			// The block is written first. If that fails, the short-circuit skips the configuration
			// table entirely.
			return WriteConfigurationBlock( ref configItem ) && WriteConfiguration( ref configItem );
		}
	}
}
