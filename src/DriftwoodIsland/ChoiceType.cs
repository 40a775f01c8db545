using System;

namespace DriftwoodIsland
{
	/// <summary>
	/// What a story choice does, as flags: StoryReader combines them (a choice with a cost that
	/// ends the story is Cost | End).
	/// </summary>
	[Flags]
	public enum ChoiceType
	{
		None = 0,
		End = 1,
		Fight = 2,
		Escape = 4,
		Cost = 8,
		Gain = 16,
		Story = 32,
		Garden = 64,
		Continue = 128,
		Shortcut = 256,
		HuntEnd = 512
	}
}
