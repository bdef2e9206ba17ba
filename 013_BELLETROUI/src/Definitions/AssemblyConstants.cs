/*
 * Holds fixed product and build metadata as compile-time constants and read-only properties whose
 * values are literals in the source.
 */
namespace Definitions {
	
	internal static class AssemblyConstants {
		public const string ProductVersion = "2.7.0";
		public const string AssemblyVersion = "2.7.0.2698";
		public const string AssemblyFileVersion = "2.7.0.2698";
		public const string AssemblyInformationalVersion = "2.7.0";
		public const string AssemblyProduct = "LogMan II";
		public const string AssemblyCompany = "Example Cooling Systems";
		public const string AssemblyCopyright = "Copyright © Example Cooling Systems 2007-15";
		public const string AssemblyTrademark = "";
		public const string LatestRevision = "2698";

		public static string BuildTime {
			get { return "2015/06/09 12:44:57"; }
		}
		public static string LatestRevisionDate {
			get { return "2015/06/09 12:44:04"; }
		}
		public static string RevisionRange {
			get { return "2684:2698"; }
		}
		public static bool MixedUpdateRevisions {
			// Comparing two identical literals fixes the result, so this is always true.
			get { return "true".Equals("true"); }
		}
		public static bool LocalModifications {
			// The literals differ, so this is always false.
			get { return "false".Equals("true"); }
		}
		public static string RepositoryURL {
			get { return "https://svn.example/svn/ExampleClient_PD/2681 LogMan II/trunk/vs/LogManII"; }
		}
	}
}
