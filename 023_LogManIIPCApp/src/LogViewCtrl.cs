/*
 * Shows the application's log entries in a list, newest first, and lets the user clear the list,
 * freeze it, and switch the debug, info and log-to-file options of the shared Log class. On Load
 * the checkboxes take their state from Log, and the control subscribes to UILogEntriesAvailable.
 * Each notification is handled on the UI thread, where Log.UILogEntries is read and each entry
 * becomes a colored row. FormClosing has to be called to remove the subscription.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;

using Util;

namespace LogManIIPCApp
{
    public partial class LogViewCtrl : UserControl
    {
        private bool m_freeze;

        public LogViewCtrl()
        {
            InitializeComponent();
        }

        private void LogViewCtrl_Load(object sender, EventArgs e)
        {
            cbFreeze.Checked = false;
            cbDebug.Checked = Util.Log.LogDebug;
            cbInfo.Checked = Util.Log.LogInfo;
            cbLogToFile.Checked = Util.Log.LogToFile;

            Log.UILogEntriesAvailable += new EventHandler(Log_UILogEntriesAvailable);
            // Posts one initial refresh, so entries that were already waiting before the
            // subscription appear without a new notification.
            this.BeginInvoke(new EventHandler(Log_UILogEntriesAvailable), new object[] { this, EventArgs.Empty });
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            list.Items.Clear();
        }

        private void cbFreeze_CheckedChanged(object sender, EventArgs e)
        {
            m_freeze = cbFreeze.Checked;
        }

        private void cbDebug_CheckedChanged(object sender, EventArgs e)
        {
            Log.LogDebug = cbDebug.Checked;
        }

        private void cbInfo_CheckedChanged(object sender, EventArgs e)
        {
            Log.LogInfo = cbInfo.Checked;
        }

        private void cbLogToFile_CheckedChanged(object sender, EventArgs e)
        {
            Log.LogToFile = cbLogToFile.Checked;
        }

        /// <summary>
        /// With UseShellExecute, the log directory path is handed to the shell, which opens the
        /// folder. Any failure to launch is shown in a message box.
        /// </summary>
        private void btnLogFiles_Click(object sender, EventArgs e)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.WorkingDirectory = Directories.AppLogPath;
                proc.StartInfo.FileName = Directories.AppLogPath;
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Failed to launch:\n{0}.\n\n{1}", Directories.AppLogPath, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Log_UILogEntriesAvailable(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(Log_UILogEntriesAvailable), new object[] { sender, e });
                return;
            }

            // While frozen, Log.UILogEntries is not read at all, so the list stays as it is.
            if (m_freeze)
            {
                return;
            }

            LogEntry[] logEntries = Log.UILogEntries;
            foreach (LogEntry logEntry in logEntries)
            {
                // Invariant culture keeps the timestamp format the same on every system locale.
                string ts = logEntry.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                ListViewItem item = new ListViewItem(ts);
                item.SubItems.Add(logEntry.Level.ToString());
                item.SubItems.Add(logEntry.Text);
                item.SubItems.Add(logEntry.Where);
                // Levels without a case keep the list's default colors.
                switch (logEntry.Level)
                {
                    case Levels.Debug:
                        item.ForeColor = Color.Gray;
                        break;
                    case Levels.Catastrophic:
                        item.ForeColor = Color.Red;
                        break;
                    case Levels.Error:
                        item.ForeColor = Color.Black;
                        item.BackColor = Color.LightPink;
                        break;
                    case Levels.Fatal:
                        item.ForeColor = Color.White;
                        item.BackColor = Color.Red;
                        break;
                }
                // Each entry is inserted at the top, so the newest entry in a batch ends up first.
                list.Items.Insert(0, item);
                // Trimming starts only above 450 rows and cuts back to 400, removing the oldest
                // rows from the bottom; at 451 rows, 51 are removed, so the loop does not run for
                // every new entry.
                if (list.Items.Count > 450)
                {
                    while (list.Items.Count > 400)
                    {
                        list.Items.RemoveAt(list.Items.Count - 1);
                    }
                }
            }
        }

        internal void FormClosing()
        {
            // Removal works with a new delegate instance because delegates that have the same
            // target and method compare as equal.
            Log.UILogEntriesAvailable -= new EventHandler(Log_UILogEntriesAvailable);
        }
    }
}
