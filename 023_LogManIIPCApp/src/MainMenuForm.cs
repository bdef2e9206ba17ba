using System;
using System.Drawing;
using CommonUI;

namespace LogManIIPCApp
{
	/// <summary>
	/// The main menu: automatic or manual operation of a controller (through the one connect
	/// form), the system settings, and the log view.
	/// </summary>
	internal sealed class MainMenuForm : BaseForm
	{
		public MainMenuForm()
		{
			Text = "Main Menu";
			btnAutomatic = AddButton("Automatic Operation", Shortcuts.F2, 40, delegate { ConnectForm.ShowDialog(true); });
			btnManual = AddButton("Manual Operation", Shortcuts.F3, 85, delegate { ConnectForm.ShowDialog(false); });
			btnSettings = AddButton("System Settings", Shortcuts.F4, 130, delegate
			{
				using (SystemSettingsForm form = new SystemSettingsForm())
					form.ShowDialog(this);
			});
			btnLog = AddButton("Log", Shortcuts.F5, 175, delegate
			{
				using (LogForm form = new LogForm())
					form.ShowDialog(this);
			});
		}

		/// <summary>
		/// The one connect form: it subscribes to the modules on its first showing and stays
		/// subscribed, so it is made once and shown again.
		/// </summary>
		internal ConnectToControllerForm ConnectForm
		{
			get
			{
				if (m_connectForm == null)
					m_connectForm = new ConnectToControllerForm();
				return m_connectForm;
			}
		}

		private CustomButtonCtrl AddButton(string text, Shortcuts shortcut, int y, EventHandler click)
		{
			CustomButtonCtrl button = new CustomButtonCtrl();
			button.Image = Resources.ButtonImages.MainMenu;
			button.Text = text;
			button.Shortcut = shortcut;
			button.Location = new Point(5, y);
			button.Size = new Size(230, 40);
			button.Click += click;
			Controls.Add(button);
			return button;
		}

		internal readonly CustomButtonCtrl btnAutomatic, btnManual, btnSettings, btnLog;
		private ConnectToControllerForm m_connectForm;
	}
}
