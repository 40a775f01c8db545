namespace DriftwoodIsland
{
	/// <summary>
	/// Stat titles of the explore handle; the value is passed to Localization.Get as the text key.
	/// </summary>
	public enum Stat
	{
		Attack,
		ExploreCost
	}
}
