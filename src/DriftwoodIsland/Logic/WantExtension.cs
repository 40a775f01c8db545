/*
 * Reports whether a want can be removed: only when its amount is limited and has run out.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    public static class WantExtension
    {
        public static bool CanRemove(this Want want)
        {
            if (want.Amount.Unlimited)
                return false;

            if (!want.Amount.IsEmpty())
                return false;

            return true;
        }
    }

}
