using System;
using System.Collections.Generic;
using UnityEngine;

namespace TinkerIsland.Game.Garden {
    /// <summary>
    /// The garden's rules from the server: the title-data key "gardenSettings" holds them as JSON.
    /// Keys the JSON lacks keep these defaults; no JSON gives the defaults.
    /// </summary>
    [Serializable]
    public class GardenSettings {
        // Plots on level 1; each further level adds one, up to maxPlots.
        public int plots = 3;
        public int maxPlots = 6;
        // Waterings a plant needs to be grown.
        public int growth = 3;
        // Moves a level gives beyond the waterings it needs.
        public int spareMoves = 3;
        // Chance that a watering lets another half-grown plant wilt by one step.
        public float wiltChance = 0.25f;
        // Moves bought for extraMovesCost gems.
        public int extraMoves = 5;
        public int extraMovesCost = 10;
        public float essenceChance = 0.5f;
        // COMMON, RARE, EPIC
        public List<float> rarityChances = new List<float> { 0.7f, 0.24f, 0.06f };
        // Growing this level unlocks the bird cage, and this one the essence.
        public int cageLevel = 1;
        public int essenceLevel = 2;
        // Story started when the garden first opens without a save; empty for none.
        public string introStory = "story_tinker_garden_intro";

        public static GardenSettings ParseJson(string json) {
            return Parse<GardenSettings>(json);
        }

        /// <summary>
        /// Unreadable JSON is logged and leaves the defaults.
        /// </summary>
        protected static T Parse<T>(string json) where T : GardenSettings, new() {
            T settings = new T();
            try {
                JsonUtility.FromJsonOverwrite(json, settings);
            } catch (Exception e) {
                Debug.LogException(e);
            }
            return settings;
        }
    }
}
