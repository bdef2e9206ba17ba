using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CommonUI;
using DDCore;
using DDDorritorUI;
using Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DECOS jobs through the program's DECOSModule against the stand-in
    /// (stubs/Controller/DECOS.cs, a DECOS IIIb) on COM54.
    /// </summary>
    public class DDDorritorTests
    {
        private const int Port = 54;
        /// <summary>
        /// One module for all tests, so each test has to leave it disconnected.
        /// </summary>
        private static readonly DECOSModule Module = Jobs.Module<DECOSModule>();

        /// <summary>
        /// Connects the module and returns its driver as the form's interface T.
        /// </summary>
        private static T Connect<T>(ConnectionStatus expected = ConnectionStatus.Connected) where T : class
        {
            // Fails the test unless the module reaches the expected status; the flash-load mode
            // test passes its own.
            Assert.Equal(expected, Jobs.Connect(Module, Port).ConnectionStatus);
            // Cast through object because the driver's static type is not T; the cast throws if
            // the driver lacks that interface.
            return (T)(object)Jobs.DriverOf(Module);
        }

        private static DeviceContainerIDEventArgs ReadContainerID(IDeviceContainerID driver)
        {
            return Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, driver.ReadContainerID);
        }

        private static DeviceFlashLoadEventArgs FlashLoad(IDeviceFlashLoad driver, params byte[] groups)
        {
            // A unique temp name so runs cannot clash; the file is deleted whether or not the load
            // succeeds.
            string file = Path.Combine(Path.GetTempPath(), "decos-" + Guid.NewGuid().ToString("N") + ".prg");
            // 300 bytes: a 16-byte ASCII marker, then the group bytes, then zeros.
            byte[] image = new byte[300];
            Encoding.ASCII.GetBytes("DAIKINCODAIKINCO", 0, 16, image, 0);
            // The groups follow the marker at offset 16 and decide whether the load is accepted.
            groups.CopyTo(image, 16);
            File.WriteAllBytes(file, image);
            try
            {
                // A null callback, so no continue question is handed to the driver.
                return Jobs.Await<DeviceFlashLoadEventArgs>(h => driver.FlashLoadResponse += h, h => driver.FlashLoadResponse -= h, () => driver.BeginFlashLoad(file, null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The all-in-one log (the UI's log type) from trip start (the controller's new data),
        /// from a date and all of it; the header holds the probes the correction-factor read
        /// stores.
        /// </summary>
        [Fact]
        public void LogTransfersSaveTheChosenEntries()
        {
            using (new StandIn("dddorritor", Port))
            {
                IDeviceLog driver = Connect<IDeviceLog>();
                try
                {
                    // From trip start, from three days back, and Empty for the whole log.
                    DeviceLogFilter[] filters = { DeviceLogFilter.FromTripStart, DeviceLogFilter.GetFromDate(DateTime.UtcNow.AddDays(-3)), DeviceLogFilter.Empty };
                    long[] sizes = new long[filters.Length];
                    for (int i = 0; i < filters.Length; i++)
                    {
                        DeviceLogEventArgs args = Jobs.Await<DeviceLogEventArgs>(h => driver.LogResponse += h, h => driver.LogResponse -= h, () => driver.ReadAndSaveLog(DeviceLogType.AllInOneLog, filters[i]));
                        Assert.Equal(DeviceResult.Success, args.Result);
                        // Every filter saves under the same name, compared without case, so each
                        // file's size is read before the next transfer overwrites it.
                        Assert.Equal("DDECU765.432", args.FileName, StringComparer.OrdinalIgnoreCase);
                        byte[] file = File.ReadAllBytes(Path.Combine(Util.Directories.LogFilesPath, args.FileName));
                        // The two bytes just after the first 256 are the same in every saved file,
                        // whatever the filter.
                        Assert.Equal(new byte[] { 0x1B, 0x46 }, new[] { file[256], file[257] });
                        sizes[i] = file.Length;
                    }
                    // Each filtered file is at least 257 bytes and strictly shorter than the
                    // unfiltered one, so the filter dropped entries.
                    Assert.InRange(sizes[0], 257, sizes[2] - 1);
                    Assert.InRange(sizes[1], 257, sizes[2] - 1);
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
            using (new StandIn("dddorritor", Port))
            {
                IDeviceContainerID driver = Connect<IDeviceContainerID>();
                try
                {
                    // Each write is awaited on the same response event as a read.
                    Func<string, DeviceContainerIDEventArgs> write = id => Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, () => driver.WriteContainerID(id));
                    Assert.Equal("DECU7654321", ReadContainerID(driver).ContainerID);
                    Assert.Equal(DeviceResult.Success, write("ABCU1234567").Result);
                    Assert.Equal("ABCU1234567", ReadContainerID(driver).ContainerID);
                    // One character too long; any result other than Success passes.
                    Assert.NotEqual(DeviceResult.Success, write("ABCU12345678").Result);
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
            using (new StandIn("dddorritor", Port))
            {
                IDeviceDateTime driver = Connect<IDeviceDateTime>();
                try
                {
                    DateTime set = new DateTime(2030, 11, 12, 13, 14, 0);
                    // One helper for both jobs: false writes set, true reads; both answer on
                    // DateTimeResponse.
                    Func<bool, DeviceDateTimeEventArgs> job = read => Jobs.Await<DeviceDateTimeEventArgs>(h => driver.DateTimeResponse += h, h => driver.DateTimeResponse -= h, () => read ? driver.ReadDateTime() : driver.WriteDateTime(set));
                    Assert.Equal(DeviceResult.Success, job(false).Result);
                    Assert.Equal(set, job(true).DateTime);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        /// <summary>
        /// Read, reset and calibrate: each factor becomes minus its probe's reading.
        /// </summary>
        [Fact]
        public void ProbeCalibrationReadsResetsAndCalibrates()
        {
            using (new StandIn("dddorritor", Port))
            {
                IDeviceProbeCalibration driver = Connect<IDeviceProbeCalibration>();
                try
                {
                    // Each call sends one of the driver's calibration requests and waits for
                    // ProbeCalibrationResponse.
                    Func<Func<bool>, DeviceProbeCalibationEventArgs> job = request => Jobs.Await<DeviceProbeCalibationEventArgs>(h => driver.ProbeCalibrationResponse += h, h => driver.ProbeCalibrationResponse -= h, request);
                    DeviceProbeCalibationEventArgs info = job(driver.ReadCalibrationInfo);
                    Assert.Equal(DeviceResult.Success, info.Result);
                    Assert.Equal(0.3f, info.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.PPS).Value, 3);
                    Assert.Equal(-0.1f, info.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.PO).Value, 3);
                    Assert.Equal(0.2f, info.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.AmbientAir).Value, 3);

                    // After a reset the factors read back as zero.
                    Assert.Equal(DeviceResult.Success, job(driver.ResetCalibration).Result);
                    Assert.Equal(0f, job(driver.ReadCalibrationInfo).ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.PPS).Value, 3);

                    DeviceProbeCalibationEventArgs calibrated = job(driver.CalibrateProbes);
                    Assert.Equal(DeviceResult.Success, calibrated.Result);
                    // PPS read 0.3, so its factor becomes -0.3; PO's factor becomes 0.3, so its
                    // reading was -0.3.
                    Assert.Equal(-0.3f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.PPS).Value, 3);
                    Assert.Equal(0.3f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.PO).Value, 3);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        [Fact]
        public void ContainerInformationHoldsIdAndTime()
        {
            using (new StandIn("dddorritor", Port))
            {
                IDeviceContainerInformation driver = Connect<IDeviceContainerInformation>();
                try
                {
                    // The container information arrives in Data, indexed by ContainerInformation.
                    DeviceContainerInformationEventArgs args = Jobs.Await<DeviceContainerInformationEventArgs>(h => driver.ContainerInformationResponse += h, h => driver.ContainerInformationResponse -= h, driver.ReadContainerInformation);
                    Assert.Equal(DeviceResult.Success, args.Result);
                    Assert.Equal("DECU7654321", args.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerId]);
                    // The controller time must lie between one minute after and two minutes before
                    // UTC now.
                    DateTime time = (DateTime)args.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime];
                    Assert.InRange((DateTime.UtcNow - time).TotalMinutes, -1, 2);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        /// <summary>
        /// From the application: a file of another group (IIIc's 0x23) is refused before the
        /// controller leaves it; one of the IIIb's group 0x22 is loaded through the boot loader
        /// and the group checked again afterwards.
        /// </summary>
        [Fact]
        public void FlashLoadChecksTheControllerGroup()
        {
            using (new StandIn("dddorritor", Port))
            {
                IDeviceFlashLoad driver = Connect<IDeviceFlashLoad>();
                try
                {
                    // Groups 0x21, 0x22 and 0x23 fail; reading the id right after shows the
                    // controller still answers normally.
                    Assert.Equal(DeviceResult.Failed, FlashLoad(driver, 0x21, 0x22, 0x23).Result);
                    Assert.Equal(DeviceResult.Success, ReadContainerID((IDeviceContainerID)driver).Result);
                    // Only 0x21 and 0x22: loaded, and the controller answers a normal request
                    // afterwards.
                    Assert.Equal(DeviceResult.Success, FlashLoad(driver, 0x21, 0x22).Result);
                    Assert.Equal(DeviceResult.Success, ReadContainerID((IDeviceContainerID)driver).Result);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        /// <summary>
        /// A controller in its boot loader connects in flash-load mode and is loaded from there.
        /// </summary>
        [Fact]
        public void FlashLoadModeConnectsAndLoads()
        {
            using (new StandIn("dddorritor", Port, "--flashload"))
            {
                // Connect has to report flash-load mode rather than Connected.
                IDeviceFlashLoad driver = Connect<IDeviceFlashLoad>(ConnectionStatus.ConnectedFlashLoadMode);
                try
                {
                    Assert.Equal(DeviceResult.Success, FlashLoad(driver, 0x21, 0x22).Result);
                    // After the load the controller answers a normal request.
                    Assert.Equal(DeviceResult.Success, ReadContainerID((IDeviceContainerID)driver).Result);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }

        /// <summary>
        /// Manual Operation → Flash Load: the dialog's instructions name the connected type.
        /// </summary>
        [Fact]
        public void FlashLoadDialogNamesTheControllerType()
        {
            using (new StandIn("dddorritor", Port))
            {
                // Connecting is enough here; the returned driver is not needed.
                Connect<IDeviceFlashLoad>();
                try
                {
                    string instructions = null;
                    int stage = 0;
                    // A three-stage poll: open the flash-load dialog from the manual form, read
                    // its labels and close it, then close the manual form.
                    Ui.While(Module.ShowManualOperationForm, () =>
                    {
                        // The manual form is found by its Flash Load button rather than by its
                        // title.
                        Form manual = Application.OpenForms.Cast<Form>().FirstOrDefault(f => Ui.Find<CustomButtonCtrl>(f, "btnFlashLoad") != null);
                        Form flash = Ui.Open<FlashLoadForm>();
                        if (stage == 0 && manual != null)
                        {
                            // BeginInvoke queues the click on the form's own message loop, so this
                            // poll returns instead of running the click inside it.
                            manual.BeginInvoke((Action)Ui.Find<CustomButtonCtrl>(manual, "btnFlashLoad").PerformClick);
                            stage = 1;
                        }
                        else if (stage == 1 && flash != null)
                        {
                            // All label texts are joined, so the check does not depend on which
                            // label names the type.
                            instructions = string.Join("\n", flash.Controls.OfType<Label>().Select(l => l.Text));
                            flash.Close();
                            stage = 2;
                        }
                        else if (stage == 2 && flash == null)
                        {
                            // Closed only after the flash-load dialog has gone; returning true
                            // ends the poll.
                            manual.Close();
                            return true;
                        }
                        return false;
                    });
                    Assert.Contains("Dorritor DECOS IIIb connected.", instructions);
                }
                finally
                {
                    Jobs.Disconnect(Module);
                }
            }
        }
    }
}
