namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Rarity of a daily reward day.
	/// </summary>
	public enum DailyRewardType
	{
		Common,
		Rare,
		Epic
	}
}
