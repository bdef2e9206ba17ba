using System;
using System.Reflection;
using System.Resources;

namespace Definitions
{
    /// <summary>
    /// This class exposes the assembly global constant values which track SVN versioning and application version numbers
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

        // revision for latest commit
        public const string LatestRevision = "2698";

        // mixed revision is true if AssemblyLoader modified the Revision and RevisionRange constants
        // mixed revisions could be detected using info from working copy, however the build environment
        // may not have a .svn directory FROM WHICH THIS INFORMATION CAN BE EXTRACTED - thus custom property
        public static bool MixedUpdateRevisions
        {
            // This returns true only if the first literal is exactly "true". The comparison is
            // ordinal and case-sensitive, so "True" yields false.
            get { return "true".Equals("true"); }
        }

        // local modifications is true if AssemblyLoader modified the local modification constant
        // local modifications could be detected using info from working copy, however the build environment
        // may not have a .svn directory  FROM WHICH THIS INFORMATION CAN BE EXTRACTED - thus custom property
        public static bool LocalModifications
        {
            // The same rule applies: any first literal other than exactly "true" gives false.
            get { return "false".Equals("true"); }
        }
        
        public static string BuildTime
        {
            // This is a fixed text value, not a DateTime; nothing here parses it.
            get {return "2015/06/09 12:44:57";}
        }

        public static string LatestRevisionDate
        {
            get { return "2015/06/09 12:44:04"; }
        }

        public static string RevisionRange
        {
            // The form is "first:last". The upper end matches LatestRevision and the last part of
            // AssemblyVersion, so all three must change together.
            get { return "2684:2698"; }
        }

        public static string RepositoryURL
        {
            get { return "https://svn.vendor.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"; }
        }
    }
}
