using System;
using System.IO;

namespace Util
{
	/// <summary>
	/// The program's folders, under the user's application-data folder. Each folder is created
	/// when it is asked for, so it exists whenever it is used.
	/// </summary>
	public static class Directories
	{
		/// <summary>
		/// The program's own folder: settings live here.
		/// </summary>
		public static string AppDataPath
		{
			get { return Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LogManIIPCApp")); }
		}

		/// <summary>
		/// The application's own log files.
		/// </summary>
		public static string AppLogPath
		{
			get { return Create(Path.Combine(AppDataPath, "AppLog")); }
		}

		/// <summary>
		/// The log files transferred from the controllers.
		/// </summary>
		public static string LogFilesPath
		{
			get { return Create(Path.Combine(AppDataPath, "LogFiles")); }
		}

		private static string Create(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
