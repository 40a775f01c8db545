using System.Collections.Generic;

/// <summary>
/// The rewards that a hunt of one tier can give (HuntSettings.Reward).
/// </summary>
[System.Serializable]
public class HuntReward
{
	public List<HuntRewardItem> Rewards;
}
