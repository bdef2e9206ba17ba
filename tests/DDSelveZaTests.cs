/*
 * Tests the RCCU5Module's device jobs against a StandIn named "ddselveza". Each test starts its
 * own StandIn, connects through Connect<T> and runs one job. It then disconnects in a finally
 * block, so the shared module is left disconnected for the next test. Requests go through
 * Jobs.Await on the interface's response event, which yields the event arguments the tests assert
 * on.
 */
using System;
using System.IO;
using DDSelveZaUI;
using Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The RCCU5 jobs through the program's RCCU5Module against the stand-in
    /// (stubs/Controller/RCCU5.cs) on COM53.
    /// </summary>
    public class DDSelveZaTests
    {
        /// <summary>
        /// Passed both to each StandIn and to Jobs.Connect.
        /// </summary>
        private const int Port = 53;
        /// <summary>
        /// Static: one module instance serves every test in this class and is created when the
        /// class is first used.
        /// </summary>
        private static readonly RCCU5Module Module = Jobs.Module<RCCU5Module>();

        /// <summary>
        /// Connects the module and returns its driver as the form's interface T.
        /// </summary>
        private static T Connect<T>() where T : class
        {
            // The cast goes through object so that any reference type T compiles. At run time, a
            // driver that does not implement T throws InvalidCastException.
            Assert.Equal(DDCore.ConnectionStatus.Connected, Jobs.Connect(Module, Port).ConnectionStatus);
            return (T)(object)Jobs.DriverOf(Module);
        }

        private static DeviceLogEventArgs Transfer(IDeviceLog driver, DeviceLogFilter filter)
        {
            // Always asks for the all-in-one log and varies only the filter.
            return Jobs.Await<DeviceLogEventArgs>(h => driver.LogResponse += h, h => driver.LogResponse -= h, () => driver.ReadAndSaveLog(DeviceLogType.AllInOneLog, filter));
        }

        /// <summary>
        /// The all-in-one log (the UI's log type) from trip start, from a date and all of it: a
        /// header (whose probes are those the correction-factor read stores) and one 16-byte
        /// record a day of the chosen range.
        /// </summary>
        [Fact]
        public void LogTransfersSaveTheChosenDays()
        {
            using (new StandIn("ddselveza", Port))
            {
                // Connect asserts before the try, so a failed connect skips the Disconnect in the
                // finally.
                IDeviceLog driver = Connect<IDeviceLog>();
                try
                {
                    // Paired with the filters by index: 6 days from trip start, 4 from three days
                    // back, and 15 for all data.
                    int[] days = { 6, 4, 15 };
                    // The date filter is computed from UtcNow at run time.
                    DeviceLogFilter[] filters = { DeviceLogFilter.FromTripStart, DeviceLogFilter.GetFromDate(DateTime.UtcNow.AddDays(-3)), DeviceLogFilter.Empty };
                    for (int i = 0; i < filters.Length; i++)
                    {
                        DeviceLogEventArgs args = Transfer(driver, filters[i]);
                        Assert.Equal(DeviceResult.Success, args.Result);
                        // The file name is compared ignoring case.
                        Assert.Equal("SSLVU123.456", args.FileName, StringComparer.OrdinalIgnoreCase);
                        byte[] file = File.ReadAllBytes(Path.Combine(Util.Directories.LogFilesPath, args.FileName));
                        // For the date filter this is 256 + 16 * 4 = 320 bytes.
                        Assert.Equal(256 + 16 * days[i], file.Length);
                        // The extra info starts with the CoreProbe factor (0.20 as tenths).
                        Assert.Equal(2, file[131]);
                    }
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        [Fact]
        public void ContainerIdIsReadAndWrittenAndAWrongLengthRefused()
        {
            using (new StandIn("ddselveza", Port))
            {
                IDeviceContainerID driver = Connect<IDeviceContainerID>();
                try
                {
                    // The flag picks a read or a write. The id is used only when writing, so reads
                    // pass null.
                    Func<bool, string, DeviceContainerIDEventArgs> job = (read, id) => Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, () => read ? driver.ReadContainerID() : driver.WriteContainerID(id));
                    Assert.Equal("SLVU1234567", job(true, null).ContainerID);
                    Assert.Equal(DeviceResult.Success, job(false, "ABCU7654321").Result);
                    Assert.Equal("ABCU7654321", job(true, null).ContainerID);
                    // Six characters must not report Success.
                    Assert.NotEqual(DeviceResult.Success, job(false, "ABCU76").Result);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        [Fact]
        public void ContainerTimeIsSetAndReadBack()
        {
            using (new StandIn("ddselveza", Port))
            {
                IDeviceDateTime driver = Connect<IDeviceDateTime>();
                try
                {
                    DateTime set = new DateTime(2031, 3, 4, 5, 6, 0);
                    // Writes are sent 42 seconds past set.
                    Func<bool, DeviceDateTimeEventArgs> job = read => Jobs.Await<DeviceDateTimeEventArgs>(h => driver.DateTimeResponse += h, h => driver.DateTimeResponse -= h, () => read ? driver.ReadDateTime() : driver.WriteDateTime(set.AddSeconds(42)));
                    Assert.Equal(DeviceResult.Success, job(false).Result);
                    // The read must equal set exactly, so the 42 seconds are dropped on the way:
                    // 05:06:42 written comes back as 05:06:00.
                    Assert.Equal(set, job(true).DateTime);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        /// <summary>
        /// Read, reset and calibrate: calibrating writes each probe's reading as its factor.
        /// </summary>
        [Fact]
        public void ProbeCalibrationReadsResetsAndCalibrates()
        {
            using (new StandIn("ddselveza", Port))
            {
                IDeviceProbeCalibration driver = Connect<IDeviceProbeCalibration>();
                try
                {
                    Func<Func<bool>, DeviceProbeCalibationEventArgs> job = request => Jobs.Await<DeviceProbeCalibationEventArgs>(h => driver.ProbeCalibrationResponse += h, h => driver.ProbeCalibrationResponse -= h, request);
                    DeviceProbeCalibationEventArgs info = job(driver.ReadCalibrationInfo);
                    Assert.Equal(DeviceResult.Success, info.Result);
                    Assert.Equal(0.3f, info.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
                    Assert.Equal(-0.1f, info.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.ReturnAir).Value, 3);
                    Assert.Equal(0.2f, info.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.CoreProbe).Value, 3);

                    Assert.Equal(DeviceResult.Success, job(driver.ResetCalibration).Result);
                    // Compared without a precision argument, so the factor must be exactly 0 after
                    // the reset.
                    Assert.Equal(0f, job(driver.ReadCalibrationInfo).ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.CoreProbe).Value);

                    DeviceProbeCalibationEventArgs calibrated = job(driver.CalibrateProbes);
                    Assert.Equal(DeviceResult.Success, calibrated.Result);
                    Assert.Equal(0.5f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.DefrostProbe).Value, 3);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        [Fact]
        public void ContainerInformationHoldsEachValue()
        {
            using (new StandIn("ddselveza", Port))
            {
                IDeviceContainerInformation driver = Connect<IDeviceContainerInformation>();
                try
                {
                    DeviceContainerInformationEventArgs args = Jobs.Await<DeviceContainerInformationEventArgs>(h => driver.ContainerInformationResponse += h, h => driver.ContainerInformationResponse -= h, driver.ReadContainerInformation);
                    Assert.Equal(DeviceResult.Success, args.Result);
                    Assert.Equal("SLVU1234567", args.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerId]);
                    Assert.Equal("RCCU5-0000424242", args.Data[DeviceContainerInformationEventArgs.ContainerInformation.ControllerId]);
                    Assert.Equal("0612", args.Data[DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion]);
                    DateTime time = (DateTime)args.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime];
                    // The container time must be between one minute ahead of and two minutes
                    // behind UtcNow.
                    Assert.InRange((DateTime.UtcNow - time).TotalMinutes, -1, 2);
                    // Only the dates are compared, so the trip start must fall on the day five
                    // days before the container time, at any hour.
                    Assert.Equal(time.AddDays(-5).Date, ((DateTime)args.Data[DeviceContainerInformationEventArgs.ContainerInformation.Tripstart]).Date);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        /// <summary>
        /// A 300-byte file goes as three XModem blocks once the boot loader has sent "CC".
        /// </summary>
        [Fact]
        public void FlashLoadSendsTheFileToTheBootLoader()
        {
            // A Guid in "N" format (32 hex digits, no dashes) gives each run its own file name.
            string file = Path.Combine(Path.GetTempPath(), "rccu5-" + Guid.NewGuid().ToString("N") + ".bin");
            byte[] image = new byte[300];
            // The fixed seed 5 gives the same 300 bytes on every run.
            new Random(5).NextBytes(image);
            File.WriteAllBytes(file, image);
            // The --bootloader switch makes the StandIn start in its boot-loader mode.
            using (new StandIn("ddselveza", Port, "--bootloader"))
            {
                IDeviceFlashLoad driver = Connect<IDeviceFlashLoad>();
                try
                {
                    // No continue callback is passed.
                    DeviceFlashLoadEventArgs args = Jobs.Await<DeviceFlashLoadEventArgs>(h => driver.FlashLoadResponse += h, h => driver.FlashLoadResponse -= h, () => driver.BeginFlashLoad(file, null));
                    Assert.Equal(DeviceResult.Success, args.Result);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                    // The temporary image is deleted after the module has disconnected.
                    File.Delete(file);
                }
            }
        }
    }
}
