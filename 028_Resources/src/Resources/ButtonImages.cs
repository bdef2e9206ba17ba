using System.Drawing;

namespace Resources
{
	/// <summary>
	/// The images of the buttons. The button art is missing: every image is a blank placeholder
	/// of the 32 x 32 pixels an image takes on a button.
	/// </summary>
	public static class ButtonImages
	{
		/// <summary>
		/// Every property goes through Blank, so all images are identical in size and content. Each
		/// read allocates a GDI+ image that the caller owns. Code that fetches one per button or
		/// per paint should dispose it, because nothing in this class frees it.
		/// </summary>
		public static Image AllData { get { return Blank(); } }
		public static Image Back { get { return Blank(); } }
		public static Image Back32 { get { return Blank(); } }
		public static Image BackArrow { get { return Blank(); } }
		public static Image BackLight { get { return Blank(); } }
		public static Image BackToMainMenu { get { return Blank(); } }
		public static Image BackToMainMenu32 { get { return Blank(); } }
		public static Image BlocksIcon { get { return Blank(); } }
		public static Image Calibration { get { return Blank(); } }
		public static Image ChangeConfiguration { get { return Blank(); } }
		public static Image ClockIcon { get { return Blank(); } }
		public static Image ContainerID { get { return Blank(); } }
		public static Image ContainerInformation32 { get { return Blank(); } }
		public static Image ContainerSetup { get { return Blank(); } }
		public static Image ContainerSetup32 { get { return Blank(); } }
		public static Image ContainerTime { get { return Blank(); } }
		public static Image ContainerTime32 { get { return Blank(); } }
		public static Image Container_ID { get { return Blank(); } }
		public static Image DeliverAll { get { return Blank(); } }
		public static Image DeliverLogs { get { return Blank(); } }
		public static Image DeliverLogsFromDate { get { return Blank(); } }
		public static Image DeliverLogsFromTripStart { get { return Blank(); } }
		public static Image EventLog { get { return Blank(); } }
		public static Image Event_Log { get { return Blank(); } }
		public static Image FlashLoad { get { return Blank(); } }
		public static Image FlashLoad32 { get { return Blank(); } }
		public static Image FromDate { get { return Blank(); } }
		public static Image FuelTankSize { get { return Blank(); } }
		public static Image GraphIcon { get { return Blank(); } }
		public static Image Home { get { return Blank(); } }
		public static Image Horn { get { return Blank(); } }
		public static Image HourMeter { get { return Blank(); } }
		public static Image LastTripFlash { get { return Blank(); } }
		public static Image Left { get { return Blank(); } }
		public static Image LowFuelWarningLevel { get { return Blank(); } }
		public static Image MainMenu { get { return Blank(); } }
		public static Image MermLocationQuery { get { return Blank(); } }
		public static Image OperationHeader { get { return Blank(); } }
		public static Image Options { get { return Blank(); } }
		public static Image PTI_Log { get { return Blank(); } }
		public static Image PlusIcon { get { return Blank(); } }
		public static Image PrintHeader { get { return Blank(); } }
		public static Image ProbeCalibration { get { return Blank(); } }
		public static Image ProbeCalibration32 { get { return Blank(); } }
		public static Image ReeferUnitComment { get { return Blank(); } }
		public static Image RetrieveTimedData { get { return Blank(); } }
		public static Image Right { get { return Blank(); } }
		public static Image SetContainerTime { get { return Blank(); } }
		public static Image SettingsIcon { get { return Blank(); } }
		public static Image SetupHeader { get { return Blank(); } }
		public static Image SetupLocation { get { return Blank(); } }
		public static Image Small { get { return Blank(); } }
		public static Image TemperatureLog { get { return Blank(); } }
		public static Image Temperature_Log { get { return Blank(); } }
		public static Image TimeFormat { get { return Blank(); } }
		public static Image TimeHeader { get { return Blank(); } }
		public static Image TransferLogs { get { return Blank(); } }
		public static Image TransferLogs32 { get { return Blank(); } }
		public static Image TransferLogsAll32 { get { return Blank(); } }
		public static Image TransferLogsFromDate32 { get { return Blank(); } }
		public static Image TransferLogsFromTripStart32 { get { return Blank(); } }
		public static Image TripStart { get { return Blank(); } }
		public static Image UnitSerial { get { return Blank(); } }
		public static Image Up { get { return Blank(); } }
		public static Image btnBack { get { return Blank(); } }
		public static Image btnEventLog { get { return Blank(); } }
		public static Image btnFlashLoad { get { return Blank(); } }
		public static Image btnGensetID { get { return Blank(); } }
		public static Image btnGensetSetup { get { return Blank(); } }
		public static Image btnGensetTime { get { return Blank(); } }

		/// <summary>
		/// Each call creates a new 32 x 32 bitmap in the default 32-bit ARGB format, with every
		/// pixel transparent. Nothing is shared or cached, so two reads of one property give two
		/// distinct objects.
		/// </summary>
		private static Image Blank()
		{
			return new Bitmap(32, 32);
		}
	}
}
