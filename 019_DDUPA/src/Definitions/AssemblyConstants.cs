/*
 * Build and assembly metadata, held as constants and read-only properties. The constants are
 * copied into calling assemblies at compile time, while the properties are read from this assembly
 * at run time. The two flag properties compare string literals, so MixedUpdateRevisions always
 * returns true and LocalModifications always returns false.
 */
using System;
using System.Reflection;

namespace Definitions
{
        internal static class AssemblyConstants
        {
            /// <summary>
            /// Returned as text, not a DateTime, so no parsing or time zone is involved.
            /// </summary>
            public static string BuildTime 
            {
                get { return "2015/06/09 12:44:57"; }
            }
        
        	public const string ProductVersion = "2.7.0";        
            public const string AssemblyVersion = "2.7.0.2698";
            public const string AssemblyFileVersion = "2.7.0.2698";
            public const string AssemblyInformationalVersion = "2.7.0";
            public const string AssemblyProduct = "LogMan II";
            public const string AssemblyCompany = "Example Cooling Systems";
            public const string AssemblyCopyright = "Copyright © Example Cooling Systems 2007-15";
            public const string AssemblyTrademark = "";
            public const string LatestRevision = "2698";

            public static string LatestRevisionDate
            {
                get { return "2015/06/09 12:44:04";  }
            }
            
            public static string RevisionRange 
            { 
                get { return "2684:2698"; } 
            }

            public static bool MixedUpdateRevisions
            {
                get { return "true".Equals("true"); }
            }

            public static bool LocalModifications
            {
                get { return "false".Equals("true"); }
            }

            public static string RepositoryURL
            {
                get { return "https://svn.repository.example/svn/project/2681 LogMan II/trunk/vs/LogManII"; }
            }
        }
}
