using System;

namespace TinkerIsland.Game.GardenWinter {
    /// <summary>
    /// The winter garden's rules from the title-data key "gardenWinterSettings": the garden's, with
    /// a number of levels and no intro story of its own (a story garden is the story).
    /// </summary>
    [Serializable]
    public class GardenSettings : TinkerIsland.Game.Garden.GardenSettings {
        public int levelCount = 3;

        public GardenSettings() {
            introStory = "";
        }

        public static new GardenSettings ParseJson(string json) {
            return Parse<GardenSettings>(json);
        }
    }
}
