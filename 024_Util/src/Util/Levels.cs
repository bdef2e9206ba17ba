namespace Util
{
	#region Enumerations

	/// <summary>
	/// Logging levels
	/// </summary>
	public enum Levels	{ Debug, Info, Warning, Error, Catastrophic, Fatal }
	#endregion
}
