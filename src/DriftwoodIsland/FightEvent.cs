using UnityEngine.Events;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// The StoryReader reached a fight.
	/// </summary>
	public class FightEvent : UnityEvent<Fight>
	{
	}
}
