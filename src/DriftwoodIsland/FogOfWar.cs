using UnityEngine;

namespace DriftwoodIsland {
    /// <summary>
    /// Holds serialized references to a canvas renderer, a render texture and a 2D texture.
    /// </summary>
    public class FogOfWar : MonoBehaviour {

        [SerializeField]
        private CanvasRenderer canvasRenderer;

        [SerializeField]
        private RenderTexture renderTexture;

        [SerializeField]
        private Texture2D texture2d;

        // Use this for initialization
        void Start() {
             
        }

        // Update is called once per frame
        void Update() {
            
        }

    }
}
