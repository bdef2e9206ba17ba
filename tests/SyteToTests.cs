/*
 * Drives MLXDeviceDriver against the simulated syteto controller on COM59 and checks what it
 * reports and the log files it writes. Every test goes through WithDriver. WithDriver starts the
 * controller, connects the program's single MLXModule, and disconnects it in a finally block
 * before the controller stops. Small helpers wrap Jobs.Await for the container ID, log and
 * calibration events: each subscribes, sends one request, asserts it was accepted and waits up to
 * two minutes for the answer. Expected dates are counted from the current UTC day.
 */
using System;
using System.IO;
using System.Text;
using DDCore;
using Interfaces;
using SyteTo;
using SyteToUI;
using Util;
using Xunit;
using Info = Interfaces.DeviceContainerInformationEventArgs.ContainerInformation;

namespace Tests
{
    /// <summary>
    /// The MLX (ML2/ML2i/ML3) jobs against the syteto stand-in on COM59: an ML2i DataCorder whose
    /// ten day records run from 9 days ago to today, its trip started 4 days ago at 08:30.
    /// </summary>
    public class SyteToTests
    {
        /// <summary>
        /// COM59 is the name of the link SerialLine creates in the current folder; the other test
        /// classes use other ports, and the assembly runs its tests one at a time.
        /// </summary>
        private const int Port = 59;

        /// <summary>
        /// Runs job on the module's driver, connected to the stand-in (started with switches) as
        /// the program connects it.
        /// </summary>
        private static void WithDriver(Action<MLXDeviceDriver> job, params string[] switches)
        {
            // The controller starts before the module connects and is disposed last, so the
            // disconnect in finally runs while the line is still open; the switches go onto the
            // controller's command line.
            using (new StandIn("syteto", Port, switches))
            {
                MLXModule module = Jobs.Module<MLXModule>();
                // Connect returns the first ConnectResult the module raises; anything but
                // Connected fails the test before job runs.
                Assert.Equal(ConnectionStatus.Connected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    job((MLXDeviceDriver)Jobs.DriverOf(module));
                }
                finally
                {
                    // Disconnect waits up to 40 s (1600 × 25 ms) for the driver to report Stopped,
                    // so the next test finds it idle.
                    Jobs.Disconnect(module);
                }
            }
        }

        private static DeviceContainerIDEventArgs ContainerID(MLXDeviceDriver driver, Func<bool> request)
        {
            return Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, request);
        }

        /// <summary>
        /// Always asks for the all-in-one log; the filter alone decides which day records are
        /// saved.
        /// </summary>
        private static DeviceLogEventArgs Log(MLXDeviceDriver driver, DeviceLogFilter filter)
        {
            return Jobs.Await<DeviceLogEventArgs>(h => driver.LogResponse += h, h => driver.LogResponse -= h, () => driver.ReadAndSaveLog(DeviceLogType.AllInOneLog, filter));
        }

        private static DeviceProbeCalibationEventArgs Calibration(MLXDeviceDriver driver, Func<bool> request)
        {
            return Jobs.Await<DeviceProbeCalibationEventArgs>(h => driver.ProbeCalibrationResponse += h, h => driver.ProbeCalibrationResponse -= h, request);
        }

        [Fact]
        public void ContainerIdIsWrittenAndShownInTheContainerInformation()
        {
            WithDriver(driver =>
            {
                // Reading before the write shows the ID the controller starts with, so the
                // container information read afterwards proves that the write reached it.
                Assert.Equal("SYTU1234560", ContainerID(driver, driver.ReadContainerID).ContainerID);
                Assert.Equal(DeviceResult.Success, ContainerID(driver, () => driver.WriteContainerID("TRIU1234565")).Result);
                DeviceContainerInformationEventArgs info = Jobs.Await<DeviceContainerInformationEventArgs>(h => driver.ContainerInformationResponse += h, h => driver.ContainerInformationResponse -= h, driver.ReadContainerInformation);
                Assert.Equal("TRIU1234565", info.Data[Info.ContainerId]);
                // Trip start is compared exactly: today's UTC midnight minus 4 days plus 8.5
                // hours, that is 08:30 four days ago.
                Assert.Equal(DateTime.UtcNow.Date.AddDays(-4).AddHours(8.5), info.Data[Info.Tripstart]);
                // The container clock is only bounded: it must lie between two minutes ago and
                // now.
                Assert.InRange((DateTime)info.Data[Info.ContainerTime], DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow);
                Assert.True(info.Data.ContainsKey(Info.ControllerId) && info.Data.ContainsKey(Info.SoftwareVersion));
            });
        }

        [Fact]
        public void ContainerTimeIsSetAndReadBack()
        {
            WithDriver(driver =>
            {
                // Five hours back is far from the controller's current clock, so reading that time
                // again shows that the write took; ±1 minute allows for the round trips.
                DateTime time = DateTime.UtcNow.AddHours(-5);
                Assert.Equal(DeviceResult.Success, Jobs.Await<DeviceDateTimeEventArgs>(h => driver.DateTimeResponse += h, h => driver.DateTimeResponse -= h, () => driver.WriteDateTime(time)).Result);
                DateTime read = Jobs.Await<DeviceDateTimeEventArgs>(h => driver.DateTimeResponse += h, h => driver.DateTimeResponse -= h, driver.ReadDateTime).DateTime;
                Assert.InRange(read, time.AddMinutes(-1), time.AddMinutes(1));
            });
        }

        /// <summary>
        /// From Trip Start (also the automatic operation), From Date and All Data: the day records
        /// each filter selects follow the CTD header, whose 'from' date is the filter's; the log
        /// header holds the correction factors (supply 0.1, return 0.0, ambient -0.1).
        /// </summary>
        [Theory]
        [InlineData("FromTripStart", -4, 5)]
        [InlineData("FromDate", -2, 3)]
        [InlineData("Empty", -9, 10)]
        public void AllInOneLogHoldsTheDayRecordsOfTheFilter(string filter, int fromDay, int dayRecords)
        {
            // Computed before the controller starts: the filter's 'from' day is today's UTC date
            // plus fromDay, so FromDate at -2 covers days -2, -1 and today, 3 day records.
            DateTime from = DateTime.UtcNow.Date.AddDays(fromDay);
            WithDriver(driver =>
            {
                // Attribute arguments must be constants, so each row names its filter as a string
                // that is mapped here; FromDate takes the date computed above.
                DeviceLogEventArgs result = Log(driver, filter == "FromDate" ? DeviceLogFilter.GetFromDate(from) : filter == "Empty" ? DeviceLogFilter.Empty : DeviceLogFilter.FromTripStart);
                Assert.Equal(DeviceResult.Success, result.Result);
                Assert.Equal("QSYTU123.456", result.FileName);
                byte[] file = File.ReadAllBytes(Path.Combine(Directories.LogFilesPath, result.FileName));
                // Bytes 126 to 128 of the log header hold the correction factors named in the
                // summary.
                Assert.Equal(new byte[] { 6, 5, 4 }, new[] { file[126], file[127], file[128] });
                // The CTD header stores the 'from' date as day, month and year minus 2000, one
                // byte each.
                Assert.Equal(new[] { (byte)from.Day, (byte)from.Month, (byte)(from.Year - 2000) }, new[] { file[288], file[289], file[290] });
                string text = Encoding.ASCII.GetString(file);
                // Splitting on the marker gives one more piece than there are markers; one marker
                // beyond the day records is expected, so Empty's 10 records give 11 markers and 12
                // pieces.
                Assert.Equal(1 + dayRecords, text.Split(new[] { "QQQZZ" }, StringSplitOptions.None).Length - 1);
            });
        }

        [Fact]
        public void ProbesAreReadCalibratedAndReset()
        {
            WithDriver(driver =>
            {
                // Read before calibrating, so the later reads can be told apart from the starting
                // factors.
                DeviceProbeCalibationEventArgs read = Calibration(driver, driver.ReadCalibrationInfo);
                Assert.Equal(DeviceResult.Success, read.Result);
                Assert.Equal(0.5f, read.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.AmbientAir).Value);
                Assert.Equal(0.1f, read.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.SupplyAir).Value);

                CorrectionFactorInfo calibrated = Calibration(driver, driver.CalibrateProbes).ProbeCorrectionFactorInfo;
                Assert.Equal(-0.2f, calibrated.GetProbe(DeviceProbeNames.ReturnAir).Value);
                Assert.Equal(-0.1f, calibrated.GetProbe(DeviceProbeNames.Supply2).Value);
                Assert.Equal(-0.1f, calibrated.GetProbe(DeviceProbeNames.AmbientAir).Value);

                // Reset answers only with a result; the factors are then read again, and every
                // probe listed must be zero.
                Assert.Equal(DeviceResult.Success, Calibration(driver, driver.ResetCalibration).Result);
                CorrectionFactorInfo reset = Calibration(driver, driver.ReadCalibrationInfo).ProbeCorrectionFactorInfo;
                foreach (DeviceProbeNames probe in reset.ProbeNames)
                    Assert.Equal(0f, reset.GetProbe(probe).Value);
            });
        }

        /// <summary>
        /// Manual Operation, Retrieve All-In-One Log, From Date: the date chosen (today) gives
        /// today's day record.
        /// </summary>
        [Fact]
        public void TheManualFormTransfersTheLogFromTheDateChosen()
        {
            // Steps run in order, each waiting until its form is the last visible one with that
            // title and its button is enabled; the results come from the Transferring Logs list,
            // read just before Close is clicked. Jobs.Module returns the same module WithDriver
            // connected.
            WithDriver(driver => Assert.Equal(new[] { "All In One Log: saved QSYTU123.456 (SYTU1234560)", "Done." },
                DDMMCCIIIATests.ClickThrough(Jobs.Module<MLXModule>().ShowManualOperationForm, "Manual Operation/btnAllInOneLog",
                    "Select Transfer Options/btnFromDate", "From date/OK", "Transferring Logs/Close", "Select Transfer Options/btnClose", "Manual Operation/btnBack")));
        }

        /// <summary>
        /// A date after the last day record and an ID of the wrong length end in a failed result.
        /// </summary>
        [Fact]
        public void RefusedInputsEndInAFailedResult()
        {
            WithDriver(driver =>
            {
                // Three days after now lies past today's last day record, so the driver must fail
                // and flag that the from date was not found.
                DeviceLogEventArgs result = Log(driver, DeviceLogFilter.GetFromDate(DateTime.UtcNow.AddDays(3)));
                Assert.Equal(DeviceResult.Failed, result.Result);
                Assert.True(result.LogDataFromDateNotFound);
                // The ID write is tried on the same connection, after the failed transfer.
                Assert.NotEqual(DeviceResult.Success, ContainerID(driver, () => driver.WriteContainerID("TRIU123")).Result);
            });
        }

        /// <summary>
        /// A DataCorder without the ISO trip comment table: the CTD header cannot be completed, so
        /// the transfer fails and leaves no file.
        /// </summary>
        [Fact]
        public void AnIncompleteLogHeaderFailsTheTransfer()
        {
            // The switches make the controller leave out the trip comment table; 5/9 is passed on
            // with them.
            WithDriver(driver =>
            {
                Assert.Equal(DeviceResult.Failed, Log(driver, DeviceLogFilter.FromTripStart).Result);
                // No file under the usual name may remain after the failure.
                Assert.False(File.Exists(Path.Combine(Directories.LogFilesPath, "QSYTU123.456")));
            }, "--no-table", "5/9");
        }
    }
}
