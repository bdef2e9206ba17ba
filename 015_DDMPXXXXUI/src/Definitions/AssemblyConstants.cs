/*
 * Fixed build and version metadata, held as constants and read-only properties that the rest of
 * the program can read without any runtime lookup.
 */
using System;

namespace Definitions {
	static class AssemblyConstants {
		public const string ProductVersion = "2.7.0";
		public const string AssemblyVersion = "2.7.0.2698";
		public const string AssemblyFileVersion = "2.7.0.2698";
		public const string AssemblyInformationalVersion = "2.7.0";
		public const string AssemblyProduct = "LogMan II";
		public const string AssemblyCompany = "Velledex Climate Technologies";
		public const string AssemblyCopyright ="Copyright © Velledex Climate Technologies 2007-15";
		public const string AssemblyTrademark ="";
		
		/// <summary>
		/// LatestRevision matches the last part of the assembly and file version strings.
		/// </summary>
		public const string LatestRevision = "2698";
		public static string BuildTime {
			get { return "2015/06/09 12:44:57"; } }
		public static string LatestRevisionDate {
			get { return "2015/06/09 12:44:04"; } }
		public static string RevisionRange {
			get { return "2684:2698"; } }
		/// <summary>
		/// Each of these compares two literal strings, so the result is fixed: MixedUpdateRevisions
		/// always returns true and LocalModifications always false.
		/// </summary>
		public static bool MixedUpdateRevisions {
			get { return "true".Equals("true"); } }
		public static bool LocalModifications {
			get { return "false".Equals("true"); } }
		public static string RepositoryURL {
			get { return "https://svn.vendor.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"; } }
	}
}
