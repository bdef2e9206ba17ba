/*
 * Drives the shell's forms from the test thread and checks what they do. Ui.While starts a
 * WinForms timer and then runs a blocking show action, so each Tick runs the step inside that
 * dialog's message loop, where it can read, fill in and close the open form. Settings, MsgBox
 * handlers and module ConnectResult subscriptions are program-wide, so tests save, restore or
 * unsubscribe them in finally blocks. The connect test uses a SerialLine with nothing on its far
 * end, so the program has a real port with no controller answering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonUI;
using Interfaces;
using LogManIIPCApp;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives modal forms from a test: a UI timer that runs each step against the form that is
    /// open, until the form closes.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Calls step every 50 ms on the UI thread while show runs (e.g. a modal dialog), until
        /// step returns true or 30 s have passed.
        /// </summary>
        public static void While(Action show, Func<bool> step)
        {
            // The timer starts before show so that its ticks land inside the modal loop show
            // enters; disposing it afterwards stops any ticks left if step never returned true.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                timer.Tick += delegate
                {
                    // The 30 s limit only stops the ticks and doesn't close the form, so a step
                    // that never succeeds leaves show blocking.
                    if (step() || DateTime.UtcNow > end)
                        timer.Stop();
                };
                timer.Start();
                show();
            }
        }

        /// <summary>
        /// The last open form of type T, or null.
        /// </summary>
        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        /// <summary>
        /// The control named name (or with text name) in form, at any depth.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches depth first: each child is checked and then searched before its next
            // sibling. Matching by Name or Text lets a caller find a button by its caption, such
            // as Retry.
            foreach (Control control in parent.Controls)
            {
                if (control is T && (control.Name == name || control.Text == name))
                    return (T)control;
                T found = Find<T>(control, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Runs the message loop in 10 ms steps until until() holds or 10 s pass, and returns
        /// either way, so the caller's own assert decides the result.
        /// </summary>
        public static void Pump(Func<bool> until)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!until() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }

    public class ShellTests
    {
        [Fact]
        public void EachMainMenuButtonOpensItsForm()
        {
            using (MainMenuForm menu = new MainMenuForm())
            {
                menu.Show();
                List<string> opened = new List<string>();
                // For each button, the step records the title of the first visible form other than
                // the menu and closes it, then returns true to end that button's timer.
                foreach (CustomButtonCtrl button in new[] { menu.btnAutomatic, menu.btnManual, menu.btnSettings, menu.btnLog })
                {
                    Ui.While(button.PerformClick, () =>
                    {
                        Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != menu && f.Visible);
                        if (top == null)
                            return false;
                        opened.Add(top.Text);
                        top.Close();
                        return true;
                    });
                }
                // Automatic and Manual both lead to the connect form, so its title is expected
                // twice.
                Assert.Equal(new[] { "Connect To Controller", "Connect To Controller", "System Settings", "Log" }, opened);

                // The connect form stays subscribed to the modules, which later tests connect.
                foreach (Common.DeviceDriverModule module in DeviceDriverModuleManager.GetInstance().Modules)
                    module.ConnectResult -= menu.ConnectForm.m_module_ConnectResult;
                menu.ConnectForm.Dispose();
            }
        }

        [Fact]
        public void ConnectWithNoControllerOnTheLineFailsAndLeavesTheFormUsable()
        {
            // COMPort is program-wide, so it is saved here and restored in finally.
            int port = Common.SystemSettings.COMPort;
            List<string> messages = new List<string>();
            // The handler records each message text and answers OK, so the test can check what the
            // program reported.
            MsgBox.ShowMsgBoxEventHandler answer = e => { lock (messages) messages.Add(e.Text); return MsgBoxResult.OK; };
            MsgBox.GetInstance().ShowMsgBox += answer;
            ConnectToControllerForm form = new ConnectToControllerForm();
            try
            {
                using (new SerialLine(60))
                {
                    Common.SystemSettings.COMPort = 60;
                    bool connecting = false, usable = false;
                    // The step works in two phases. It first picks the controller type and clicks
                    // Connect. It then waits for a message and checks that Connect is enabled and
                    // the type list visible again before closing the form.
                    Ui.While(() => form.ShowDialog(false), () =>
                    {
                        if (!connecting)
                        {
                            ListBox list = Ui.Find<ListBox>(form, "lbControllerType");
                            // IndexOf returns -1 if the entry is missing, and that clears the
                            // selection.
                            list.SelectedIndex = list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Thermo King MP-4000");
                            Ui.Find<CustomButtonCtrl>(form, "btnConnect").PerformClick();
                            connecting = true;
                            return false;
                        }
                        lock (messages)
                        {
                            if (messages.Count == 0)
                                return false;
                        }
                        usable = Ui.Find<CustomButtonCtrl>(form, "btnConnect").Enabled && Ui.Find<ListBox>(form, "lbControllerType").Visible;
                        form.Close();
                        return true;
                    });
                    Assert.True(usable);
                    // Single fails if more than one message was reported.
                    Assert.StartsWith("Failed to connect to the controller.", messages.Single());
                }
            }
            finally
            {
                // The form stays subscribed to each module's ConnectResult, so its handler is
                // removed from every module before the form is disposed.
                foreach (Common.DeviceDriverModule module in DeviceDriverModuleManager.GetInstance().Modules)
                    module.ConnectResult -= form.m_module_ConnectResult;
                form.Dispose();
                MsgBox.GetInstance().ShowMsgBox -= answer;
                Common.SystemSettings.COMPort = port;
            }
        }

        [Fact]
        public void TheModuleManagerCreatesEachModuleOnceInAStableOrder()
        {
            // Modules is read twice. The same instances in the same order show they are built
            // once. Distinct types show one module per type, and the last assert requires ordinal
            // order by full type name.
            List<Common.DeviceDriverModule> first = DeviceDriverModuleManager.GetInstance().Modules.ToList();
            List<Common.DeviceDriverModule> second = DeviceDriverModuleManager.GetInstance().Modules.ToList();
            Assert.Equal(first, second);
            Assert.Equal(first.Count, first.Select(m => m.GetType()).Distinct().Count());
            Assert.Equal(first.Select(m => m.GetType().FullName).OrderBy(n => n, StringComparer.Ordinal), first.Select(m => m.GetType().FullName));
        }

        /// <summary>
        /// Reads the file Common.SystemSettings stores its values in, as a new instance would.
        /// </summary>
        private sealed class SystemSettings : PersistentSettings
        {
            /// <summary>
            /// The defaults of 0 and empty let the asserts tell a stored value from a missing one.
            /// </summary>
            public int COMPort { get { return Get("COMPort", 0); } }
            public string TemperatureUnit { get { return Get("TemperatureUnit", string.Empty); } }
        }

        [Fact]
        public void SystemSettingsPersistAndChangeTheTemperatureUnit()
        {
            int port = Common.SystemSettings.COMPort;
            try
            {
                using (SystemSettingsForm form = new SystemSettingsForm())
                {
                    // The step runs once and doesn't close the dialog, so clicking Apply is
                    // expected to end it.
                    Ui.While(() => form.ShowDialog(), () =>
                    {
                        form.m_comPort.Value = 7;
                        form.m_temperatureUnit.SelectedItem = Common.SystemSettings.TemperatureUnits.Fahrenheit;
                        Ui.Find<CustomButtonCtrl>(form, "btnApply").PerformClick();
                        return true;
                    });
                }
                // A new settings object reads the values back. AbsTemperature(0, true) must then
                // show 0 converted to Fahrenheit, which is 32 with an F.
                SystemSettings stored = new SystemSettings();
                Assert.Equal(7, stored.COMPort);
                Assert.Equal("Fahrenheit", stored.TemperatureUnit);
                Assert.Contains("32", Common.Formatter.AbsTemperature(0, true));
                Assert.Contains("F", Common.Formatter.AbsTemperature(0, true));
            }
            finally
            {
                // The port goes back to its saved value, and the unit is set to Celsius.
                Common.SystemSettings.COMPort = port;
                Common.SystemSettings.TemperatureUnit = Common.SystemSettings.TemperatureUnits.Celsius;
            }
        }

        [Fact]
        public void TheMessageBoxHandlerReturnsTheButtonPressed()
        {
            Program.MainForm = new MainMenuForm();
            MsgBox.GetInstance().ShowMsgBox += Program.ShowMsgBox;
            try
            {
                bool retry = false;
                // ErrorRetryCancel blocks inside Ui.While. The step searches every open form for a
                // control named or captioned Retry and clicks it, and the returned true shows that
                // Program.ShowMsgBox passed the Retry choice back.
                Ui.While(() => retry = MsgBox.ErrorRetryCancel("Try again?"), () =>
                {
                    Button button = Application.OpenForms.Cast<Form>().Select(f => Ui.Find<Button>(f, "Retry")).FirstOrDefault(b => b != null);
                    if (button == null)
                        return false;
                    button.PerformClick();
                    return true;
                });
                Assert.True(retry);
            }
            finally
            {
                MsgBox.GetInstance().ShowMsgBox -= Program.ShowMsgBox;
                Program.MainForm.Dispose();
            }
        }

        [Fact]
        public void TheLogViewShowsAnErrorAndAddsNothingWhileFrozen()
        {
            Log log = LogManager.GetLogger(typeof(ShellTests));
            using (LogForm form = new LogForm())
            {
                form.Show();
                ListView list = Ui.Find<ListView>(form, "list");
                log.Error("ShellTests", "shown entry");
                // The entry need not be listed at once, so the loop is pumped until it shows;
                // sub-item 1 holds the level and sub-item 2 the text.
                Ui.Pump(() => list.Items.Cast<ListViewItem>().Any(i => i.SubItems[2].Text == "shown entry"));
                Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "Error" && i.SubItems[2].Text == "shown entry");

                // Once cbFreeze is checked, a new entry followed by 200 ms and one round of
                // message processing must leave the item count unchanged.
                Ui.Find<CheckBox>(form, "cbFreeze").Checked = true;
                int count = list.Items.Count;
                log.Error("ShellTests", "frozen entry");
                Thread.Sleep(200);
                Application.DoEvents();
                Assert.Equal(count, list.Items.Count);
                form.Close();
            }
        }
    }
}
