/*
 * Holds product, assembly and source-control constants as fixed literals; nothing here is computed
 * at runtime beyond the two flag comparisons below.
 */
using System;
using System.Reflection;

namespace Definitions
{
	internal static class AssemblyConstants
	{
		public const string ProductVersion = "2.7.0";
	
		public const string AssemblyVersion = "2.7.0.2698";
		public const string AssemblyFileVersion = "2.7.0.2698";
		public const string AssemblyInformationalVersion = "2.7.0";
		public const string AssemblyProduct = "LogMan II";
		public const string AssemblyCompany = "Velledex Climate Technologies";
		public const string AssemblyCopyright = "Copyright © Velledex Climate Technologies 2007-15";
		public const string AssemblyTrademark = "";
	
		/// <summary>
		/// BuildTime and LatestRevisionDate are plain strings, not DateTime values, so callers get
		/// them unparsed.
		/// </summary>
		public static string BuildTime { get { return "2015/06/09 12:44:57"; } }
	
		public const string LatestRevision = "2698";
		public static string LatestRevisionDate { get { return "2015/06/09 12:44:04"; } }
		public static string RevisionRange { get { return "2684:2698"; } }
		/// <summary>
		/// Comparing two identical literal strings makes this flag constant: it always returns
		/// true.
		/// </summary>
		public static bool MixedUpdateRevisions { get { return "true".Equals("true"); } }
		/// <summary>
		/// The literals differ, so this always returns false.
		/// </summary>
		public static bool LocalModifications { get { return "false".Equals("true"); } }
		public static string RepositoryURL { get { return "https://svn.vendor.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"; } }
	}
}
