using UnityEngine;

namespace TinkerIsland.Game.Garden {
    /// <summary>
    /// The garden's own popup: it holds the reward card view that the dialog hands over until the
    /// player closes it (GardenBase.ClosePopup). While it has content the dialog refuses Back.
    /// </summary>
    public class GardenPopup {
        public GameObject content;

        public bool HasContent {
            get { return content != null; }
        }
    }
}
