using UnityEngine.Events;

namespace DriftwoodIsland
{
	/// <summary>
	/// The StoryReader ended a hunt story with this reward.
	/// </summary>
	public class HuntRewardEvent : UnityEvent<HuntRewardItem>
	{
	}
}
