namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A target slot on the map, as a friend explore view knows it (declared, not yet used).
	/// </summary>
	public class MapSlot
	{
	}
}
