/*
 * Checks UPADDeviceDriver against the simulated torromex controller on COM56: log transfer,
 * container ID and clock through the shared DDUPATests helpers, and flash loading of uP-A+
 * Intel-HEX and uP-D S-record files. Run starts the controller with any switches, connects the
 * program's UPADModule, and disconnects it in a finally block before the controller stops. Hex and
 * S2 build the flash files line by line in a fresh temporary folder. One check opens a
 * UPDFlashFile directly, with no connection, to see how an M20 and its B20 fill the banks.
 */
using System;
using System.IO;
using System.Linq;
using DDCore;
using DDUPADUI;
using Interfaces;
using TORROMEX;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of the uP-A+ / uP-D module against the stand-in (family "torromex") on COM56.
    /// </summary>
    public class TORROMEXTests
    {
        private const int Port = 56;

        [Fact]
        public void TemperatureLogIsSavedWithWholeBlocks()
        {
            Run(driver =>
            {
                // Block 0, the log's 300 bytes, the shutdown stamp, one date block and two trip
                // blocks whole (the single date block not 129 bytes).
                byte[] log = DDUPATests.TransferLog(driver);
                // 834 bytes in all; the version text sits at 428 = 128 + 300, right after block 0
                // and the log.
                Assert.Equal(128 + 300 + 22 + 128 + 2 * 128, log.Length);
                Assert.Equal("V1.0 ", System.Text.Encoding.ASCII.GetString(log, 428, 5));
            });
            // No trip blocks in use: the temperature data is skipped, block 0 still leads.
            Run(driver =>
            {
                byte[] log = DDUPATests.TransferLog(driver);
                // Without trips the log is 128 + 22 + 128 = 278 bytes, so the version text moves
                // up to offset 128.
                Assert.Equal(128 + 22 + 128, log.Length);
                Assert.Equal("V1.0 ", System.Text.Encoding.ASCII.GetString(log, 128, 5));
            }, "--no-trips");
        }

        [Fact]
        public void ContainerIdIsWrittenAndAShortOneRefused()
        {
            Run(driver =>
            {
                char check;
                Assert.True(Validator.ValidContainerID(DDUPATests.ReadContainerID(driver), out check));
                Assert.Equal(DeviceResult.Success, DDUPATests.WriteContainerID(driver, "ABCU7654321").Result);
                Assert.StartsWith("ABCU765432", DDUPATests.ReadContainerID(driver));
                Assert.NotEqual(DeviceResult.Success, DDUPATests.WriteContainerID(driver, "ABCU765").Result);
            });
        }

        [Fact]
        public void ContainerTimeIsReadAndSet()
        {
            // The shared DDUPATests check is reused unchanged on this driver.
            Run(DDUPATests.DateTimeIsReadAndSet);
        }

        [Fact]
        public void UPAPlusLoadsTheNumberedHexFiles()
        {
            // Each call makes a new folder under the temp path, so files written here cannot clash
            // with another test's.
            string folder = Folder();
            // Two 32 KB banks: P1 with data at 0 and 0x7F80, P2 with data at 0x100.
            File.WriteAllLines(Path.Combine(folder, "APPP1.hex"), new[] { Hex(0, 0x16), Hex(0x7F80, 0x30), ":00000001FF" });
            File.WriteAllLines(Path.Combine(folder, "APPP2.hex"), new[] { Hex(0x100, 0x08), ":00000001FF" });
            Run(driver =>
            {
                Assert.Equal("*.HEX", driver.FlashFileFilter);
                // Only the P1 file is passed; P2 lies beside it under the same name but for its
                // number.
                Assert.Equal(DeviceResult.Success, FlashLoad(driver, Path.Combine(folder, "APPP1.hex")).Result);
            });
        }

        [Fact]
        public void UPDLoadsTheM20AndB20PairAndRefusesAHexFile()
        {
            string folder = Folder();
            string[] header = { "29C020 uP-D application", "REV 2", "", "" };
            File.WriteAllLines(Path.Combine(folder, "APP.B20"), header.Concat(new[] { S2(0x3C000), "S804000000FB" }));
            // Both files start with the same four header lines; the M20's records hold 0x00 to
            // 0x0F at 0 and 0x10 to 0x1F at 0x10, and the B20's record holds 0x00 to 0x0F at
            // 0x3C000.
            File.WriteAllLines(Path.Combine(folder, "APP.M20"), header.Concat(new[] { S2(0), S2(0x10), "S804000000FB" }));
            Run(driver =>
            {
                // With --upd the driver expects *.M20 files instead of *.HEX.
                Assert.Equal("*.M20", driver.FlashFileFilter);
                Assert.Equal(DeviceResult.Success, FlashLoad(driver, Path.Combine(folder, "APP.M20")).Result);
                Assert.NotEqual(DeviceResult.Success, FlashLoad(driver, Path.Combine(folder, "APPP1.hex")).Result);
            }, "--upd");

            // An M20 that starts at a later bank leaves the B20's bank 0 as loaded, unset bytes FF.
            File.WriteAllLines(Path.Combine(folder, "BANK.B20"), header.Concat(new[] { S2(0x10), "S804000000FB" }));
            File.WriteAllLines(Path.Combine(folder, "BANK.M20"), header.Concat(new[] { S2(0x3C000), "S804000000FB" }));
            // The image is read straight from the files, with no controller running.
            using (ProgressReporter pr = new ProgressReporter(1))
            using (UPDFlashFile image = new UPDFlashFile(pr, Path.Combine(folder, "BANK.M20")))
            {
                byte[] bank0 = image.First(block => block.m_page == 1).m_data;
                // Bank 0 comes from BANK.B20, whose only record is at 0x10: byte 0 was never set
                // and stays 0xFF, and byte 0x10 holds the record's first value, 0x10.
                Assert.Equal(new byte[] { 0xFF, 0x10 }, new[] { bank0[0], bank0[0x10] });
            }
        }

        private static void Run(Action<UPADDeviceDriver> job, params string[] switches)
        {
            using (new StandIn("torromex", Port, switches))
            {
                UPADModule module = Jobs.Module<UPADModule>();
                Assert.Equal(ConnectionStatus.Connected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    job((UPADDeviceDriver)Jobs.DriverOf(module));
                }
                finally
                {
                    Jobs.Disconnect(module);
                }
            }
        }

        private static DeviceFlashLoadEventArgs FlashLoad(IDeviceFlashLoad driver, string file)
        {
            // Jobs.Await fails the test if BeginFlashLoad returns false, so a refused file must
            // show up as the response's Result.
            return Jobs.Await<DeviceFlashLoadEventArgs>(h => driver.FlashLoadResponse += h, h => driver.FlashLoadResponse -= h, () => driver.BeginFlashLoad(file, null));
        }

        private static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "flash" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// An Intel-HEX data record of 16 bytes from value on.
        /// </summary>
        private static string Hex(int address, int value)
        {
            // Layout: count 16, address high and low byte, type 00, then 16 data bytes from value
            // to value+15 (low bytes); the checksum is the two's complement of the byte sum. For
            // example, Hex(0x7F80, 0x30) carries address bytes 7F 80 and data 0x30 to 0x3F.
            byte[] record = new byte[] { 16, (byte)(address >> 8), (byte)address, 0 }.Concat(Enumerable.Range(value, 16).Select(b => (byte)b)).ToArray();
            return ":" + HexEncoding.ToString(record) + ((byte)-record.Sum(b => b)).ToString("X2");
        }

        /// <summary>
        /// An S2 record of 16 bytes at the 24-bit address.
        /// </summary>
        private static string S2(int address)
        {
            // The count 20 covers 3 address bytes, 16 data bytes and the checksum, which is the
            // one's complement of the low byte of the sum; data runs from the address's low byte,
            // so S2(0x3C000) holds 0x00 to 0x0F.
            byte[] record = new byte[] { 20, (byte)(address >> 16), (byte)(address >> 8), (byte)address }.Concat(Enumerable.Range(address & 0xFF, 16).Select(b => (byte)b)).ToArray();
            return "S2" + HexEncoding.ToString(record) + ((byte)~record.Sum(b => b)).ToString("X2");
        }
    }
}
