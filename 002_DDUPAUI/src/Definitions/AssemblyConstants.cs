/*
 * Holds fixed build and source-control metadata as string constants and as read-only properties
 * that return literals. Nothing is worked out at run time beyond comparing literal strings.
 */
namespace Definitions
{
    internal static class AssemblyConstants
    {
        #region Constants

        public const string AssemblyCompany = "Contoso Ltd";

        public const string AssemblyCopyright = "Copyright © Contoso Ltd 2007-15";

        /// <summary>
        /// The file version and the assembly version hold the same value, and the informational and
        /// product versions repeat its first three parts.
        /// </summary>
        public const string AssemblyFileVersion = "2.7.0.2698";

        public const string AssemblyInformationalVersion = "2.7.0";

        public const string AssemblyProduct = "LogMan II";

        public const string AssemblyTrademark = "";

        public const string AssemblyVersion = "2.7.0.2698";

        /// <summary>
        /// This matches the last part of the full version strings above.
        /// </summary>
        public const string LatestRevision = "2698";

        public const string ProductVersion = "2.7.0";

        #endregion

        #region Public Properties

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

        /// <summary>
        /// It compares two different literals, so it always returns false.
        /// </summary>
        public static bool LocalModifications
        {
            get
            {
                return "false".Equals("true");
            }
        }

        public static bool MixedUpdateRevisions
        {
            get
            {
                // Both literals are equal, so this always returns true.
                return "true".Equals("true");
            }
        }

        public static string RepositoryURL
        {
            get
            {
                return "https://svn.vendor.example/svn/Fabrikam_PD/2681 LogMan II/trunk/vs/LogManII";
            }
        }

        public static string RevisionRange
        {
            get
            {
                return "2684:2698";
            }
        }

        #endregion
    }
}
