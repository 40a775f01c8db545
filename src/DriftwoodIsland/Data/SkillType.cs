namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The skills of a person: the four working skills (explore, forage, build, fight), Physique
	/// (no bird has it), Spy (hidden) and Total. Every skill spelling of the callers is one of
	/// these; the cookbook names them in any case.
	/// </summary>
	public enum SkillType
	{
		None,
		EXPLORE,
		FORAGE,
		BUILD,
		FIGHT,
		Physique,
		Spy,
		Total
	}
}
