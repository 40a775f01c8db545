namespace DriftwoodIsland.Data
{
	/// <summary>
	/// One reward of the winter event, set up on the WinterLiveEvent component; completed,
	/// unlocked and titleId are filled in from the game state by WinterLiveEvent.GetRewards.
	/// </summary>
	[System.Serializable]
	public class WinterReward
	{
		public string locationId;
		public string rewardId;
		public string rewardIcon;
		public int titleId;
		public int subtitleId;
		public bool completed;
		public bool unlocked;
	}
}
