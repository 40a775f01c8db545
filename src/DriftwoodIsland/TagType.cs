namespace DriftwoodIsland
{
	/// <summary>
	/// The look of a tag that BasicTagManager adds to a view.
	/// </summary>
	public enum TagType
	{
		Normal,
		Hunt
	}
}
