/*
 * Gathers fixed version, product and source-control revision values for the build. Every member is
 * static and returns a literal, so nothing is computed or read at run time, and each value changes
 * only when this file is regenerated or edited.
 */
namespace Definitions
{
	internal static class AssemblyConstants
	{
		public const string ProductVersion = "2.7.0";
		public const string AssemblyVersion = "2.7.0.2698";
		public const string AssemblyFileVersion = "2.7.0.2698";
		public const string AssemblyInformationalVersion = "2.7.0";
		public const string AssemblyProduct = "LogMan II";
		public const string AssemblyCompany = "Example Industries";
		public const string AssemblyCopyright = "Copyright © Example Industries 2007-15";
		public const string AssemblyTrademark = "";
		public const string LatestRevision = "2698";

		public static string BuildTime
		{
			get
			{
				return "2015/06/09 12:44:57";
			}
		}

		public static string LatestRevisionDate
		{
			get
			{
				return "2015/06/09 12:44:04";
			}
		}

		public static string RevisionRange
		{
			get
			{
				// Holds the lowest and highest revision numbers joined by a colon; the upper bound
				// matches LatestRevision.
				return "2684:2698";
			}
		}

		public static bool MixedUpdateRevisions
		{
			get
			{
				// Comparing a literal against "true" turns a text flag into a bool; here the two
				// literals match, so this property is true.
				return "true".Equals( "true" );
			}
		}

		public static bool LocalModifications
		{
			get
			{
				// This uses the same text-to-bool comparison as MixedUpdateRevisions, but the
				// literals differ, so this property is false.
				return "false".Equals( "true" );
			}
		}

		public static string RepositoryURL
		{
			get
			{
				return "https://svn.vendor.example/svn/Customer_PD/2681 LogMan II/trunk/vs/LogManII";
			}
		}
	}
}
