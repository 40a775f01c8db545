/*
 * Sizes an orthographic camera and an optional RectTransform to a pixel-art design resolution
 * derived from the screen, both on Awake and in the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace DriftwoodIsland {

    [ExecuteInEditMode]
    public class PixelArtCamera : UIBehaviour {

        [SerializeField]
        protected Camera camera;

        [SerializeField]
        protected RectTransform view;

        [SerializeField]
        private float minDesignHeight = 480f;

        [SerializeField]
        private float minDesignWidth = 280f;

        protected override void Awake() {
            ChangeCamera ();
        }

        public void ChangeCamera() {
            Vector2 designResolution = new Vector2(Screen.width, Screen.height);

            float recomendWidth = Mathf.Max(1, Mathf.Min(designResolution.x / this.minDesignWidth, designResolution.y / this.minDesignHeight));
            float flooredWidth = Mathf.Floor(recomendWidth);
            // Scales just below the next whole factor stay integer. For 720x1280 the factor is
            // min(2.571, 2.667)=2.571, below the threshold 3-0.425=2.575, so it divides by 2 to
            // get 360x640. For 1080x1920 the factor 3.857 exceeds 3.717, so the fractional divide
            // gives 280x498.
            float threshold = (flooredWidth + 1) - (0.85f / flooredWidth);

            if (recomendWidth > threshold) {
                designResolution /= recomendWidth;
            } else {
                designResolution /= flooredWidth;
            }

            designResolution.x = Mathf.Round(designResolution.x);
            designResolution.y = Mathf.Round(designResolution.y);

            camera.orthographicSize = designResolution.y * 0.5f;

            if (view != null) {
                view.sizeDelta = designResolution;
            }
        }
    }
}
