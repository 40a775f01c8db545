namespace DriftwoodIsland
{
	/// <summary>
	/// The side a group view or tag is laid out towards.
	/// </summary>
	public enum GroupOrientation
	{
		Bottom,
		Top,
		Left,
		Right
	}
}
