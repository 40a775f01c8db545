namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The shop category of an offer: gems (the store products bought with money), resources,
	/// people (the upgrade tab) and essence.
	/// </summary>
	public enum ShopItemType
	{
		Gem,
		Resource,
		Person,
		Essence
	}
}
