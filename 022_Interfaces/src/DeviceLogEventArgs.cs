/*
 * Describes a request to read a device log and carries back what the read produced. A
 * DeviceLogFilter can only be made through its static members, which choose Empty, FromTripStart
 * or a start date. DeviceLogEventArgs pairs a log type with such a filter and always counts as a
 * read.
 */
namespace Interfaces
{
    public class DeviceLogFilter
    {
        public enum FilterType
        {
            Empty,
            FromDate,
            FromTripStart
        }
        readonly FilterType m_filterType;
        readonly System.DateTime m_fromDate;
        

        private DeviceLogFilter(System.DateTime fromDate)
        {
            m_filterType = FilterType.FromDate;
            m_fromDate = fromDate;
        }

        private DeviceLogFilter(FilterType filterType)
        {
            m_filterType = filterType;
            m_fromDate = System.DateTime.MinValue;
        }

        /// <summary>
        /// Each access builds a new instance, so compare filters by Type and not by reference.
        /// </summary>
        public static DeviceLogFilter Empty
        {
            get { return new DeviceLogFilter(FilterType.Empty); }
        }

        public static DeviceLogFilter FromTripStart
        {
            get { return new DeviceLogFilter(FilterType.FromTripStart); }
        }

        /// <summary>
        /// Only the date part is kept, so a time of 14:30 becomes midnight of the same day.
        /// </summary>
        public static DeviceLogFilter GetFromDate(System.DateTime fromDate)
        {
            return new DeviceLogFilter(fromDate.Date);
        }

        public FilterType Type
        {
            get { return m_filterType; }
        }

        /// <summary>
        /// This throws InvalidOperationException unless the filter came from GetFromDate, so check
        /// Type first.
        /// </summary>
        public System.DateTime FromDate
        {
            get 
            {
                if (m_filterType != FilterType.FromDate)
                {
                    throw new System.InvalidOperationException("Invalid filter type: " + m_filterType.ToString());
                }
                return m_fromDate; 
            }
        }
    }
    public class DeviceLogEventArgs :
        DeviceEventArgs
    {
        readonly DeviceLogType m_log;
        readonly DeviceLogFilter m_filter;
        string m_fileName = string.Empty;
        string m_containerID = string.Empty;
        string m_gensetID = string.Empty;
        bool m_logDataFromDateNotFound;

        /// <summary>
        /// The filter is stored as given, with no null check.
        /// </summary>
        public DeviceLogEventArgs(DeviceLogType log, DeviceLogFilter filter)
            : base(DeviceRequestType.Read)
        {
            m_log = log;
            m_filter = filter;
            // This overwrites the empty string set by the field initializer, so FileName reads
            // "<unknown>" until it is set.
            m_fileName = "<unknown>";
            LogDataFromDateNotFound = false;
        }

        public DeviceLogType Log
        {
            get { return m_log; }
        }

        public DeviceLogFilter Filter
        {
            get { return m_filter; }
        }

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public string ContainerID
        {
            get { return m_containerID; }
            set { m_containerID = value; }
        }

        public string GensetID
        {
            get { return m_gensetID; }
            set { m_gensetID = value; }
        }

        /// <summary>
        /// The flag starts false, and nothing in this class sets it to true.
        /// </summary>
        public bool LogDataFromDateNotFound
        {
            get { return m_logDataFromDateNotFound; }
            set { m_logDataFromDateNotFound = value; }
        }
    }
}
