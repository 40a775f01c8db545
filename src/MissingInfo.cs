using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;

/// <summary>
/// What the player lacks for an action and how it can be bought (MissingManager): the missing
/// costs, their gem prices, the total, and the action to run once they are paid.
/// </summary>
public class MissingInfo
{
	public List<ItemModifier> cost;
	public List<ItemModifier> prices;
	public ItemModifier sum;
	public bool canBuy;
	public bool buyGems;
	public Action callback;
}
