using UnityEngine.Events;

namespace DriftwoodIsland
{
	/// <summary>
	/// The StoryReader reached the choices of a story part.
	/// </summary>
	public class StoryInteractionEvent : UnityEvent<StoryInteraction>
	{
	}
}
