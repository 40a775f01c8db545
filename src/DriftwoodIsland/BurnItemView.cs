/*
 * Shows a snapshot RenderTexture in a RawImage and dissolves it by tweening the material's
 * _BurnProgress from 0 to 1, then returns itself to the "views" pool. EffectsView.Burn fills
 * Texture through the ITempTexture members before Burn is called. Burn plays the sound and starts
 * the tween, and the despawn is timed by the audio clip's length rather than by duration.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using UI;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    [ExecuteInEditMode]
    public class BurnItemView : MonoBehaviour, ITempTexture
    {
        private RectTransform _rectTransform;
        private Material _burnMaterial;
        [SerializeField] private RawImage rawImage;
        [SerializeField] protected AudioSource audioSource;

        private void Awake()
        {
            _rectTransform = transform as RectTransform;
        }

        //ITempTexture

        public RenderTexture Texture
        {
            get { return rawImage.texture as RenderTexture; }
            set
            {
                // Releasing the previous render texture first means the view holds at most one
                // texture at a time.
                Clear();
                rawImage.texture = value;
            }
        }

        public RectTransform rectTransform
        {
            get { return _rectTransform; }
        }

        public bool Visibility
        {
            get { return rawImage.enabled; }
            set { rawImage.enabled = value; }
        }

        /// <summary>
        /// DiscardContents and Release free the texture's GPU memory. The reference is then dropped
        /// whether or not a texture was present.
        /// </summary>
        public void Clear()
        {
            if (rawImage.texture != null)
            {
                var renderTexture = rawImage.texture as RenderTexture;
                renderTexture.DiscardContents();
                renderTexture.Release();
            }

            rawImage.texture = null;
        }

        //BURN ANIMATIONS

        public void Burn(float duration=0.5f)
        {
            StartCoroutine(BurnDelay(duration));
        }

        public IEnumerator BurnDelay(float duration=0.5f)
        {
            audioSource.Play();
            yield return StartCoroutine(AnimateBurningDelay(duration));
            yield return null;
        }

        IEnumerator AnimateBurningDelay(float duration)
        {
            // A per-instance copy is made once, so tweening _BurnProgress does not change other
            // images that share the original material.
            if (_burnMaterial == null)
            {
                _burnMaterial = new Material(rawImage.material);
                rawImage.material = _burnMaterial;
            }
            rawImage.material.SetFloat("_BurnProgress", 0);
            rawImage.material.DOFloat(1, "_BurnProgress", duration).SetEase(Ease.InQuad);
            // The despawn waits for the clip length, so a tween longer than the sound is cut off
            // when the view returns to the pool.
            StartCoroutine(DestroyCoroutine(audioSource.clip.length));
            yield return null;
        }

        IEnumerator DestroyCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Stops this pooled object's coroutines before it goes back to the pool.
            StopAllCoroutines();
            Clear();
            PoolManager.Pools["views"].Despawn(transform);
            yield return null;
        }

        private void OnDestroy()
        {
            Clear();
            if (_burnMaterial != null)
            {
                // Kills tweens on the material copy before destroying it, so no tween touches a
                // destroyed material.
                _burnMaterial.DOKill();
                Destroy(_burnMaterial);
            }
        }
    }
}
