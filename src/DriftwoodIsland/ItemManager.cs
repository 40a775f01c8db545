/*
 * A MonoBehaviour that stores itself as the static instance on Awake. It exposes static payment
 * and purchase entry points for builds, explores and shop items.
 */
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	namespace Logic
	{
		public class ItemManager : MonoBehaviour
		{
			public static ItemManager instance;

	        private void Awake()
	        {
	        	// Each Awake overwrites the reference, so the most recently awakened ItemManager
	        	// is the one held.
	        	instance = this;
	        }

			public static void PayForBuild(Build build)
			{
			}

			public static void PayForExplore(Explore explore)
			{
			}

			public static void BuyPart(ShopItem shopItem)
			{
			}

			public static void BuyResources(ShopItem shopItem)
			{
			}

			public static void BuyGems(ShopItem shopItem)
			{
			}
		}
	}
}
