using System;
using System.Collections.Generic;
using UnityEngine;

namespace TinkerIsland.Game.Garden {
    /// <summary>
    /// The garden's progress, kept as JsonUtility JSON in Collection's garden data. levelId 0 means
    /// no save. A save with only levelId (legacy data, a server gift) starts that level afresh.
    /// </summary>
    [Serializable]
    public class GardenSaveGame {
        public int levelId;
        public int moves;
        // Waterings each plot of the current level has had.
        public List<int> plots = new List<int>();

        public string ToJson() {
            return JsonUtility.ToJson(this);
        }

        public static GardenSaveGame FromJson(string json) {
            return Read<GardenSaveGame>(json);
        }

        /// <summary>
        /// Null for no data; unreadable data is logged and read as no save, so the garden starts afresh.
        /// </summary>
        protected static T Read<T>(string json) where T : GardenSaveGame {
            try {
                return JsonUtility.FromJson<T>(json);
            } catch (Exception e) {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
