namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Rarity of a bird or an essence card; the value indexes the rarity tables (0, 1, 2).
	/// </summary>
	public enum RarityType
	{
		RARITY_COMMON,
		RARITY_RARE,
		RARITY_EPIC
	}
}
