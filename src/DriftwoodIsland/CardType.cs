namespace DriftwoodIsland
{
	/// <summary>
	/// The kind of a garden reward card: a bird or essence.
	/// </summary>
	public enum CardType
	{
		Bird,
		Essence
	}
}
