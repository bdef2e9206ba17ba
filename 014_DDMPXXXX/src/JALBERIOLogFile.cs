/*
 * Builds device log files. The abstract base reads six header items from the protocol in a fixed
 * order (date and time, trip start, text, EEPROM version, correction factor, special info), stores
 * each in Header and advances the progress reporter once per item, then writes the header. Each
 * subclass picks its file prefix and log type, builds the header and hands itself to the matching
 * protocol read for the log body. Any failed read returns false at once, before the header is
 * written or the body read.
 */
using System;
using DDCore;
using Interfaces;
using Util;

namespace DDMPXXXX
{
    internal abstract class JALBERIOLogFile : DeviceLogFile
    {
        /// <summary>
        /// Equals the six IncrementStep calls in CreateHeader, so a caller can include the header's
        /// share when sizing progress.
        /// </summary>
        public int HeaderProgressStepCount
        {
            get { return 6; }
        }

        protected JALBERIOLogFile(char prefix, string containerID, byte logType)
            : base(prefix, containerID, logType, 0)
        {
        }

        protected bool CreateHeader(ProgressReporter pr, JALBERIORetrieverProtocol protocol)
        {
            pr.SetMessage("Creating header...");
            DateTime deviceDateTime;
            if (!protocol.ReadDateTime(out deviceDateTime))
                return false;

            pr.IncrementStep();

            // deviceDateTime is reused for the trip start read below, so the device time must be
            // stored in Header before that read.
            Header.SetDateTime(deviceDateTime);

            if (!protocol.ReadTripStart(out deviceDateTime))
                return false;

            pr.IncrementStep();
            Header.SetTripStart(deviceDateTime);

            string logText;
            if (!protocol.ReadText(out logText))
                return false;

            pr.IncrementStep();
            Header.SetText(logText);

            EEPromVersion eepromVersion;
            if (!protocol.ReadEEPromVersion(out eepromVersion))
                return false;

            pr.IncrementStep();
            Header.SetEEPromVersion(eepromVersion.ToString());

            CorrectionFactorInfo correctionFactorInfo;
            if (!protocol.ReadCorrectionFactor(out correctionFactorInfo))
                return false;

            pr.IncrementStep();
            Header.SetCorrectionFactorInfo(correctionFactorInfo);

            byte[] specialInfo;
            if (!protocol.ReadSpecialInfo(out specialInfo))
                return false;
            
            pr.IncrementStep();
            Header.SetExtraInfo(specialInfo);

            return WriteHeaderToFile();
        }
    }

    internal class JCIPTILogFile : JALBERIOLogFile
    {
        public JCIPTILogFile(string containerID)
            : base('P', containerID, 18)
        {
        }

        public bool ReadAndWriteToFile(ProgressReporter pr, JALBERIORetrieverProtocol protocol)
        {
            if (!CreateHeader(pr, protocol))
                return false;

            return protocol.ReadPTILog(pr, this);
        }
    }

    internal class JALBERIOEventLogFile : JALBERIOLogFile
    {
        public JALBERIOEventLogFile(string containerID)
            : base('E', containerID, 0)
        {
        }

        public bool ReadAndWriteToFile(ProgressReporter pr, JALBERIORetrieverProtocol protocol)
        {
            if (!CreateHeader(pr, protocol))
                return false;
            return protocol.ReadEventLog(pr, this);
        }
    }

    internal sealed class JALBERIOTemperatureLogFile : JALBERIOLogFile
    {
        private readonly bool m_huge;
        private readonly DeviceLogFilter m_filter;

        public JALBERIOTemperatureLogFile(string containerID, bool huge, DeviceLogFilter filter)
            : base('T', containerID, (byte)(huge ? 23 : 3))
        {
            m_huge = huge;
            m_filter = filter;
        }

        /// <summary>
        /// Exposes the filter given at construction; this object itself is what the protocol's read
        /// methods receive.
        /// </summary>
        public DeviceLogFilter Filter
        {
            get { return m_filter; }
        }

        public bool ReadAndWriteToFile(ProgressReporter pr, JALBERIORetrieverProtocol protocol)
        {
            if (!CreateHeader(pr, protocol))
                return false;

            if (m_huge)
                return protocol.ReadHugeTemperatureLog(pr, this);

            return protocol.ReadTemperatureLog(pr, this);
        }
    }
}
