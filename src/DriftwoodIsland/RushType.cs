namespace DriftwoodIsland
{
	/// <summary>
	/// How rushing is priced (CookBook.VersionOverride.RushType, the cookbook's rushType
	/// override). Seconds is the default without an override; Full and Promotional pay the full
	/// rush cost, Half the half cost.
	/// </summary>
	public enum RushType
	{
		Seconds,
		Full,
		Promotional,
		Half
	}
}
