namespace DriftwoodIsland.Data
{
	/// <summary>
	/// One achievement entry of the old achievements file (read with BinaryFormatter by
	/// AchievementManager.LegacyLoad and turned into an AchievementInfo).
	/// </summary>
	[System.Serializable]
	public class AchievementData
	{
		public string id;
		public float counter;
		public bool rewardClaimed;
	}
}
