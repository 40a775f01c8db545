/*
 * Base MonoBehaviour for games, which must supply Init and Destroy.
 */
using UnityEngine;

namespace TinkerIsland.Game {
    public abstract class GameBase : MonoBehaviour {
        public abstract void Init();
        public abstract void Destroy();
    }
}
