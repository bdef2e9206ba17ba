using System;
using System.IO;
using BELLETRO;
using DDCore;
using Interfaces;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The BELLETRO (MP4000) jobs against the stand-in on COM51.
    /// </summary>
    public class BelletroTests
    {
        private const int Port = 51;

        private static void WithController(Action<MP4000DeviceDriver> job, ConnectionStatus expected = ConnectionStatus.Connected, params string[] switches)
        {
            using (new StandIn("belletro", Port, switches))
            {
                BELLETROUI.Module module = Jobs.Module<BELLETROUI.Module>();
                Assert.Equal(expected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    // The cast requires the module's driver to be an MP4000DeviceDriver; any other
                    // driver throws here and fails the test.
                    job((MP4000DeviceDriver)Jobs.DriverOf(module));
                }
                finally
                {
                    Jobs.Disconnect(module);
                }
            }
        }

        /// <summary>
        /// Requests the whole all-in-one log from the trip start, asserts success, and checks that
        /// the file saved under the log files path holds the container ID line; the args are
        /// returned so callers can check the file name.
        /// </summary>
        private static DeviceLogEventArgs TransferLog(MP4000DeviceDriver drv)
        {
            DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => drv.LogResponse += h, h => drv.LogResponse -= h, () => drv.ReadAndSaveLog(DeviceLogType.AllInOneLog, DeviceLogFilter.FromTripStart));
            Assert.Equal(DeviceResult.Success, e.Result);
            Assert.Contains("Container ID;MWCU1234565", File.ReadAllText(Path.Combine(Directories.LogFilesPath, e.FileName)));
            return e;
        }

        [Fact]
        public void TheAllInOneLogIsAdvertisedAndTransferredInSequence()
        {
            WithController(drv =>
            {
                Assert.Equal(new[] { DeviceLogType.AllInOneLog }, drv.SupportedLogTypes);
                // The expected file name is the container ID with the AIO extension.
                Assert.Equal("MWCU1234565.AIO", TransferLog(drv).FileName);
            });
        }

        [Fact]
        public void AnOlderReleaseRefusesTheSerialFlashLoadAndTransfersTheLogClassically()
        {
            WithController(drv =>
            {
                TransferLog(drv);
                string shown = null;
                // Records the text and answers OK, so the message box never waits for a user.
                MsgBox.ShowMsgBoxEventHandler handler = e => { shown = e.Text; return MsgBoxResult.OK; };
                MsgBox.GetInstance().ShowMsgBox += handler;
                try
                {
                    using (BELLETROUI.ManualOperationForm form = new BELLETROUI.ManualOperationForm())
                    {
                        form.Show();
                        Ui.Find<CommonUI.CustomButtonCtrl>(form, "btnFlashLoad").PerformClick();
                    }
                }
                finally
                {
                    // Removed in finally because the handler is added to the shared MsgBox
                    // instance and would otherwise outlive this test.
                    MsgBox.GetInstance().ShowMsgBox -= handler;
                }
                Assert.Contains("Use SD card", shown);
            }, ConnectionStatus.Connected, "--old-release");
        }

        [Fact]
        public void TheContainerIdIsWrittenAndReadBackAndOneOfTheWrongLengthFails()
        {
            WithController(drv =>
            {
                IDeviceContainerID id = drv;
                // Wraps one request: subscribes to ContainerIDResponse, starts the request and
                // returns the event args.
                Func<Func<bool>, DeviceContainerIDEventArgs> run = request => Jobs.Await<DeviceContainerIDEventArgs>(h => id.ContainerIDResponse += h, h => id.ContainerIDResponse -= h, request);
                Assert.Equal("MWCU1234565", run(id.ReadContainerID).ContainerID);
                Assert.Equal(DeviceResult.Success, run(() => id.WriteContainerID("ABCU7654321")).Result);
                Assert.Equal("ABCU7654321", run(id.ReadContainerID).ContainerID);
                // A seven-character ID must not succeed, and the read after it shows the stored ID
                // unchanged.
                Assert.NotEqual(DeviceResult.Success, run(() => id.WriteContainerID("ABCU765")).Result);
                Assert.Equal("ABCU7654321", run(id.ReadContainerID).ContainerID);
            });
        }

        [Fact]
        public void TheContainerTimeIsSetAndReadBack()
        {
            WithController(drv =>
            {
                DateTime set = new DateTime(2031, 5, 6, 7, 8, 9);
                Assert.Equal(DeviceResult.Success, Jobs.Await<DeviceDateTimeEventArgs>(h => drv.DateTimeResponse += h, h => drv.DateTimeResponse -= h, () => drv.WriteDateTime(set)).Result);
                DeviceDateTimeEventArgs read = Jobs.Await<DeviceDateTimeEventArgs>(h => drv.DateTimeResponse += h, h => drv.DateTimeResponse -= h, drv.ReadDateTime);
                Assert.Equal(DeviceResult.Success, read.Result);
                // The window of 0 to 30 seconds allows the time that passes between write and
                // read, but the clock read back must not be earlier than the one set.
                Assert.InRange((read.DateTime - set).TotalSeconds, 0, 30);
            });
        }

        [Fact]
        public void TripStartIsReadAndActivated()
        {
            WithController(drv =>
            {
                IDeviceActivateTripStart trip = drv;
                Func<Func<bool>, DeviceTripStartEventArgs> run = request => Jobs.Await<DeviceTripStartEventArgs>(h => trip.TripStartResponse += h, h => trip.TripStartResponse -= h, request);
                DeviceTripStartEventArgs read = run(trip.ReadTripStart);
                Assert.Equal(DeviceResult.Success, read.Result);
                // The trip start read must lie about three days back, within 2.9 to 3.1 days;
                // after activation it must lie within two minutes of now.
                Assert.InRange((DateTime.UtcNow - read.TripStart).TotalDays, 2.9, 3.1);
                DeviceTripStartEventArgs activated = run(trip.ActivateTripStart);
                Assert.Equal(DeviceResult.Success, activated.Result);
                Assert.InRange((DateTime.UtcNow - activated.TripStart).TotalMinutes, 0, 2);
            });
        }

        [Fact]
        public void ProbesAreReadCalibratedAndTheirCalibrationReset()
        {
            WithController(drv =>
            {
                IDeviceProbeCalibration cal = drv;
                Func<Func<bool>, DeviceProbeCalibationEventArgs> run = request => Jobs.Await<DeviceProbeCalibationEventArgs>(h => cal.ProbeCalibrationResponse += h, h => cal.ProbeCalibrationResponse -= h, request);
                DeviceProbeCalibationEventArgs info = run(cal.ReadCalibrationInfo);
                Assert.Equal(DeviceResult.Success, info.Result);
                Assert.Equal("MWCU1234565", info.ContainerId);
                Assert.Equal("1234567890", info.UnitSerial);
                // The float overload with precision 3 compares the values rounded to three decimal
                // places.
                Assert.Equal(0.02f, info.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.Evaporator).Value, 3);
                Assert.Equal(0.05f, info.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
                Assert.Equal(-0.10f, info.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.Evaporator).Value, 3);

                // After calibration all four probes must read 0, while the AmbientAir correction
                // factor is -0.20.
                DeviceProbeCalibationEventArgs calibrated = run(cal.CalibrateProbes);
                Assert.Equal(DeviceResult.Success, calibrated.Result);
                foreach (DeviceProbeNames probe in new[] { DeviceProbeNames.Evaporator, DeviceProbeNames.SupplyAir, DeviceProbeNames.ReturnAir, DeviceProbeNames.AmbientAir })
                    Assert.Equal(0f, calibrated.ProbeTemperatureInfo.GetProbe(probe).Value, 3);
                Assert.Equal(-0.20f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.AmbientAir).Value, 3);

                Assert.Equal(DeviceResult.Success, run(cal.ResetCalibration).Result);
                // After the reset, a fresh read must show ReturnAir at 0.08.
                Assert.Equal(0.08f, run(cal.ReadCalibrationInfo).ProbeTemperatureInfo.GetProbe(DeviceProbeNames.ReturnAir).Value, 3);
            });
        }

        [Fact]
        public void ContainerInformationComesUnderTheDeclaredKeys()
        {
            WithController(drv =>
            {
                DeviceContainerInformationEventArgs e = Jobs.Await<DeviceContainerInformationEventArgs>(h => drv.ContainerInformationResponse += h, h => drv.ContainerInformationResponse -= h, drv.ReadContainerInformation);
                Assert.Equal(DeviceResult.Success, e.Result);
                Assert.Equal("MWCU1234565", e.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerId]);
                // The container time must lie within a minute either side of now.
                Assert.InRange((DateTime.UtcNow - (DateTime)e.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime]).TotalMinutes, -1, 1);
                Assert.InRange((DateTime.UtcNow - (DateTime)e.Data[DeviceContainerInformationEventArgs.ContainerInformation.Tripstart]).TotalDays, 2.9, 3.1);
                Assert.Equal("00123456", e.Data[DeviceContainerInformationEventArgs.ContainerInformation.ControllerId]);
                Assert.Equal("10101801", e.Data[DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion]);
                Assert.Equal("1234567890", e.Data[DeviceContainerInformationEventArgs.ContainerInformation.TKSerialNumber]);
                Assert.Equal("UNIT-4711", e.Data[DeviceContainerInformationEventArgs.ContainerInformation.TKUnitId]);
            });
        }

        [Fact]
        public void AFlashFileIsLoadedBlockByBlock()
        {
            // A temporary file of 1000 zero bytes serves as the flash image and is deleted once
            // the job has run.
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[1000]);
            WithController(drv =>
            {
                Assert.True(drv.SupportFlashLoad);
                Assert.Equal(DeviceResult.Success, Jobs.Await<DeviceFlashLoadEventArgs>(h => drv.FlashLoadResponse += h, h => drv.FlashLoadResponse -= h, () => drv.BeginFlashLoad(file, null)).Result);
            });
            File.Delete(file);
        }

        [Fact]
        public void AControllerInItsBootLoaderConnectsInFlashLoadMode()
        {
            // Started with --bootloader, the controller must connect in flash-load mode and still
            // report flash-load support.
            WithController(drv => Assert.True(drv.SupportFlashLoad), ConnectionStatus.ConnectedFlashLoadMode, "--bootloader");
        }
    }
}
