/*
 * Declares a class with a parameterless constructor and no other members or state.
 */
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    public class ShopItemExtension
    {
        public ShopItemExtension()
        {
        }
    }
}
