/*
 * Holds build and version metadata as string constants. The properties expose them, turn the two
 * flag strings into bools and join the revision bounds. The version strings below are built by
 * concatenating a fixed prefix with the revision constant at compile time, so changing _REV
 * changes both LatestRevision and the last part of the assembly versions.
 */
using System;

namespace Definitions
{
  internal static class AssemblyConstants
  {
    private const string _STMP = "2015/06/09 12:44:57" ;
    private const string _REV = "2698" ;
    private const string _MOD = "true" ;
    private const string _LOC = "false" ;
    private const string _STM = "2015/06/09 12:44:04" ;
    private const string _RMIN = "2684" ;
    private const string _RMAX = "2698" ;
    private const string _URL = "https://svn.example/svn/Customer_PD/2681 LogMan II/trunk/vs/LogManII" ;
    
    public static string BuildTime { get { return _STMP ; } }
    /// <summary>
    /// Because this is const, it can feed the constant expressions below, which a property could
    /// not.
    /// </summary>
    public const string LatestRevision = _REV ;
    public static string LatestRevisionDate { get { return _STM ; } }
    /// <summary>
    /// Joins the lower and upper revision with a colon, for example "10" and "20" give "10:20".
    /// </summary>
    public static string RevisionRange { get { return string.Format("{0}:{1}",_RMIN,_RMAX) ; } }
    /// <summary>
    /// True only when the flag text equals "true" exactly, since string.Equals is case-sensitive;
    /// any other text gives false.
    /// </summary>
    public static bool MixedUpdateRevisions { get { return _MOD.Equals("true") ; } }
    public static bool LocalModifications { get { return _LOC.Equals("true") ; } }
    public static string RepositoryURL { get { return string.Format("{0}",_URL) ; } }

    public const string ProductVersion = "2.7.0" ;
    public const string AssemblyVersion = "2.7.0." + _REV ;
    public const string AssemblyFileVersion = "2.7.0." + _REV ;
    public const string AssemblyInformationalVersion = "2.7.0" ;
    public const string AssemblyProduct = "LogMan II" ;
    public const string AssemblyCompany = "Sample Vendor" ;
    public const string AssemblyCopyright = "Copyright © Sample Vendor 2007-15" ;
    public const string AssemblyTrademark = "" ;
  }
}
