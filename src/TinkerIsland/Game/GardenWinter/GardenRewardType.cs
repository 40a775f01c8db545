namespace TinkerIsland.Game.GardenWinter {
    /// <summary>
    /// What a grown level gives: essence or one of the four birds (GardenHelper.GetCard maps them).
    /// GardenBase rolls by this order: 0 is essence, 1 to 4 the birds.
    /// </summary>
    public enum GardenRewardType {
        ESSENCE,
        KIWI,
        PIGEON,
        ROOSTER,
        WOODPECKER
    }
}
