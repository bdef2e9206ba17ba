namespace Definitions
{
     internal static class AssemblyConstants
     {
        public static string BuildTime { get { return "2015/06/09 12:44:57"; } } // The time the VersionNumber was last updated
        public const string ProductVersion = "2.7.0"; // The product version for end users. Major.Minor.Build visible in Installer; Informational version in Properties
        /// <summary>
        /// The last part, 2698, matches LatestRevision; AssemblyFileVersion carries the same value.
        /// </summary>
        public const string AssemblyVersion = "2.7.0.2698"; // The assembly binary version. One of Major.Minor or Major.Minor.Build or Major.Minor.Build.Revision
        public const string AssemblyFileVersion = "2.7.0.2698"; // The Windows file version. Major.Minor.Build[.Revision] Revision = SVN_Max_Rev
        public const string AssemblyInformationalVersion = "2.7.0"; // The human-facing version. ProductVersion
        public const string AssemblyProduct = "LogMan II"; // ProjName
        public const string AssemblyCompany = "Contoso Cooling"; // AssemblyCompany
        public const string AssemblyCopyright = "Copyright © Contoso Cooling 2007-15"; // Copyright strings to be written to AssemblyInfo.cs
        public const string AssemblyTrademark = ""; // Trademark strings to be written to AssemblyInfo.cs
        public static string LatestRevisionDate { get { return "2015/06/09 12:44:04"; } } // The time and date of the last check-in for the specified repo + directory
        public const string LatestRevision = "2698"; // The SVN revision number of the last check-in for the specified repo + directory
         /// <summary>
         /// Compares two string literals, so the result depends only on the quoted texts; with
         /// these it is always true.
         /// </summary>
         public static bool MixedUpdateRevisions { get { return "true".Equals("true"); } } // True if the local repo has mixed update revisions, which means some files in repo are not at HEAD
        /// <summary>
        /// Same pattern as above; with these texts it is always false.
        /// </summary>
        public static bool LocalModifications { get { return "false".Equals("true"); } } // True when local repo is known to contain local modifications
        /// <summary>
        /// Format is minimum:maximum, here 2684 to 2698, spanning 15 revisions; the maximum equals
        /// LatestRevision.
        /// </summary>
        public static string RevisionRange { get { return "2684:2698"; } } // All update revisions in the working copy minimum:maximum revision
        public static string RepositoryURL { get { return "https://svn.vendor.example/svn/Fabrikam_PD/2681 LogMan II/trunk/vs/LogManII"; } } // SVN Repository URL
    }
}
