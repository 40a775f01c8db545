namespace DriftwoodIsland
{
	/// <summary>
	/// The kind of garden a story opens (the type attribute of garden/levels).
	/// </summary>
	public enum GardenType
	{
		Winter
	}
}
