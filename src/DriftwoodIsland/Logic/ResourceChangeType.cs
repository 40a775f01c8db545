namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Why an item's stock changes (chooses the analytics event in ItemExtension.Change).
	/// </summary>
	public enum ResourceChangeType
	{
		Gain,
		Buy,
		Consumed,
		Harvested,
		Cost
	}
}
