/*
 * Tests the UPAModule's device jobs against a StandIn named "ddupa". Run connects the module,
 * hands its driver, cast to UPADeviceDriver, to a job and disconnects in a finally block. The log,
 * container-ID and clock helpers take device interfaces rather than the concrete driver. They wait
 * for each response with Jobs.Await and assert on the event arguments. The container-ID test
 * transfers the log before and after a write to check the log's header block.
 */
using System;
using System.IO;
using System.Text;
using DDCore;
using DDUPAUI;
using DDUPA;
using Interfaces;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of the uP / uP-A module against the stand-in (family "ddupa") on COM55.
    /// </summary>
    public class DDUPATests
    {
        private const int Port = 55;

        [Fact]
        public void TemperatureLogIsSavedWithWholeBlocks()
        {
            Run(driver =>
            {
                // The log's 300 bytes from blocks 1..3, then the blocks 0xD000 and 0xE000 whole
                // (not 129 bytes each).
                Assert.Equal(300 + 128 + 128, TransferLog(driver).Length);
            });
        }

        [Fact]
        public void ContainerIdIsWrittenWithTheTextHeaderKeptAndAShortOneRefused()
        {
            Run(driver =>
            {
                char check;
                // The ID read first must pass Validator.ValidContainerID.
                Assert.True(Validator.ValidContainerID(ReadContainerID(driver), out check));
                // Kept to compare the header block's text bytes after the write.
                byte[] before = TransferLog(driver);

                Assert.Equal(DeviceResult.Success, WriteContainerID(driver, "ABCU7654321").Result);
                // Only the first ten characters are checked.
                Assert.StartsWith("ABCU765432", ReadContainerID(driver));
                // The log's header block shows the new ID and the text header's bytes as before.
                byte[] after = TransferLog(driver);
                // The new ID's first ten characters sit at offset 32 of the saved log.
                Assert.Equal("ABCU765432", Encoding.ASCII.GetString(after, 32, 10));
                // Bytes 42 through 119 (42 + 78 = 120) must match the log taken before the write.
                Assert.Equal(Slice(before, 42, 78), Slice(after, 42, 78));

                // Seven characters must not report Success.
                Assert.NotEqual(DeviceResult.Success, WriteContainerID(driver, "ABCU765").Result);
            });
        }

        [Fact]
        public void ContainerTimeIsReadAndSet()
        {
            // The method group converts to Action<UPADeviceDriver> because UPADeviceDriver is used
            // where IDeviceDateTime is expected.
            Run(DateTimeIsReadAndSet);
        }

        private static void Run(Action<UPADeviceDriver> job)
        {
            using (new StandIn("ddupa", Port))
            {
                UPAModule module = Jobs.Module<UPAModule>();
                Assert.Equal(ConnectionStatus.Connected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    // The cast throws InvalidCastException if the module hands out another driver
                    // type.
                    job((UPADeviceDriver)Jobs.DriverOf(module));
                }
                finally
                {
                    Jobs.Disconnect(module);
                }
            }
        }

        /// <summary>
        /// Transfers the temperature log and returns the file saved in the log files folder.
        /// </summary>
        internal static byte[] TransferLog(IDeviceLog driver)
        {
            DeviceLogEventArgs e = Jobs.Await<DeviceLogEventArgs>(h => driver.LogResponse += h, h => driver.LogResponse -= h,
                () => driver.ReadAndSaveLog(DeviceLogType.TemperatureLog, DeviceLogFilter.Empty));
            Assert.Equal(DeviceResult.Success, e.Result);
            string id = e.ContainerID;
            // The file name is built from the reported container ID: "ABCU7654321" gives
            // "UABCU765.432". An ID shorter than ten characters makes Substring throw
            // ArgumentOutOfRangeException.
            return File.ReadAllBytes(Path.Combine(Directories.LogFilesPath, string.Format("U{0}.{1}", id.Substring(0, 7), id.Substring(7, 3))));
        }

        internal static string ReadContainerID(IDeviceContainerID driver)
        {
            DeviceContainerIDEventArgs e = Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, driver.ReadContainerID);
            Assert.Equal(DeviceResult.Success, e.Result);
            return e.ContainerID;
        }

        internal static DeviceContainerIDEventArgs WriteContainerID(IDeviceContainerID driver, string id)
        {
            return Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, () => driver.WriteContainerID(id));
        }

        /// <summary>
        /// Reads the clock (UTC), sets another time and reads that back.
        /// </summary>
        internal static void DateTimeIsReadAndSet(IDeviceDateTime driver)
        {
            Func<DeviceDateTimeEventArgs> read = () => Jobs.Await<DeviceDateTimeEventArgs>(h => driver.DateTimeResponse += h, h => driver.DateTimeResponse -= h, driver.ReadDateTime);
            DeviceDateTimeEventArgs e = read();
            Assert.Equal(DeviceResult.Success, e.Result);
            // The device time may be up to two minutes behind UtcNow and never ahead of it.
            Assert.InRange((DateTime.UtcNow - e.DateTime).TotalMinutes, 0, 2);

            DateTime set = new DateTime(2031, 2, 3, 4, 5, 0);
            e = Jobs.Await<DeviceDateTimeEventArgs>(h => driver.DateTimeResponse += h, h => driver.DateTimeResponse -= h, () => driver.WriteDateTime(set));
            Assert.Equal(DeviceResult.Success, e.Result);
            // The set time has zero seconds, and the read-back must equal it exactly.
            Assert.Equal(set, read().DateTime);
        }

        private static byte[] Slice(byte[] bytes, int offset, int count)
        {
            byte[] slice = new byte[count];
            // Array.Copy throws ArgumentException if offset plus count runs past the end of bytes.
            Array.Copy(bytes, offset, slice, 0, count);
            return slice;
        }
    }
}
