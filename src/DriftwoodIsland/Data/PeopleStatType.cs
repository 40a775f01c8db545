namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Whether people stats show a person or a bird.
	/// </summary>
	public enum PeopleStatType
	{
		Person,
		Bird
	}
}
