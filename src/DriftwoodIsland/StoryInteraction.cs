using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// What the player is asked at the end of a story part: the choices, offered by Owner (the
	/// story's location); Type says whether it is a plain choice and which addons it has.
	/// </summary>
	public class StoryInteraction
	{
		public StoryInteractionType Type { get; set; }
		public Base Owner { get; set; }
		public List<StoryChoice> Choices { get; set; }
	}
}
