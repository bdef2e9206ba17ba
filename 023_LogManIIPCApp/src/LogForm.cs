using System.Windows.Forms;

namespace LogManIIPCApp
{
	/// <summary>
	/// The window of the program's own log.
	/// </summary>
	internal sealed class LogForm : Form
	{
		public LogForm()
		{
			Text = "Log";
			m_view = new LogViewCtrl();
			m_view.Dock = DockStyle.Fill;
			ClientSize = m_view.Size;
			Controls.Add(m_view);
			FormClosing += delegate { m_view.FormClosing(); };
		}

		internal readonly LogViewCtrl m_view;
	}
}
