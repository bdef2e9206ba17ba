#pragma warning disable 1591

namespace Definitions
{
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

        /// <summary>
        /// These are properties rather than const. Callers therefore read the string from this
        /// assembly at run time, instead of having it copied into their own code when they are
        /// compiled.
        /// </summary>
        public static    string BuildTime            { get { return "2015/06/09 12:44:57"; } }
        public static    string LatestRevisionDate   { get { return "2015/06/09 12:44:04"; } }

        public const     string LatestRevision       = "2698";
        public static    string RevisionRange        { get { return "2684:2698"; } }
        /// <summary>
        /// bool.Parse turns the embedded text into a bool on every read. It accepts "true" or
        /// "false" in any letter case and throws on anything else.
        /// </summary>
        public static    bool   MixedUpdateRevisions { get { return bool.Parse("true"); } }
        public static    bool   LocalModifications   { get { return bool.Parse("false"); } }
        public static    string RepositoryURL        { get { return "https://svn.vendor.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"; } }
    }
}
