using System;
using System.Reflection;

// Keep the assembly constant values in an external class with namespace Definitions.
// This to ensure that changing/modifying the constants will not trigger a full rebuild
// since the references must be updated (see CS7069).
//
// This file will be recreated in a post-build event, before the full rebuild
// However, due to the many (unchangeable) constants (and since R# generate many warnings), we suppress most warnings here
#pragma warning disable 1591

namespace Definitions
{
    /// <summary>
    /// These constants are fixed text; the getters return literals, so every value here is set when
    /// this file is generated, not at run time.
    /// </summary>
    internal static class AssemblyConstants
    {
        public const string ProductVersion = "2.7.0";
        public const string AssemblyVersion = "2.7.0.2698";
        public const string AssemblyFileVersion = "2.7.0.2698";
        public const string AssemblyInformationalVersion = "2.7.0";
        public const string AssemblyProduct = "LogMan II";
        public const string AssemblyCompany = "Example Corp";
        public const string AssemblyCopyright = "Copyright © Example Corp 2007-15";
        public const string AssemblyTrademark = "";
        
        public const string LatestRevision = "2698";
        public static string BuildTime { get { return "2015/06/09 12:44:57"; } }
        public static string LatestRevisionDate { get { return "2015/06/09 12:44:04"; } }
        public static string RevisionRange { get { return "2684:2698"; } }
        /// <summary>
        /// Compares two literals, so this is fixed when the file is generated and always returns
        /// true as written.
        /// </summary>
        public static bool MixedUpdateRevisions { get { return @"true".Equals(@"true"); } }
        /// <summary>
        /// Compares two different literals, so it always returns false as written.
        /// </summary>
        public static bool LocalModifications { get { return @"false".Equals(@"true"); } }
        public static string RepositoryURL { get { return @"https://svn.example/svn/Project/2681 LogMan II/trunk/vs/LogManII"; } }
    }
}
