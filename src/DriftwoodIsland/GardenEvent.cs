using UnityEngine.Events;

namespace DriftwoodIsland
{
	/// <summary>
	/// The StoryReader reached a garden.
	/// </summary>
	public class GardenEvent : UnityEvent<Garden>
	{
	}
}
