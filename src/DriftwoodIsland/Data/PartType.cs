namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Kind of a part (the cookbook's part "type" attribute).
	/// </summary>
	public enum PartType
	{
		None
	}
}
