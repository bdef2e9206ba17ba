/*
 * Runs the MP-XXXX module's device jobs as xUnit tests. Each test goes through Connected, which
 * starts a StandIn for "ddmpxxxx", connects a module through Jobs, hands the module's driver to a
 * job and disconnects in a finally block. A job casts the driver to one device interface and uses
 * Jobs.Await with that interface's response event to send one request at a time and get back its
 * event arguments. The asserted values, such as the container ID, serial, file names and sizes,
 * are fixed literals that the device side must answer with. The flash-load test uses the same
 * helper with a different expected connection status and extra switches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CommonUI;
using DDCore;
using DDMPXXXXUI;
using Interfaces;
using Xunit;
using Info = Interfaces.DeviceContainerInformationEventArgs.ContainerInformation;

namespace Tests
{
    /// <summary>
    /// The MP-XXXX jobs over the DanBuss line, against the ddmpxxxx stand-in on COM57.
    /// </summary>
    public class DDMPXXXXTests
    {
        /// <summary>
        /// Passed both to the StandIn and to Jobs.Connect in Connected, which every test in this
        /// class goes through.
        /// </summary>
        private const int Port = 57;

        /// <summary>
        /// Connects the program's MP-XXXX module to the stand-in started with switches, runs job
        /// on the module's driver, disconnects.
        /// </summary>
        private static void Connected(ConnectionStatus expected, Action<DeviceDriver> job, params string[] switches)
        {
            // The disconnect in the finally runs inside this using, so the module is disconnected
            // before the StandIn is disposed.
            using (new StandIn("ddmpxxxx", Port, switches))
            {
                Module module = Jobs.Module<Module>();
                // This assert sits before the try, so a wrong connection status throws without
                // calling Disconnect; the using still disposes the StandIn.
                Assert.Equal(expected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    // An assertion that fails inside the job propagates only after the finally has
                    // disconnected the module.
                    job(Jobs.DriverOf(module));
                }
                finally
                {
                    Jobs.Disconnect(module);
                }
            }
        }

        /// <summary>
        /// Covers the common case: it expects a plain Connected status and passes no switches, so
        /// the StandIn gets an empty switch array.
        /// </summary>
        private static void Connected(Action<DeviceDriver> job)
        {
            Connected(ConnectionStatus.Connected, job);
        }

        [Fact]
        public void AutomaticOperationSavesTheEventTemperatureAndPTILogs()
        {
            // Set only by the polling lambda once the Close button is enabled. If that never
            // happens, it stays null and the final Assert.Equal fails against the expected list.
            List<string> results = null;
            // The connected driver d goes unused here. The lambda answers false until the transfer
            // form can be closed, and true once it has copied the results and clicked Close.
            Connected(d => Ui.While(Jobs.Module<Module>().ShowAutomaticOperationForm, () =>
            {
                // Takes the last form in Application.OpenForms with this title, and is null while
                // no such form is open yet.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == "Transferring Logs");
                CustomButtonCtrl close = form == null ? null : Ui.Find<CustomButtonCtrl>(form, "Close");
                // An enabled Close button is the signal that the transfer has finished. Reading
                // the list box earlier could catch only part of the results.
                if (close == null || !close.Enabled)
                    return false;
                // The items are copied into a list before the click, while the form and its list
                // box are still open.
                results = Ui.Find<ListBox>(form, "lbResults").Items.Cast<string>().ToList();
                close.PerformClick();
                return true;
            }));
            // Three lines are expected in order, one for each log type. Each file name is a letter
            // (E, T or P) followed by the container ID split seven and three around a dot. The
            // list ends with "Done.".
            Assert.Equal(new[] { "Event Log: saved EMPXU123.456 (MPXU1234567)", "Temperature Log: saved TMPXU123.456 (MPXU1234567)", "PTILog: saved PMPXU123.456 (MPXU1234567)", "Done." }, results);
        }

        [Fact]
        public void ContainerIdIsWrittenAndReadBackAndAWrongLengthFails()
        {
            Connected(driver =>
            {
                IDeviceContainerID d = (IDeviceContainerID)driver;
                // Wraps Jobs.Await for this interface. It is given the add and remove of
                // ContainerIDResponse and a request that returns bool, and it yields the
                // response's DeviceContainerIDEventArgs.
                Func<Func<bool>, DeviceContainerIDEventArgs> run = r => Jobs.Await<DeviceContainerIDEventArgs>(h => d.ContainerIDResponse += h, h => d.ContainerIDResponse -= h, r);
                Assert.Equal("MPXU1234567", run(d.ReadContainerID).ContainerID);
                Assert.Equal(DeviceResult.Success, run(() => d.WriteContainerID("ABCU7654321")).Result);
                Assert.Equal("ABCU7654321", run(d.ReadContainerID).ContainerID);
                // Ten characters instead of eleven must not report Success.
                Assert.NotEqual(DeviceResult.Success, run(() => d.WriteContainerID("ABCU765432")).Result);
                // The refused write must have left the previous ID in place.
                Assert.Equal("ABCU7654321", run(d.ReadContainerID).ContainerID);
            });
        }

        [Fact]
        public void ContainerTimeIsSetAndReadBack()
        {
            Connected(driver =>
            {
                IDeviceDateTime d = (IDeviceDateTime)driver;
                Func<Func<bool>, DeviceDateTimeEventArgs> run = r => Jobs.Await<DeviceDateTimeEventArgs>(h => d.DateTimeResponse += h, h => d.DateTimeResponse -= h, r);
                // The clock is compared with UtcNow and may be between two minutes behind and one
                // minute ahead. For example, a reading 90 seconds behind gives -1.5, which is in
                // range.
                Assert.InRange((run(d.ReadDateTime).DateTime - DateTime.UtcNow).TotalMinutes, -2, 1);
                DateTime set = new DateTime(2031, 7, 14, 9, 41, 30);
                Assert.Equal(DeviceResult.Success, run(() => d.WriteDateTime(set)).Result);
                // After the write, the read-back may be up to one minute before and two minutes
                // after the set time. This leaves room for the clock to run between the write and
                // the read.
                Assert.InRange((run(d.ReadDateTime).DateTime - set).TotalMinutes, -1, 2);
            });
        }

        [Fact]
        public void TripStartIsWrittenAndReadBack()
        {
            Connected(driver =>
            {
                IDeviceTripStart d = (IDeviceTripStart)driver;
                Func<Func<bool>, DeviceTripStartEventArgs> run = r => Jobs.Await<DeviceTripStartEventArgs>(h => d.TripStartResponse += h, h => d.TripStartResponse -= h, r);
                DateTime set = new DateTime(2030, 2, 3, 4, 5, 0);
                Assert.Equal(DeviceResult.Success, run(() => d.WriteTripStart(set)).Result);
                // The set time has zero seconds, and the read-back must equal it exactly.
                Assert.Equal(set, run(d.ReadTripStart).TripStart);
            });
        }

        [Fact]
        public void PortsAndReeferUnitCommentAreWrittenAndReadBackAndACommentNotStoredAsTypedFails()
        {
            Connected(driver =>
            {
                IDevicePortOfLoadDischarge p = (IDevicePortOfLoadDischarge)driver;
                IDeviceReeferUnitComment c = (IDeviceReeferUnitComment)driver;
                Func<Func<bool>, DevicePortOfLoadDischargeEventArgs> ports = r => Jobs.Await<DevicePortOfLoadDischargeEventArgs>(h => p.PortOfLoadDischargeResponse += h, h => p.PortOfLoadDischargeResponse -= h, r);
                Func<Func<bool>, DeviceReeferUnitCommentEventArgs> comment = r => Jobs.Await<DeviceReeferUnitCommentEventArgs>(h => c.ReeferUnitCommentResponse += h, h => c.ReeferUnitCommentResponse -= h, r);
                // The port of load is written in lower case on purpose.
                Assert.Equal(DeviceResult.Success, ports(() => p.WritePortOfLoadDischarge("nlr", "SGP")).Result);
                Assert.Equal(DeviceResult.Success, comment(() => c.WriteReeferUnitComment("Bananas")).Result);
                DevicePortOfLoadDischargeEventArgs read = ports(p.ReadPortOfLoadDischarge);
                // Upper case is expected although "nlr" was written, so the value comes back in
                // upper case.
                Assert.Equal("NLR", read.PortOfLoad);
                Assert.Equal("SGP", read.PortOfDischarge);
                Assert.Equal("Bananas", comment(c.ReadReeferUnitComment).ReeferUnitComment);
                // The line carries ASCII only: the controller keeps "K?hlgut", which must not count as written.
                Assert.Equal(DeviceResult.Failed, comment(() => c.WriteReeferUnitComment("Kühlgut")).Result);
            });
        }

        [Fact]
        public void CorrectionFactorsAreWrittenAndReadBack()
        {
            Connected(driver =>
            {
                IDeviceCorrectionFactor d = (IDeviceCorrectionFactor)driver;
                Func<Func<bool>, DeviceCorrectionFactorEventArgs> run = r => Jobs.Await<DeviceCorrectionFactorEventArgs>(h => d.CorrectionFactorResponse += h, h => d.CorrectionFactorResponse -= h, r);
                // Read-modify-write: probes not touched keep the values they were read with.
                CorrectionFactorInfo info = run(d.ReadCorrectionFactor).CorrectionFactorInfo;
                info.GetProbe(DeviceProbeNames.SupplyAir).Value = 0.3f;
                info.GetProbe(DeviceProbeNames.AmbientAir).Value = -0.2f;
                Assert.Equal(DeviceResult.Success, run(() => d.WriteCorrectionFactor(info)).Result);
                CorrectionFactorInfo read = run(d.ReadCorrectionFactor).CorrectionFactorInfo;
                Assert.Equal(0.3f, read.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
                // ReturnAir was never set, so it must already have read as 0. The third argument
                // compares to three decimal places.
                Assert.Equal(0f, read.GetProbe(DeviceProbeNames.ReturnAir).Value, 3);
                Assert.Equal(-0.2f, read.GetProbe(DeviceProbeNames.AmbientAir).Value, 3);
            });
        }

        [Fact]
        public void ProbesAreCalibratedReadAndReset()
        {
            Connected(driver =>
            {
                IDeviceProbeCalibration d = (IDeviceProbeCalibration)driver;
                Func<Func<bool>, DeviceProbeCalibationEventArgs> run = r => Jobs.Await<DeviceProbeCalibationEventArgs>(h => d.ProbeCalibrationResponse += h, h => d.ProbeCalibrationResponse -= h, r);
                DeviceProbeCalibationEventArgs info = run(d.ReadCalibrationInfo);
                Assert.Equal(DeviceResult.Success, info.Result);
                Assert.Equal("MPXU1234567", info.ContainerId);
                Assert.Equal("SER4400123", info.UnitSerial);
                // Supply air reads 0.2 before calibrating.
                Assert.Equal(0.2f, info.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);

                DeviceProbeCalibationEventArgs calibrated = run(d.CalibrateProbes);
                Assert.Equal(DeviceResult.Success, calibrated.Result);
                // Supply air, read earlier as 0.2, gets -0.2 as its factor: the negation of that
                // reading.
                Assert.Equal(-0.2f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
                Assert.Equal(0.2f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.AmbientAir).Value, 3);
                Assert.Equal(0f, calibrated.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.ReturnAir).Value, 3);

                // The reset must bring the supply-air factor back to 0, as the next read checks.
                Assert.Equal(DeviceResult.Success, run(d.ResetCalibration).Result);
                Assert.Equal(0f, run(d.ReadCalibrationInfo).ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
            });
        }

        [Fact]
        public void ContainerInformationHasEachValueUnderItsOwnKey()
        {
            Connected(driver =>
            {
                IDeviceContainerInformation d = (IDeviceContainerInformation)driver;
                // This is a single request, so the Await call is written out instead of going
                // through a run wrapper.
                DeviceContainerInformationEventArgs e = Jobs.Await<DeviceContainerInformationEventArgs>(h => d.ContainerInformationResponse += h, h => d.ContainerInformationResponse -= h, d.ReadContainerInformation);
                Assert.Equal("MPXU1234567", e.Data[Info.ContainerId]);
                Assert.Equal("UNIT-0042-XA", e.Data[Info.TKUnitId]);
                Assert.Equal("SER4400123", e.Data[Info.TKSerialNumber]);
                // The value is stored as an object and must be a DateTime or the cast throws. The
                // trip start must lie 4.9 to 5.1 hours before now, which is six minutes either
                // side of five hours.
                Assert.InRange((DateTime.UtcNow - (DateTime)e.Data[Info.Tripstart]).TotalHours, 4.9, 5.1);
            });
        }

        [Theory]
        [InlineData(DeviceLogType.EventLog, 'E')]
        [InlineData(DeviceLogType.PTILog, 'P')]
        public void EventAndPTILogsAreSaved(DeviceLogType type, char prefix)
        {
            Connected(driver =>
            {
                IDeviceLog d = (IDeviceLog)driver;
                DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => d.LogResponse += h, h => d.LogResponse -= h, () => d.ReadAndSaveLog(type, DeviceLogFilter.Empty));
                Assert.Equal(DeviceResult.Success, e.Result);
                // char plus string concatenates, so 'E' gives "EMPXU123.456". The base name is the
                // container ID MPXU1234567 cut after seven characters with a dot.
                Assert.Equal(prefix + "MPXU123.456", e.FileName);
                // The saved file must exist under Util.Directories.LogFilesPath with exactly the
                // reported name.
                Assert.True(File.Exists(Path.Combine(Util.Directories.LogFilesPath, e.FileName)));
            });
        }

        [Fact]
        public void TemperatureLogFromTripStartIsShorterThanAllData()
        {
            Connected(driver =>
            {
                IDeviceLog d = (IDeviceLog)driver;
                // Transfers the temperature log with the given filter, asserts success and returns
                // the saved file's length in bytes.
                Func<DeviceLogFilter, long> run = filter =>
                {
                    DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => d.LogResponse += h, h => d.LogResponse -= h, () => d.ReadAndSaveLog(DeviceLogType.TemperatureLog, filter));
                    Assert.Equal(DeviceResult.Success, e.Result);
                    return new FileInfo(Path.Combine(Util.Directories.LogFilesPath, e.FileName)).Length;
                };
                // The cast to the concrete driver throws InvalidCastException if the module hands
                // out another driver type.
                Assert.True(((DDMPXXXX.MPXXXXDeviceDriver)driver).CanTemperatureLogFromTripStart);
                // Header 256 + 16, then 112 per block: all 3 blocks and the end block, or up to the trip start (record 10).
                Assert.Equal(256 + 16 + 4 * 112, run(DeviceLogFilter.Empty));
                // That is 496 bytes from trip start against 720 for all data.
                Assert.Equal(256 + 16 + 2 * 112, run(DeviceLogFilter.FromTripStart));
            });
        }

        [Fact]
        public void FlashLoadCompletesInFlashLoadModeAndAnOtherEEPromAsksFirst()
        {
            // A fixed name in the temp folder, overwritten by each run.
            string file = Path.Combine(Path.GetTempPath(), "mpxxxx.bnk");
            // 128 + 3 * 64 = 320 bytes. Everything not copied in below stays zero.
            byte[] image = new byte[128 + 3 * 64];
            // Twelve fixed header bytes go at the start of the image.
            new byte[] { 0x4A, 0x01, 0x02, 0x01, 0x03, 0x06, 0x01, 0x15, 0x01, 64, 3, 0 }.CopyTo(image, 0);
            // ASCII text is copied in starting at byte 16.
            Encoding.ASCII.GetBytes("L&S LOADER V.2.00").CopyTo(image, 16);
            File.WriteAllBytes(file, image);
            // The same file is loaded twice: first without and then with the --other-eeprom
            // switch.
            foreach (bool other in new[] { false, true })
            {
                string asked = null;
                // Records the question it is asked and answers no by setting go to false. asked
                // stays null if the driver never calls it.
                FlashLoadContinueCallback no = (string text, ref bool go) => { asked = text; go = false; };
                // Both runs start the StandIn with --flashload, so the connection must report
                // ConnectedFlashLoadMode rather than Connected.
                Connected(ConnectionStatus.ConnectedFlashLoadMode, driver =>
                {
                    IDeviceFlashLoad d = (IDeviceFlashLoad)driver;
                    DeviceFlashLoadEventArgs e = Jobs.Await<DeviceFlashLoadEventArgs>(h => d.FlashLoadResponse += h, h => d.FlashLoadResponse -= h, () => d.BeginFlashLoad(file, no));
                    // With the other EEPROM the refused question must end in Failed. Without it
                    // the load must succeed.
                    Assert.Equal(other ? DeviceResult.Failed : DeviceResult.Success, e.Result);
                    // The driver must ask exactly when the other EEPROM is present.
                    Assert.Equal(other, asked != null);
                }, other ? new[] { "--flashload", "--other-eeprom" } : new[] { "--flashload" });
            }
        }
    }
}
