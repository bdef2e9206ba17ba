using System;
using System.Reflection;

namespace Definitions
{
	/// <summary>
	/// Contains all constants related to the product version.
	/// </summary>
	internal static class AssemblyConstants
	{
		#region Constants
		/// <summary> Product Version </summary>
		public const string ProductVersion = "2.7.0";
		/// <summary> Assembly Version </summary>
		public const string AssemblyVersion = "2.7.0.2698";
		/// <summary> Assembly File Version </summary>
		public const string AssemblyFileVersion = "2.7.0.2698";
		/// <summary> Assembly Informational Version </summary>
		public const string AssemblyInformationalVersion = "2.7.0";
		/// <summary> Assembly Product </summary>
		public const string AssemblyProduct = "LogMan II";
		/// <summary> Assembly Company </summary>
		public const string AssemblyCompany = "Velledex Climate Technologies";
		/// <summary> Assembly Copyright </summary>
		public const string AssemblyCopyright = "Copyright © Velledex Climate Technologies 2007-15";
		/// <summary> Assembly Trademark </summary>
		public const string AssemblyTrademark = "";
		/// <summary> Latest Revision </summary>
		public const string LatestRevision = "2698";
		#endregion Constants

		#region Variables

		/// <summary> Build Time </summary>
		public static string BuildTime
		{
			// These build details are read from ProductBuild on each access and returned as
			// unchanged strings.
			get { return ProductBuild.BuildTime; }
		}

		/// <summary> Latest Revision Date </summary>
		public static string LatestRevisionDate
		{
			get { return ProductBuild.LatestRevisionDate; }
		}

		/// <summary> Revision Range </summary>
		public static string RevisionRange
		{
			get { return ProductBuild.RevisionRange; }
		}

		/// <summary> Mixed Update Revisions </summary>
		public static bool MixedUpdateRevisions
		{
			// Equals is ordinal and case-sensitive, so only the exact string "true" gives true.
			// "True", an empty string or any other text gives false.
			get { return ProductBuild.MixedUpdateRevisions.Equals("true"); }
		}

		/// <summary> Local Modifications </summary>
		public static bool LocalModifications
		{
			// Uses the same exact-match rule as MixedUpdateRevisions.
			get { return ProductBuild.LocalModifications.Equals("true"); }
		}

		/// <summary> Repository URL </summary>
		public static string RepositoryURL
		{
			get { return ProductBuild.RepositoryURL; }
		}
		#endregion Variables
	}
}
