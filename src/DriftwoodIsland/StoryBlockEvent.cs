using UnityEngine.Events;

namespace DriftwoodIsland
{
	/// <summary>
	/// The StoryReader read a block of text or picture.
	/// </summary>
	public class StoryBlockEvent : UnityEvent<StoryBlock>
	{
	}
}
