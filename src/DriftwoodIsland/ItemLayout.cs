namespace DriftwoodIsland
{
	/// <summary>
	/// Where a tool or hat is drawn on a character (CharacterView).
	/// </summary>
	public enum ItemLayout
	{
		Default,
		AboveBody
	}
}
