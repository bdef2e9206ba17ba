using System;
using System.IO;
using System.Text;
using CommRS232;
using DDCore;
using DDMPXXXX;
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
        private const int Port = 57;

        /// <summary>
        /// Connects a driver to the stand-in started with switches, runs job, disconnects.
        /// </summary>
        private static void Connected(ConnectionStatus expected, Action<MPXXXXDeviceDriver> job, params string[] switches)
        {
            using (new StandIn("ddmpxxxx", Port, switches))
            {
                MPXXXXDeviceDriver driver = new MPXXXXDeviceDriver();
                Assert.Equal(expected, Jobs.Connect(driver, RS232CommChannel.GetInstance(Port)));
                try
                {
                    job(driver);
                }
                finally
                {
                    Jobs.Disconnect(driver);
                }
            }
        }

        private static void Connected(Action<MPXXXXDeviceDriver> job)
        {
            Connected(ConnectionStatus.Connected, job);
        }

        [Fact]
        public void ContainerIdIsWrittenAndReadBackAndAWrongLengthFails()
        {
            Connected(d =>
            {
                Func<Func<bool>, DeviceContainerIDEventArgs> run = r => Jobs.Await<DeviceContainerIDEventArgs>(h => d.ContainerIDResponse += h, h => d.ContainerIDResponse -= h, r);
                Assert.Equal("MPXU1234567", run(d.ReadContainerID).ContainerID);
                Assert.Equal(DeviceResult.Success, run(() => d.WriteContainerID("ABCU7654321")).Result);
                Assert.Equal("ABCU7654321", run(d.ReadContainerID).ContainerID);
                Assert.NotEqual(DeviceResult.Success, run(() => d.WriteContainerID("ABCU765432")).Result);
                Assert.Equal("ABCU7654321", run(d.ReadContainerID).ContainerID);
            });
        }

        [Fact]
        public void ContainerTimeIsSetAndReadBack()
        {
            Connected(d =>
            {
                Func<Func<bool>, DeviceDateTimeEventArgs> run = r => Jobs.Await<DeviceDateTimeEventArgs>(h => d.DateTimeResponse += h, h => d.DateTimeResponse -= h, r);
                Assert.InRange((run(d.ReadDateTime).DateTime - DateTime.UtcNow).TotalMinutes, -2, 1);
                DateTime set = new DateTime(2031, 7, 14, 9, 41, 30);
                Assert.Equal(DeviceResult.Success, run(() => d.WriteDateTime(set)).Result);
                Assert.InRange((run(d.ReadDateTime).DateTime - set).TotalMinutes, -1, 2);
            });
        }

        [Fact]
        public void TripStartIsWrittenAndReadBack()
        {
            Connected(d =>
            {
                Func<Func<bool>, DeviceTripStartEventArgs> run = r => Jobs.Await<DeviceTripStartEventArgs>(h => d.TripStartResponse += h, h => d.TripStartResponse -= h, r);
                DateTime set = new DateTime(2030, 2, 3, 4, 5, 0);
                Assert.Equal(DeviceResult.Success, run(() => d.WriteTripStart(set)).Result);
                Assert.Equal(set, run(d.ReadTripStart).TripStart);
            });
        }

        [Fact]
        public void PortsAndReeferUnitCommentAreWrittenAndReadBackAndACommentNotStoredAsTypedFails()
        {
            Connected(d =>
            {
                Func<Func<bool>, DevicePortOfLoadDischargeEventArgs> ports = r => Jobs.Await<DevicePortOfLoadDischargeEventArgs>(h => d.PortOfLoadDischargeResponse += h, h => d.PortOfLoadDischargeResponse -= h, r);
                Func<Func<bool>, DeviceReeferUnitCommentEventArgs> comment = r => Jobs.Await<DeviceReeferUnitCommentEventArgs>(h => d.ReeferUnitCommentResponse += h, h => d.ReeferUnitCommentResponse -= h, r);
                Assert.Equal(DeviceResult.Success, ports(() => d.WritePortOfLoadDischarge("nlr", "SGP")).Result);
                Assert.Equal(DeviceResult.Success, comment(() => d.WriteReeferUnitComment("Bananas")).Result);
                DevicePortOfLoadDischargeEventArgs read = ports(d.ReadPortOfLoadDischarge);
                Assert.Equal("NLR", read.PortOfLoad);
                Assert.Equal("SGP", read.PortOfDischarge);
                Assert.Equal("Bananas", comment(d.ReadReeferUnitComment).ReeferUnitComment);
                // The line carries ASCII only: the controller keeps "K?hlgut", which must not count as written.
                Assert.Equal(DeviceResult.Failed, comment(() => d.WriteReeferUnitComment("Kühlgut")).Result);
            });
        }

        [Fact]
        public void CorrectionFactorsAreWrittenAndReadBack()
        {
            Connected(d =>
            {
                Func<Func<bool>, DeviceCorrectionFactorEventArgs> run = r => Jobs.Await<DeviceCorrectionFactorEventArgs>(h => d.CorrectionFactorResponse += h, h => d.CorrectionFactorResponse -= h, r);
                CorrectionFactorInfo info = run(d.ReadCorrectionFactor).CorrectionFactorInfo;
                info.GetProbe(DeviceProbeNames.SupplyAir).Value = 0.3f;
                info.GetProbe(DeviceProbeNames.AmbientAir).Value = -0.2f;
                Assert.Equal(DeviceResult.Success, run(() => d.WriteCorrectionFactor(info)).Result);
                CorrectionFactorInfo read = run(d.ReadCorrectionFactor).CorrectionFactorInfo;
                Assert.Equal(0.3f, read.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
                Assert.Equal(0f, read.GetProbe(DeviceProbeNames.ReturnAir).Value, 3);
                Assert.Equal(-0.2f, read.GetProbe(DeviceProbeNames.AmbientAir).Value, 3);
            });
        }

        [Fact]
        public void ProbesAreCalibratedReadAndReset()
        {
            Connected(d =>
            {
                Func<Func<bool>, DeviceProbeCalibationEventArgs> run = r => Jobs.Await<DeviceProbeCalibationEventArgs>(h => d.ProbeCalibrationResponse += h, h => d.ProbeCalibrationResponse -= h, r);
                DeviceProbeCalibationEventArgs info = run(d.ReadCalibrationInfo);
                Assert.Equal(DeviceResult.Success, info.Result);
                Assert.Equal("MPXU1234567", info.ContainerId);
                Assert.Equal("SER4400123", info.UnitSerial);
                Assert.Equal(0.2f, info.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);

                DeviceProbeCalibationEventArgs calibrated = run(d.CalibrateProbes);
                Assert.Equal(DeviceResult.Success, calibrated.Result);
                Assert.Equal(-0.2f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
                Assert.Equal(0.2f, calibrated.ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.AmbientAir).Value, 3);
                Assert.Equal(0f, calibrated.ProbeTemperatureInfo.GetProbe(DeviceProbeNames.ReturnAir).Value, 3);

                Assert.Equal(DeviceResult.Success, run(d.ResetCalibration).Result);
                Assert.Equal(0f, run(d.ReadCalibrationInfo).ProbeCorrectionFactorInfo.GetProbe(DeviceProbeNames.SupplyAir).Value, 3);
            });
        }

        [Fact]
        public void ContainerInformationHasEachValueUnderItsOwnKey()
        {
            Connected(d =>
            {
                DeviceContainerInformationEventArgs e = Jobs.Await<DeviceContainerInformationEventArgs>(h => d.ContainerInformationResponse += h, h => d.ContainerInformationResponse -= h, d.ReadContainerInformation);
                Assert.Equal("MPXU1234567", e.Data[Info.ContainerId]);
                Assert.Equal("UNIT-0042-XA", e.Data[Info.TKUnitId]);
                Assert.Equal("SER4400123", e.Data[Info.TKSerialNumber]);
                Assert.InRange((DateTime.UtcNow - (DateTime)e.Data[Info.Tripstart]).TotalHours, 4.9, 5.1);
            });
        }

        [Theory]
        [InlineData(DeviceLogType.EventLog, 'E')]
        [InlineData(DeviceLogType.PTILog, 'P')]
        public void EventAndPTILogsAreSaved(DeviceLogType type, char prefix)
        {
            Connected(d =>
            {
                DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => d.LogResponse += h, h => d.LogResponse -= h, () => d.ReadAndSaveLog(type, DeviceLogFilter.Empty));
                Assert.Equal(DeviceResult.Success, e.Result);
                Assert.Equal(prefix + "MPXU123.456", e.FileName);
                Assert.True(File.Exists(Path.Combine(Util.Directories.LogFilesPath, e.FileName)));
            });
        }

        [Fact]
        public void TemperatureLogFromTripStartIsShorterThanAllData()
        {
            Connected(d =>
            {
                Func<DeviceLogFilter, long> run = filter =>
                {
                    DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => d.LogResponse += h, h => d.LogResponse -= h, () => d.ReadAndSaveLog(DeviceLogType.TemperatureLog, filter));
                    Assert.Equal(DeviceResult.Success, e.Result);
                    return new FileInfo(Path.Combine(Util.Directories.LogFilesPath, e.FileName)).Length;
                };
                Assert.True(d.CanTemperatureLogFromTripStart);
                // Header 256 + 16, then 112 per block: all 3 blocks and the end block, or up to the trip start (record 10).
                Assert.Equal(256 + 16 + 4 * 112, run(DeviceLogFilter.Empty));
                Assert.Equal(256 + 16 + 2 * 112, run(DeviceLogFilter.FromTripStart));
            });
        }

        [Fact]
        public void FlashLoadCompletesInFlashLoadModeAndAnOtherEEPromAsksFirst()
        {
            string file = Path.Combine(Path.GetTempPath(), "mpxxxx.bnk");
            byte[] image = new byte[128 + 3 * 64];
            new byte[] { 0x4A, 0x01, 0x02, 0x01, 0x03, 0x06, 0x01, 0x15, 0x01, 64, 3, 0 }.CopyTo(image, 0);
            Encoding.ASCII.GetBytes("L&S LOADER V.2.00").CopyTo(image, 16);
            File.WriteAllBytes(file, image);
            foreach (bool other in new[] { false, true })
            {
                string asked = null;
                FlashLoadContinueCallback no = (string text, ref bool go) => { asked = text; go = false; };
                Connected(ConnectionStatus.ConnectedFlashLoadMode, d =>
                {
                    DeviceFlashLoadEventArgs e = Jobs.Await<DeviceFlashLoadEventArgs>(h => d.FlashLoadResponse += h, h => d.FlashLoadResponse -= h, () => d.BeginFlashLoad(file, no));
                    Assert.Equal(other ? DeviceResult.Failed : DeviceResult.Success, e.Result);
                    Assert.Equal(other, asked != null);
                }, other ? new[] { "--flashload", "--other-eeprom" } : new[] { "--flashload" });
            }
        }
    }
}
