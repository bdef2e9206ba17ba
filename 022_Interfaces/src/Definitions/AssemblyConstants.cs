namespace Definitions
{
    /// <summary>
    /// Revision numbering and backward compatibility:
    /// Newer file versions may contain newer information that older versions does not understand. This is an issue
    /// if an older version tries to open a newer file version.
    /// 
    /// A format like e.g. 1.3.0.343 is use:
    ///   1. FileVersionMajor
    ///   2. FileVersionMinor
    ///   3. Remote Repository Push
    ///   4. SVN Revision Number
    /// 
    /// 1 and 2 (Major and Minor) are bumped when stored data cannot be opened by the previous version (1.2.0.423). This
    /// might for example be if a new mandatory information is added or if an existing information is removed or
    /// changed in the same file version.
    /// 
    /// 3. is reserved for hotfixes as explained below, and 4 is the SVN revision which is common to all builds as
    /// explained here under. Note the FileVersion part contains 3 sub-parts (1.2.0) and the revision (428) which
    /// is a sequential number for each 'svn commit'.
    /// 
    /// svn revision numbers will only be bumped when code is committed to svn. Before a official release, all future
    /// releases should be branched in svn, and only then we have a 'release/pre-release' branch that may be hotfixed.
    /// If a hotfix is needed, the third part (hotfix counter) is bumped and a 'hotfix'.  
    /// 
    /// A complete list of committed code, associated change requests and revision numbers must be kept a the 'Onenote
    /// SystemRelease/LogMan II' section. The list must list all the code committed per SCR #21370 'Page: Revision Numbering'
    /// so it is possible to compile a code release into Ship-It! using the same svn revision.
    /// 
    /// LogMan also use a sequential 'Build Counter'. The sequence are expected to reflect all 'builds' coming from
    /// Ship-It! in a uninterrupted sequence. Build numbers are not reset but only bumped if bug fixes are
    /// build from the release branch
    /// </summary>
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

        public const string LatestRevision = "2698";

        public static string BuildTime
        {
            get { return "2015/06/09 12:44:57"; }
        }

        public static string LatestRevisionDate
        {
            get { return "2015/06/09 12:44:04"; }
        }

        public static string RevisionRange
        {
            get { return "2684:2698"; }
        }

        /// <summary>
        /// Always true; the value is fixed when the file is written.
        /// </summary>
        public static bool MixedUpdateRevisions
        {
            get { return "true".Equals("true"); }
        }
        /// <summary>
        /// If this is true, part of the code in this build was modified after commit.
        /// </summary>
	    public static bool LocalModifications
        {
            // Always false here, because the two literals differ.
            get { return "false".Equals("true"); }
        }

        public static string RepositoryURL
        {
            get { return "https://svn.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"; }
        }
	}
}
