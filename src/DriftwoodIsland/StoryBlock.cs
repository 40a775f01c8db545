namespace DriftwoodIsland
{
	/// <summary>
	/// One block of story text or picture for the logbook: id names the image, person or animation.
	/// </summary>
	public class StoryBlock
	{
		public string id;
		public string text;
		public bool hasText;
		public bool hasImage;
		public bool hasAnimation;
		public bool hasPerson;
		public bool isTextBlock;
	}
}
