/*
 * A shop category view with no added members.
 */
using UnityEngine;

namespace DriftwoodIsland
{
	public class ResourceShopCategoryView : ShopCategoryView
	{
	}
}
