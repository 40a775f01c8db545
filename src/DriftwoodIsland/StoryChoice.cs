using System.Xml;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// One choice of a story part (StoryReader.CreateChoice): its text, what it does (type), the
	/// node read next, its cost and gain, and a hunt reward. A value: the reader copies it, changes
	/// the copy and puts it back; a fight without an escape keeps an empty one.
	/// </summary>
	public struct StoryChoice
	{
		public string text;
		public string shortcut;
		public ChoiceType type;
		public XmlNode content;
		public XmlNode next;
		public CostGain costGain;
		public HuntRewardItem huntReward;
		public StoryReader storyReader;
	}
}
