namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Which slot table a bindable lives in (see SlotExtension).
	/// </summary>
	public enum SlotType
	{
		None,
		Build,
		Explore,
		FriendExplore,
		HuntExplore
	}
}
