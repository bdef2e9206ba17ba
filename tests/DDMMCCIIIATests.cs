using System;
using System.IO;
using DDCore;
using DDMMCCIIIA;
using DDMMCCIIIAUI;
using Interfaces;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MMCC IIIA jobs against the ddmmcciiia stand-in on COM58.
    /// </summary>
    public class DDMMCCIIIATests
    {
        private const int Port = 58;

        /// <summary>
        /// Runs job on the module's driver, connected to the stand-in as the program connects it.
        /// </summary>
        private static void WithDriver(Action<IIIADeviceDriver> job)
        {
            using (new StandIn("ddmmcciiia", Port))
            {
                IIIAModule module = Jobs.Module<IIIAModule>();
                Assert.Equal(ConnectionStatus.Connected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    job((IIIADeviceDriver)Jobs.DriverOf(module));
                }
                finally
                {
                    Jobs.Disconnect(module);
                }
            }
        }

        private static DeviceContainerIDEventArgs ContainerID(IIIADeviceDriver driver, Func<bool> request)
        {
            return Jobs.Await<DeviceContainerIDEventArgs>(h => driver.ContainerIDResponse += h, h => driver.ContainerIDResponse -= h, request);
        }

        [Fact]
        public void ContainerIdIsReadAndWritten()
        {
            WithDriver(driver =>
            {
                Assert.Equal("MMCU7654321", ContainerID(driver, driver.ReadContainerID).ContainerID);
                Assert.Equal(DeviceResult.Success, ContainerID(driver, () => driver.WriteContainerID("TRIU1234565")).Result);
                Assert.Equal("TRIU1234565", ContainerID(driver, driver.ReadContainerID).ContainerID);
                DeviceContainerInformationEventArgs info = Jobs.Await<DeviceContainerInformationEventArgs>(h => driver.ContainerInformationResponse += h, h => driver.ContainerInformationResponse -= h, driver.ReadContainerInformation);
                Assert.Equal("TRIU1234565", info.Data[DeviceContainerInformationEventArgs.ContainerInformation.ContainerId]);
            });
        }

        /// <summary>
        /// The logs the module's forms ask for, under the declared names: the header, the RDR frame
        /// and the log's frames land in the file.
        /// </summary>
        [Theory]
        [InlineData(DeviceLogType.TemperatureLog, 'M', 3)]
        [InlineData(DeviceLogType.EventLog, 'N', 5)]
        [InlineData(DeviceLogType.PTILog, 'O', 2)]
        public void LogIsTransferredToTheLogFiles(DeviceLogType log, char prefix, int frames)
        {
            WithDriver(driver =>
            {
                Assert.Contains(log, driver.SupportedLogTypes);
                DeviceLogEventArgs result = Jobs.Await<DeviceLogEventArgs>(h => driver.LogResponse += h, h => driver.LogResponse -= h, () => driver.ReadAndSaveLog(log, DeviceLogFilter.Empty));
                Assert.Equal(DeviceResult.Success, result.Result);
                Assert.Equal(prefix + "MMCU765.432", result.FileName);
                byte[] file = File.ReadAllBytes(Path.Combine(Directories.LogFilesPath, result.FileName));
                Assert.Equal(256 + frames * 260, file.Length);
                Assert.Equal(0xF6, file[257]);
            });
        }

        [Fact]
        public void AContainerIdOfTheWrongLengthIsRefused()
        {
            WithDriver(driver =>
            {
                Assert.NotEqual(DeviceResult.Success, ContainerID(driver, () => driver.WriteContainerID("TRIU123")).Result);
                Assert.Equal("MMCU7654321", ContainerID(driver, driver.ReadContainerID).ContainerID);
            });
        }
    }
}
