namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Whether a change is a cost (taken) or a gain (given).
	/// </summary>
	public enum ChangeType
	{
		Cost,
		Gain
	}
}
