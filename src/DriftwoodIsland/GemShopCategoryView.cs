/*
 * Category view for the gem shop that adds nothing to the base shop category view.
 */
using MiniJSON;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using PathologicalGames;

namespace DriftwoodIsland
{
    public class GemShopCategoryView : ShopCategoryView
    {
    }
}
