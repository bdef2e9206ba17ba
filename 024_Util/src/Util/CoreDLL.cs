using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Util
{
	public sealed class CoreDLL
	{
		[Flags]
		private enum PlaySoundFlags
		{
			SND_SYNC = 0x0000,  /* play synchronously (default) */
			SND_ASYNC = 0x0001, /* play asynchronously */
			SND_NODEFAULT = 0x0002, /* don't use default sound */
			SND_MEMORY = 0x0004,    /* lpSoundName points to a memory file */
			SND_LOOP = 0x0008,  /* loop the sound until next sndPlaySound */
			SND_NOSTOP = 0x0010,    /* don't stop any currently playing sound */
			SND_NOWAIT = 0x00002000,    /* don't wait if the driver is busy */
			SND_ALIAS = 0x00010000, /* name is a registry alias */
			SND_ALIAS_ID = 0x00110000, /* alias is a predefined ID */
			SND_FILENAME = 0x00020000,  /* name is file name */
			SND_RESOURCE = 0x00040004,  /* name is resource name or atom */
		}

		[DllImport("coredll.dll", EntryPoint="PlaySound")]
		static extern int PlaySound(string szSound, IntPtr hMod, int fwFlags);

		[DllImport("coredll.dll", EntryPoint="GetDeviceUniqueID", SetLastError=true)]
		static extern int GetDeviceUniqueID_( [In,Out] byte[] appData
											, int cbApplictionData
											, int dwDeviceIDVersion
											, [In,Out] byte[] DeviceIDOuput
											, out UInt32 pcbDeviceIDOutput
											);

		[DllImport("coredll.dll", EntryPoint="SystemIdleTimerReset")]
		public static extern void SystemIdleTimerReset();
		
		[DllImport("coredll.dll", CharSet = CharSet.Auto, EntryPoint="FindWindow")]
		static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("coredll.dll", CharSet = CharSet.Auto, EntryPoint="ShowWindow")]
		static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
		const int SW_HIDE = 0;
		const int SW_SHOW = 1;

		[DllImport("coredll.dll", CharSet = CharSet.Auto, EntryPoint="EnableWindow")]
		static extern bool EnableWindow(IntPtr hwnd, bool enabled);

		/// <summary>
		/// Returns the hardware ID as an uppercase-or-lowercase hex string of exactly length
		/// characters, as HexEncoding produces it. appData must be at least 8 characters, and the
		/// same appData always yields the same ID on one device. A different appData yields a
		/// different ID.
		/// </summary>
		public static string GetDeviceUniqueID(string appData, int length)
		{
			if (appData == null)
				throw new ArgumentNullException("appData");
			if (appData.Length < 8)
				throw new ArgumentException("appData argument must be at least 8 characters long");
			
			// The ID depends on these exact bytes, so changing the encoding changes every ID
			// handed out.
			byte[] aid = Encoding.UTF8.GetBytes(appData);
			
			// The request uses a 20-byte output buffer. cb is overwritten with the length actually
			// written, and that length is not used afterwards.
			UInt32 cb = 20;
			byte[] buffer = new byte[cb];

			// The third argument is the device ID version and must stay 1 for IDs to match earlier
			// results.
			int id = CoreDLL.GetDeviceUniqueID_(aid, aid.Length, 1, buffer, out cb);

			// Any non-zero return is passed to Win32Exception as the error code.
			if (id != 0)
				throw new Win32Exception(id);

			// Return a string, padded or truncated to the length
			string s = HexEncoding.ToString(buffer);
			// Short results are left-padded with 'F' and long ones are cut from the right. For
			// example, 40 hex characters with length 16 keeps the first 16.
			if (s.Length < length)
				s = s.PadLeft(length, 'F');
			else if (s.Length > length)
				s = s.Substring(0, length);
			return s;
		}

		/// <summary>
		/// Use this function to play a wav file.  PlaySound
		/// will play synchronously. 
		/// 
		/// Example usage:
		///        try
		///        {
		///            CoreDLL.PlayWavFile(@"\Windows\Media\asterisk.wav");
		///        }
		///        catch(Exception ex)
		///        {
		///            MessageBox.Show(ex.Message);
		///        }
		/// </summary>
		/// <param name="path">The path of the file to play.</param>
		public static void PlayWavFile(string path)
		{
			// A missing file raises FileNotFoundException before the native call, so a zero result
			// below means the file exists but could not be played.
			if (File.Exists(path) == true)
			{

				// SND_SYNC is 0, so it adds nothing to the flags. The call blocks until playback
				// ends.
				int result = PlaySound(
						path,
						IntPtr.Zero,
						(int)(PlaySoundFlags.SND_FILENAME | PlaySoundFlags.SND_SYNC));

				// A zero return means failure, and the parameterless Win32Exception picks up the
				// last Win32 error.
				if (result == 0)
					throw new Win32Exception();
			}
			else
				throw new FileNotFoundException();
		}

		public static void ShowTaskBar()
		{
			// Both methods look the window up by class name on every call. Their return values are
			// ignored, so a missing taskbar fails silently.
			IntPtr hwnd = FindWindow("HHTaskBar", "");
			CoreDLL.ShowWindow(hwnd, CoreDLL.SW_SHOW);
			CoreDLL.EnableWindow(hwnd, true);
		}
		public static void HideTaskBar()
		{
			IntPtr hwnd = FindWindow("HHTaskBar", "");
			// The taskbar is disabled as well as hidden so that it cannot take input while
			// invisible.
			CoreDLL.ShowWindow(hwnd, CoreDLL.SW_HIDE);
			CoreDLL.EnableWindow(hwnd, false);
		}

		#region SYSTEMTIME

		/// <summary>
		/// Implements a SYSTEMTIME without the WinAPI
		/// </summary>
		public class SYSTEMTIME
		{
			#region Variables

			// offsets
			protected const int wYearOffset = 0;
			/// <summary>
			/// These byte offsets mirror the Win32 SYSTEMTIME layout: eight 16-bit fields, 16 bytes
			/// in all, in this order.
			/// </summary>
			protected const ushort wMonthOffset = 2;
			protected const ushort wDayOfWeekOffset = 4;
			protected const ushort wDayOffset = 6;
			protected const ushort wHourOffset = 8;
			protected const ushort wMinuteOffset = 10;
			protected const ushort wSecondOffset = 12;
			protected const ushort wMillisecondsOffset = 14;

			// struct container
			protected byte[] flatStruct = new byte[16];

			#endregion

			#region COM DLL Imports

			[DllImport("kernel32.dll", EntryPoint = "FileTimeToSystemTime", SetLastError = true)]
			internal static extern int FileTimeToSystemTimePC(
				ref long lpFileTime,
				byte[] lpSystemTime	);

			[DllImport("kernel32.dll", EntryPoint = "SystemTimeToFileTime", SetLastError = true)]
			internal static extern int SystemTimeToFileTimePC(
				byte[] lpSystemTime,
				ref long lpFileTime	);

			#endregion

			#region CE DLL Imports

			// CE
			[DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime", SetLastError = true)]
			internal static extern int FileTimeToSystemTimeCE(
				ref long lpFileTime,
				byte[] lpSystemTime	);

			[DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime", SetLastError = true)]
			internal static extern int SystemTimeToFileTimeCE(
				byte[] lpSystemTime,
				ref long lpFileTime	);

			#endregion

			#region Constructors

			/// <summary>
			/// Builds a SYSTEMTIME object from a byte array. This is useful when receiving
			/// this structure through a p/invoke call.
			/// </summary>
			/// <param name="bytes"></param>
			public SYSTEMTIME(byte[] bytes) : this(bytes, 0)
			{
			}

			/// <summary>
			/// Builds a SYSTEMTIME object from an array of bytes. This is useful when many
			/// SYSTEMTIME objects are passed in the same array to a p/invoke.
			/// </summary>
			/// <param name="bytes"></param>
			/// <param name="offset"></param>
			public SYSTEMTIME(byte[] bytes, int offset)
			{
				// The 16 bytes are copied, so the source array may be reused. It needs at least
				// offset + 16 bytes.
				System.Buffer.BlockCopy(bytes,offset,flatStruct,0,flatStruct.Length);
			}

			/// <summary>
			/// Builds a SYSTEMTIME from all the different parts
			/// </summary>
			/// <param name="year">2009</param>
			/// <param name="month">1 - 12</param>
			/// <param name="day">1 - 31</param>
			/// <param name="hour">0-23</param>
			/// <param name="minute">0-59</param>
			/// <param name="second">0-59</param>
			public SYSTEMTIME(ushort year, ushort month, ushort day, ushort hour, ushort minute, ushort second)
			{
				this.wYear = year;
				this.wMonth = month;
				// The day of week is left at 0 and the milliseconds at 0. The conversion functions
				// ignore wDayOfWeek on input.
				this.wDayOfWeek = 0;
				this.wDay = day;
				this.wHour = hour;
				this.wMinute = minute;
				this.wSecond = second;
				this.wMilliseconds = 0;

			}
			
			/// <summary>
			/// Converts to a byte array. This is how you should pass this object to
			/// any p/invoked function that needs a byte array.
			/// </summary>
			/// <returns></returns>
			public byte[] ToByteArray()
			{
				// This returns the internal buffer itself, not a copy, so native writes into it
				// change this object.
				return flatStruct;
			}

			/// <summary>
			/// Converts from .NET DateTime
			/// </summary>
			/// <param name="dt"></param>
			public SYSTEMTIME(DateTime dt)
				: this((ushort)dt.Year, (ushort)dt.Month, (ushort)dt.Day,
						(ushort)dt.Hour, (ushort)dt.Minute, (ushort)dt.Second)
			{
			}

			/// <summary>
			/// Public constructor
			/// </summary>
			public SYSTEMTIME()
				: this(new byte[16])
			{
			}

			#endregion

			#region Conversions

			/// <summary>
			/// Implicit conversion to .NET DateTime
			/// </summary>
			/// <param name="st"></param>
			/// <returns></returns>
			static public implicit operator DateTime(SYSTEMTIME st)
			{
				return st.ToDateTime();
			}

			/// <summary>
			/// Implicit conversion from FileTime (as long)
			/// </summary>
			/// <param name="FileTime"></param>
			/// <returns></returns>
			static public implicit operator SYSTEMTIME(Int64 FileTime)
			{
				// This chooses the import by platform, as FileTimeToSystemTime below does.
				var bytes = new byte[16];
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
					FileTimeToSystemTimeCE(ref FileTime, bytes);
				else
					FileTimeToSystemTimePC(ref FileTime, bytes);
				return new SYSTEMTIME(bytes);
			}

			/// <summary>
			/// Implicit conversion to FileTime (as long)
			/// </summary>
			/// <param name="st"></param>
			/// <returns></returns>
			static public implicit operator Int64(SYSTEMTIME st)
			{
				// The conversion result is not checked, so a failure yields 0.
				var bytes = st.ToByteArray();    // save wMilliseconds
				var fileTime = 0L;
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
					SystemTimeToFileTimeCE(bytes, ref fileTime);
				else
					SystemTimeToFileTimePC(bytes, ref fileTime);
				return fileTime;
			}

			/// <summary>
			/// Converts a FileTime (as long) to system date/time
			/// </summary>
			/// <param name="FileTime"></param>
			/// <returns></returns>
			public SYSTEMTIME FileTimeToSystemTime(Int64 FileTime)
			{
				var st = new SYSTEMTIME();
				// On Windows CE the functions live in coredll, while desktop Windows uses
				// kernel32.
				switch (System.Environment.OSVersion.Platform)
				{
					case PlatformID.WinCE:
						// The native call writes directly into the new object's buffer.
						FileTimeToSystemTimeCE(ref FileTime, st.flatStruct);
						break;
					default:
						FileTimeToSystemTimePC(ref FileTime, st.flatStruct);
						break;
				}
				return st;
			}

			/// <summary>
			/// Converts date/time to a FileTime (as long)
			/// </summary>
			/// <param name="SystemTime"></param>
			/// <returns></returns>
			public Int64 SystemTimeToFileTime(SYSTEMTIME SystemTime)
			{
				var FileTime = 0L;

				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.WinCE:
						SystemTimeToFileTimeCE(SystemTime.flatStruct, ref FileTime);
						break;
					default:
						SystemTimeToFileTimePC(SystemTime.flatStruct, ref FileTime);
						break;
				}

				return FileTime;
			}

			#endregion

			// implicit conversion operator to byte[]
			static public implicit operator byte[](SYSTEMTIME st)
			{
				return st.ToByteArray();
			}
			static public SYSTEMTIME FromDateTime(DateTime dt)
			{
				// Convert.ToUInt16 throws OverflowException instead of wrapping. The DateTime
				// constructor casts instead.
				return new SYSTEMTIME(
					Convert.ToUInt16(dt.Year)
					, Convert.ToUInt16(dt.Month)
					, Convert.ToUInt16(dt.Day)
					, Convert.ToUInt16(dt.Hour)
					, Convert.ToUInt16(dt.Minute)
					, Convert.ToUInt16(dt.Second));
			}

			public DateTime ToDateTime()
			{
				// This throws ArgumentOutOfRangeException for an all-zero structure, since month
				// and day 0 are invalid.
				return new DateTime(this.wYear, this.wMonth, this.wDay
					, this.wHour, this.wMinute, this.wSecond, this.wMilliseconds);
			}

			#region Properties

			// Year getter/setter
			public ushort wYear
			{
				get
				{
					// BitConverter uses machine byte order, which matches the native struct on the
					// same device.
					return BitConverter.ToUInt16(flatStruct, wYearOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentYear = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentYear,0,flatStruct,wYearOffset,2);
				}
			}

			// Month getter/setter
			public ushort wMonth
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wMonthOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentMonth = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentMonth,0,flatStruct,wMonthOffset,2);
				}
			}
			
			// DayOfWeek getter/setter
			public ushort wDayOfWeek
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wDayOfWeekOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentDayOfWeek = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentDayOfWeek,0,flatStruct,wDayOfWeekOffset,2);
				}
			}

			// Day getter/setter
			public ushort wDay
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wDayOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentDay = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentDay,0,flatStruct,wDayOffset,2);
				}
			}

			// Hour getter/setter
			public ushort wHour
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wHourOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentHour = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentHour,0,flatStruct,wHourOffset,2);
				}
			}

			// Minute getter/setter
			public ushort wMinute
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wMinuteOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentMinute = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentMinute,0,flatStruct,wMinuteOffset,2);
				}
			}

			// Second getter/setter
			public ushort wSecond
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wSecondOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentSecond = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentSecond,0,flatStruct,wSecondOffset,2);
				}
			}

			// Millisecond getter/setter
			public ushort wMilliseconds
			{
				get
				{
					return BitConverter.ToUInt16(flatStruct, wMillisecondsOffset);
				}
				set
				{
					// splits the ushort into a byte[], then put it in the flat array
					byte[] currentMilliseconds = BitConverter.GetBytes(value);
					Buffer.BlockCopy(currentMilliseconds,0,flatStruct,wMillisecondsOffset,2);
				}
			}

			#endregion
		}

		#endregion

		#region TimeZoneInformation internal struct and API

		[DllImport("coredll", EntryPoint = "SetTimeZoneInformation", SetLastError = true)]
		internal static extern bool SetTimeZoneInformationCE(byte[] tzice);

		[DllImport("coredll", EntryPoint = "GetTimeZoneInformation", SetLastError = true)]
		internal static extern bool GetTimeZoneInformationCE(byte[] tzice);

		#endregion

		#region Set Date-Time

		[DllImport("coredll", SetLastError = true)]
		internal static extern bool SetLocalTime(byte[] st);

		[DllImport("coredll", SetLastError = true)]
		internal static extern bool SetSystemTime(byte[] st);

		/// <summary>
		/// The arguments are taken as UTC. SetSystemTime interprets the structure as UTC, unlike
		/// SetLocalTime.
		/// </summary>
		public static bool SetSystemDateTime(int year, int month, int day, int hour, int minute, int second)
		{
			// System date and time has to be set in UTC
			var st = new SYSTEMTIME(Convert.ToUInt16(year), Convert.ToUInt16(month), Convert.ToUInt16(day), Convert.ToUInt16(hour), Convert.ToUInt16(minute), Convert.ToUInt16(second));
			return CoreDLL.SetSystemTime(st.ToByteArray());
		}

		public static bool SetSystemDateTime(DateTime systemDateTime)
		{
			// Milliseconds are dropped, and the DateTime's Kind is not checked, so a local time
			// would be stored as if it were UTC.
			return SetSystemDateTime(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day, systemDateTime.Hour, systemDateTime.Minute, systemDateTime.Second);
		}

		#endregion
	}
}
