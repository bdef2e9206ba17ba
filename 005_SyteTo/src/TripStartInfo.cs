using System;

namespace SyteTo
{
	/// <summary>
	/// Holds info about the Trip Start.
	/// </summary>
	internal class TripStartInfo
	{
		/// <summary>
		/// The date and time the container was started.
		/// </summary>
		private readonly DateTime m_tripBeginDate;

		/// <summary>
		/// The date and time of the first record in the log.
		/// </summary>
		private readonly DateTime m_firstRecordDate;

		/// <summary>
		/// The amount of records in the log.
		/// </summary>
		private readonly int m_recordCount;

		/// <summary>
		/// Creates a new instance of the <see cref="TripStartInfo"/> class.
		/// </summary>
		/// <param name="tripBeginDate">The date and time the container was started.</param>
		/// <param name="firstRecordDate">The date and time of the first record in the log.</param>
		/// <param name="recordCount">The amount of records in the log.</param>
		public TripStartInfo(DateTime tripBeginDate, DateTime firstRecordDate, int recordCount)
		{
			// Values are fixed at construction; the record count is taken as given, with no check
			// for negative numbers.
			m_tripBeginDate = tripBeginDate;
			m_firstRecordDate = firstRecordDate;
			m_recordCount = recordCount;
		}

		/// <summary>
		/// Gets the date and time the container was started.
		/// </summary>
		public DateTime TripBeginDate
		{
			get { return m_tripBeginDate; }
		}

		/// <summary>
		/// Gets the date and time of the first record in the log.
		/// </summary>
		public DateTime FirstRecordDate
		{
			get { return m_firstRecordDate; }
		}

		/// <summary>
		/// Gets the amount of records in the log.
		/// </summary>
		public int RecordCount
		{
			get { return m_recordCount; }
		}
	}
}
