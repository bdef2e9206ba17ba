/*
 * Holds fixed version and build-description values for the assembly as compile-time constants and
 * static properties; only the two boolean properties evaluate an expression.
 */
namespace Definitions
{
    internal static class AssemblyConstants
    {
        public const string ProductVersion = "2.7.0";
        /// <summary>
        /// AssemblyVersion and AssemblyFileVersion hold the same four-part value, and its last part
        /// equals LatestRevision.
        /// </summary>
        public const string AssemblyVersion = "2.7.0.2698";
        public const string AssemblyFileVersion = "2.7.0.2698";
        public const string AssemblyInformationalVersion = "2.7.0";
        public const string AssemblyProduct = "LogMan II";
        public const string AssemblyCompany = "Contoso Cooling";
        public const string AssemblyCopyright = "Copyright © Contoso Cooling 2007-15";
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

        public static bool MixedUpdateRevisions
        {
            // Compares two equal literals, so this always returns true.
            get { return "true".Equals("true"); }
        }

        public static bool LocalModifications
        {
            // The two literals differ, so this always returns false.
            get { return "false".Equals("true"); }
        }

        public static string RepositoryURL
        {
            get { return "https://svn.vendor.example/svn/Customer_PD/2681 LogMan II/trunk/vs/LogManII"; }
        }
    }
}
