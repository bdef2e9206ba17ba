/*
 * Holds build and version metadata as string constants and read-only properties.
 * MixedUpdateRevisions always returns true, and LocalModifications always returns false.
 */
using System;

namespace Definitions {
    internal static class AssemblyConstants {
        public const string ProductVersion = "2.7.0";
        public const string AssemblyVersion = "2.7.0.2698";
        public const string AssemblyFileVersion = "2.7.0.2698";
        public const string AssemblyInformationalVersion = "2.7.0";
        public const string AssemblyProduct = "LogMan II";
        public const string AssemblyCompany = "Velledex Climate Technologies";
        public const string AssemblyCopyright = "Copyright © Velledex Climate Technologies 2007-15";
        public const string AssemblyTrademark = @"";
        public const string LatestRevision = "2698";

        public static string BuildTime {
            get { return "2015/06/09 12:44:57"; }
        }

        public static string LatestRevisionDate {
            get { return "2015/06/09 12:44:04"; }
        }

        public static string RevisionRange {
            get { return "2684:2698"; }
        }

        public static bool MixedUpdateRevisions {
            // The comparison ignores case, but both operands are literals, so the result cannot
            // change at run time.
            get { return "true".Equals("true", StringComparison.InvariantCultureIgnoreCase); }
        }

        public static bool LocalModifications {
            get { return "false".Equals("true", StringComparison.InvariantCultureIgnoreCase); }
        }

        public static string RepositoryURL {
            get { return "https://svn.repo.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII"; }
        }
    }
}
