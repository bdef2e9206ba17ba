using System;
using System.Windows.Forms;
using Util;

namespace LogManIIPCApp
{
	internal static class Program
	{
		/// <summary>
		/// Starts the program: the message boxes, the program's name and version in the log
		/// files, the folders, then the main menu.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Start();
			Application.Run(MainForm);
		}

		/// <summary>
		/// The start-up duties, before the main menu runs.
		/// </summary>
		internal static void Start()
		{
			MsgBox.GetInstance().ShowMsgBox += ShowMsgBox;
			Version version = typeof(Program).Assembly.GetName().Version;
			DDCore.DeviceLogFile.LogManIINameAndVersion = DDCore.DeviceLogFile.LogManIINameAndVersion.Replace("?.?", version.Major + "." + version.Minor);
			System.IO.Directory.CreateDirectory(Directories.AppLogPath);
			System.IO.Directory.CreateDirectory(Directories.LogFilesPath);
			MainForm = new MainMenuForm();
		}

		internal static MainMenuForm MainForm;

		/// <summary>
		/// Shows the message box that Util.MsgBox asks for, on the UI thread, and returns the
		/// user's choice. After a fatal error the program ends.
		/// </summary>
		internal static MsgBoxResult ShowMsgBox(MsgBoxEventArgs e)
		{
			if (MainForm.InvokeRequired)
				return (MsgBoxResult)MainForm.Invoke(new MsgBox.ShowMsgBoxEventHandler(ShowMsgBox), e);

			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
			switch (e.Buttons)
			{
				case MsgBoxButtons.OKCancel: buttons = MessageBoxButtons.OKCancel; break;
				case MsgBoxButtons.RetryCancel: buttons = MessageBoxButtons.RetryCancel; break;
				case MsgBoxButtons.YesNo: buttons = MessageBoxButtons.YesNo; break;
				case MsgBoxButtons.NoYes: buttons = MessageBoxButtons.YesNo; defaultButton = MessageBoxDefaultButton.Button2; break;
			}
			MessageBoxIcon icon = MessageBoxIcon.Information;
			switch (e.Type)
			{
				case MsgBoxType.Warning: icon = MessageBoxIcon.Warning; break;
				case MsgBoxType.Error:
				case MsgBoxType.FatalError: icon = MessageBoxIcon.Error; break;
				case MsgBoxType.Question: icon = MessageBoxIcon.Question; break;
			}

			DialogResult result = MessageBox.Show(e.Text, e.Type.ToString(), buttons, icon, defaultButton);
			if (e.Type == MsgBoxType.FatalError)
				Application.Exit();
			switch (result)
			{
				case DialogResult.OK: return MsgBoxResult.OK;
				case DialogResult.Cancel: return MsgBoxResult.Cancel;
				case DialogResult.Retry: return MsgBoxResult.Retry;
				case DialogResult.Yes: return MsgBoxResult.Yes;
				case DialogResult.No: return MsgBoxResult.No;
				default: return MsgBoxResult.Unknown;
			}
		}
	}
}
