/*
 * Runs SG+ driver jobs against a controller process on COM52. WithController starts a StandIn for
 * the solvabex family and connects the program's SolvaBexUI.Module through Jobs. It then runs the
 * job on the module's SGPlusDeviceDriver and disconnects even if the job fails. Each request goes
 * through Jobs.Await, which subscribes to the matching response event, issues the request and
 * waits for that event, so the steps of a test run strictly in order. The values a test first
 * reads are what the controller process reports on start, and every test starts its own process.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DDCore;
using Interfaces;
using SolvaBex;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SolvaBex (SG+) jobs against the stand-in on COM52.
    /// </summary>
    public class SolvaBexTests
    {
        private const int Port = 52;

        /// <summary>
        /// expected lets a test demand a status other than Connected, and switches such as
        /// --bootloader go on the controller process's command line. Disconnect sits inside the
        /// using block, so the driver stops before the serial line is torn down.
        /// </summary>
        private static void WithController(Action<SGPlusDeviceDriver> job, ConnectionStatus expected = ConnectionStatus.Connected, params string[] switches)
        {
            using (new StandIn("solvabex", Port, switches))
            {
                SolvaBexUI.Module module = Jobs.Module<SolvaBexUI.Module>();
                Assert.Equal(expected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    job((SGPlusDeviceDriver)Jobs.DriverOf(module));
                }
                finally
                {
                    Jobs.Disconnect(module);
                }
            }
        }

        [Fact]
        public void TheEventLogIsSavedUnderTheGensetId()
        {
            WithController(drv =>
            {
                // Only the event log is supported. Reading it must write BGEN0001.234 under
                // LogFilesPath with 256 + 16 * 48 = 1024 bytes.
                Assert.Equal(new[] { DeviceLogType.EventLog }, drv.SupportedLogTypes);
                DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => drv.LogResponse += h, h => drv.LogResponse -= h, () => drv.ReadAndSaveLog(DeviceLogType.EventLog, DeviceLogFilter.Empty));
                Assert.Equal(DeviceResult.Success, e.Result);
                Assert.Equal(256 + 16 * 48, new FileInfo(Path.Combine(Directories.LogFilesPath, "BGEN0001.234")).Length);
            });
        }

        [Fact]
        public void TheGensetIdIsWrittenAndReadBackAndOneTooLongFails()
        {
            WithController(drv =>
            {
                // run wraps one request and returns its GensetIDResponse. Writing GEN00099999 (11
                // characters) must succeed. Writing GEN000999991 (12 characters) must fail and
                // leave the stored ID unchanged, as the final read shows.
                Func<Func<bool>, DeviceGensetIDEventArgs> run = request => Jobs.Await<DeviceGensetIDEventArgs>(h => drv.GensetIDResponse += h, h => drv.GensetIDResponse -= h, request);
                Assert.Equal("GEN00012345", run(drv.ReadGensetID).GensetID);
                Assert.Equal(DeviceResult.Success, run(() => drv.WriteGensetID("GEN00099999")).Result);
                Assert.Equal("GEN00099999", run(drv.ReadGensetID).GensetID);
                Assert.Equal(DeviceResult.Failed, run(() => drv.WriteGensetID("GEN000999991")).Result);
                Assert.Equal("GEN00099999", run(drv.ReadGensetID).GensetID);
            });
        }

        [Fact]
        public void TheGensetTimeIsSetAndReadBack()
        {
            WithController(drv =>
            {
                // The read-back time must fall 0 to 30 s after the time written, which allows for
                // the controller clock running between the two requests.
                DateTime set = new DateTime(2030, 1, 2, 3, 4, 5);
                Assert.Equal(DeviceResult.Success, Jobs.Await<DeviceDateTimeEventArgs>(h => drv.DateTimeResponse += h, h => drv.DateTimeResponse -= h, () => drv.WriteDateTime(set)).Result);
                Assert.InRange((Jobs.Await<DeviceDateTimeEventArgs>(h => drv.DateTimeResponse += h, h => drv.DateTimeResponse -= h, drv.ReadDateTime).DateTime - set).TotalSeconds, 0, 30);
            });
        }

        [Fact]
        public void TheUnitSerialIsWrittenAndReadBack()
        {
            WithController(drv =>
            {
                Func<Func<bool>, SGPlusDeviceUnitSerialEventArgs> run = request => Jobs.Await<SGPlusDeviceUnitSerialEventArgs>(h => drv.UnitSerialResponse += h, h => drv.UnitSerialResponse -= h, request);
                // The process starts with UNIT000042, and a 10-character serial written to it must
                // read back unchanged.
                Assert.Equal("UNIT000042", run(drv.ReadUnitSerial).UnitSerial);
                Assert.Equal(DeviceResult.Success, run(() => drv.WriteUnitSerial("AB12CD34EF")).Result);
                Assert.Equal("AB12CD34EF", run(drv.ReadUnitSerial).UnitSerial);
            });
        }

        [Fact]
        public void HourMetersAreReadAndResetOneByOne()
        {
            WithController(drv =>
            {
                Func<Func<bool>, SGPlusDeviceHourMeterEventArgs> run = request => Jobs.Await<SGPlusDeviceHourMeterEventArgs>(h => drv.HourMeterResponse += h, h => drv.HourMeterResponse -= h, request);
                // The meters start at 321 and 87. Resetting meter one returns both values with
                // only meter one zeroed, and resetting meter two then zeroes that one.
                SGPlusDeviceHourMeterEventArgs read = run(drv.ReadHourMeters);
                Assert.Equal(new uint[] { 321, 87 }, new[] { read.HourMeter1Value, read.HourMeter2Value });
                SGPlusDeviceHourMeterEventArgs one = run(drv.ResetHourMeterOne);
                Assert.Equal(DeviceResult.Success, one.Result);
                Assert.Equal(new uint[] { 0, 87 }, new[] { one.HourMeter1Value, one.HourMeter2Value });
                Assert.Equal(0u, run(drv.ResetHourMeterTwo).HourMeter2Value);
            });
        }

        [Fact]
        public void FuelTankSizeLowFuelLevelAndOptionsAreWrittenAndTheFuelLevelShows()
        {
            WithController(drv =>
            {
                Func<Func<bool>, SGPlusDeviceFuelEventArgs> fuel = request => Jobs.Await<SGPlusDeviceFuelEventArgs>(h => drv.FuelInformationResponse += h, h => drv.FuelInformationResponse -= h, request);
                Func<Func<bool>, SGPlusDeviceOptionsEventArgs> options = request => Jobs.Await<SGPlusDeviceOptionsEventArgs>(h => drv.OptionsResponse += h, h => drv.OptionsResponse -= h, request);
                // The first read must report tank size 125, sensor present, level 75, sensor OK
                // and low-fuel warning at 20.
                SGPlusDeviceFuelEventArgs read = fuel(drv.ReadFuelInformation);
                Assert.Equal(new object[] { DeviceResult.Success, (ushort)125, true, (ushort)75, FuelLevelSensorStates.SENSOR_OK, (ushort)20 },
                    new object[] { read.Result, read.FuelTankSize, read.FuelLevelSensorPresent, read.CurrentFuelLevel, read.CurrentFuelLevelSensorState, read.LowFuelWarningLevel });
                // After the tank size is written as 80, the expected level is 48, which equals 75
                // × 80 / 125.
                SGPlusDeviceFuelEventArgs size = fuel(() => drv.WriteFuelTankSize(80));
                Assert.Equal(new object[] { DeviceResult.Success, (ushort)80, (ushort)48 }, new object[] { size.Result, size.FuelTankSize, size.CurrentFuelLevel });
                Assert.Equal((ushort)30, fuel(() => drv.WriteLowFuelWarningLevel(30)).LowFuelWarningLevel);

                // The response to WriteOptions(false, true) shows the fuel level sensor off and
                // the throttle solenoid on. A later fuel read must then report the sensor state as
                // SENSOR_N_A.
                SGPlusDeviceOptionsEventArgs set = options(() => drv.WriteOptions(false, true));
                Assert.Equal(new object[] { DeviceResult.Success, false, true }, new object[] { set.Result, set.FuelLevelSensorPresent, set.ThrottleSolenoidPresent });
                Assert.True(options(drv.ReadOptions).ThrottleSolenoidPresent);
                Assert.Equal(FuelLevelSensorStates.SENSOR_N_A, fuel(drv.ReadFuelInformation).CurrentFuelLevelSensorState);
            });
        }

        [Fact]
        public void TheLowFuelWarningLevelFormRefusesALevelNotBelowTheTankSize()
        {
            WithController(drv =>
            {
                string shown = null;
                MsgBox.ShowMsgBoxEventHandler handler = e => { shown = e.Text; return MsgBoxResult.OK; };
                MsgBox.GetInstance().ShowMsgBox += handler;
                try
                {
                    using (SolvaBexUI.LowFuelWarningLevelForm form = new SolvaBexUI.LowFuelWarningLevelForm())
                    {
                        // The step waits until Apply is enabled, enters 125 (the starting tank
                        // size), clicks Apply and closes the form.
                        Ui.While(() => form.ShowDialog(), () =>
                        {
                            CommonUI.CustomButtonCtrl apply = Ui.Find<CommonUI.CustomButtonCtrl>(form, "btnApply");
                            if (!apply.Enabled)
                                return false;
                            Ui.Find<TextBox>(form, "tbNewLowFuelWarningLevel").Text = "125";
                            apply.PerformClick();
                            form.Close();
                            return true;
                        });
                    }
                }
                finally
                {
                    MsgBox.GetInstance().ShowMsgBox -= handler;
                }
                // The refusal must appear as a message naming the tank size, and a fresh read must
                // still give the starting level of 20, so nothing was written.
                Assert.Contains("less than the fuel tank size 125", shown);
                Assert.Equal((ushort)20, Jobs.Await<SGPlusDeviceFuelEventArgs>(h => drv.FuelInformationResponse += h, h => drv.FuelInformationResponse -= h, drv.ReadFuelInformation).LowFuelWarningLevel);
            });
        }

        /// <summary>
        /// A flash file of one 64 KiB bank with 48 bytes at 0100 and 16 in the bank's last bytes
        /// from FFF0, released 24-03-15 version 05.
        /// </summary>
        private static string FlashFile()
        {
            // Two records: 48 bytes counting 0 to 47 at 0100, and 16 bytes counting 1 to 16 at
            // FFF0. The second ends at FFFF, the last byte of the 64 KiB bank.
            string hex = DataRecord(0x0100, 0, 48) + DataRecord(0xFFF0, 1, 16);
            string file = Path.GetTempFileName();
            // Header lines come before [Data], and the hex data ends with the Intel-HEX
            // end-of-file record :00000001FF.
            File.WriteAllText(file, "Description=Test\r\nHardwareType=84\r\nHardwareRevision=0203\r\nApplicationType=02\r\nBankCount=01\r\nReleaseDate=24031505\r\n[Data]\r\n" + hex + ":00000001FF\r\n", Encoding.ASCII);
            return file;
        }

        /// <summary>
        /// An Intel-HEX data record line of count bytes counting up from first.
        /// </summary>
        private static string DataRecord(int address, int first, int count)
        {
            // A record holds the byte count, address high byte, address low byte, record type 00
            // (data) and the data. For example, DataRecord(0xFFF0, 1, 16) starts 10 FF F0 00 01
            // 02.
            byte[] record = new byte[] { (byte)count, (byte)(address >> 8), (byte)address, 0x00 }.Concat(Enumerable.Range(first, count).Select(i => (byte)i)).ToArray();
            // The checksum is the two's complement of the byte sum, cut to one byte, so a line's
            // bytes including the checksum sum to 0 mod 256. For :00000001FF the sum is 1, and -1
            // as a byte is FF.
            return ":" + BitConverter.ToString(record).Replace("-", "") + ((byte)-record.Sum(b => b)).ToString("X2") + "\r\n";
        }

        private static void LoadFlashFile(SGPlusDeviceDriver drv)
        {
            string file = FlashFile();
            // The file is deleted once the load has responded. Container information must then
            // report the header's ReleaseDate value, 24031505, as the software version.
            Assert.Equal(DeviceResult.Success, Jobs.Await<DeviceFlashLoadEventArgs>(h => drv.FlashLoadResponse += h, h => drv.FlashLoadResponse -= h, () => drv.BeginFlashLoad(file, null)).Result);
            File.Delete(file);
            DeviceContainerInformationEventArgs info = Jobs.Await<DeviceContainerInformationEventArgs>(h => drv.ContainerInformationResponse += h, h => drv.ContainerInformationResponse -= h, drv.ReadContainerInformation);
            Assert.Equal("24031505", info.Data[DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion]);
        }

        [Fact]
        public void AFlashFileIsLoadedThroughTheBootLoader()
        {
            WithController(LoadFlashFile);
        }

        [Fact]
        public void AControllerInItsBootLoaderConnectsInFlashLoadModeAndIsLoaded()
        {
            // With --bootloader the connect must report ConnectedFlashLoadMode, and the same load
            // must still succeed.
            WithController(LoadFlashFile, ConnectionStatus.ConnectedFlashLoadMode, "--bootloader");
        }
    }
}
