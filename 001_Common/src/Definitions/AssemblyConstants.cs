namespace Definitions
{
	internal static class AssemblyConstants
	{
		public const string ProductVersion = "2.7.0";
		public const string AssemblyVersion = "2.7.0.2698";
		public const string AssemblyFileVersion = "2.7.0.2698";
		public const string AssemblyInformationalVersion = "2.7.0";
		public const string AssemblyProduct = "LogMan II";
		public const string AssemblyCompany = "Contoso Refrigeration";
		public const string AssemblyCopyright = "Copyright © Contoso Refrigeration 2007-15";
		public const string AssemblyTrademark = "";
		/// <summary>
		/// This value matches the fourth part of AssemblyVersion and AssemblyFileVersion.
		/// </summary>
		public const string LatestRevision = "2698";
		/// <summary>
		/// These are properties, not constants, so callers read the value at run time instead of
		/// having it compiled into their own assemblies.
		/// </summary>
		public static string BuildTime { get { return "2015/06/09 12:44:57"; } }
		public static string LatestRevisionDate { get { return "2015/06/09 12:44:04"; } }
		public static string RevisionRange { get { return "2684:2698"; } }
		/// <summary>
		/// bool.Parse runs on every read; it accepts "true" or "false" in any letter case and
		/// throws FormatException on any other text.
		/// </summary>
		public static bool MixedUpdateRevisions { get { return bool.Parse("true"); } }
		public static bool LocalModifications { get { return bool.Parse("false"); } }
		public static string RepositoryURL { get { return "https://svn.vendor.example/svn/CustomerA_PD/2681 LogMan II/trunk/vs/LogManII"; } }
	}
}
