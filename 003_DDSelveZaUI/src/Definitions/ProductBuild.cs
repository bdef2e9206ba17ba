namespace Definitions
{
	/// <summary>
	/// Build details of this assembly, as AssemblyConstants reads them.
	/// </summary>
	internal static class ProductBuild
	{
		public const string BuildTime = "2015/06/09 12:44:57";
		public const string LatestRevisionDate = "2015/06/09 12:44:04";
		public const string RevisionRange = "2684:2698";
		public const string MixedUpdateRevisions = "true";
		public const string LocalModifications = "false";
		public const string RepositoryURL = @"https://svn.example/svn/SolreTra_PD/2681 LogMan II/trunk/vs/LogManII";
	}
}
