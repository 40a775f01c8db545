using System;

namespace TinkerIsland.Game.GardenWinter {
    /// <summary>
    /// The winter garden's progress, as the garden's, with the story garden it belongs to.
    /// </summary>
    [Serializable]
    public class GardenSaveGame : TinkerIsland.Game.Garden.GardenSaveGame {
        // The levels group of the story garden; null in free play.
        public string groupId;

        public static new GardenSaveGame FromJson(string json) {
            return Read<GardenSaveGame>(json);
        }
    }
}
