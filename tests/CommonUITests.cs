using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonUI;
using Interfaces;
using Util;
using Xunit;

namespace Tests
{
    public class CommonUITests
    {
        /// <summary>
        /// A log device that answers each request on another thread, failing the types listed.
        /// </summary>
        private sealed class TrialLog : IDeviceLog
        {
            /// <summary>
            /// Every log type asked for, in call order, so the test can see the form requests logs
            /// one at a time in the order they were added.
            /// </summary>
            public readonly List<DeviceLogType> Requested = new List<DeviceLogType>();
            /// <summary>
            /// The one type whose response leaves FileName unset and Result at its default, which
            /// the form reports as failed.
            /// </summary>
            public DeviceLogType Failing;
            public event EventHandler<DeviceLogEventArgs> LogResponse;
            public IList<DeviceLogType> SupportedLogTypes { get { return new[] { DeviceLogType.TemperatureLog, DeviceLogType.EventLog }; } }
            public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
            {
                Requested.Add(log);
                // Subscribers are taken at call time, so the worker thread raises the event to
                // whoever was listening when the request was made.
                EventHandler<DeviceLogEventArgs> handler = LogResponse;
                // A new thread per request makes the response arrive off the UI thread, as it does
                // from a real driver.
                new Thread(() =>
                {
                    DeviceLogEventArgs args = new DeviceLogEventArgs(log, filter) { ContainerID = "ABCU1234560" };
                    if (log != Failing)
                    {
                        args.FileName = log + ".LOG";
                        args.Result = DeviceResult.Success;
                    }
                    handler(this, args);
                }).Start();
                // True only means the request was accepted; the outcome comes later through
                // LogResponse.
                return true;
            }
        }

        [Fact]
        public void TransfersEachLogInTurnAndGoesOnAfterAFailure()
        {
            // EventLog is added first and fails, so the expected results prove the form goes on to
            // the temperature log after a failure.
            TrialLog device = new TrialLog { Failing = DeviceLogType.EventLog };
            DeviceLogCollection logs = new DeviceLogCollection();
            logs.Add(DeviceLogType.EventLog, DeviceLogFilter.FromTripStart);
            logs.Add(DeviceLogType.TemperatureLog);
            List<string> results = null;
            Ui.While(() => Forms.ShowTransferringLogsForm(device, logs), () =>
            {
                Form form = Ui.Open<Form>();
                CustomButtonCtrl close = form == null ? null : Ui.Find<CustomButtonCtrl>(form, "Close");
                // Close is enabled only once the form has finished every transfer, so until then
                // the check returns false and is run again.
                if (close == null || !close.Enabled)
                    return false;
                // Results are copied before Close is clicked, while the list box still exists.
                results = Ui.Find<ListBox>(form, "lbResults").Items.Cast<string>().ToList();
                close.PerformClick();
                return true;
            });
            Assert.Equal(new[] { DeviceLogType.EventLog, DeviceLogType.TemperatureLog }, device.Requested.ToArray());
            // Each line joins the type's display name, the outcome, the saved file name and the
            // container id from the response; Done ends the list.
            Assert.Equal(new[] { "Event Log: failed (Failed)", "Temperature Log: saved TemperatureLog.LOG (ABCU1234560)", "Done." }, results);
        }

        [Fact]
        public void ProgressShowsWhileAReporterLives()
        {
            using (Form form = new Form())
            {
                // Starts hidden, so becoming visible can only come from the reporter.
                ProgressCtrl progress = new ProgressCtrl { Visible = false };
                form.Controls.Add(progress);
                form.Show();
                ProgressReporter reporter = null;
                // Created on a worker thread, so the control has to show itself through the UI
                // thread while the reporter exists.
                new Thread(() => reporter = new ProgressReporter("Controller")).Start();
                // Ui.Pump runs the message loop until the condition holds, letting the marshalled
                // update take effect.
                Ui.Pump(() => progress.Visible);
                Assert.True(progress.Visible);
                // Disposing the reporter, again off the UI thread, is what hides the control.
                new Thread(() => reporter.Dispose()).Start();
                Ui.Pump(() => !progress.Visible);
                Assert.False(progress.Visible);
            }
        }

        private sealed class KeyForm : BaseForm
        {
            /// <summary>
            /// Feeds a key straight to ProcessCmdKey with an empty Message, as if pressed; the
            /// result says whether the form handled it.
            /// </summary>
            public bool Press(Keys key)
            {
                Message message = new Message();
                return ProcessCmdKey(ref message, key);
            }
        }

        [Fact]
        public void AShortcutKeyClicksItsButton()
        {
            using (KeyForm form = new KeyForm())
            {
                int clicks = 0;
                CustomButtonCtrl button = new CustomButtonCtrl { Shortcut = Shortcuts.F4, Location = new Point(5, 40) };
                button.Click += delegate { clicks++; };
                form.Controls.Add(button);
                form.Show();
                Assert.True(form.Press(Keys.F4));
                // F5 matches no button, so it is not handled and the click count stays at one.
                Assert.False(form.Press(Keys.F5));
                Assert.Equal(1, clicks);
            }
        }

        [Fact]
        public void TheProbeCalibrationFormShowsTheResetFactorsAndKeepsTheId()
        {
            const int port = 59;
            using (new StandIn("belletro", port))
            {
                BELLETROUI.Module module = Jobs.Module<BELLETROUI.Module>();
                Assert.Equal(DDCore.ConnectionStatus.Connected, Jobs.Connect(module, port).ConnectionStatus);
                // Answers Yes to every message box, confirming the calibrate and reset questions
                // without a user.
                MsgBox.ShowMsgBoxEventHandler yes = e => MsgBoxResult.Yes;
                MsgBox.GetInstance().ShowMsgBox += yes;
                // The text the form shows for a factor of zero, compared with the factor column
                // below.
                string zero = Common.Formatter.RelativeTemperature(0, true);
                List<string> ids = new List<string>();
                List<string[]> rows = null;
                try
                {
                    Ui.While(() => Forms.ShowProbeCalibrationForm((IDeviceProbeCalibration)Jobs.DriverOf(module)), () =>
                    {
                        Form form = Ui.Open<Form>();
                        CustomButtonCtrl reset = form == null ? null : Ui.Find<CustomButtonCtrl>(form, "Reset");
                        if (reset == null || !reset.Enabled)
                            return false;
                        // Keeps each row's probe name and its third column, the correction factor
                        // as shown.
                        rows = form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => new[] { i.SubItems[0].Text, i.SubItems[2].Text }).ToList();
                        // The id label is the only one with the Info background colour.
                        ids.Add(form.Controls.OfType<Label>().Single(l => l.BackColor == SystemColors.Info).Text);
                        // One action per pass: the first pass calibrates, the second resets, and
                        // later passes wait until every factor reads zero before closing. Each
                        // pass records the id, so the asserts show neither action changed it.
                        if (ids.Count == 1)
                            Ui.Find<CustomButtonCtrl>(form, "Calibrate").PerformClick();
                        else if (ids.Count == 2)
                            reset.PerformClick();
                        else if (rows.Count == 0 || rows.All(r => r[1] == zero))
                        {
                            form.Close();
                            return true;
                        }
                        return false;
                    });
                }
                finally
                {
                    MsgBox.GetInstance().ShowMsgBox -= yes;
                    Jobs.Disconnect(module);
                }
                Assert.All(ids, id => Assert.Equal("MWCU1234565 / 1234567890", id));
                Assert.Contains(rows, r => r[0] == DeviceProbeNames.AmbientAir.ToString());
                Assert.All(rows, r => Assert.Equal(zero, r[1]));
            }
        }

        /// <summary>
        /// A flash-load device that asks its question from its own thread and reports the answer.
        /// </summary>
        private sealed class TrialFlashLoad : IDeviceFlashLoad
        {
            /// <summary>
            /// The answer the callback handed back; null until the question has been asked.
            /// </summary>
            public bool? Answer;
            public string File;
            public event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse;
            public string FlashFileFilter { get { return "*.bin"; } }
            public bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback)
            {
                File = filename;
                EventHandler<DeviceFlashLoadEventArgs> handler = FlashLoadResponse;
                new Thread(() =>
                {
                    // The driver starts from false, so only the form's callback can turn it into
                    // true.
                    bool go = false;
                    callback("Continue anyway?", ref go);
                    Answer = go;
                    handler(this, new DeviceFlashLoadEventArgs(DeviceRequestType.Write) { Result = go ? DeviceResult.Success : DeviceResult.Cancelled });
                }).Start();
                return true;
            }
        }

        [Fact]
        public void TheFlashLoadQuestionIsAnsweredToTheDriverThread()
        {
            TrialFlashLoad device = new TrialFlashLoad();
            List<string> asked = new List<string>();
            // Records each message's text, agrees to YesNo questions and acknowledges anything
            // else with OK.
            MsgBox.ShowMsgBoxEventHandler answer = e => { asked.Add(e.Text); return e.Buttons == MsgBoxButtons.YesNo ? MsgBoxResult.Yes : MsgBoxResult.OK; };
            MsgBox.GetInstance().ShowMsgBox += answer;
            try
            {
                bool started = false;
                Ui.While(() => Forms.ShowFlashLoadForm(device, "Power the controller off and on."), () =>
                {
                    Form form = Ui.Open<Form>();
                    if (form == null)
                        return false;
                    // Apply is clicked only once; later passes just wait for the driver's question
                    // and the completion message.
                    if (!started)
                    {
                        Ui.Find<TextBox>(form, "tbFile").Text = "/tmp/trial.bin";
                        Ui.Find<CustomButtonCtrl>(form, "btnApply").PerformClick();
                        started = true;
                    }
                    if (asked.Count < 2)
                        return false;
                    form.Close();
                    return true;
                });
            }
            finally
            {
                MsgBox.GetInstance().ShowMsgBox -= answer;
            }
            Assert.Equal("/tmp/trial.bin", device.File);
            Assert.True(device.Answer);
            // The question reached the user, the Yes went back to the driver thread, and the
            // completion was then reported.
            Assert.Equal(new[] { "Continue anyway?", "The flash load has completed." }, asked);
        }
    }
}
