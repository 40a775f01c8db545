using System;

namespace DriftwoodIsland
{
	/// <summary>
	/// What a story interaction offers, as flags: Choice, plus the addons that StoryReader ORs
	/// onto it (PartShop).
	/// </summary>
	[Flags]
	public enum StoryInteractionType
	{
		Choice = 1,
		PartShop = 2
	}
}
