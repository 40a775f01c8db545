/*
 * Captures a UI element into a RenderTexture and hands the result to a pooled effect view that can
 * animate it. GenieEffect and Burn spawn their view under the static instance and call Snapshot.
 * Snapshot moves the target onto a staging canvas for a moment and sizes and places both the
 * camera holder and the effect view to match it. It renders the target once with the snapshot
 * camera, then returns it to its old parent and sibling slot. Awake must have run before the
 * static methods are used.
 */
using PathologicalGames;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DriftwoodIsland
{
    public class EffectsView : MonoBehaviour
    {
        [SerializeField] public Camera guiCamera;
        [SerializeField] public Camera snapshotShotCamera;

        [SerializeField] protected RectTransform cameraHolder;
        [SerializeField] protected Canvas stagingCanvas;

        private static EffectsView instance;

        private void Awake()
        {
            instance = this;
        }
        
        public static GenieEffect GenieEffect(Canvas canvas, RectTransform target)
        {
            var effect = PoolManager.Pools["views"].Spawn("GenieEffect", instance.transform).GetComponent<GenieEffect>();
            instance.Snapshot(canvas, target, effect, FilterMode.Bilinear);
            return effect;
        }

        public static BurnItemView Burn(Canvas canvas, RectTransform target)
        {
            // Returns null without spawning anything when either argument is null.
            if (canvas == null)
                return null;
            if (target == null)
                return null;
            var burnItemView = PoolManager.Pools["views"].Spawn("BurnItemView", instance.transform)
                .GetComponent<BurnItemView>();
            instance.Snapshot(canvas, target, burnItemView);
            return burnItemView;
        }

        public void Snapshot(Canvas canvas, RectTransform target, ITempTexture item, FilterMode filterMode=FilterMode.Point)
        {
            Log.log(this, "cheese!");
            //unparent
            var parent = target.parent;
            // Saving the sibling index lets the target go back to the same draw order among its
            // siblings.
            var siblingIndex = target.GetSiblingIndex();
            target.SetParent(stagingCanvas.transform);
            cameraHolder.pivot = item.rectTransform.pivot = target.pivot;
            cameraHolder.anchorMax = item.rectTransform.anchorMax = target.anchorMax;
            cameraHolder.anchorMin = item.rectTransform.anchorMin = target.anchorMin;
            cameraHolder.sizeDelta = item.rectTransform.sizeDelta = new Vector2(target.rect.width, target.rect.height);
            cameraHolder.position = item.rectTransform.position = target.position;
            
            // An orthographic size of half the view's height makes the camera frame exactly that
            // height; a rect 200 tall gives 100.
            snapshotShotCamera.orthographicSize = item.rectTransform.rect.height / 2;

            var texture = item.Texture;
            // The existing texture is reused only if it matches the rect size truncated to whole
            // pixels, so a rect of 120.7 by 80.2 needs a texture of 120 by 80. Otherwise the old
            // texture is released and a new one is made.
            if (texture == null || (texture.width != (int) item.rectTransform.rect.width || texture.height != (int) item.rectTransform.rect.height))
            {
                if (texture != null)
                {
                    texture.DiscardContents();
                    texture.Release();
                }
                // The texture has a 24-bit depth buffer, half-float ARGB colour and no mipmaps.
                texture = new RenderTexture((int)item.rectTransform.rect.width, (int)item.rectTransform.rect.height, 24, RenderTextureFormat.ARGBHalf)
                {
                    anisoLevel = 0,
                    autoGenerateMips = false,
                    filterMode = filterMode
                };
                texture.Create();
                // The item's Texture setter runs its own Clear before it stores the new texture.
                item.Texture = texture;
            }

            // The previously active render texture is restored afterwards, so other rendering is
            // unaffected.
            var oldTexture = RenderTexture.active;
            {
                snapshotShotCamera.targetTexture = texture;
                RenderTexture.active = snapshotShotCamera.targetTexture;
                snapshotShotCamera.Render();
                // Detaching the target texture stops the camera from rendering into it again.
                snapshotShotCamera.targetTexture = null;
            }
            RenderTexture.active = oldTexture;

            target.SetParent(parent);
            target.SetSiblingIndex(siblingIndex);
            // The view is shown only after the render has filled its texture.
            item.Visibility = true;
        }
    }
}
