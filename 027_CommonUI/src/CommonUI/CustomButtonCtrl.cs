using System.Drawing;
using System.Windows.Forms;

namespace CommonUI
{
	/// <summary>
	/// The keys a button can be pressed with. Each value is the Keys value of its key; the
	/// handheld keys that a PC keyboard lacks (AddShipper, BackupLogs, BackStep, Favourites) sit
	/// on F8, F9, F10 and F12.
	/// </summary>
	public enum Shortcuts
	{
		None = Keys.None,
		F1 = Keys.F1,
		F2 = Keys.F2,
		F3 = Keys.F3,
		F4 = Keys.F4,
		F5 = Keys.F5,
		F6 = Keys.F6,
		F7 = Keys.F7,
		F11 = Keys.F11,
		Escape = Keys.Escape,
		Left = Keys.Left,
		Home = Keys.Home,
		CtrlEnd = Keys.Control | Keys.End,
		A = Keys.A,
		B = Keys.B,
		D = Keys.D,
		F = Keys.F,
		S = Keys.S,
		g = Keys.G,
		h = Keys.H,
		i = Keys.I,
		l = Keys.L,
		Key1 = Keys.D1,
		Key2 = Keys.D2,
		Key3 = Keys.D3,
		Key4 = Keys.D4,
		Key5 = Keys.D5,
		AddShipper = Keys.F8,
		BackupLogs = Keys.F9,
		BackStep = Keys.F10,
		Favourites = Keys.F12
	}

	/// <summary>
	/// A button with an image left of its text and a Shortcut key; a BaseForm clicks it when that
	/// key is pressed.
	/// </summary>
	public class CustomButtonCtrl : Button
	{
		public CustomButtonCtrl()
		{
			ImageAlign = ContentAlignment.MiddleLeft;
			TextImageRelation = TextImageRelation.ImageBeforeText;
		}

		public Shortcuts Shortcut { get; set; }
	}
}
