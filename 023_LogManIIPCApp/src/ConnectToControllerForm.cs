/*
 * Lets the user pick a device driver module from a list and connect it over the RS232 channel for
 * the configured COM port, then opens that module's automatic or manual operation form. The
 * constructor fills the list and restores the last choice, Load subscribes the form to every
 * module's ConnectResult, and the Connect button starts a connect whose outcome arrives later
 * through that event. The shared m_connecting flag tells the handler whether a result answers a
 * pending attempt or should close the form. UpdateUI switches the controls between the selection
 * layout and the "disconnect" layout.
 */
using System;
using System.Windows.Forms;

using CommonUI;
using CommRS232;
using Util;

namespace LogManIIPCApp
{
    public partial class ConnectToControllerForm : BaseForm
    {
        public ConnectToControllerForm()
        {
            InitializeComponent();
            m_moduleManager = DeviceDriverModuleManager.GetInstance();
            m_settings = new ConnectToControllerFormSettings();
            // Each module is wrapped in a ListBoxItem, so the selected item can be mapped back to
            // its module in btnConnect_Click.
            lbControllerType.Items.Clear();
            foreach
            (
                Common.DeviceDriverModule module
                in
                m_moduleManager.Modules
                )
            {
                lbControllerType.Items.Add(new ListBoxItem(module));
            }
            // The saved index is used only when it still fits the current module list; for
            // example, with 3 modules and a stored index of 5, the first entry is selected. With
            // no modules nothing is selected, and Connect then reports that none are installed.
            if (lbControllerType.Items.Count > 0)
            {
                int nLastSelectedIndex = m_settings.LastSelectedIndex;
                if (nLastSelectedIndex < lbControllerType.Items.Count)
                {
                    lbControllerType.SelectedIndex = nLastSelectedIndex;
                }
                else
                {
                    lbControllerType.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Pairs a module with its list entry; the ListBox displays each item through ToString, so
        /// the text shown is the module's ControllerNames.
        /// </summary>
        private class ListBoxItem
        {
            private readonly Common.DeviceDriverModule m_module;

            internal ListBoxItem(Common.DeviceDriverModule module)
            {
                m_module = module;
            }

            internal Common.DeviceDriverModule Module
            {
                get
                {
                    return m_module;
                }
            }

            public override string ToString()
            {
                return m_module.ControllerNames;
            }
        }

        /// <summary>
        /// Keeps the last chosen list index across runs; it reads as 0 when nothing has been stored
        /// yet.
        /// </summary>
        private class ConnectToControllerFormSettings : PersistentSettings
        {
            public ConnectToControllerFormSettings()
            {
            }

            public int LastSelectedIndex
            {
                get
                {
                    return Get<int>("LastSelectedIndex", 0);
                }
                set
                {
                    Set("LastSelectedIndex", value);
                }
            }
        }

        private readonly DeviceDriverModuleManager m_moduleManager;
        private ConnectToControllerFormSettings m_settings;

        /// <summary>
        /// True from a successful Connect call until the matching ConnectResult is handled; a
        /// result that arrives while it is false closes the form.
        /// </summary>
        private bool m_connecting = false;
        /// <summary>
        /// The module of the current or most recent connect attempt; the result handler uses it
        /// after the list selection may have changed.
        /// </summary>
        private Common.DeviceDriverModule m_module;

        /// <summary>
        /// Chooses which operation form opens after a clean connect; the date/time and flash-load
        /// cases always open the manual form.
        /// </summary>
        private bool m_automaticOperation = true;

        /// <summary>
        /// Ensures the ConnectResult handlers are added only once per form instance, even if Load
        /// runs again.
        /// </summary>
        private bool m_firstTime = true;

        /// <summary>
        /// Sets the operation mode before the modal dialog opens, so the result handler sees the
        /// right value.
        /// </summary>
        internal void ShowDialog(bool automaticOperation)
        {
            m_automaticOperation = automaticOperation;
            ShowDialog();
        }

        private void ConnectToControllerForm_Load(object sender, EventArgs e)
        {
            if (m_firstTime)
            {
                // Every module is subscribed, not just the selected one, so the same handler
                // serves whichever module the user connects.
                foreach (Common.DeviceDriverModule module in m_moduleManager.Modules)
                {
                    module.ConnectResult += new EventHandler<Common.DeviceDriverModuleEventArgs>(m_module_ConnectResult);
                }
                m_firstTime = false;
            }

            UpdateUI(true, true);
        }

        private void ConnectToControllerForm_Activated(object sender, EventArgs e)
        {
            lbControllerType.Focus();
        }

        private void lbControllerType_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            btnConnect_Click(this, EventArgs.Empty);
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // If the selection is missing or not a ListBoxItem, m_module keeps the value from an
            // earlier click.
            if (!ReferenceEquals(lbControllerType.SelectedItem, null))
            {
                ListBoxItem item = lbControllerType.SelectedItem as ListBoxItem;
                if (!ReferenceEquals(item, null))
                {
                    m_module = item.Module;
                }
            }
            if (m_module != null)
            {
                // The index is saved before connecting, so it is remembered even if the attempt
                // fails.
                m_settings.LastSelectedIndex = lbControllerType.SelectedIndex;
                m_connecting = true;
                // A true return only means the attempt started; the UI is disabled until
                // ConnectResult reports the outcome. On false the flag is cleared again because no
                // result is expected.
                if (m_module.Connect(RS232CommChannel.GetInstance(Common.SystemSettings.COMPort)))
                {
                    this.UpdateUI(false, true);
                }
                else
                {
                    m_connecting = false;
                    MsgBox.Error("An unexpected error occurred trying to connect.\nCheck COM Port setting under System Settings and try again.");
                }
            }
            else
            {
                MsgBox.FatalError("No device driver modules installed!\nContact Contoso Controls.");
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        public void m_module_ConnectResult(object sender, Common.DeviceDriverModuleEventArgs e)
        {
            // ConnectResult may be raised off the UI thread; the call is posted back to the form's
            // thread before any control or message box is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<Common.DeviceDriverModuleEventArgs>(m_module_ConnectResult), sender, e);
            }
            else
            {
                m_log.Info("m_module_ConnectResult", string.Format("m_connecting={0}, e.ConnectionStatus={1}, e.ErrorMessage={2}", m_connecting, e.ConnectionStatus, e.ErrorMessage));
                if (m_connecting)
                {
                    // Cleared before the operation form runs, so any later ConnectResult for this
                    // module takes the close branch below.
                    m_connecting = false;
                    if (e.IsDeviceConnected)
                    {
                        try
                        {
                            if (m_automaticOperation)
                            {
                                m_module.ShowAutomaticOperationForm();
                            }
                            else
                            {
                                m_module.ShowManualOperationForm();
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.Catastrophic("m_module_ConnectResult", "Exception caught in form!", ex);
                            Util.MsgBox.Error(string.Format("An unexpected error occurred!\r\n\r\nDetails:\r\n{0}", ex.Message));
                        }
                        // After the operation form returns, the selection controls are hidden and
                        // a wait cursor is shown while the module disconnects.
                        this.UpdateUI(false, false);
                        Cursor.Current = Cursors.WaitCursor;
                        m_module.Disconnect();
                    }
                    else if (e.IsDeviceConnectedDateTimeOOR || e.IsDeviceConnectedDateTimeInvalid)
                    {
                        // Picks the wording that names the clock kind for this controller type.
                        string strClockName = m_module.IsGensetController ? "Genset Time" : "Container Time";
                        string strAddendum = "\r\n\r\nAlso make sure that the System Clock is correct. The System Clock can be adjusted under System Settings in the Main Menu.";
                        if (e.IsDeviceConnectedDateTimeOOR)
                        {
                            Util.MsgBox.Warning(string.Format("The controller is connected but the {0} differs from the System Clock with 1 day or more. Adjust the {0} before proceeding.{1}", strClockName, strAddendum));
                        }
                        else
                        {
                            Util.MsgBox.Error(string.Format("The controller is connected but the {0} is invalid. Adjust the {0} before proceeding.{1}", strClockName, strAddendum));
                        }
                        // The manual operation form still opens after the warning, so the user can
                        // correct the clock.
                        try
                        {
                            m_module.ShowManualOperationForm();
                        }
                        catch (Exception ex)
                        {
                            m_log.Catastrophic("m_module_ConnectResult", "Exception caught in form!", ex);
                            Util.MsgBox.Error(string.Format("An unexpected error occurred!\r\n\r\nDetails:\r\n{0}", ex.Message));
                        }
                        this.UpdateUI(false, false);
                        Cursor.Current = Cursors.WaitCursor;
                        m_module.Disconnect();
                    }
                    else if (e.IsDeviceConnectedInFlashLoadMode)
                    {
                        Util.MsgBox.Warning("The controller is in flash load mode.\r\n\r\nFlash load the controller or bring the controller out of flash load mode and connect again.");
                        try
                        {
                            m_module.ShowManualOperationForm();
                        }
                        catch (Exception ex)
                        {
                            m_log.Catastrophic("m_module_ConnectResult", "Exception caught in form!", ex);
                            Util.MsgBox.Error(string.Format("An unexpected error occurred!\r\n\r\nDetails:\r\n{0}", ex.Message));
                        }
                        this.UpdateUI(false, false);
                        Cursor.Current = Cursors.WaitCursor;
                        m_module.Disconnect();
                    }
                    else
                    {
                        // On a failed connect, the form stays open with the selection controls
                        // re-enabled so the user can try again.
                        if (e.HasErrorMessage)
                        {
                            Util.MsgBox.Error(string.Format("Failed to connect to the controller.\r\n\r\n{0}", e.ErrorMessage));
                        }
                        else
                        {
                            Util.MsgBox.Error("Failed to connect to the controller. Check connection and selected controller type.");
                        }
                        m_module.Disconnect();
                        this.UpdateUI(true, true);
                    }
                }
                else
                {
                    // Reached when no attempt is pending, as after the disconnects above; the wait
                    // cursor set there is reset before the form closes.
                    Cursor.Current = Cursors.Default;
                    Close();
                }
            }
        }

        /// <summary>
        /// enabled applies only to the connect layout. For example, UpdateUI(false, true) keeps the
        /// list and buttons visible but disabled and hides the help, while UpdateUI(false, false)
        /// retitles the form and hides all of them. progressCtrl is not changed here.
        /// </summary>
        private void UpdateUI(bool enabled, bool connect)
        {
            if (connect)
            {
                Text = "Connect To Controller";
            }
            else
            {
                Text = "Disconnect From Controller";
            }
            lbControllerType.Visible = connect;
            btnConnect.Visible = connect;
            btnCancel.Visible = connect;
            this.lblHelp.Visible = connect;
            if (connect)
            {
                lbControllerType.Enabled = enabled;
                btnConnect.Enabled = enabled;
                btnCancel.Enabled = enabled;
                this.lblHelp.Visible = enabled;
            }
            if (enabled)
            {
                if (connect)
                {
                    lbControllerType.Focus();
                }
            }
        }
    }
}
