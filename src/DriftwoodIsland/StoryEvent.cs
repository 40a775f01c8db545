using UnityEngine.Events;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// A story of the StoryReader started, ended, was read, was interrupted or completed a hunt.
	/// </summary>
	public class StoryEvent : UnityEvent<Story>
	{
	}
}
