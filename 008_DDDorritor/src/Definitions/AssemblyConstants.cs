/*
 * Supplies fixed product, version and source-control build details for assembly attributes through
 * constants and read-only properties, each returning a literal.
 */
using System;

namespace Definitions
{
   /// Published constants for assembly attributes.
   internal static class AssemblyConstants
   {
      public const string ProductVersion       = "2.7.0";
      public const string AssemblyVersion      = "2.7.0.2698";
      public const string AssemblyFileVersion  = "2.7.0.2698";
      public const string AssemblyInformationalVersion = "2.7.0";
      public const string AssemblyProduct      = "LogMan II";
      public const string AssemblyCompany      = "Contoso Cooling Ltd";
      public const string AssemblyCopyright    = "Copyright © Contoso Cooling Ltd 2007-15";
      public const string AssemblyTrademark    = "";

      public const string LatestRevision = "2698";
      public static string BuildTime { get { return "2015/06/09 12:44:57"; } }
      public static string LatestRevisionDate { get { return "2015/06/09 12:44:04"; } }
      public static string RevisionRange { get { return "2684:2698"; } }
      /// <summary>
      /// Convert.ToBoolean parses the text on every call, so these flags always return the same
      /// value.
      /// </summary>
      public static bool MixedUpdateRevisions { get { return Convert.ToBoolean("true"); } }
      public static bool LocalModifications { get { return Convert.ToBoolean("false"); } }
      public static string RepositoryURL { get { return "https://svn.vendor.example/svn/Customer_PD/2681 LogMan II/trunk/vs/LogManII"; } }
   }
}
