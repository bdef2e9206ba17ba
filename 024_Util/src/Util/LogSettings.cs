/*
 * Exposes three logging switches as static properties backed by one PersistentSettings instance,
 * created in the static constructor. Each getter passes Get a fallback value: true, false and
 * true.
 */
namespace Util
{
	internal sealed class LogSettings : PersistentSettings
	{
		private static LogSettings m_instance;

		static LogSettings()
		{
            m_instance = new LogSettings();
		}
		public static bool LogToFile
		{
			get { return m_instance.Get("LogToFile", true); }
			set { m_instance.Set("LogToFile", value); }
		}
		public static bool LogDebug
		{
			get { return m_instance.Get("LogDebug", false); }
			set { m_instance.Set("LogDebug", value); }
		}
		public static bool LogInfo
		{
			get { return m_instance.Get("LogInfo", true); }
			set { m_instance.Set("LogInfo", value); }
		}
	}
}
