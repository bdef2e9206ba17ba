/*
 * Supplies build metadata as fixed values: version and product strings as constants, and build
 * time, revision date, revision range and repository location through read-only properties that
 * each return a literal.
 */
namespace Definitions
{
    internal static class AssemblyConstants
    {
        public const string ProductVersion = "2.7.0";

        public static string BuildTime { get { return ("2015/06/09 12:44:57"); } }

        public const string AssemblyVersion = "2.7.0.2698";

        public const string AssemblyFileVersion = "2.7.0.2698";

        public const string AssemblyInformationalVersion = "2.7.0";

        public const string AssemblyProduct = "LogMan II";

        public const string AssemblyCompany = "Velledex Climate Technologies";

        public const string AssemblyCopyright = "Copyright © Velledex Climate Technologies 2007-15";

        public const string AssemblyTrademark = "";

        public static string LatestRevisionDate { get { return ("2015/06/09 12:44:04"); } }

        public const string LatestRevision = @"2698";

        public static string RevisionRange { get { return ("2684:2698"); } }

        /// <summary>
        /// Compares two fixed literals, so it always returns true; LocalModifications below
        /// likewise always returns false.
        /// </summary>
        public static bool MixedUpdateRevisions { get { return "true".Equals(@"true"); } }

        public static bool LocalModifications { get { return "false".Equals(@"true"); } }

        public static string RepositoryURL { get { return (@"https://svn.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"); } }
    } //AssemblyConstants
} //Definitions
