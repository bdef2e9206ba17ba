using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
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

        /// <summary>
        /// Runs show (a module's form) and clicks through it as a user would: each step
        /// "form title/button" clicks the button (name or text) once the form is open and the
        /// button enabled. Returns the results the transferring-logs forms listed.
        /// </summary>
        internal static List<string> ClickThrough(Action show, params string[] steps)
        {
            List<string> results = new List<string>();
            Queue<string[]> queue = new Queue<string[]>(steps.Select(step => step.Split('/')));
            Ui.While(show, () =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text == queue.Peek()[0]);
                CustomButtonCtrl button = form == null ? null : Ui.Find<CustomButtonCtrl>(form, queue.Peek()[1]);
                if (button == null || !button.Enabled)
                    return false;
                ListBox list = Ui.Find<ListBox>(form, "lbResults");
                if (list != null)
                    results.AddRange(list.Items.Cast<string>());
                queue.Dequeue();
                form.BeginInvoke((Action)button.PerformClick);
                return queue.Count == 0;
            });
            Assert.Empty(queue);
            return results;
        }

        /// <summary>
        /// Automatic Operation: the module's form asks for the three logs under the names the
        /// driver lists, and each is saved.
        /// </summary>
        [Fact]
        public void AutomaticOperationTransfersTheThreeLogs()
        {
            using (new StandIn("ddmmcciiia", Port))
            {
                IIIAModule module = Jobs.Module<IIIAModule>();
                Assert.Equal(ConnectionStatus.Connected, Jobs.Connect(module, Port).ConnectionStatus);
                try
                {
                    Assert.Equal(new[] { "Temperature Log: saved MMMCU765.432 (MMCU7654321)", "Event Log: saved NMMCU765.432 (MMCU7654321)", "PTILog: saved OMMCU765.432 (MMCU7654321)", "Done." },
                        ClickThrough(module.ShowAutomaticOperationForm, "Transferring Logs/Close"));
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
