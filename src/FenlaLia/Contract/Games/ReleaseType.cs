namespace FenlaLia.Contract.Games
{
	/// <summary>
	/// Release preference of a game instance; values match ProjectFileReleaseType, which is cast to it.
	/// </summary>
	public enum ReleaseType
	{
		None = 0,
		Release = 1,
		Beta = 2,
		Alpha = 3
	}
}
