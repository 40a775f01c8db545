namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The build-menu category of a build tier (parsed from the cookbook, case-insensitive).
	/// </summary>
	public enum BuildCategory
	{
		None,
		Default,
		Warehouse,
		Storage,
		Structure,
		Crane,
		Labor,
		Tempeh,
		Roast,
		Lab,
		Tool,
		Environment,
		Trap,
		Hunt,
		Potion,
		Building,
		Pearl,
		Worker,
		Money,
		Water,
		Heal,
		Luck,
		Teleport,
		Rain,
		Bait,
		Collection,
		TROPHY,
		MEDAL,
		BUFF,
		HEALTH,
		HIDDEN,
		CONSUME
	}
}
