using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Util;

namespace LogManIIPCApp
{
	/// <summary>
	/// Finds the installed device driver modules: every concrete Common.DeviceDriverModule in the
	/// module assemblies (*UI.dll) beside the program. Each module is created exactly once, as
	/// each one subscribes to its driver for life, and the list is sorted by the modules' type
	/// names, so the order (whose index the connect form stores) is the same on every start.
	/// </summary>
	public sealed class DeviceDriverModuleManager
	{
		#region Constructors

		private DeviceDriverModuleManager()
		{
			m_log = LogManager.GetLogger(GetType());
			SortedDictionary<string, Common.DeviceDriverModule> modules = new SortedDictionary<string, Common.DeviceDriverModule>(StringComparer.Ordinal);
			string folder = Path.GetDirectoryName(typeof(DeviceDriverModuleManager).Assembly.Location);
			foreach (string file in Directory.GetFiles(folder, "*UI.dll"))
			{
				try
				{
					foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
					{
						if (type.IsClass && !type.IsAbstract && typeof(Common.DeviceDriverModule).IsAssignableFrom(type))
							modules.Add(type.FullName, (Common.DeviceDriverModule)Activator.CreateInstance(type));
					}
				}
				catch (Exception ex)
				{
					m_log.Error("DeviceDriverModuleManager", string.Format("Failed to load the modules of {0}", file), ex);
				}
			}
			m_modules = new List<Common.DeviceDriverModule>(modules.Values);
		}

		public static DeviceDriverModuleManager GetInstance()
		{
			lock (typeof(DeviceDriverModuleManager))
			{
				if (m_instance == null)
					m_instance = new DeviceDriverModuleManager();
			}
			return m_instance;
		}

		#endregion

		#region Properties

		public IEnumerable<Common.DeviceDriverModule> Modules
		{
			get { return m_modules; }
		}

		#endregion

		#region Variables
		private static DeviceDriverModuleManager m_instance;
		private readonly List<Common.DeviceDriverModule> m_modules;
		private readonly Log m_log;
		#endregion
	}
}
