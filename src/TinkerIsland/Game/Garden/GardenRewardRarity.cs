namespace TinkerIsland.Game.Garden {
    /// <summary>
    /// Rarity of a garden reward, in the order of GardenSettings.rarityChances.
    /// </summary>
    public enum GardenRewardRarity {
        COMMON,
        RARE,
        EPIC
    }
}
