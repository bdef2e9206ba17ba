/*
 * Supplies fixed product, version and source-control build details as constants and read-only
 * properties for the rest of the program to read.
 */
namespace Definitions
{
    static class AssemblyConstants
    {
        /// <summary>
        /// Const fields are copied into each referencing assembly at compile time, so changing them
        /// takes a rebuild of those callers; the properties further down are evaluated on every
        /// access instead.
        /// </summary>
        public const string ProductVersion = "2.7.0";
        public const string AssemblyVersion = "2.7.0.2698";
        public const string AssemblyFileVersion = "2.7.0.2698";
        public const string AssemblyInformationalVersion = "2.7.0";
        public const string AssemblyProduct = "LogMan II";
        public const string AssemblyCompany = "Contoso Ltd";
        public const string AssemblyCopyright = "Copyright © Contoso Ltd 2007-15";
        public const string AssemblyTrademark = "";

        public const string LatestRevision = "2698";
        public static string BuildTime                       { get { return "2015/06/09 12:44:57"; } }
        public static string LatestRevisionDate              { get { return "2015/06/09 12:44:04"; } }
        public static string RevisionRange                   { get { return "2684:2698"; } }
        /// <summary>
        /// Compares two equal string literals, so it yields true on every call.
        /// </summary>
        public static bool   MixedUpdateRevisions            { get { return ("true").Equals("true"); } }
        /// <summary>
        /// The two literals differ, so this always yields false.
        /// </summary>
        public static bool   LocalModifications              { get { return ("false").Equals("true"); } }
        public static string RepositoryURL                   { get { return "https://svn.contoso.example/svn/Contoso_PD/2681 LogMan II/trunk/vs/LogManII"; } }
    }
}
